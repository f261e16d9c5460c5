/*
 * Keeps two snapshots of all four gamepads and of the keyboard, this frame's and the previous
 * one's, and answers every query by comparing them: held means down now, pressed means down now
 * but not before. Update must run once per frame. It first shifts current into previous through
 * Refresh, then reads fresh states, and after a frame with the Guide showing it shifts again so
 * that nothing reads as a new press. Button queries look only at the pad chosen by PlayerIndex
 * plus the keyboard, whose keys are translated through KeyMap. SelectPlayerIndex scans all four
 * pads to choose that player.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace DeRailInput
{
    /// <summary>
    /// Reads the gamepads and the keyboard once a frame. The keyboard stands in for the
    /// selected player's gamepad (see KeyMap); "pressed" means newly pressed this frame.
    /// </summary>
    public class InputHelper : GameComponent
    {
        #region Properties
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed helper.
        /// </summary>
        public static InputHelper Instance { get; private set; }
        /// <summary>
        /// Indexes pads and previousPads; the enum's four values 0 to 3 are exactly the array
        /// slots.
        /// </summary>
        public PlayerIndex PlayerIndex { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Several keys may map to one button, as Enter and Space both give A, and a button counts
        /// as held from the keyboard when any of its keys is down. Thumbstick directions have no
        /// keys here, so they come from the pad alone.
        /// </summary>
        private static readonly Dictionary<Keys, Buttons> KeyMap = new Dictionary<Keys, Buttons>()
        {
            { Keys.Up, Buttons.DPadUp }, { Keys.Down, Buttons.DPadDown },
            { Keys.Left, Buttons.DPadLeft }, { Keys.Right, Buttons.DPadRight },
            { Keys.Enter, Buttons.A }, { Keys.Space, Buttons.A },
            { Keys.X, Buttons.B }, { Keys.Escape, Buttons.Start },
            { Keys.PageUp, Buttons.LeftShoulder }, { Keys.PageDown, Buttons.RightShoulder }
        };
        /// <summary>
        /// Indexed by player number 0 to 3 and filled in Update by casting each index to
        /// PlayerIndex.
        /// </summary>
        private GamePadState[] pads = new GamePadState[4];
        private GamePadState[] previousPads = new GamePadState[4];
        private KeyboardState keyboard;
        private KeyboardState previousKeyboard;
        /// <summary>
        /// Guide.IsVisible as read at the end of the previous Update.
        /// </summary>
        private bool guideWasVisible;
        #endregion

        #region Constructor
        public InputHelper(Game game)
            : base(game)
        {
            Instance = this;
            PlayerIndex = PlayerIndex.One;
        }
        #endregion

        #region Methods
        public override void Update(GameTime gameTime)
        {
            // Shifts last frame's reads into the previous snapshot before new states are read;
            // done after the reads instead, each state would equal its previous one and no press
            // would ever register.
            Refresh();
            for (int i = 0; i < pads.Length; i++)
            {
                pads[i] = GamePad.GetState((PlayerIndex)i);
            }
            keyboard = Keyboard.GetState();
            // the press that closed the Guide (or began while it showed) is not a press for the game
            if (guideWasVisible)
                Refresh();
            // Stored after the check above, so every frame that follows a frame with the Guide
            // showing is swallowed, including the one in which it closes; the frame after that
            // compares normally.
            guideWasVisible = Guide.IsVisible;
            base.Update(gameTime);
        }

        /// <summary>What is held now no longer counts as a new press.</summary>
        public void Refresh()
        {
            // GamePadState is a struct, so CopyTo copies the values and later reads into pads
            // leave previousPads alone. Called from outside, it makes keys and buttons already
            // held read as not newly pressed until they are released and pressed again.
            pads.CopyTo(previousPads, 0);
            previousKeyboard = keyboard;
        }

        /// <summary>
        /// Scans the whole map instead of looking up one key, because a button can have several
        /// keys. Example: asking for A with Space down and Enter up returns true through the Space
        /// entry.
        /// </summary>
        private bool IsKeyDown(KeyboardState state, Buttons button)
        {
            foreach (KeyValuePair<Keys, Buttons> pair in KeyMap)
            {
                if (pair.Value == button && state.IsKeyDown(pair.Key))
                    return true;
            }
            // Backspace is both B and Back
            return (button == Buttons.B || button == Buttons.Back) && state.IsKeyDown(Keys.Back);
        }

        private bool IsDown(Buttons button)
        {
            // Held on the selected pad or on any key mapped to the button.
            return pads[(int)PlayerIndex].IsButtonDown(button) || IsKeyDown(keyboard, button);
        }

        public bool IsButtonPressed(Buttons button)
        {
            // Pad and keyboard edges are tested separately, and the keyboard test works per
            // button. Example: with Enter held last frame and Space pressed now, A is down in both
            // keyboard snapshots, so switching keys is not a new press and this returns false.
            int i = (int)PlayerIndex;
            return (pads[i].IsButtonDown(button) && !previousPads[i].IsButtonDown(button)) ||
                (IsKeyDown(keyboard, button) && !IsKeyDown(previousKeyboard, button));
        }

        public bool IsLeft()
        {
            // The thumbstick half only ever comes from the pad, as no key maps to it.
            return IsDown(Buttons.DPadLeft) || IsDown(Buttons.LeftThumbstickLeft);
        }

        public bool IsRight()
        {
            return IsDown(Buttons.DPadRight) || IsDown(Buttons.LeftThumbstickRight);
        }

        public bool IsLeftPressed()
        {
            return IsButtonPressed(Buttons.DPadLeft) || IsButtonPressed(Buttons.LeftThumbstickLeft);
        }

        public bool IsRightPressed()
        {
            return IsButtonPressed(Buttons.DPadRight) || IsButtonPressed(Buttons.LeftThumbstickRight);
        }

        public bool IsUpPressed()
        {
            return IsButtonPressed(Buttons.DPadUp) || IsButtonPressed(Buttons.LeftThumbstickUp);
        }

        public bool IsDownPressed()
        {
            return IsButtonPressed(Buttons.DPadDown) || IsButtonPressed(Buttons.LeftThumbstickDown);
        }

        public bool SelectPlayerIndex(List<Buttons> buttons)
        {
            // Keyboard presses of these buttons still count through KeyMap; only the extra raw
            // keys are left out.
            return SelectPlayerIndex(buttons, new List<Keys>());
        }

        /// <summary>
        /// True when any pad newly presses one of the buttons (that pad becomes the player),
        /// or the keyboard newly presses one of the keys or of the buttons' keys.
        /// </summary>
        public bool SelectPlayerIndex(List<Buttons> buttons, List<Keys> keys)
        {
            // Buttons are tried in list order and pads from 0 to 3, so when two pads press in the
            // same frame the lower index wins.
            foreach (Buttons button in buttons)
            {
                for (int i = 0; i < pads.Length; i++)
                {
                    if (pads[i].IsButtonDown(button) && !previousPads[i].IsButtonDown(button))
                    {
                        PlayerIndex = (PlayerIndex)i;
                        return true;
                    }
                }
                // A keyboard press returns true but leaves PlayerIndex unchanged.
                if (IsKeyDown(keyboard, button) && !IsKeyDown(previousKeyboard, button))
                    return true;
            }
            // These keys are compared raw, without KeyMap; with both lists empty the result is
            // false.
            foreach (Keys key in keys)
            {
                if (keyboard.IsKeyDown(key) && !previousKeyboard.IsKeyDown(key))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
