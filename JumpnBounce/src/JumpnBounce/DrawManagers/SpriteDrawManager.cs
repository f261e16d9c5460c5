/*
 * Draws every subscribed sprite object each frame and removes null entries from the subscriber
 * list as it meets them. The plain overload wraps the objects in its own texture-sorted
 * SpriteBatch and restarts the batch every 301 subscribers. The technique overload opens no
 * SpriteBatch of its own. Both overloads end by calling the base DrawManager.
 */
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Objects;
using DeRail_2D;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace JumpnBounce.DrawManagers
{
    /// <summary>
    /// Registered with draw order -1. The two constructors differ only in the name; the
    /// parameterless-name form uses "SpriteDrawManager", which is the name objects such as
    /// HorizontalEnemy look up.
    /// </summary>
    public class SpriteDrawManager : DrawManager
    {
        public SpriteDrawManager(DeRailGame game, string name)
            : base(game, name, -1)
        {
        }

        public SpriteDrawManager(DeRailGame game)
            : base(game, "SpriteDrawManager", -1)
        {
        }

        /// <summary>
        /// Texture sort mode groups draws by texture, and non-premultiplied blending matches
        /// straight-alpha sprite images.
        /// </summary>
        public override void DrawLogic(GameTime gameTime)
        {
            int flushtime = 0;
            Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
            foreach (DeRailObject obj in Subscribers)
            {
                // The counter is checked before each draw, so after 301 subscribers (null ones
                // included) the batch is ended and reopened. For example, the 302nd subscriber is
                // drawn in a fresh batch.
                if (flushtime > 300)
                {
                    Game.SpriteBatch.End();
                    Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                    flushtime = 0;
                }

                if (obj != null)
                {
                    obj.Draw(gameTime, true);
                }
                else
                {
                    // While a state is active, removal goes through that state's ObjectManager
                    // first. This manager removes the entry itself only when that call reports
                    // false.
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                        {
                            Unsubscribe(obj);
                        }
                    }
                    else
                    {
                        Unsubscribe(obj);
                    }
                }
                flushtime++;
            }
            Game.SpriteBatch.End();

            base.DrawLogic(gameTime);
        }

        /// <summary>
        /// Same null-removal rules as the other overload, but it does no batching and passes the
        /// technique name through to each object's Draw.
        /// </summary>
        public override void DrawLogic(GameTime gameTime, string technique)
        {
            foreach (DeRailObject obj in Subscribers)
            {
                if (obj != null)
                {
                    obj.Draw(gameTime, false, technique);
                }
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                        {
                            Unsubscribe(obj);
                        }
                    }
                    else
                    {
                        Unsubscribe(obj);
                    }
                }
            }
            base.DrawLogic(gameTime, technique);
        }
    }
}
