/*
 * An UpdateManager that calls Update on every non-null subscriber in list order and passes null
 * entries to the current GameState's ObjectManager for removal, falling back to its own
 * Unsubscribe.
 */
using Microsoft.Xna.Framework;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
namespace DeRail_2D.Components.Update
{
    public class BasicUpdateManager : UpdateManager
    {
        #region Constructors
        public BasicUpdateManager( DeRailGame game, string name)
            : base(game,name)
        {
        }
        public BasicUpdateManager(DeRailGame game)
            : base(game, "BasicUpdateManager")
        {
        }
        #endregion
        protected override void UpdateLogic(GameTime gameTime)
        {
            foreach (DeRailObject go in Subscribers)
            {
                if (go != null)
                {
                    go.Update(gameTime);
                }
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromUpdate(go))
                        {
                            // Update has set Updating, so this only queues the entry; Subscribers
                            // is not changed during the loop.
                            Unsubscribe(go);
                        }
                    }
                    else
                    {
                        Unsubscribe(go);
                    }
                }
            }
            base.UpdateLogic(gameTime);
        }
    }
}
