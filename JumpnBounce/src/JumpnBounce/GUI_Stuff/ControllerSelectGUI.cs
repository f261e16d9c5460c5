/*
 * Waits on the controller-select screen until some player presses Start or A on a gamepad or Enter
 * on the keyboard. It then marks the controller as chosen on MainMenu and switches to the
 * "MainMenu" GUI. Nothing happens while the system guide is open or before a save game is loaded.
 */
using System.Collections.Generic;
using DeRail_2D.Components.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JumpnBounce.GUI_Stuff;
using DeRailInput;
using JumpnBounce.SaveGame;
using DeRail_2D.Components.GameStates;
using JumpnBounce.GameStates;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace JumpnBounce.GUI_Stuff
{
    public class ControllerSelectGUI : GUI
    {
        /// <summary>
        /// Inputs that count as claiming the game; they are handed to
        /// InputHelper.SelectPlayerIndex.
        /// </summary>
        private List<Buttons> buttons = new List<Buttons>() { Buttons.Start, Buttons.A };
        private List<Keys> keys = new List<Keys>() { Keys.Enter };

        public override void Update(GameTime gameTime)
        {
            // Dont update, if any guide is visible !
            if (Guide.IsVisible)
                return;

            // Initialization is lazy, so it happens on the first Update that reaches this point.
            if (!Initialized)
                Initialize();

            // If we dont have a savegame, skip!
            if (SaveGame.SaveGame.Current == null)
                return;

            if (InputHelper.Instance.SelectPlayerIndex(buttons, keys))
            {
                MainMenu.SelectedController = true;
                GUI.ActivateGUI("MainMenu");
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
