using System;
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

namespace Tests
{
    /// <summary>End of a run (jobs 11-15): game over, the high-score name and table, the end cinematics, the Director's Cut, Continue.</summary>
    public class RunEndJobTests
    {
        private static string Caption(string label) { return ((GUILabel)GUI.Current.GetControl(label)).Caption; }

        [Theory]
        [InlineData(0, "btnYes", "Level1")]
        [InlineData(0, "btnNo", "HighScores")]
        [InlineData(500, null, "Level1")]
        public void GameOver_FadesToContinue_OrAsksTheNameOfAHighScore(int score, string button, string state)
        {
            TestGame.Run(() =>
            {
                TestGame.Play("btnNewGame");
                PuzzleRun.Current.Lives = 0;
                PuzzleRun.Current.TotalExtrasScore = score;
                PuzzleRun.Current.CurrentExtrasScore = 0;
                TestGame.Touch(() => TestGame.Find<Enemy>().Position, () => PuzzleRun.Current.Lives < 0);

                TestGame.Step(2);
                TestGame.Frame();
                TestGame.Frame();

                Assert.Equal(score > 0, Guide.IsVisible);
                if (button != null)
                {
                    Assert.Equal(("Continue", "btnYes"), (GUI.Current.Name, GUI.Current.InFocus.Name));
                    TestGame.Click(button);
                    Assert.Equal(5, PuzzleRun.Current.Lives);
                }
                Assert.Equal(state, GameState.Current.Name);
                TestGame.Settle();
            });
        }

        [Theory]
        [InlineData("Ann\r", "Ann")]
        [InlineData("Zo\u00eb \u2603Bob\r", "Zo Bob")]
        [InlineData("ABCDEFGHIJKL\r", "ABCDEFGHI")]
        [InlineData("\u2603\r", null)]
        [InlineData("Ann\u001b", null)]
        public void HighScoreName_IsCleanedToTheFontAndCutTo9_ThenTheRunIsShownInRed(string typed, string stored)
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                PuzzleRun run = PuzzleRun.Current = new PuzzleRun(false, false, false) { TotalExtrasScore = 300 };
                GUIFactory.StartHighscoreTable(this);
                TestGame.Frame();

                TestGame.Type(typed);
                if (stored == null)
                {
                    TestGame.Frame();
                    Assert.True(Guide.IsVisible);
                    TestGame.Type("Bob\r");
                }

                Assert.Equal(stored ?? "Bob", run.Gamertag);
                Assert.Same(run, Assert.Single(HighScoreSave.Current.HighScores));
                Assert.Equal(("HighScores", "Highscores"), (GameState.Current.Name, GUI.Current.Name));
                Assert.Equal((stored ?? "Bob", Color.Red), (Caption("lblGamerTag1"), ((GUILabel)GUI.Current.GetControl("lblGamerTag1")).Color));
                TestGame.Settle();
                TestGame.Press(Keys.Enter);
                Assert.Equal("MainMenu", GameState.Current.Name);
            });
        }

        [Fact]
        public void ScoreTable_ListsTheMainGameAndTheDirectorsCut_BReturns()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                HighScoreSave.Current.HighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Ann", TotalExtrasScore = 700, CurrentLevel = 1, TotalTime = new TimeSpan(0, 3, 5), LevelsPlayed = 2 });
                HighScoreSave.Current.HighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Bob", TotalExtrasScore = 900 });
                HighScoreSave.Current.DirectorsCutHighScores.Add(new PuzzleRun(false, false, false) { Gamertag = "Cid", TotalExtrasScore = 100 });
                GUI.ActivateGUI("MainMenu");
                TestGame.Click("btnScoreTable");
                TestGame.Settle();

                Assert.Equal(("Highscores", "Bob", "Ann", "02", "003:05.00", "0000700", ""), (GUI.Current.Name, Caption("lblGamerTag1"), Caption("lblGamerTag2"), Caption("lblLevel2"), Caption("lblTime2"), Caption("lblScore2"), Caption("lblGamerTag3")));
                Assert.Equal("Ann", Caption("lblBestGamerTag"));
                TestGame.Press(Keys.PageDown);
                Assert.Equal(("DirectorsCutHighscores", "Cid", ""), (GUI.Current.Name, Caption("lblGamerTag1"), Caption("lblBestGamerTag")));
                TestGame.Press(Keys.Back);
                Assert.Equal("MainMenu", GameState.Current.Name);
            });
        }

        [Theory]
        [InlineData("btnNewGame", "MainGame_End")]
        [InlineData("btnDirector", "DirectorsCut_End")]
        public void LastLevelsEnd_UnlocksTheDirectorsCut_PlaysTheEndCinematic_WhichStartSkipsToTheName(string button, string cinematic)
        {
            TestGame.Run(() =>
            {
                TestGame.Play(button);
                GlobalSettings settings = GlobalSettings.Instance;
                settings.CurrentLevel = (settings.IsDirectorsCut ? settings.DirectorsCut : settings.Levels).Count - 1;
                PlayerObject player = TestGame.Find<PlayerObject>();
                TestGame.Touch(() => TestGame.Find<LevelEnd>().Position, () => player.HasHitEnd);
                TestGame.Step(0.1f);

                Assert.True(SaveGame.Current.DirectorsCutUnlocked);
                Assert.Equal(cinematic, GameState.Current.Name);
                TestGame.Settle();
                Assert.Equal((2, false), (GameState.Current.ObjectManager.Objects.OfType<CinematicObject>().Count(), Guide.IsVisible));
                TestGame.Press(Keys.Escape);
                TestGame.Frame();
                Assert.True(Guide.IsVisible);
                TestGame.Type("Ann\r");
                Assert.Equal("Ann", Assert.Single(cinematic == "MainGame_End" ? HighScoreSave.Current.HighScores : HighScoreSave.Current.DirectorsCutHighScores).Gamertag);
            });
        }

        [Fact]
        public void CinematicScript_RunsItsCommandsInOrder()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                PuzzleRun.Current = new PuzzleRun(false, false, false);
                Cinematic.CurrentCinematic = new Cinematic("Commands-" + Guid.NewGuid());
                CinematicObject actor = new CinematicObject(Vector2.Zero, TestGame.Game.SpriteManager.GetSprite(1), "Right",
                    "playcue:Ending_1;goto:10/0/100;animation:Jump_Right;wait:1;visible:false;stopallcues;gui:Highscores;end");
                Action<float> update = seconds => actor.UpdateLogic(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));

                update(0.05f);
                Assert.True(SoundManager.IsPlaying("Ending_1", Cinematic.CurrentCinematic, true));
                update(0.05f);
                Assert.Equal(new Vector2(5, 0), actor.Position);
                update(0.05f);
                update(0.05f);
                update(0.05f);
                Assert.Equal("Jump_Right", actor.Animation);
                update(0.6f);
                update(0.6f);
                Assert.True(actor.Visible);
                update(0.6f);
                update(0.05f);
                Assert.False(actor.Visible);
                update(0.05f);
                update(0.05f);
                Assert.Equal("Highscores", GUI.Current.Name);
                update(0.05f);
                Assert.Equal("HighScores", GameState.Current.Name);
            });
        }

        [Fact]
        public void DirectorsCut_PlaysItsOwnLevelsWithPlayerSprite100()
        {
            TestGame.Run(() =>
            {
                TestGame.Play("btnDirector");

                Assert.Equal(("DirectorsCut1", true), (GameState.Current.Name, GlobalSettings.Instance.IsDirectorsCut));
                Assert.Equal(100, TestGame.Find<PlayerObject>().Sprite.SID);
            });
        }

        [Fact]
        public void Continue_ResumesARunSavedWithLivesLeftAtItsLevel_AfterARestart()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                PuzzleRun.Current = new PuzzleRun(false, false, false) { Lives = 2, CurrentLevel = 1 };
                GUI.ActivateGUI("ConfirmExit");
                TestGame.Click("btnYes");
                Assert.True(TestGame.TakeExitRequest());

                TestGame.Restart(true);
                GUI.ActivateGUI("MainMenu");
                TestGame.Click("btnContinue");
                TestGame.Settle();

                Assert.Equal(("Level2", 2), (GameState.Current.Name, PuzzleRun.Current.Lives));
            });
        }
    }
}
