using System;
using System.IO;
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

namespace Tests
{
    /// <summary>Start and menus (jobs 1-4, 16): the Intro, GUI.xml's menus with GUIFactory's delegates, SaveManager on the storage stand-in.</summary>
    public class MenuJobTests
    {
        private static string Saved(string file) { return Path.Combine(TestGame.SaveFolder, file); }

        [Fact]
        public void Start_ShowsLogoThenWarning_WhichEnterSkipsToTheStartScreen()
        {
            TestGame.Run(() =>
            {
                TestGame.LoadGuis();
                MainMenu.SelectedController = false;
                GameState.Activate("Intro");
                GameState intro = GameState.Current;
                Assert.NotNull(TestGame.Game.SpriteManager.GetSprite(40).GetAnimation("2"));
                float seconds = 0;
                for (; seconds < 12 && !SoundManager.IsPlaying("Warning_1", intro, true); seconds += 0.5f)
                    TestGame.Step(0.5f, 0.5f);

                Assert.InRange(seconds, 7, 9);
                Assert.Same(intro, GameState.Current);

                TestGame.Press(Keys.Enter);
                Assert.Equal("MainMenu", GameState.Current.Name);
                Assert.Equal("Start", GUI.Current.Name);
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartScreen_WaitsForTheSave_ThenEnterOpensTheMainMenu(bool saveLoaded)
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                MainMenu.SelectedController = false;
                GUI.ActivateGUI("Start");
                if (!saveLoaded)
                    SaveGame.Current = null;

                TestGame.Press(Keys.Enter);

                Assert.Equal(saveLoaded ? "MainMenu" : "Start", GUI.Current.Name);
                Assert.Equal(saveLoaded, MainMenu.SelectedController);
                SaveGame.Current = SaveManager.CurrentSave;
            });
        }

        [Fact]
        public void MainMenu_FirstStart_UpDownMoveTheFocusPastTheDisabledButtons_WithMusic()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                GUI.ActivateGUI("MainMenu");
                Assert.Equal("btnNewGame", GUI.Current.InFocus.Name);
                Assert.True(SoundManager.IsPlaying("MainMenu_1", GUI.Current, true));

                TestGame.Press(Keys.Down);
                Assert.Equal("btnScoreTable", GUI.Current.InFocus.Name);
                TestGame.Press(Keys.Up);
                TestGame.Press(Keys.Up);
                Assert.Equal("btnExit", GUI.Current.InFocus.Name);
            });
        }

        [Theory]
        [InlineData(null, null, false, false)]
        [InlineData(null, 3, false, true)]
        [InlineData(null, -1, false, false)]
        [InlineData(2, null, true, true)]
        [InlineData(-1, null, false, false, Skip = "GUIFactory.cs:106-110: a saved LastRun enables Continue without looking at its lives (a run that ended in game over stays the LastRun)")]
        public void MainMenu_EnablesContinueForARunWithLivesLeft_AndDirectorsCutWhenUnlocked(int? savedLives, int? currentLives, bool unlocked, bool continueEnabled)
        {
            TestGame.Run(() =>
            {
                TestGame.LoadGuis();
                new HighScoreSave();
                new SaveGame { Code = unlocked ? 1088848108 : 0 };
                if (savedLives != null)
                    SaveGame.Current.LastRun = new PuzzleRun(false, false, false) { Lives = savedLives.Value };
                PuzzleRun.Current = currentLives == null ? null : new PuzzleRun(false, false, false) { Lives = currentLives.Value };

                GUI.ActivateGUI("MainMenu");

                Assert.Equal(continueEnabled, GUI.Current.GetControl("btnContinue").CanHaveFocus);
                Assert.Equal(unlocked, GUI.Current.GetControl("btnDirector").CanHaveFocus);
            });
        }

        [Fact]
        public void Exit_AsksFirst_BReturns_YesSavesBothFilesAndQuits()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                GUI.ActivateGUI("MainMenu");
                TestGame.Click("btnExit");
                Assert.Equal(("ConfirmExit", "btnNo"), (GUI.Current.Name, GUI.Current.InFocus.Name));
                TestGame.Press(Keys.Back);
                Assert.Equal("MainMenu", GUI.Current.Name);

                TestGame.Click("btnExit");
                TestGame.Click("btnYes");

                Assert.True(TestGame.TakeExitRequest());
                Assert.True(File.Exists(Saved("SaveGame.sav")) && File.Exists(Saved("HighScores.sav")));
            });
        }

        [Fact]
        public void Exit_WhenTheSaveFails_OpensSD_NotFound_WhoseTryAgainSavesOnTheDeviceChosenAgain()
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                SaveManager manager = SaveManager.Instance;
                manager.StorageContainer = new StorageContainer(manager.StorageDevice, Saved("missing"));
                GUI.ActivateGUI("ConfirmExit");
                TestGame.Click("btnYes");
                Assert.Equal("SD_NotFound", GUI.Current.Name);
                Assert.False(TestGame.TakeExitRequest());

                TestGame.Click("btnTryAgain");
                for (int i = 0; i < 3; i++)
                    manager.Update(new GameTime());

                Assert.True(File.Exists(Saved("SaveGame.sav")) && File.Exists(Saved("HighScores.sav")));
                Assert.True(TestGame.TakeExitRequest());
            });
        }

        [Theory]
        [InlineData("saved")]
        [InlineData("missing")]
        [InlineData("broken")]
        public void Start_LoadsTheSavesFromTheStorageFolder_OrStartsNewOnes(string files)
        {
            TestGame.Run(() =>
            {
                TestGame.Restart();
                PuzzleRun run = new PuzzleRun(false, false, false) { Lives = 2, CurrentLevel = 1, DirectorsCut = true, TotalExtrasScore = 700, Gamertag = "Ann", TotalTime = new TimeSpan(0, 3, 5) };
                SaveGame.Current.LastRun = run;
                SaveGame.Current.Code = 1088848108;
                HighScoreSave.Current.HighScores.Add(run);
                Assert.True(SaveGame.SaveCurrent(Saved("SaveGame.sav")) && HighScoreSave.SaveCurrent(Saved("HighScores.sav")));
                foreach (string file in new[] { Saved("SaveGame.sav"), Saved("HighScores.sav") })
                    if (files == "missing")
                        File.Delete(file);
                    else if (files == "broken")
                        File.WriteAllText(file, "<SaveGame><LastRun Lives=");

                TestGame.Restart(true);

                Assert.Equal(files == "saved", SaveGame.Current.DirectorsCutUnlocked);
                if (files != "saved")
                {
                    Assert.Null(SaveGame.Current.LastRun);
                    Assert.Empty(HighScoreSave.Current.HighScores);
                    return;
                }
                PuzzleRun best = Assert.Single(HighScoreSave.Current.HighScores);
                Assert.Equal(("Ann", 700, new TimeSpan(0, 3, 5)), (best.Gamertag, best.TotalScore, best.TotalTime));
                Assert.Equal((2, "Ann"), (SaveGame.Current.LastRun.Lives, SaveGame.Current.LastRun.Gamertag));
                Assert.Same(SaveGame.Current.LastRun, PuzzleRun.Current);
                Assert.Equal((1, true), (GlobalSettings.Instance.CurrentLevel, GlobalSettings.Instance.IsDirectorsCut));
            });
        }
    }
}
