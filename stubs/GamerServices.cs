// Stand-in for Xbox LIVE (Microsoft.Xna.Framework.GamerServices), which MonoGame does not have.
// Nobody is signed in on this machine, the title always runs as a trial (unpaid) and the
// marketplace sells nothing. The keyboard input dialog takes the characters typed into the
// game window, shown in the window's title: Enter finishes with the text, Escape cancels with null.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Turns the Guide's keyboard prompt into editing of the game window's title. The component
    /// stores the game for Guide, so it must be created before any prompt is shown. The window's
    /// TextInput event edits the text until Enter or Escape. Closing restores the saved title
    /// before the callback runs.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            Guide.Game = game;
        }
    }

    public static class Guide
    {
        internal static Game Game;
        private static KeyboardInputResult keyboardInput;

        /// <summary>Unpaid: only a test's own call may change it.</summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return keyboardInput != null; }
        }

        /// <summary>
        /// This does nothing, where XNA opens the Marketplace screen.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// This completes at once and runs the callback before returning, with a new device each
        /// time, where XNA shows a device selector and completes later.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            StorageSelectorResult result = new StorageSelectorResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((StorageSelectorResult)result).Device;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (keyboardInput != null)
                throw new InvalidOperationException("The keyboard input is already shown.");
            keyboardInput = new KeyboardInputResult(defaultText, callback, state);
            keyboardInput.WindowTitle = Game.Window.Title;
            keyboardInput.Prompt = title;
            Game.Window.TextInput += keyboardInput.OnTextInput;
            keyboardInput.ShowText();
            return keyboardInput;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((KeyboardInputResult)result).Text;
        }

        internal static void CloseKeyboardInput(KeyboardInputResult result)
        {
            Game.Window.TextInput -= result.OnTextInput;
            Game.Window.Title = result.WindowTitle;
            keyboardInput = null;
            if (result.Callback != null)
                result.Callback(result);
        }
    }

    internal class StorageSelectorResult : IAsyncResult
    {
        public StorageDevice Device = new StorageDevice();

        public StorageSelectorResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    internal class KeyboardInputResult : IAsyncResult
    {
        public string Text;
        public AsyncCallback Callback;
        public string WindowTitle;
        public string Prompt;

        public KeyboardInputResult(string text, AsyncCallback callback, object state)
        {
            Text = text ?? "";
            Callback = callback;
            AsyncState = state;
        }

        public void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (e.Key == Keys.Enter)
            {
                IsCompleted = true;
            }
            else if (e.Key == Keys.Escape)
            {
                Text = null;
                IsCompleted = true;
            }
            else if (e.Key == Keys.Back)
            {
                if (Text.Length > 0)
                    Text = Text.Substring(0, Text.Length - 1);
            }
            else if (!char.IsControl(e.Character))
            {
                Text += e.Character;
            }
            if (IsCompleted)
                Guide.CloseKeyboardInput(this);
            else
                ShowText();
        }

        /// <summary>The dialog is the window's title: the prompt and the text typed so far.</summary>
        public void ShowText()
        {
            Guide.Game.Window.Title = Prompt + ": " + Text + "_";
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(IsCompleted); } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class SignedInGamer
    {
        public GamerPrivileges Privileges { get; private set; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        private readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        public int Count
        {
            get { return gamers.Count; }
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return (int)index < gamers.Count ? gamers[(int)index] : null; }
        }
    }

    public class Gamer
    {
        /// <summary>Nobody is signed in on this machine.</summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }
}
