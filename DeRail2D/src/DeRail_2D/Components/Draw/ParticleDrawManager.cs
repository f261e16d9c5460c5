/*
 * Draws every subscribed object inside a single SpriteBatch Begin/End pair with deferred sorting
 * and non-premultiplied alpha blending, calling each object's Draw with true and, in the second
 * overload, a technique name. Null entries in the subscriber list are not drawn; they are handed
 * to the current GameState's ObjectManager for removal, or to this manager's own Unsubscribe when
 * no state is active or the ObjectManager reports false.
 */
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects.Particles;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GameStates;

namespace DeRail_2D.Components.Draw
{
    public class ParticleDrawManager : DrawManager
    {
        #region Constructor
        public ParticleDrawManager(DeRailGame game, string name, int priority)
            : base(game, name, priority)
        {
        }

        public ParticleDrawManager(DeRailGame game)
            : base(game, "ParticleDrawManager", 1)
        {
        }
        #endregion

        public override void DrawLogic(GameTime gameTime)
         {
             // Deferred mode submits the sprites at End in the order the objects draw them, which
             // is subscription order.
             Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
             foreach (DeRailObject go in Subscribers)
             {
                 if (go != null)
                 {
                     go.Draw(gameTime, true);
                 }
                 else
                 {
                     if (GameState.AnyoneActive)
                     {
                         if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                         {
                             // DrawManager.Draw has set Drawing, so this only queues the entry in
                             // OutQueue; the list being iterated is not modified until the pass
                             // ends.
                             Unsubscribe(go);
                         }
                     }
                     else
                     {
                         Unsubscribe(go);
                     }
                 }
             }
             Game.SpriteBatch.End();
            base.DrawLogic(gameTime);
         }
        public override void DrawLogic(GameTime gameTime, string technique)
        {
            // Same pass as the overload above, with the technique forwarded to each object.
            Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (DeRailObject go in Subscribers)
            {
                if (go != null)
                {
                    go.Draw(gameTime, true, technique);
                }
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                        {
                            Unsubscribe(go);
                        }
                    }
                    else
                    {
                        Unsubscribe(go);
                    }
                }
            }
            Game.SpriteBatch.End();
            base.DrawLogic(gameTime,technique);
        }
    }
}
