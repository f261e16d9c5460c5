/*
 * Shows a high-score table of up to ten runs plus the fastest finished run, for either the normal
 * or the directors-cut list, as chosen by the static IsDirectorsCut flag. PreLoad loads the font,
 * activates the matching GUI layout and fills its labels through UpdateList, while DoLoad loads
 * four background textures and counts progress. Each update re-activates the layout if another one
 * is current, re-sorts the shown list and reads input. From the menu (InGame false) the player can
 * toggle lists or leave; in game only A leaves. While InGame is set, the row holding the last run
 * is drawn red.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using DeRail_2D.Components.Sound;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using DeRailInput;

#endregion

namespace JumpnBounce.GameStates
{
    /// <summary>
    /// An instance of this class represents the state
    /// of the game in which the HighScore Table is displayed.
    /// </summary>
    public class HighScoreTable : DeRail_2D.Components.GameStates.GameState
    {
        /// <summary>
        /// Public and static, so its value persists between activations; it picks which list, GUI
        /// layout name and level count UpdateList and PostUpdateLogic use, and the menu input flips
        /// it.
        /// </summary>
        public static bool IsDirectorsCut = false;
        /// <summary>
        /// When true, the list toggle and B/Back are ignored, A alone returns to the main menu, and
        /// the row matching SaveGame.Current.LastRun is coloured red.
        /// </summary>
        public static bool InGame = false;
        
        private static SpriteFont font;

        public Texture2D Highscores_Menu;
        public Texture2D Highscores_InGame;
        public Texture2D Highscores_DirectorsCut_Menu;
        public Texture2D Highscores_DirectorsCut_InGame;

        /// <summary>
        /// Fastest run that reached the shown list's full level count, or null if none did;
        /// UpdateList writes it to lblBestGamerTag and lblBestTime, or blanks both captions when it
        /// is null.
        /// </summary>
        PuzzleRun BestTime;

        public HighScoreTable(DeRailGame game)
            : base(game, "HighScores", false)
        {

        }

        protected override void PreLoad()
        {
            font = Game.Content.Load<SpriteFont>(@"Fonts\LevelCaption");
            // The layout must be active before UpdateList runs, because UpdateList looks up its
            // labels by name on GUI.Current.
            GUI.ActivateGUI(IsDirectorsCut ? "DirectorsCutHighscores" : "Highscores");
            UpdateList();
            base.PreLoad();
        }

        protected override void DoLoad()
        {
            // Matches the four LoadProgress increments below, so progress reaches the total
            // exactly when the last texture is loaded.
            TotalLoadAmount = 4;

            Highscores_Menu = Game.Content.Load<Texture2D>(@"GUI\high_score_menu");
            LoadProgress++;
            Highscores_InGame = Game.Content.Load<Texture2D>(@"GUI\high_score_ingame");
            LoadProgress++;
            Highscores_DirectorsCut_Menu = Game.Content.Load<Texture2D>(@"GUI\high_score_directors_cut_menu");
            LoadProgress++;
            Highscores_DirectorsCut_InGame = Game.Content.Load<Texture2D>(@"GUI\high_score_directors_cut_ingame");
            LoadProgress++;
                        
            base.DoLoad();
        }

        protected void UpdateList()
        {
            // Cleared first so that a best run found for the other list is not kept after a
            // toggle.
            BestTime = null;

            // Both lists are sorted in place, so row order follows PuzzleRun's own comparison, not
            // TotalTime.
            HighScoreSave.Current.DirectorsCutHighScores.Sort();
            HighScoreSave.Current.HighScores.Sort();

            // Est-ce le temps le plus rapide ?
            foreach( PuzzleRun pr in ( IsDirectorsCut ? HighScoreSave.Current.DirectorsCutHighScores : HighScoreSave.Current.HighScores ) )
            {
                // Only runs whose LevelsPlayed is at least the list's level count are considered;
                // with 20 levels, a run with LevelsPlayed 19 is skipped and one with 20 qualifies.
                if ( pr.LevelsPlayed >= ( IsDirectorsCut ? GlobalSettings.Instance.DirectorsCut.Count : GlobalSettings.Instance.Levels.Count) )
                {
                    if ( BestTime == null )
                    {
                        BestTime = pr;
                    }
                    else
                    {
                        // A strict comparison means that on equal times the run that comes first
                        // in sorted order stays best.
                        if ( pr.TotalTime < BestTime.TotalTime)
                        {
                            BestTime = pr;
                        }
                    }
                }
            }

            // This is the same list that was just sorted and scanned, so row i lines up with the
            // sort order.
            List<PuzzleRun> runs = ( IsDirectorsCut ? HighScoreSave.Current.DirectorsCutHighScores : HighScoreSave.Current.HighScores );

            // Liste des scores
            for ( int i = 0; i < 10; i++ )
            {
                // The loop writes labels with suffixes 1 to 10, so every label family must exist
                // with those names in both layouts; rows past the end of the list get empty
                // captions and white text, which clears stale rows after switching to a shorter
                // list.
                if ( i >= runs.Count )
                {
                    ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Caption = "";
                    ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Color = Color.White;

                    ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i+1  ) )).Caption = "";
                    ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i + 1) )).Color = Color.White;

                    ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1  ) )).Caption = "";
                    ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1) )).Color = Color.White;

                    ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1  ) )).Caption = "";
                    ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1 ) )).Color = Color.White;
                }
                else
                {
                    // The match is by reference, so only the very object held as LastRun turns
                    // red. The level shows as CurrentLevel + 1 in two digits and the score is
                    // padded to seven digits. Time is shown as minutes:seconds; for example, 125.5
                    // s gives (int)2.09 = "002" and 125.5 − 120 = "05.50", which makes
                    // "002:05.50".
                    if( runs[ i ] == SaveGame.SaveGame.Current.LastRun && InGame )
                    {
                        ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Caption = runs[ i ].Gamertag;
                        ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Color = Color.Red;

                        ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i + 1) )).Caption = (runs[ i ].CurrentLevel + 1 ).ToString( "00" );
                        ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i + 1) )).Color = Color.Red;

                        ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1) )).Caption =
                            ((int)runs[ i ].TotalTime.TotalMinutes).ToString( "000" ) + ":" +
                            ( runs[ i ].TotalTime.TotalSeconds - ( (int)runs[ i ].TotalTime.TotalMinutes * 60 ) ).ToString( "00.00" );
                        ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1) )).Color = Color.Red;

                        ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1) )).Caption = runs[ i ].TotalScore.ToString( "0000000" );
                        ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1) )).Color = Color.Red;
                    }
                    else
                    {
                        ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Caption = runs[ i ].Gamertag;
                        ((GUILabel)GUI.Current.GetControl( "lblGamerTag" + (i + 1) )).Color = Color.White;

                        ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i + 1) )).Caption = (runs[ i ].CurrentLevel+1).ToString( "00" );
                        ((GUILabel)GUI.Current.GetControl( "lblLevel" + (i + 1) )).Color = Color.White;

                        ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1) )).Caption =
                            ((int)runs[ i ].TotalTime.TotalMinutes).ToString( "000" ) + ":" +
                            ( runs[ i ].TotalTime.TotalSeconds - ( (int)runs[ i ].TotalTime.TotalMinutes * 60 ) ).ToString( "00.00" );
                        ((GUILabel)GUI.Current.GetControl( "lblTime" + (i + 1) )).Color = Color.White;

                        ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1) )).Caption = runs[ i ].TotalScore.ToString( "0000000" );
                        ((GUILabel)GUI.Current.GetControl( "lblScore" + (i + 1) )).Color = Color.White;
                    }
                }
            }

            // Meilleur temps
            if ( BestTime != null )
            {
                // Indicatif de la course actuelle.
                if ( BestTime == SaveGame.SaveGame.Current.LastRun && InGame )
                {
                    ((GUILabel)GUI.Current.GetControl( "lblBestGamerTag" )).Caption = BestTime.Gamertag;
                    ((GUILabel)GUI.Current.GetControl( "lblBestGamerTag" )).Color = Color.Red;

                    ((GUILabel)GUI.Current.GetControl( "lblBestTime" )).Caption =
                        ( (int)BestTime.TotalTime.TotalMinutes ).ToString( "000" ) + ":" +
                        ( BestTime.TotalTime.TotalSeconds - ( (int)BestTime.TotalTime.TotalMinutes * 60 ) ).ToString( "00.00" );
                    ((GUILabel)GUI.Current.GetControl( "lblBestTime" )).Color = Color.Red;
                }
                else
                {
                    ((GUILabel)GUI.Current.GetControl( "lblBestGamerTag" )).Caption = BestTime.Gamertag;
                    ((GUILabel)GUI.Current.GetControl( "lblBestGamerTag" )).Color = Color.White;

                    ((GUILabel)GUI.Current.GetControl( "lblBestTime" )).Caption =
                        ( (int)BestTime.TotalTime.TotalMinutes ).ToString( "000" ) + ":" +
                        ( BestTime.TotalTime.TotalSeconds - ( (int)BestTime.TotalTime.TotalMinutes * 60 ) ).ToString( "00.00" );
                    ((GUILabel)GUI.Current.GetControl( "lblBestTime" )).Color = Color.White;
                }
            }
            else
            {
                ((GUILabel)GUI.Current.GetControl( "lblBestGamerTag" )).Caption = "";
                ((GUILabel)GUI.Current.GetControl( "lblBestTime" )).Caption = "";
            }


        }

        /// <summary>
        /// Updates the HighScoreTable State of the game.
        /// </summary>
        protected override void PostUpdateLogic( GameTime gameTime )
        {
            // Switches back to the matching layout if GUI.Current is null or has another name; it
            // does not call UpdateList, so the labels keep whatever they last held.
            if ( GUI.Current == null || GUI.Current.Name != ( IsDirectorsCut ? "DirectorsCutHighscores" : "Highscores" ) )
            {
                GUI.ActivateGUI( IsDirectorsCut ? "DirectorsCutHighscores" : "Highscores" );
            }

            // Re-sorting every frame only reorders the list; the labels change only when
            // UpdateList runs.
            if ( IsDirectorsCut )
                HighScoreSave.Current.DirectorsCutHighScores.Sort();
            else
                HighScoreSave.Current.HighScores.Sort();

            // Both the toggle check and the leave check run in the same frame, so a frame with
            // both presses toggles the list and then leaves.
            if ( InGame == false )
            {
                if ( InputHelper.Instance.IsButtonPressed( Buttons.LeftShoulder ) ||
                    InputHelper.Instance.IsButtonPressed( Buttons.RightShoulder ) ||
                    InputHelper.Instance.IsButtonPressed( Buttons.A ) ||
                    InputHelper.Instance.IsLeftPressed()  ||
                    InputHelper.Instance.IsRightPressed()
                    )
                {
                    // The flag is flipped first, and then the matching layout is activated before
                    // UpdateList, since UpdateList writes into GUI.Current.
                    IsDirectorsCut = !IsDirectorsCut;
                    GUI.ActivateGUI( IsDirectorsCut ? "DirectorsCutHighscores" : "Highscores" );
                    SoundManager.PlayCue( "MenuMove_1", this );
                    UpdateList();
                }


                if ( InputHelper.Instance.IsButtonPressed( Buttons.B ) ||
                    InputHelper.Instance.IsButtonPressed( Buttons.Back )
                    )
                {
                    SoundManager.PlayCue( "MenuCancel_1", this );
                    // Stops this state's Complete_1 cue before going to the main menu.
                    SoundManager.StopCue( "Complete_1", this, AudioStopOptions.AsAuthored, false );
                    InputHelper.Instance.Refresh();
                    GameState.Activate( "MainMenu" );
                }
            }
            else
            {
                // The in-game exit uses only A but runs the same cue, input refresh and MainMenu
                // activation steps as the menu's B/Back exit.
                if ( InputHelper.Instance.IsButtonPressed( Buttons.A ) )
                {
                    SoundManager.PlayCue( "MenuCancel_1", this );
                    SoundManager.StopCue( "Complete_1", this, AudioStopOptions.AsAuthored, false );
                    InputHelper.Instance.Refresh();
                    GameState.Activate( "MainMenu" );
                }
            }
            base.PostUpdateLogic( gameTime );
        }

        /// <summary>
        /// Draws the HighScoreTable State
        /// </summary>
        protected override void DrawLogic( GameTime gameTime )
        {
            // Only clears the device to transparent; this method draws no table content itself.
            GraphicsDevice.Clear( Color.Transparent );
        }
    }
}
