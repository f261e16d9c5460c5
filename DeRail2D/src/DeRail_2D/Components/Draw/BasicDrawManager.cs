/*
 * Draws every subscribed object through the game's shared SpriteBatch and drops null subscriber
 * entries. When a GameState is active the drop goes through its ObjectManager, otherwise this
 * manager unsubscribes the entry itself. The technique overload draws each object with a named
 * technique and opens no SpriteBatch of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;

namespace DeRail_2D.Components.Draw
{
    public class BasicDrawManager : DrawManager
    {
        public BasicDrawManager(DeRailGame game, string name, int priority) : base(game, name, priority)
        {
        }

        public BasicDrawManager(DeRailGame game)
            : base(game, "BasicDrawManager", 1)
        {

        }
        
        public override void DrawLogic(GameTime gameTime)
        {
            int count = 0;
            // SpriteSortMode.Texture groups draws that share a texture, and NonPremultiplied
            // treats sprite colours as straight alpha.
            Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
            foreach (DeRailObject go in Subscribers)
            {
                // The check runs before each entry is drawn and null entries count too, so a batch
                // holds up to 301 entries: count reaches 301 after the 301st, and the 302nd starts
                // a fresh Begin.
                if (count > 300)
                {
                    Game.SpriteBatch.End();
                    Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                    count = 0;
                }
                if (go != null)
                {
                    go.Draw(gameTime, true);
                }
                else if (GameState.AnyoneActive)
                {
                    if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                        this.Unsubscribe(go);
                }
                else
                {
                    this.Unsubscribe(go);
                }
                count++;
            }
            Game.SpriteBatch.End();
            base.DrawLogic(gameTime);
        }
        public override void DrawLogic(GameTime gameTime, string technique)
        {
            foreach (DeRailObject go in Subscribers)
            {
                if (go != null)
                {
                    go.Draw(gameTime, false, technique);
                }
                else if (GameState.AnyoneActive)
                {
                    if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(go))
                        this.Unsubscribe(go);
                }
                else
                    this.Unsubscribe(go);
            }
            base.DrawLogic(gameTime, technique);
        }
    }
}
