/*
 * Exercises GameState's static registry of named states: construction registers a name and can
 * make the state current, Activate switches by name, and DeleteState frees a name. A repeated name
 * throws, so every test builds its names from fresh GUIDs.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Update;
using Xunit;

namespace Tests
{
    /// <summary>GameState activation and deletion, the state switches every job rests on.</summary>
    public class GameStateTests
    {
        /// <summary>
        /// The N format gives 32 hex digits without hyphens.
        /// </summary>
        private static string NewName() { return "State-" + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void Activate_MakesOneStateCurrentAndLoadsItOnAWorker()
        {
            TestGame.Run(() =>
            {
                string nameA = NewName();
                GameState a = new GameState(TestGame.Game, nameA, false);
                // The true argument makes b the current state as soon as it is constructed.
                GameState b = new GameState(TestGame.Game, NewName(), true);
                Assert.Same(b, GameState.Current);
                // Loading finishes on another thread, so the test polls with WaitUntil instead of
                // asserting at once.
                Assert.True(TestGame.WaitUntil(() => b.DoneLoading));

                GameState.Activate(nameA);
                Assert.True(a.Active);
                Assert.False(b.Active);

                // Clearing Active by hand leaves no state active, and Activate still refuses a
                // name that was never registered.
                a.Active = false;
                Assert.False(GameState.AnyoneActive);
                Assert.Throws<Exception>(() => GameState.Activate(NewName()));
            });
        }

        [Fact]
        public void AStateWhoseDrawManagersShareAName_IsNotKept()
        {
            TestGame.Run(() =>
            {
                string name = NewName();
                List<DrawManager> twins = new List<DrawManager> { new BasicDrawManager(TestGame.Game), new BasicDrawManager(TestGame.Game) };

                // Two BasicDrawManagers built the same way share a name, so the constructor throws
                // ArgumentException and the name is never registered.
                Assert.Throws<ArgumentException>(() => new GameState(TestGame.Game, name, new ObjectManager(TestGame.Game), new List<UpdateManager>(), twins, false));

                Assert.False(GameState.GameStateExists(name));
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeleteState_ForgetsTheStateAndDeactivatesItIfCurrent(bool deleteCurrent)
        {
            TestGame.Run(() =>
            {
                string nameA = NewName(), nameB = NewName();
                GameState a = new GameState(TestGame.Game, nameA, true);
                new GameState(TestGame.Game, nameB, false);
                string deleted = deleteCurrent ? nameA : nameB;
                // While the name is registered, a second state with that name throws.
                Assert.Throws<Exception>(() => new GameState(TestGame.Game, deleted, false));

                GameState.DeleteState(deleted);

                Assert.False(GameState.GameStateExists(deleted));
                // Current clears only when the deleted state was the current one; deleting the
                // other state leaves a as current.
                Assert.Equal(deleteCurrent ? null : a, GameState.Current);
                // The freed name can be registered again.
                new GameState(TestGame.Game, deleted, false);
                Assert.True(GameState.GameStateExists(deleted));
            });
        }
    }
}
