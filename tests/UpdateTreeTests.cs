/*
 * Tests threaded updating: a QuadTreeUpdateManager whose subscribers are updated off the test
 * thread, a single UpdateTree in update-time mode, and stopping or killing the WorkManager's
 * workers. Each test reads TestGame.Game first so the shared game exists before any manager or
 * tree is built. The Workers subclass swaps the WorkManager singleton for a fresh one so a test
 * can watch its own worker list. The stop and kill test restarts the workers when it ends, so
 * later tests still have running workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using DeRail_2D.Components.Update;
using DeRail_2D.Utils.UpdateTree;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>The threaded update tree and the WorkManager's workers (job 22).</summary>
    public class UpdateTreeTests
    {
        /// <summary>
        /// Counts its updates and records the thread that made the last one; the increment is
        /// interlocked because Update runs on worker threads.
        /// </summary>
        private class CountedObject : DeRailObject
        {
            public int Updates;
            public int UpdatedOnThread;

            public override void Update(GameTime gameTime)
            {
                Interlocked.Increment(ref Updates);
                UpdatedOnThread = Environment.CurrentManagedThreadId;
            }
        }

        private class Workers : WorkManager
        {
            /// <summary>
            /// Instance is cleared while WorkManagerMutex is held, so no other caller sees the
            /// singleton half-replaced; the new manager's worker list is returned to the caller.
            /// </summary>
            public static List<WorkerThread> Restart()
            {
                WorkManagerMutex.WaitOne();
                Instance = null;
                List<WorkerThread> workers = new Workers().Workers;
                WorkManagerMutex.ReleaseMutex();
                return workers;
            }
        }

        [Fact]
        public void QuadTreeUpdateManager_UpdatesSubscribersOnWorkersUntilUnsubscribed()
        {
            TestGame unused = TestGame.Game;
            QuadTreeUpdateManager manager = new QuadTreeUpdateManager(TestGame.Game);
            List<CountedObject> objects = Enumerable.Range(0, 8).Select(i => new CountedObject()).ToList();
            foreach (CountedObject o in objects)
                Assert.True(manager.Subscribe(o));
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

            manager.Update(frame);
            Assert.All(objects, o => Assert.Equal(1, o.Updates));
            // No update may run on the test thread, which shows the manager hands its subscribers
            // to the workers.
            Assert.All(objects, o => Assert.NotEqual(Environment.CurrentManagedThreadId, o.UpdatedOnThread));

            // After unsubscribing, the removed object stays at one update while the other seven
            // reach two.
            Assert.True(manager.Unsubscribe(objects[0]));
            manager.Update(frame);
            Assert.Equal(1, objects[0].Updates);
            Assert.All(objects.Skip(1), o => Assert.Equal(2, o.Updates));
        }

        [Fact]
        public void UpdateTree_IsNoLongerUpdatingOnceItsObjectsAre()
        {
            TestGame unused = TestGame.Game;
            UpdateTree tree = new UpdateTree(10f, UpdateTreeMode.UpdateTimeMode);
            CountedObject counted = new CountedObject();
            tree.AddObject(counted);

            tree.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));

            // Updating must already be false once Update returns, after exactly one update of the
            // object.
            Assert.Equal((1, false), (counted.Updates, tree.Updating));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StopAllAndKillAll_StopEveryWorker(bool kill)
        {
            // Workers left over from earlier tests are stopped before a fresh set is made and
            // watched.
            WorkManager.StopAll();
            List<WorkerThread> workers = Workers.Restart();
            bool ran = false;
            WorkManager.NewTask(() => ran = true, false);
            // A finished task shows the workers are live before they are told to stop.
            Assert.True(TestGame.WaitUntil(() => ran));

            if (kill)
                WorkManager.KillAll();
            else
                WorkManager.StopAll();

            Assert.True(TestGame.WaitUntil(() => workers.All(w => w.Stopped)));
            Workers.Restart();
        }
    }
}
