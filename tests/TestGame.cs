using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using DeRail_2D;
using DeRail_2D.Components.GameStates;

namespace Tests
{
    /// <summary>
    /// The one game of the test process, the real JumpnBounce (never disposed: a second game crashes Mesa).
    /// It lives on its own thread, which owns the GL context; Run() executes a test body there. It starts
    /// as the program does, until the Intro has loaded GUI.xml; saves go to a temporary data folder.
    /// </summary>
    public class TestGame : JumpnBounce.JumpnBounce
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static readonly Lazy<TestGame> game = new Lazy<TestGame>(Start);

        public static TestGame Game { get { return game.Value; } }

        /// <summary>The storage stand-in's container folder (under a temporary XDG_DATA_HOME).</summary>
        public static string SaveFolder;
        private static TestGame instance;

        private TestGame()
        {
            Fullscreen = false;
            VerticalSync = false;
        }

        private static TestGame Start()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string data = Path.Combine(Path.GetTempPath(), "jnb-data-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            SaveFolder = Path.Combine(data, "Example Games", "Jump n Bounce");
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try
                {
                    instance = new TestGame();
                    instance.RunOneFrame();
                    while (!GameState.Current.DoneLoading)
                        Frame();
                }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                ready.Set();
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            error?.Throw();
            return instance;
        }

        private static readonly Action RunQueuedGLActions = (Action)Delegate.CreateDelegate(typeof(Action),
            typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static));

        /// <summary>One frame as the platform's run loop makes it: the GL work queued by loading threads, then a tick.</summary>
        public static void Frame()
        {
            RunQueuedGLActions();
            instance.RunOneFrame();
        }

        /// <summary>Runs body on the game's thread and rethrows what it throws.</summary>
        public static void Run(Action body)
        {
            TestGame unused = Game;
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            done.Wait();
            error?.Throw();
        }

        /// <summary>Waits up to five seconds for condition to hold.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 5000);
        }

        /// <summary>Runs body in a temporary working folder holding Content/Maps and the shipped Content/**/*.xml.</summary>
        public static void InTempFolder(Action body)
        {
            string folder = Path.Combine(Path.GetTempPath(), "jnb-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Content", "Maps"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content"), "*.xml", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.SetCurrentDirectory(folder);
            try { body(); }
            finally
            {
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                Directory.Delete(folder, true);
            }
        }
    }
}
