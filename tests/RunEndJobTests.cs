/*
 * Covers what happens when a run ends, driving the game through the same TestGame helpers as the
 * play tests. Guide's visibility shows when a name is being asked for. A run ends in game over or
 * at the last level's end. A scoring run then asks for a name, stores the run in the main or
 * Director's Cut table and shows it there, while a run with no score offers Continue. The
 * cinematic tests load scripts and step a CinematicObject by hand.
 */
using System;
using System.IO;
using System.Linq;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using DeRail_2D.Components.Sound;
using JumpnBounce.GameStates;
using JumpnBounce.GUI_Stuff;
using JumpnBounce.Objects;
using JumpnBounce.Objects.Enemies;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    /// <summary>End of a run (jobs 11-15): game over, the high-score name and table, the end cinematics, the Director's Cut, Continue.</summary>
    public class RunEndJobTests
    {
        /// <summary>
        /// Exposes the protected DoLoad so a test can load a cinematic by name without playing it.
        /// </summary>
        private class LoadedCinematic : Cinematic
        {
            public LoadedCinematic(string name) : base(name) { }

            public void Load() => DoLoad();
        }

        [Theory]
        [InlineData(0, "btnYes", "Level1")]
        [InlineData(0, "btnNo", "HighScores")]
        [InlineData(500, null, "Level1")]
        public void GameOver_FadesToContinue_OrAsksTheNameOfAHighScore(int score, string button, string state) => Run(() =>
        {
            Play("btnNewGame");
            (PuzzleRun.Current.Lives, PuzzleRun.Current.TotalExtrasScore, PuzzleRun.Current.CurrentExtrasScore) = (0, score, 0);
            Touch(() => Find<Enemy>().Position, () => PuzzleRun.Current.Lives < 0);
            Step(2);
            Frame();
            Frame();
            // Two seconds and two frames later, the name prompt is up only when the run scored.
            Assert.Equal(score > 0, Guide.IsVisible);
            if (button != null)
            {
                Assert.Equal(("Continue", "btnYes"), (GUI.Current.Name, GUI.Current.InFocus.Name));
                // Yes restarts Level1 with 5 lives; No goes to the HighScores state.
                Click(button);
                Assert.Equal(5, PuzzleRun.Current.Lives);
            }
            Assert.Equal(state, GameState.Current.Name);
            Settle();
        });

        /// <summary>
        /// Characters the font lacks are dropped, so the mixed input becomes "Zo Bob", and names
        /// are cut to 9 characters. A name left empty, or input ended with Escape, stores nothing
        /// and reopens the prompt, which then takes "Bob".
        /// </summary>
        [Theory]
        [InlineData("Ann\r", "Ann")]
        [InlineData("Zo\u00eb \u2603Bob\r", "Zo Bob")]
        [InlineData("ABCDEFGHIJKL\r", "ABCDEFGHI")]
        [InlineData("\u2603\r", null)]
        [InlineData("Ann\u001b", null)]
        public void HighScoreName_IsCleanedToTheFontAndCutTo9_ThenTheRunShowsInRedPastTheHeldEnter(string typed, string stored) => Run(() =>
        {
            Restart();
            PuzzleRun run = PuzzleRun.Current = new PuzzleRun(false, false, false) { TotalExtrasScore = 300 };
            GUIFactory.StartHighscoreTable(this);
            Frame();
            Type(typed);
            if (stored == null)
            {
                Frame();
                Assert.True(Guide.IsVisible);
                Type("Bob\r");
            }
            // Enter held over two frames must not leave the table; only the fresh Press after
            // Settle returns to the main menu.
            Hold(true, Keys.Enter);
            Frame();
            Frame();
            Hold(false, Keys.Enter);
            string name = stored ?? "Bob";
            Assert.Same(run, Assert.Single(HighScoreSave.Current.HighScores));
            // The stored run must show in the first row, in red.
            Assert.Equal((name, "HighScores", name, Color.Red), (run.Gamertag, GameState.Current.Name, Caption("lblGamerTag1"), ((GUILabel)GUI.Current.GetControl("lblGamerTag1")).Color));
            Settle();
            Press(Keys.Enter);
            Assert.Equal("MainMenu", GameState.Current.Name);
        });

        [Fact]
        public void ScoreTable_ShowsTheMainGameAndTheDirectorsCut_BReturns() => Run(() =>
        {
            Restart();
            HighScoreSave.Current.HighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Ann", TotalExtrasScore = 700, CurrentLevel = 1, TotalTime = new TimeSpan(0, 3, 5), LevelsPlayed = 2 });
            HighScoreSave.Current.HighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Bob", TotalExtrasScore = 900 });
            HighScoreSave.Current.DirectorsCutHighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Cid", TotalExtrasScore = 100 });
            GUI.ActivateGUI("MainMenu");
            Click("btnScoreTable");
            Settle();
            // Bob's 900 puts him above Ann's 700. Ann's row shows CurrentLevel 1 as "02", 3 min 5
            // s as "003:05.00" and her score padded to seven digits, and the third row is blank.
            // lblBestGamerTag must read Ann even though Bob scored more.
            Assert.Equal(("Highscores", "Bob", "Ann", "02", "003:05.00", "0000700", "", "Ann"), (GUI.Current.Name, Caption("lblGamerTag1"), Caption("lblGamerTag2"),
                Caption("lblLevel2"), Caption("lblTime2"), Caption("lblScore2"), Caption("lblGamerTag3"), Caption("lblBestGamerTag")));
            // PageDown maps to the right shoulder and switches to the Director's Cut table.
            Press(Keys.PageDown);
            Assert.Equal(("DirectorsCutHighscores", "Cid", ""), (GUI.Current.Name, Caption("lblGamerTag1"), Caption("lblBestGamerTag")));
            // Back leaves the table and returns to the main menu state.
            Press(Keys.Back);
            Assert.Equal("MainMenu", GameState.Current.Name);
        });

        [Theory]
        [InlineData("btnNewGame", "MainGame_End")]
        [InlineData("btnDirector", "DirectorsCut_End")]
        public void LastLevelsEnd_UnlocksTheDirectorsCut_PlaysTheEndCinematic_StartSkipsToTheName(string button, string cinematic) => Run(() =>
        {
            Play(button);
            GlobalSettings settings = GlobalSettings.Instance;
            // Jumps to the last index of whichever level list the run uses, so touching the end
            // finishes the game.
            settings.CurrentLevel = (settings.IsDirectorsCut ? settings.DirectorsCut : settings.Levels).Count - 1;
            PlayerObject player = Find<PlayerObject>();
            Touch(() => Find<LevelEnd>().Position, () => player.HasHitEnd);
            Step(0.1f);
            // Finishing unlocks the Director's Cut and, within 0.1 s, starts the end cinematic for
            // the mode played.
            Assert.Equal((true, cinematic), (SaveGame.Current.DirectorsCutUnlocked, GameState.Current.Name));
            Settle();
            Assert.Equal((2, false), (GameState.Current.ObjectManager.Objects.OfType<CinematicObject>().Count(), Guide.IsVisible));
            // Escape maps to Start and skips the cinematic straight to name entry.
            Press(Keys.Escape);
            Frame();
            Assert.True(Guide.IsVisible);
            Type("Ann\r");
            // The name must land in the table of the mode played.
            Assert.Equal("Ann", Assert.Single(settings.IsDirectorsCut ? HighScoreSave.Current.DirectorsCutHighScores : HighScoreSave.Current.HighScores).Gamertag);
        });

        [Fact]
        public void CinematicScript_RunsItsCommandsInOrder() => Run(() =>
        {
            Restart();
            PuzzleRun.Current = new PuzzleRun(false, false, false);
            Cinematic.CurrentCinematic = new Cinematic("Commands-" + Guid.NewGuid());
            // The script is a semicolon-separated list of commands, run one after another.
            CinematicObject actor = new CinematicObject(Vector2.Zero, TestGame.Game.SpriteManager.GetSprite(1), "Right",
                "playcue:Ending_1;goto:10/0/100;animation:Jump_Right;wait:1;visible:false;stopallcues;gui:Highscores;end");
            // Each call passes its step as elapsed time with a total time of zero, so only the
            // per-step durations move the script on.
            Action<float[]> update = steps => Array.ForEach(steps, s => actor.UpdateLogic(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(s))));
            update(new[] { 0.05f });
            Assert.True(SoundManager.IsPlaying("Ending_1", Cinematic.CurrentCinematic, true));
            update(new[] { 0.05f });
            // One step after goto starts, the actor stands at (5, 0).
            Assert.Equal(new Vector2(5, 0), actor.Position);
            // These steps must set the animation while the actor is still visible. The next steps
            // let the wait run out so that visible:false takes effect, then gui opens the table
            // and end switches to the HighScores state.
            update(new[] { 0.05f, 0.05f, 0.05f, 0.6f, 0.6f });
            Assert.Equal(("Jump_Right", true), (actor.Animation, actor.Visible));
            update(new[] { 0.6f, 0.05f });
            Assert.False(actor.Visible);
            update(new[] { 0.05f, 0.05f });
            Assert.Equal("Highscores", GUI.Current.Name);
            update(new[] { 0.05f });
            Assert.Equal("HighScores", GameState.Current.Name);
        });

        [Fact]
        public void Cinematic_ThatCannotBeRead_ReportsItsCause() => Run(() => InTempFolder(() =>
        {
            string name = "Broken-" + Guid.NewGuid();
            // XML cut off inside an element, written under Content/Cinematics in the temporary
            // folder.
            File.WriteAllText("Content/Cinematics/" + name + ".xml", "<ArrayOfSerializedCinematicObject><Serialized");
            Exception error = Assert.Throws<Exception>(() => new LoadedCinematic(name).Load());
            // The load reports Exception and keeps the parse failure inside it as an
            // InvalidOperationException, the type XmlSerializer throws for malformed input.
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }));

        [Fact]
        public void DirectorsCut_PlaysItsOwnLevelsWithPlayerSprite100() => Run(() =>
        {
            Play("btnDirector");
            // A Director's Cut run starts at DirectorsCut1 and uses the player sprite with SID
            // 100.
            Assert.Equal(("DirectorsCut1", true, 100), (GameState.Current.Name, GlobalSettings.Instance.IsDirectorsCut, Find<PlayerObject>().Sprite.SID));
        });

        [Fact]
        public void Continue_ResumesARunSavedWithLivesLeft_AtItsLevel_AfterARestart() => Run(() =>
        {
            Restart();
            // CurrentLevel 1 is Level2. Exiting with Yes saves this run, and after the reload
            // Continue must resume it there with its 2 lives.
            PuzzleRun.Current = new PuzzleRun(false, false, false) { Lives = 2, CurrentLevel = 1 };
            GUI.ActivateGUI("ConfirmExit");
            Click("btnYes");
            Assert.True(TakeExitRequest());
            Restart(true);
            GUI.ActivateGUI("MainMenu");
            Click("btnContinue");
            Settle();
            Assert.Equal(("Level2", 2), (GameState.Current.Name, PuzzleRun.Current.Lives));
        });
    }
}
