using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using DeRailInput;
using JumpnBounce.GUI_Stuff;
using JumpnBounce.Objects;
using JumpnBounce.SaveGame;
using JumpnBounce.Statics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Tests
{
    /// <summary>
    /// The one game of the test process, the real JumpnBounce (never disposed: a second game crashes Mesa).
    /// It lives on its own thread, which owns the GL context; Run() executes a test body there. It starts
    /// as the program does, until the Intro has loaded GUI.xml; saves go to a temporary data folder.
    /// </summary>
    public class TestGame : JumpnBounce.JumpnBounce
    {
        /// <summary>
        /// Only the game thread consumes this queue. Run adds to it and waits.
        /// </summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        /// <summary>
        /// Lazy runs Start once per process. If Start throws, every later read of Game rethrows
        /// that same exception.
        /// </summary>
        private static readonly Lazy<TestGame> game = new Lazy<TestGame>(Start);

        public static TestGame Game { get { return game.Value; } }

        /// <summary>The storage stand-in's container (under a temporary XDG_DATA_HOME).</summary>
        public static string SaveFolder;
        private static TestGame instance;

        private TestGame()
        {
            Fullscreen = false;
            VerticalSync = false;
        }

        private static TestGame Start()
        {
            // Relative content paths resolve against the build output.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string data = Path.Combine(Path.GetTempPath(), "jnb-data-" + Guid.NewGuid().ToString("N"));
            // This must be set before the game is constructed, so the storage under SaveFolder
            // starts empty on every run.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            SaveFolder = Path.Combine(data, "Example Games", "Jump n Bounce");
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The game is created on this thread so the GL context belongs to it.
                    instance = new TestGame();
                    instance.RunOneFrame();
                    // The Intro must finish loading and SaveManager must have a save before tests
                    // may start.
                    while (!GameState.Current.DoneLoading || SaveManager.CurrentSave == null)
                        Frame();
                }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                // This is set even after a failure, so Start never waits forever.
                ready.Set();
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            });
            // Nothing ends the consuming loop, so only a background thread lets the test process
            // exit.
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            error?.Throw();
            return instance;
        }

        /// <summary>
        /// These reflect on members private to the framework. If one is missing, TestGame's static
        /// initialisation fails.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance, Static = BindingFlags.NonPublic | BindingFlags.Static;
        private static readonly Action RunQueuedGLActions = (Action)Delegate.CreateDelegate(typeof(Action),
            typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", Static));
        private static readonly FieldInfo shouldExit = typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", Private);

        /// <summary>A frame as the platform's run loop makes it: the GL work queued by loading threads, then a tick.</summary>
        public static void Frame()
        {
            // GL work queued by loading threads must run before the tick that may wait on it.
            RunQueuedGLActions();
            instance.RunOneFrame();
        }

        /// <summary>Whether Exit() was called; drops the request, before a frame's Tick exits (OnExiting stops the WorkManager).</summary>
        public static bool TakeExitRequest()
        {
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", Private).GetValue(instance);
            FieldInfo exiting = platform.GetType().GetField("_isExiting", Private);
            // Either flag means an exit was asked for. Both are cleared so the next Tick does not
            // exit.
            bool requested = (bool)shouldExit.GetValue(instance) || (int)exiting.GetValue(platform) > 0;
            shouldExit.SetValue(instance, false);
            exiting.SetValue(platform, 0);
            return requested;
        }

        /// <summary>Holds a key down or releases it; InputHelper reads the keyboard at once, as at a frame's end.</summary>
        public static void Hold(bool down, Keys key)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", Static).GetValue(null);
            // Removing first keeps the key in the list at most once.
            keys.Remove(key);
            if (down)
                keys.Add(key);
            // InputHelper is updated now, so the change is visible before the next frame.
            InputHelper.Instance.Update(new GameTime());
        }

        /// <summary>Presses a key for a frame (or for a state update of 1/60 s).</summary>
        public static void Press(Keys key, bool step = false)
        {
            Hold(true, key);
            if (step)
                Step(1 / 60f);
            else
                Frame();
            Hold(false, key);
        }

        /// <summary>Updates the current state as the game does, in steps.</summary>
        public static void Step(float seconds, float step = 1 / 60f)
        {
            // This makes about seconds/step updates, and float accumulation may add one. It stops
            // early if a state clears GameState.Current.
            for (float t = 0; t < seconds && GameState.Current != null; t += step)
                GameState.Current.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(step)));
        }

        /// <summary>Frames until the current state has loaded (its worker needs time) and drawn, then updates past the loading fade and a level's start delay.</summary>
        public static void Settle()
        {
            // At most 5000 frames with 1 ms sleeps. After that it goes on even if loading has not
            // finished.
            for (int i = 0; i < 5000 && !GameState.Current.DoneLoading; i++)
            {
                Frame();
                Thread.Sleep(1);
            }
            // One frame lets the loaded state draw. Then 3 s of updates pass the fade and the
            // start delay.
            Frame();
            Step(3);
        }

        /// <summary>Types into the game window as SDL's text input does ('\r' Enter, '\u001b' Escape).</summary>
        public static void Type(string text)
        {
            foreach (char c in text)
                typeof(GameWindow).GetMethod("OnTextInput", Private).Invoke(instance.Window,
                    new object[] { new TextInputEventArgs(c, c == '\r' ? Keys.Enter : c == '\u001b' ? Keys.Escape : Keys.None) });
        }

        /// <summary>After a first start, a main menu button that starts a level (Continue: at level) and the level's loading.</summary>
        public static void Play(string button, int level = 0)
        {
            Restart();
            // This is set after Restart, because Restart reloads the settings.
            GlobalSettings.Instance.CurrentLevel = level;
            new PuzzleRun(true, false, false);
            GUI.ActivateGUI("MainMenu");
            Click(button);
            Settle();
        }

        /// <summary>Moves the player with its own TelePort and updates; again until done (a moving thing may be missed once).</summary>
        public static PlayerObject Touch(Func<Vector2> at, Func<bool> done = null)
        {
            PlayerObject player = Find<PlayerObject>();
            // i == 0 forces one teleport even when done is null or already true. at() is read
            // again each try, so a moving target is followed.
            for (int i = 0; i < 30 && (i == 0 || done != null && !done()); i++)
            {
                player.TelePort(at());
                Step(2 / 60f);
            }
            return player;
        }

        /// <summary>
        /// This throws if no object of that type exists.
        /// </summary>
        public static T Find<T>() => GameState.Current.ObjectManager.Objects.OfType<T>().First();

        public static string Caption(string label) => ((GUILabel)GUI.Current.GetControl(label)).Caption;

        /// <summary>Runs the OnClick of a button of the current GUI, as the button does.</summary>
        public static void Click(string control)
        {
            GUIButton button = (GUIButton)GUI.Current.GetControl(control);
            button.OnClick(button);
        }

        /// <summary>Loads GUI.xml again through GUIFactory.SetupGUIs (as the Intro did) if a test made the GUIs forget it.</summary>
        public static void LoadGuis()
        {
            if (!GUI.GUIExists("MainMenu"))
                GUIFactory.SetupGUIs();
        }

        /// <summary>A new start of the program (without save files unless kept): state, GUI, run and saves are forgotten, then SaveManager loads or creates the saves.</summary>
        public static void Restart(bool keepSaveFiles = false)
        {
            if (Guide.IsVisible)
                try { Type("\u001b"); } catch (TargetInvocationException) { }
            instance.GuideActions.Clear();
            foreach (string file in Directory.GetFiles(SaveFolder))
                if (!keepSaveFiles)
                    File.Delete(file);
            GameState.Current?.Deactivate();
            GUI.DeactivateCurrent();
            LoadGuis();
            (SaveGame.Current, HighScoreSave.Current, PuzzleRun.Current, SaveManager.CurrentSave, SaveManager.CurrentHighScores) = (null, null, null, null, null);
            GlobalSettings.LoadSettings();
            SaveManager.Instance.Reset();
            for (int i = 0; i < 10 && SaveManager.CurrentSave == null; i++)
                Frame();
        }

        /// <summary>After a failed test: drops an exit request, the GUI and a draw cut short, lets a loading state finish (its worker waits on frames), restarts.</summary>
        private static void Recover()
        {
            // A failed body may leave the SpriteBatch begun or a render target bound. End throws
            // if no Begin is pending.
            Action unstick = () =>
            {
                try { instance.SpriteBatch.End(); } catch (InvalidOperationException) { }
                instance.GraphicsDevice.SetRenderTarget(null);
            };
            // The exit request is dropped first, or the frames below would exit the game.
            TakeExitRequest();
            GUI.DeactivateCurrent();
            unstick();
            // "== false" also ends the loop when there is no current state.
            for (int i = 0; i < 3000 && GameState.Current?.DoneLoading == false; i++)
            {
                try { Frame(); } catch (Exception) { unstick(); }
                Thread.Sleep(1);
            }
            try { Frame(); } catch (Exception) { unstick(); }
            // Failures while recovering are swallowed, so Run rethrows the test's own error.
            try { Restart(); } catch (Exception) { unstick(); }
        }

        /// <summary>Runs body on the game's thread and rethrows what it throws.</summary>
        public static void Run(Action body)
        {
            // Reading Game starts the consuming thread. Without it, done.Wait would block forever.
            TestGame unused = Game;
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { body(); }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                    // Recovery runs before done.Set, so the next test starts from a restarted
                    // game.
                    Recover();
                }
                done.Set();
            });
            done.Wait();
            error?.Throw();
        }

        /// <summary>Waits up to five seconds for condition to hold.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            // This returns false on timeout. The condition is polled on the calling thread.
            return SpinWait.SpinUntil(condition, 5000);
        }

        /// <summary>Runs body in a temporary working folder holding Content/Maps and the shipped Content/**/*.xml.</summary>
        public static void InTempFolder(Action body)
        {
            string folder = Path.Combine(Path.GetTempPath(), "jnb-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Content", "Maps"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content"), "*.xml", SearchOption.AllDirectories))
            {
                // The path relative to the build output keeps the Content/... layout in the copy.
                string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.SetCurrentDirectory(folder);
            try { body(); }
            finally
            {
                // Restored to the build output, which Start also uses as the working folder.
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                Directory.Delete(folder, true);
            }
        }
    }
}
