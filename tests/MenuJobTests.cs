/*
 * Tests start-up and the menus end to end through TestGame's helpers, which press keys, click
 * buttons by name and step the shared game. Each test begins with LoadGuis or Restart, then
 * activates a state or GUI and asserts on GameState.Current, GUI.Current and the focused control.
 * The save tests write SaveGame.sav and HighScores.sav into SaveFolder through
 * SaveGame.SaveCurrent, HighScoreSave.SaveCurrent and SaveManager. Restart(true) then reads those
 * files back.
 */
using System;
using System.IO;
using System.Reflection;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.Sound;
using JumpnBounce.GameStates;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    /// <summary>Start and menus (jobs 1-4, 16): the Intro, GUI.xml with GUIFactory's delegates, SaveManager on the storage stand-in.</summary>
    public class MenuJobTests
    {
        /// <summary>
        /// Paths are rooted in SaveFolder itself, so BothSaved sees only files written directly
        /// there and none in subfolders.
        /// </summary>
        private static string Saved(string file) { return Path.Combine(SaveFolder, file); }

        private static bool BothSaved() { return File.Exists(Saved("SaveGame.sav")) && File.Exists(Saved("HighScores.sav")); }

        [Fact]
        public void Start_LogoThenWarning_WhichEnterSkipsToTheStartScreen() => Run(() =>
        {
            LoadGuis();
            MainMenu.SelectedController = false;
            // Read by reflection because the field is private and static; the reference must be
            // the same object before and after activation.
            FieldInfo target = typeof(Intro).GetField("RenderTarget", BindingFlags.NonPublic | BindingFlags.Static);
            object shown = target.GetValue(null);
            // The null-conditional lets this run whether or not any state is current.
            GameState.Current?.Deactivate();
            GameState.Activate("Intro");
            GameState intro = GameState.Current;
            Assert.Same(shown, target.GetValue(null));
            float seconds = 0;
            // Polls in half-second steps, up to 12 s, until the warning cue plays; it must start
            // between 7 and 9 s.
            for (; seconds < 12 && !SoundManager.IsPlaying("Warning_1", intro, true); seconds += 0.5f)
                Step(0.5f, 0.5f);
            Assert.InRange(seconds, 7, 9);
            // A quarter second later, the private WarningAlpha must lie strictly inside its fade,
            // between 0.1 and 0.9, and the intro must still be current.
            Step(0.25f, 0.25f);
            Assert.InRange((float)typeof(Intro).GetField("WarningAlpha", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(intro), 0.1f, 0.9f);
            Assert.Same(intro, GameState.Current);
            // Enter skips what remains of the intro.
            Press(Keys.Enter);
            Assert.Equal(("MainMenu", "Start"), (GameState.Current.Name, GUI.Current.Name));
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartScreen_WaitsForTheSave_ThenEnterOpensTheMainMenu(bool loaded) => Run(() =>
        {
            Restart();
            MainMenu.SelectedController = false;
            GUI.ActivateGUI("Start");
            // With no current save, the Start screen must ignore Enter and leave
            // SelectedController false.
            if (!loaded)
                SaveGame.Current = null;
            Press(Keys.Enter);
            Assert.Equal((loaded ? "MainMenu" : "Start", loaded), (GUI.Current.Name, MainMenu.SelectedController));
            // Restores the current save from SaveManager for whatever runs next.
            SaveGame.Current = SaveManager.CurrentSave;
        });

        [Fact]
        public void MainMenu_UpDownSkipTheDisabledButtons_WithMusic() => Run(() =>
        {
            Restart();
            GUI.ActivateGUI("MainMenu");
            Assert.Equal("btnNewGame", GUI.Current.InFocus.Name);
            Assert.True(SoundManager.IsPlaying("MainMenu_1", GUI.Current, true));
            // Down from btnNewGame must reach btnScoreTable, and two Ups from there must reach
            // btnExit, while the menu music plays.
            Press(Keys.Down);
            Assert.Equal("btnScoreTable", GUI.Current.InFocus.Name);
            Press(Keys.Up);
            Press(Keys.Up);
            Assert.Equal("btnExit", GUI.Current.InFocus.Name);
        });

        /// <summary>
        /// Rows: nothing saved or current enables neither button; a current run with 3 lives
        /// enables Continue; a current run at -1 lives enables nothing; a saved run with 2 lives
        /// plus the unlocking code enables both. Whenever Continue is enabled, it also takes the
        /// first focus.
        /// </summary>
        [Theory]
        [InlineData(null, null, false, false)]
        [InlineData(null, 3, false, true)]
        [InlineData(null, -1, false, false)]
        [InlineData(2, null, true, true)]
        public void MainMenu_EnablesContinueForARunWithLivesLeft_DirectorsCutWhenUnlocked(int? savedLives, int? currentLives, bool unlocked, bool canContinue) => Run(() =>
        {
            LoadGuis();
            // The constructors are relied on to make each object current, since the following
            // statements read SaveGame.Current.
            new HighScoreSave();
            // The unlocked rows use the same Code value that the load test stores before it
            // expects DirectorsCutUnlocked; the other rows use 0.
            new SaveGame { Code = unlocked ? 1088848108 : 0 };
            if (savedLives != null)
                SaveGame.Current.LastRun = new PuzzleRun(false, false, false) { Lives = savedLives.Value };
            PuzzleRun.Current = currentLives == null ? null : new PuzzleRun(false, false, false) { Lives = currentLives.Value };
            GUI.ActivateGUI("MainMenu");
            Assert.Equal((canContinue, unlocked), (GUI.Current.GetControl("btnContinue").CanHaveFocus, GUI.Current.GetControl("btnDirector").CanHaveFocus));
            Assert.Equal(canContinue ? "btnContinue" : "btnNewGame", GUI.Current.InFocus.Name);
        });

        [Fact]
        public void Exit_AsksFirst_BReturns_YesSavesBothFilesAndQuits() => Run(() =>
        {
            Restart();
            GUI.ActivateGUI("MainMenu");
            Click("btnExit");
            Assert.Equal(("ConfirmExit", "btnNo"), (GUI.Current.Name, GUI.Current.InFocus.Name));
            // Backspace counts as B through InputHelper's Backspace rule and cancels the question.
            Press(Keys.Back);
            Assert.Equal("MainMenu", GUI.Current.Name);
            Click("btnExit");
            Click("btnYes");
            Assert.True(TakeExitRequest() && BothSaved());
        });

        [Fact]
        public void Exit_WhenSavingFails_OpensSD_NotFound_WhoseTryAgainSaves() => Run(() =>
        {
            Restart();
            SaveManager manager = SaveManager.Instance;
            // Unlike OpenContainer, this constructor only stores the path and creates no folder,
            // so this container points at a folder that does not exist and saving must fail.
            manager.StorageContainer = new StorageContainer(manager.StorageDevice, Saved("missing"));
            GUI.ActivateGUI("ConfirmExit");
            Click("btnYes");
            Assert.Equal(("SD_NotFound", false), (GUI.Current.Name, TakeExitRequest()));
            Click("btnTryAgain");
            // Three SaveManager updates let the retry run. BothSaved looks in SaveFolder itself
            // and not in missing, so the retry must write there.
            for (int i = 0; i < 3; i++)
                manager.Update(new GameTime());
            Assert.True(BothSaved() && TakeExitRequest());
        });

        [Theory]
        [InlineData("saved")]
        [InlineData("missing")]
        [InlineData("broken")]
        public void Start_LoadsTheSaves_OrStartsNewOnes(string files) => Run(() =>
        {
            Restart();
            PuzzleRun run = new PuzzleRun(false, false, false) { Lives = 2, CurrentLevel = 1, DirectorsCut = true, TotalExtrasScore = 700, Gamertag = "Ann", TotalTime = new TimeSpan(0, 3, 5) };
            (SaveGame.Current.LastRun, SaveGame.Current.Code) = (run, 1088848108);
            HighScoreSave.Current.HighScores.Add(run);
            Assert.True(SaveGame.SaveCurrent(Saved("SaveGame.sav")) && HighScoreSave.SaveCurrent(Saved("HighScores.sav")));
            // The missing rows delete both files. The broken rows overwrite each file with XML cut
            // off inside an attribute.
            foreach (string file in Directory.GetFiles(SaveFolder))
                if (files == "missing")
                    File.Delete(file);
                else if (files == "broken")
                    File.WriteAllText(file, "<SaveGame><LastRun Lives=");

            Restart(true);

            // Only intact files bring back the unlocking code. Missing or broken files give fresh
            // saves with no last run and no high scores.
            Assert.Equal(files == "saved", SaveGame.Current.DirectorsCutUnlocked);
            if (files != "saved")
            {
                Assert.Null(SaveGame.Current.LastRun);
                Assert.Empty(HighScoreSave.Current.HighScores);
                return;
            }
            PuzzleRun best = Assert.Single(HighScoreSave.Current.HighScores);
            // TotalScore is expected to equal the 700 put into TotalExtrasScore.
            Assert.Equal(("Ann", 700, new TimeSpan(0, 3, 5), 2), (best.Gamertag, best.TotalScore, best.TotalTime, SaveGame.Current.LastRun.Lives));
            // The loaded last run becomes the current run and sets the level and the Director's
            // Cut flag in GlobalSettings.
            Assert.Same(SaveGame.Current.LastRun, PuzzleRun.Current);
            Assert.Equal((1, true), (GlobalSettings.Instance.CurrentLevel, GlobalSettings.Instance.IsDirectorsCut));
        });
    }
}
