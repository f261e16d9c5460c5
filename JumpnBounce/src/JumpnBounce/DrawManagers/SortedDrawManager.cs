/*
 * Draws every subscribed object through the game's shared SpriteBatch and removes null entries
 * from the subscriber list as it reaches them. One overload wraps the pass in its own Begin/End
 * pair and splits it into batches. The other draws each object with a named technique and leaves
 * batching to the objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;

namespace JumpnBounce.DrawManagers
{
    public class SortedDrawManager : DrawManager
    {
        public SortedDrawManager(DeRailGame game, string name)
            : base(game, name, 1) { }

        public SortedDrawManager(DeRailGame game)
            : base(game, "SortedDrawManager", 1) { }

        public override void DrawLogic(GameTime gameTime)
        {
            // Counts the entries in the current batch, nulls included. Once the count passes 300
            // the batch is ended and reopened, so each batch holds at most 301 entries.
            int count = 0;
            //  Set Sprite Draw Parameters
            Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (DeRailObject o in Subscribers)
            {
                if (count > 300)
                {
                    Game.SpriteBatch.End();
                    Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    count = 0;
                }
                // A null entry is first handed to the active state's object manager. If that
                // reports failure, or no state is active, this manager removes it directly.
                if (o != null)
                    o.Draw(gameTime, true);
                else if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(o))
                            Unsubscribe(o);
                    }
                    else
                        Unsubscribe(o);
                count++;
            }

            Game.SpriteBatch.End();
            base.DrawLogic(gameTime);
        }

        public override void DrawLogic(GameTime gameTime, string technique)
        {
            foreach (DeRailObject o in Subscribers)
            {
                if (o != null)
                    o.Draw(gameTime, false, technique);
                else if (GameState.AnyoneActive)
                {
                    if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(o))
                        Unsubscribe(o);
                }
                else
                    Unsubscribe(o);
            }
            base.DrawLogic(gameTime, technique);
        }
    }
}
