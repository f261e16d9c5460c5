using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using DeRail_2D;
using DeRailInput;

namespace Tests
{
    /// <summary>
    /// The one game of the test process (never disposed: a second game crashes Mesa). It lives on its
    /// own thread, which owns the GL context; Run() executes a test body there.
    /// </summary>
    public class TestGame : DeRailGame
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static readonly Lazy<TestGame> game = new Lazy<TestGame>(Start);

        public static TestGame Game { get { return game.Value; } }

        private TestGame() : base(false, false)
        {
            Components.Add(new InputHelper(this));
        }

        private static TestGame Start()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TestGame created = null;
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try { created = new TestGame(); created.RunOneFrame(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                ready.Set();
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            error?.Throw();
            return created;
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
