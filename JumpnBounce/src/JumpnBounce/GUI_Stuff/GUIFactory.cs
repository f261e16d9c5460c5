/*
 * Loads the game's fonts, registers named callbacks with the GUI framework and then loads the GUI
 * library. It also supplies those callbacks, which drive the main menu, pause and help screens,
 * the exit confirmations, the HUD labels, the level-complete screen and highscore name entry. The
 * callbacks share global state: PuzzleRun.Current, GlobalSettings.Instance, the save data and the
 * registries of game states and GUIs, which they switch between by name. The HUD callbacks cache
 * the last value they showed in static fields, so a label's caption is only rebuilt when that
 * value changes. Highscore name entry is asynchronous: the prompt is queued on GuideActions, and
 * its completion callback queues it again until it gets a usable name.
 */
using System;
using DeRail_2D;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using Microsoft.Xna.Framework.GamerServices;
using JumpnBounce.Statics;
using JumpnBounce.SaveGame;
using Microsoft.Xna.Framework.Audio;
using JumpnBounce.GameStates;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components;
using DeRailInput;
using Content = DeRail_2D.Components.Content;

namespace JumpnBounce.GUI_Stuff
{
    /// <summary>
    /// Static holder for GUI setup and callbacks. It keeps no instance state; its only state is the
    /// cached HUD values further down.
    /// </summary>
    public class GUIFactory
    {
        /// <summary>
        /// Must run before any GUI is used. Fonts and callbacks are registered first and
        /// Serializer.LoadGUILibrary is called last. Callbacks taking a GUIControl are registered
        /// with Add, and the per-GUI activation callbacks taking a GUI are registered with GUIAdd.
        /// </summary>
        public static void SetupGUIs()
        {
            // The font stored under the key "Arial" is the LevelCaption asset, not a separate
            // Arial asset.
            SpriteFont defaultFont = DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//LevelCaption");
            Content.FontProvider.Add("Arial", defaultFont);

            
            // Each Pixels_N asset is registered under its own asset name, so lookups such as
            // Get("Pixels_22") find the font with that name.
            Content.FontProvider.Add("Pixels_14", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_14"));
            Content.FontProvider.Add("Pixels_18", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_18"));
            Content.FontProvider.Add("Pixels_20", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_20"));
            Content.FontProvider.Add("Pixels_22", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_22"));
            Content.FontProvider.Add("Pixels_25", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_25"));
            Content.FontProvider.Add("Pixels_26", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_26"));
            Content.FontProvider.Add("Pixels_28", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_28"));
            Content.FontProvider.Add("Pixels_30", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_30"));
            Content.FontProvider.Add("Pixels_34", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Pixels_34"));

            GUIDelegateManager.Add("Main_ContinueGame", Main_ContinueGame);
            GUIDelegateManager.Add("Main_NewGame", Main_NewGame);
            GUIDelegateManager.Add("Main_DirectorsCut", Main_DirectorsCut);
            GUIDelegateManager.Add("Main_ScoreTable", Main_ScoreTable);
            GUIDelegateManager.Add("Main_Exit", Main_Exit);
            GUIDelegateManager.GUIAdd("Main_Activate", Main_Activate);

            GUIDelegateManager.Add("Pause_Help", Pause_Help);

            GUIDelegateManager.Add("Help_BackUpdate", Help_BackUpdate);
            GUIDelegateManager.Add("Help_Back", Help_Back);

            GUIDelegateManager.Add("Pause_Continue", Pause_Continue);
            GUIDelegateManager.Add("Pause_ContinueUpdate", Pause_ContinueUpdate);
            GUIDelegateManager.Add("Pause_Exit", Pause_Exit);
            GUIDelegateManager.GUIAdd("Pause_Activate", Pause_Activate);

            GUIDelegateManager.Add("Pause_ConfirmExit_Yes", Pause_ConfirmExit_Yes);
            GUIDelegateManager.Add("Pause_ConfirmExit_No", Pause_ConfirmExit_No);
            GUIDelegateManager.Add("Pause_ConfirmExit_NoUpdate", Pause_ConfirmExit_NoUpdate);

            GUIDelegateManager.Add("ConfirmExit_Yes", ConfirmExit_Yes);
            GUIDelegateManager.Add("ConfirmExit_No", ConfirmExit_No);
            GUIDelegateManager.Add("ConfirmExit_NoUpdate", ConfirmExit_NoUpdate);
            GUIDelegateManager.Add("ConfirmExit_BuyGame", ConfirmExit_BuyGame);
            GUIDelegateManager.GUIAdd("ConfirmExit_Activate", ConfirmExit_Activate);

            GUIDelegateManager.Add("Continue_Yes", Continue_Yes);
            GUIDelegateManager.Add("Continue_No", Continue_No);
            GUIDelegateManager.GUIAdd("Continue_Activate", Continue_Activate);

            GUIDelegateManager.Add("BuyGameButtonLogic", BuyGameButtonLogic);
            GUIDelegateManager.Add("BuyGameButtonLogic_Focus", BuyGameButtonLogic_Focus);

            GUIDelegateManager.Add("HUD_LevelLabel", HUD_LevelLabel);
            GUIDelegateManager.Add("HUD_LivesLabel", HUD_LivesLabel);
            GUIDelegateManager.Add("HUD_TimeLabel", HUD_TimeLabel);
            GUIDelegateManager.Add("HUD_ScoreLabel", HUD_ScoreLabel);
            GUIDelegateManager.Add("HUD_HighscoreLabel", HUD_HighscoreLabel);

            GUIDelegateManager.Add("SD_NotFound_TryAgain", SD_NotFound_TryAgain);
            GUIDelegateManager.Add("SD_NotFound_Yes", SD_NotFound_Yes);
            GUIDelegateManager.GUIAdd("SD_NotFound_Activate", SD_NotFound_Activate);
            GUIDelegateManager.Add("SD_NotFound_Back", SD_NotFound_Back);

            GUIDelegateManager.Add("LevelComplete_Next", LevelComplete_Next);
            GUIDelegateManager.GUIAdd("LevelComplete_Activate", LevelComplete_Activate);

            // Registers the serializer's default types and the extra ControllerSelectGUI type
            // before the library is loaded.
            Serializer.SetupDefaultTypes();
            Serializer.AddSupportedTypes(typeof(ControllerSelectGUI));
            Serializer.LoadGUILibrary();
        }
        #region GUI_LOGIC
        /// <summary>
        /// Makes Continue focusable and gives it focus when a saved last run exists, or when a
        /// current run exists with Lives of zero or more. Otherwise Continue cannot take focus and
        /// New Game is focused; for example, a current run with Lives at -1 counts as finished. The
        /// Director's Cut button can take focus only once that mode is unlocked in the save.
        /// </summary>
        protected static void Main_Activate(GUI gui)
        {
            if (SaveGame.SaveGame.Current.LastRun == null)
            {
                if (PuzzleRun.Current == null || PuzzleRun.Current.Lives < 0)
                {
                    gui.GetControl("btnContinue").CanHaveFocus = false;
                    gui.SetFocus("btnNewGame");
                }
                else
                {
                    gui.GetControl("btnContinue").CanHaveFocus = true;
                    gui.SetFocus("btnContinue");
                }
            }
            else
            {
                gui.GetControl("btnContinue").CanHaveFocus = true;
                gui.SetFocus("btnContinue");
            }

            if (SaveGame.SaveGame.Current.DirectorsCutUnlocked)
            {
                gui.GetControl("btnDirector").CanHaveFocus = true;
            }
            else
            {
                gui.GetControl("btnDirector").CanHaveFocus = false;
            }
            // Starts the menu music only if it isn't already playing, so returning to the main
            // menu doesn't restart it.
            SoundManager.PlayIfNotPlaying("MainMenu_1", gui, true,true );
        }
        /// <summary>
        /// Resumes play at GlobalSettings.Instance.CurrentLevelName. It dereferences
        /// PuzzleRun.Current without a null check.
        /// </summary>
        protected static void Main_ContinueGame(GUIControl control)
        {
            SoundManager.StopCue("MainMenu_1",null);
            SoundManager.PlayCue("NewGame_1", control);
            GUI.DeactivateCurrent();
            // Lives below zero means the run has ended, so a new PuzzleRun is constructed before
            // the level is loaded.
            if (PuzzleRun.Current.Lives < 0)
            {
                new PuzzleRun(true, false, false);
            }
            // Any existing state under the level's name is deleted first, so the level is rebuilt
            // fresh instead of a stale state being reactivated. The new PuzzleState is then
            // activated by that same name.
            if (GameState.GameStateExists(GlobalSettings.Instance.CurrentLevelName))
            {
                GameState.DeleteState(GlobalSettings.Instance.CurrentLevelName);
            }

            new PuzzleState(DeRailGame.Instance, GlobalSettings.Instance.CurrentLevelName, false);
            GameState.Activate(GlobalSettings.Instance.CurrentLevelName);
        }
        /// <summary>
        /// Clears the current run and turns Director's Cut off before constructing the new
        /// PuzzleRun. The level name is read only after that, so it reflects whatever the new run
        /// leaves in GlobalSettings.
        /// </summary>
        protected static void Main_NewGame(GUIControl control)
        {
            SoundManager.StopCue("MainMenu_1",null);
            SoundManager.PlayCue("NewGame_1", control);
            GUI.DeactivateCurrent();
            PuzzleRun.Current = null;
            GlobalSettings.Instance.IsDirectorsCut = false;
            new PuzzleRun(true, false, true);
            if (GameState.GameStateExists(GlobalSettings.Instance.CurrentLevelName))
            {
                GameState.DeleteState(GlobalSettings.Instance.CurrentLevelName);
            }
            new PuzzleState(DeRailGame.Instance, GlobalSettings.Instance.CurrentLevelName, false);
            GameState.Activate(GlobalSettings.Instance.CurrentLevelName);
        }
        /// <summary>
        /// CurrentLevel is set to 0 before CurrentLevelName is read, so the state built and
        /// activated here is for level 0. No PuzzleRun is constructed in this path, and
        /// PuzzleRun.Current stays null.
        /// </summary>
        protected static void Main_DirectorsCut(GUIControl control)
        {
            SoundManager.StopCue("MainMenu_1",null);
            SoundManager.PlayCue("NewGame_1", control);
            GUI.DeactivateCurrent();
            PuzzleRun.Current = null;
            GlobalSettings.Instance.IsDirectorsCut = true;
            GlobalSettings.Instance.CurrentLevel = 0;
            if (GameState.GameStateExists(GlobalSettings.Instance.CurrentLevelName))
            {
                GameState.DeleteState(GlobalSettings.Instance.CurrentLevelName);
            }

            new PuzzleState(DeRailGame.Instance, GlobalSettings.Instance.CurrentLevelName, false);
            GameState.Activate(GlobalSettings.Instance.CurrentLevelName);
        }
        /// <summary>
        /// Builds the highscore state only on first use and reuses it afterwards. Both flags are
        /// false here, so the table is opened from the menu for normal mode.
        /// </summary>
        protected static void Main_ScoreTable(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control);
            if (!GameState.GameStateExists("HighScores"))
            {
                new HighScoreTable(DeRailGame.Instance);
            }
            HighScoreTable.IsDirectorsCut = false;
            HighScoreTable.InGame = false;
            GameState.Activate("HighScores");
            GUI.DeactivateCurrent();
        }
        /// <summary>
        /// Shows the ConfirmExit GUI when one is defined. If none is defined, the game exits at
        /// once.
        /// </summary>
        protected static void Main_Exit(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control);
            GUI.DeactivateCurrent();
            if (GUI.GUIExists("ConfirmExit"))
            {
                GUI.ActivateGUI("ConfirmExit");
            }
            else
            {
                DeRailGame.Instance.Exit();
            }
        }

        /// <summary>
        /// Help_Back and Help_BackUpdate both return to the pause menu. The update variant polls
        /// the B button each time it is called, so B works as a back key without a button click.
        /// </summary>
        protected static void Help_Back(GUIControl control)
        {
            SoundManager.PlayCue("MenuCancel_1",control, false);
            GUI.ActivateGUI("PauseMenu");
        }
        protected static void Help_BackUpdate(GUIControl control)
        {
            if (DeRailInput.InputHelper.Instance.IsButtonPressed(Buttons.B))
            {
                SoundManager.PlayCue("MenuCancel_1",control, false);
                GUI.ActivateGUI("PauseMenu");
            }
        }

        protected static void Pause_Activate(GUI gui)
        {
            gui.SetFocus("btnContinue");
        }
        /// <summary>
        /// Start resumes from the pause menu through the same path as choosing Continue.
        /// </summary>
        protected static void Pause_ContinueUpdate(GUIControl control)
        {
            if (DeRailInput.InputHelper.Instance.IsButtonPressed(Buttons.Start))
            {
                Pause_Continue(control);
            }
        }
        protected static void Pause_Help(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control, false);
            GUI.ActivateGUI("Help");
        }
        /// <summary>
        /// Unpauses the game, then resumes the level's music cue owned by the current game state. A
        /// null or empty MusicCue means the level has no music to resume. It finally swaps the
        /// pause menu for the HUD.
        /// </summary>
        protected static void Pause_Continue(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control, false);
            DeRailGame.Instance.Paused = false;
            if (!string.IsNullOrEmpty(LevelSettings.MusicCue))
            {
                SoundManager.ResumeCue(LevelSettings.MusicCue, GameState.Current, GameState.Current);
            }
            GUI.ActivateGUI("HUD");
        }
        protected static void Pause_Exit(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control, false);
            GUI.ActivateGUI("Pause_ConfirmExit");
        }

        /// <summary>
        /// Focus starts on No, so a single confirm press on this dialog does not take the exit
        /// path.
        /// </summary>
        protected static void ConfirmExit_Activate(GUI gui)
        {
            gui.SetFocus("btnNo");
        }
        /// <summary>
        /// Plays the quit cue and saves through the game's SaveManager, reached by casting the game
        /// instance to JumpnBounce.
        /// </summary>
        protected static void ConfirmExit_Yes(GUIControl control)
        {
            SoundManager.PlayCue("QuitGame_1",control);
            ((JumpnBounce)DeRailGame.Instance).SaveManager.Save();
        }
        protected static void ConfirmExit_No(GUIControl control)
        {
            SoundManager.PlayCue("MenuCancel_1",control, false);
            GUI.ActivateGUI("MainMenu");
        }
        /// <summary>
        /// B acts the same as choosing No.
        /// </summary>
        protected static void ConfirmExit_NoUpdate(GUIControl control)
        {
            if (DeRailInput.InputHelper.Instance.IsButtonPressed(Buttons.B))
            {
                ConfirmExit_No(control);
            }
        }
        /// <summary>
        /// Opens the marketplace only when at least one gamer is signed in, the gamer at the
        /// controlling player index is present, the game is in trial mode, and that gamer may
        /// purchase content. The Guide call is queued on GuideActions instead of being made here.
        /// </summary>
        protected static void ConfirmExit_BuyGame(GUIControl control)
        {
            if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex]!= null)
            {
                if (Guide.IsTrialMode && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex].Privileges.AllowPurchaseContent)
                {
                    DeRailGame.Instance.GuideActions.Enqueue(() =>
                    {
                        Guide.ShowMarketplace(InputHelper.Instance.PlayerIndex);
                    });
                }
            }
        }

        /// <summary>
        /// Stops the level's music and returns to the main menu state. The level's own game state
        /// is left in place; the menu's New Game and Continue delete it before rebuilding.
        /// </summary>
        protected static void Pause_ConfirmExit_Yes(GUIControl control)
        {
            SoundManager.StopCue(LevelSettings.MusicCue, control);
            SoundManager.PlayCue("QuitGame_1",control);
            GameState.Activate("MainMenu");
        }
        protected static void Pause_ConfirmExit_No(GUIControl control)
        {
            SoundManager.PlayCue("MenuCancel_1",control, false);
            GUI.ActivateGUI("PauseMenu");
        }
        /// <summary>
        /// B acts the same as choosing No, which returns to the pause menu.
        /// </summary>
        protected static void Pause_ConfirmExit_NoUpdate(GUIControl control)
        {
            if (DeRailInput.InputHelper.Instance.IsButtonPressed(Buttons.B))
            {
                Pause_ConfirmExit_No(control);
            }
        }

        /// <summary>
        /// If the ended run earned a highscore, this GUI is deactivated at once and the name-entry
        /// flow starts. Focus is still set on btnYes in either case.
        /// </summary>
        protected static void Continue_Activate(GUI gui)
        {
            if (PuzzleRun.Current.IsHighScore)
            {
                GUI.DeactivateCurrent();
                StartHighscoreTable(gui);
            }
            gui.SetFocus("btnYes");
        }
        /// <summary>
        /// Constructs a new PuzzleRun, then reuses the main menu's continue path, which applies its
        /// own Lives &lt; 0 check against PuzzleRun.Current.
        /// </summary>
        protected static void Continue_Yes(GUIControl control)
        {
            new PuzzleRun(true, false, false);
            Main_ContinueGame(control);
        }
        /// <summary>
        /// Declining to continue constructs a new run and opens the highscore table in in-game
        /// mode, using the current Director's Cut flag.
        /// </summary>
        protected static void Continue_No(GUIControl control)
        {
            new PuzzleRun(true, false, false);
            GUI.DeactivateCurrent();
            if (!GameState.GameStateExists("HighScores"))
            {
                new HighScoreTable(DeRailGame.Instance);
            }
            HighScoreTable.IsDirectorsCut = GlobalSettings.Instance.IsDirectorsCut;
            HighScoreTable.InGame = true;
            GameState.Activate("HighScores");
        }

        /// <summary>
        /// Shows the control under the same four conditions as ConfirmExit_BuyGame and hides it in
        /// every other case, including when no gamer is signed in. BuyGameButtonLogic_Focus below
        /// applies the identical rule.
        /// </summary>
        protected static void BuyGameButtonLogic(GUIControl control)
        {
            if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex] != null)
            {
                if (Guide.IsTrialMode && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex].Privileges.AllowPurchaseContent)
                {
                    control.Visible = true;
                }
                else
                {
                    control.Visible = false;
                }
            }
            else
            {
                control.Visible = false;
            }
        }
        protected static void BuyGameButtonLogic_Focus(GUIControl control)
        {
            if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex] != null)
            {
                if (Guide.IsTrialMode && Gamer.SignedInGamers[InputHelper.Instance.PlayerIndex].Privileges.AllowPurchaseContent)
                {
                    control.Visible = true;
                }
                else
                {
                    control.Visible = false;
                }
            }
            else
            {
                control.Visible = false;
            }
        }

        /// <summary>
        /// Holds the last level shown. The -1 start never equals a valid level index, so the first
        /// call always writes the caption.
        /// </summary>
        private static int HUD_Level = -1;
        /// <summary>
        /// The caption is one-based, so CurrentLevel 0 shows "1". Controls that are not GUILabel
        /// are ignored.
        /// </summary>
        protected static void HUD_LevelLabel(GUIControl control)
        {
            if (GlobalSettings.Instance.CurrentLevel != HUD_Level && control is GUILabel)
            {
                GUILabel label = (GUILabel)control;
                HUD_Level = GlobalSettings.Instance.CurrentLevel;
                label.Caption = (GlobalSettings.Instance.CurrentLevel + 1).ToString();
            }
        }
        /// <summary>
        /// Holds the last lives total shown, starting at -1.
        /// </summary>
        private static int HUD_Lives = -1;
        protected static void HUD_LivesLabel(GUIControl control)
        {
            // Shows base lives plus any extra life earned in the current level. A negative total
            // shows "X"; for example, Lives -1 with CurrentExtraLife 0 gives "X".
            int lives = PuzzleRun.Current.CurrentExtraLife + PuzzleRun.Current.Lives;
            if (lives != HUD_Lives && control is GUILabel)
            {
                GUILabel label = (GUILabel)control;
                HUD_Lives = lives;
                label.Caption = (lives >= 0) ? lives.ToString() : "X";
            }
        }
        /// <summary>
        /// Holds the last time shown, starting at zero. The caption is rebuilt only when
        /// CurrentTime differs from this value.
        /// </summary>
        private static TimeSpan HUD_Time = new TimeSpan(0);
        protected static void HUD_TimeLabel(GUIControl control)
        {
            if (PuzzleRun.Current.CurrentTime != HUD_Time && control is GUILabel)
            {
                GUILabel label = (GUILabel)control;
                HUD_Time = PuzzleRun.Current.CurrentTime;
                // Formats the time as two-digit minutes and seconds with two decimals. For
                // example, 83.456 s gives 1 whole minute and 23.456 s, shown as "01:23.46".
                string timeString = ((int)HUD_Time.TotalMinutes).ToString("00") + ":" + (HUD_Time.TotalSeconds - (int)HUD_Time.TotalMinutes * 60).ToString("00.00");
                // The "00.00" format uses the current culture's decimal separator, so a comma is
                // swapped for a dot to keep the display the same in every culture.
                label.Caption = timeString.Replace(",", ".");
            }
        }
        /// <summary>
        /// Holds the last score shown, starting at -1.
        /// </summary>
        private static int HUD_Score = -1;
        protected static void HUD_ScoreLabel(GUIControl control)
        {
            // The score shown is the banked total plus the current level's time and extras scores.
            // It is zero-padded to seven digits, so 12345 shows as "0012345".
            int score = PuzzleRun.Current.TotalScore + PuzzleRun.Current.CurrentTimeScore + PuzzleRun.Current.CurrentExtrasScore;
            if (score != HUD_Score && control is GUILabel)
            {
                GUILabel label = (GUILabel)control;
                HUD_Score = score;
                label.Caption = score.ToString("0000000");
            }
        }
        /// <summary>
        /// Holds the last highscore shown, starting at -1.
        /// </summary>
        private static int HUD_HighScore = -1;
        protected static void HUD_HighscoreLabel(GUIControl control)
        {
            // An empty highscore list shows 0.
            int highScore = 0;
            if (HighScoreSave.Current.HighScores.Count > 0)
            {
                // Sorts the saved list in place on every call. The entry at index 0 after sorting
                // is taken as the best, so the result depends on the entries' own ordering.
                HighScoreSave.Current.HighScores.Sort();
                highScore = HighScoreSave.Current.HighScores[0].TotalScore;
            }
            if (highScore != HUD_HighScore && control is GUILabel)
            {
                GUILabel label = (GUILabel)control;
                HUD_HighScore = highScore;
                label.Caption = highScore.ToString("0000000");
            }
        }

        /// <summary>
        /// Fills the level-complete screen. It reads PreviousLevelName because, by the time this
        /// screen appears, that holds the level just finished. The total score is the same
        /// three-part sum the HUD shows.
        /// </summary>
        protected static void LevelComplete_Activate(GUI gui)
        {
            ((GUILabel)gui.GetControl("lblLevel")).Caption = GlobalSettings.Instance.PreviousLevelName;
            ((GUILabel)gui.GetControl("lblTimeScore")).Caption = PuzzleRun.Current.CurrentTimeScore.ToString();
            ((GUILabel)gui.GetControl("lblTotalScore")).Caption = (PuzzleRun.Current.CurrentTimeScore + PuzzleRun.Current.CurrentExtrasScore + PuzzleRun.Current.TotalScore).ToString();

            // The total time is the banked time plus the current level's time. Minutes are padded
            // to three digits; for example, 3725.5 s gives 62 minutes and 5.5 s, shown as
            // "062:05.50". The comma is swapped for a dot as in the HUD.
            TimeSpan totalTime = PuzzleRun.Current.TotalTime + PuzzleRun.Current.CurrentTime;
            string timeString = ((int)totalTime.TotalMinutes).ToString("000") + ":" + (totalTime.TotalSeconds - (int)totalTime.TotalMinutes * 60).ToString("00.00");
            timeString = timeString.Replace(",", ".");
            ((GUILabel)gui.GetControl("lblTime")).Caption = timeString;
            ((GUILabel)gui.GetControl("lblLives")).Caption = (PuzzleRun.Current.Lives + PuzzleRun.Current.CurrentExtraLife).ToString();
        }
        /// <summary>
        /// Banks the current level's results first, then deletes any states for both the finished
        /// level and the next level, builds the next level fresh and activates it.
        /// </summary>
        protected static void LevelComplete_Next(GUIControl control)
        {
            PuzzleRun.Current.ApplyCurrent(true);
            if (GameState.GameStateExists(GlobalSettings.Instance.PreviousLevelName))
            {
                GameState.DeleteState(GlobalSettings.Instance.PreviousLevelName);
            }
            if (GameState.GameStateExists(GlobalSettings.Instance.CurrentLevelName))
            {
                GameState.DeleteState(GlobalSettings.Instance.CurrentLevelName);
            }
            new PuzzleState(DeRailGame.Instance, GlobalSettings.Instance.CurrentLevelName, false);
            GameState.Activate(GlobalSettings.Instance.CurrentLevelName);
            Console.WriteLine("Changed level to: " + GlobalSettings.Instance.CurrentLevelName);
            SoundManager.PlayCue("NewGame_1", control);
        }

        /// <summary>
        /// Plays the death cue when this GUI is shown.
        /// </summary>
        protected static void SD_NotFound_Activate(GUI gui)
        {
            SoundManager.PlayCue("Death_1",gui, false, false);
        }
        /// <summary>
        /// Resets the save data and writes it again through the game's SaveManager.
        /// </summary>
        protected static void SD_NotFound_TryAgain(GUIControl control)
        {
            SoundManager.PlayCue("MenuConfirm_1",control);
            ((JumpnBounce)DeRailGame.Instance).SaveManager.ResetAndSave();
        }
        protected static void SD_NotFound_Back(GUIControl control)
        {
            GUI.ActivateGUI("MainMenu");
        }
        /// <summary>
        /// Plays the quit cue and exits the game directly.
        /// </summary>
        protected static void SD_NotFound_Yes(GUIControl control)
        {
            SoundManager.PlayCue("QuitGame_1",control);
            DeRailGame.Instance.Exit();
        }
        #endregion
        #region Highscores


        /// <summary>
        /// Called when a run ends. A run that earned a highscore plays the completion cue and
        /// queues the name prompt; the table opens later from the prompt's completion callback.
        /// Otherwise a new PuzzleRun is constructed and the table opens at once in in-game mode.
        /// </summary>
        public static void StartHighscoreTable(object owner)
        {
            if (PuzzleRun.Current.IsHighScore)
            {
                SoundManager.PlayIfNotPlaying("Complete_1", owner,false,false,false);
                DeRailGame.Instance.GuideActions.Enqueue(HighScoreStartAsk);
            }
            else
            {
                new PuzzleRun(true, true, false);
                if (!GameState.GameStateExists("HighScores"))
                {
                    new HighScoreTable(DeRailGame.Instance);
                }
                HighScoreTable.IsDirectorsCut = GlobalSettings.Instance.IsDirectorsCut;
                HighScoreTable.InGame = true;
                GameState.Activate("HighScores");
            }
        }
        /// <summary>
        /// Starts asynchronous keyboard input for the controlling player with an empty default
        /// text. The result is handled in EnterHighScores_Finish.
        /// </summary>
        protected static void HighScoreStartAsk()
        {
            Guide.BeginShowKeyboardInput(InputHelper.Instance.PlayerIndex, "Enter Name", "Congratulations, you made it to the highscore table!", "", EnterHighScores_Finish, null);
        }
        /// <summary>
        /// Returns false at the first character the font cannot draw. An empty string returns true.
        /// </summary>
        public static bool StringIsValid(string s, SpriteFont font)
        {
            foreach (char c in s)
            {
                if (!font.Characters.Contains(c))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Keeps only the characters the font can draw, in their original order. For example, if
        /// the font lacks "é", "Zoé" becomes "Zo".
        /// </summary>
        public static string CleanString(string s, SpriteFont font)
        {
            string cleaned = "";
            foreach (char c in s)
            {
                if (font.Characters.Contains(c))
                {
                    cleaned += c;
                }
            }
            return cleaned;
        }
        /// <summary>
        /// Stores the entered text as the run's Gamertag. A null result queues the prompt again, so
        /// the name cannot be skipped.
        /// </summary>
        protected static void EnterHighScores_Finish(IAsyncResult result)
        {
            PuzzleRun.Current.Gamertag = Guide.EndShowKeyboardInput(result);
            if (result.IsCompleted)
            {
                if (PuzzleRun.Current.Gamertag == null)
                {
                    DeRailGame.Instance.GuideActions.Enqueue(HighScoreStartAsk);
                }
                else
                {
                    // Removes characters that the Pixels_22 font cannot draw. If nothing is left,
                    // the prompt is shown again.
                    PuzzleRun.Current.Gamertag = CleanString(PuzzleRun.Current.Gamertag, Content.FontProvider.Get("Pixels_22"));
                    if (string.IsNullOrEmpty(PuzzleRun.Current.Gamertag))
                    {
                        DeRailGame.Instance.GuideActions.Enqueue(HighScoreStartAsk);
                    }
                    else
                    {
                        // Names are capped at nine characters; for example, "ABCDEFGHIJK" becomes
                        // "ABCDEFGHI".
                        if (PuzzleRun.Current.Gamertag.Length > 9)
                        {
                            PuzzleRun.Current.Gamertag = PuzzleRun.Current.Gamertag.Substring(0, 9);
                        }
                        // The Gamertag is set before a new PuzzleRun is constructed and the
                        // highscore table is opened in in-game mode with the current Director's
                        // Cut flag.
                        new PuzzleRun(true, true, false);
                        if (!GameState.GameStateExists("HighScores"))
                        {
                            new HighScoreTable(DeRailGame.Instance);
                        }
                        HighScoreTable.IsDirectorsCut = GlobalSettings.Instance.IsDirectorsCut;
                        HighScoreTable.InGame = true;
                        GameState.Activate("HighScores");
                    }
                }
            }
        }
        #endregion
    }
}
