/*
 * Bakes every subscribed object into one cached 1280x720 texture and draws that texture each frame
 * instead of the objects themselves. The costly pass runs only when the subscriber count changes.
 * Objects are drawn into PuzzleState.RenderTarget, the target is unbound so its pixels can be read
 * back, they are copied into the shared Texture, and the target is bound again. The technique
 * overload skips the cache and draws every subscriber directly.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using Sprites;

using DeRail_2D;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;

using JumpnBounce.GameStates;

namespace JumpnBounce.DrawManagers
{
    /// <summary>
    /// This DrawManager will collect all objects and draw them into a static picture
    /// for wide area backgrounds.
    /// WARNING: Limit 300 Objects because of using SpriteBatches
    /// </summary>
    public class StaticDrawManager : DrawManager
    {
        /// <summary>
        /// Shared by all instances and created only by the first constructor call; holds the last
        /// baked picture.
        /// </summary>
        protected static Texture2D Texture;
        protected static Texture2D Screen;
        int prevSubscribers = 0;

        public StaticDrawManager(DeRailGame game, string name) : 
            base(game, name, -2)
        {
            if (Texture == null)
            {
                Texture = new Texture2D(game.GraphicsDevice, 1280, 720,
                        false, SurfaceFormat.Color);
                Screen = new Texture2D(game.GraphicsDevice, 1280, 720,
                        false, SurfaceFormat.Color);
            }
        }

        public StaticDrawManager(DeRailGame game) : this(game, "StaticDrawManager") { }

        /// <summary>
        /// One Color per pixel of the 1280x720 textures, reused as the transfer buffer for each
        /// read-back.
        /// </summary>
        static Color[] data = new Color[1280 * 720];

        public override void DrawLogic(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // prevSubscribers starts at 0, so with no subscribers nothing is ever baked and the
            // blank texture is drawn. A change of objects that leaves the count the same also
            // skips the rebake.
            if (prevSubscribers != Subscribers.Count)
            {
                prevSubscribers = Subscribers.Count;
                int i = 0;
                Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                foreach (DeRailObject obj in Subscribers)
                {
                    // Ends and restarts the batch once more than 300 draws are queued, so it
                    // flushes after every 301 objects.
                    if (i > 300)
                    {
                        Game.SpriteBatch.End();
                        Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
                        i = 0;
                    }

                    // When a state is active, null entries are removed from the object manager's
                    // draw list. If that call returns false, they are removed from this manager's
                    // own list instead.
                    if (obj != null)
                        obj.Draw(gameTime, true);
                    else if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                            Unsubscribe(obj);
                    }
                    else
                    {
                        Unsubscribe(obj);
                    }
                    i++;
                }
                Game.SpriteBatch.End();
                // The render target must be unbound before GetData can read it. It is bound again
                // afterwards so later drawing still goes into it.
                Game.GraphicsDevice.SetRenderTarget(null);
                PuzzleState.RenderTarget.GetData(data);
                Texture.SetData(data);
                Game.GraphicsDevice.SetRenderTarget(PuzzleState.RenderTarget);
            }
            Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied);
            Game.SpriteBatch.Draw(Texture, Vector2.Zero, Color.White);
            Game.SpriteBatch.End();
            base.DrawLogic(gameTime);
        }

        public override void DrawLogic(Microsoft.Xna.Framework.GameTime gameTime, string technique)
        {
            foreach (DeRailObject obj in Subscribers)
            {
                if (obj != null)
                    obj.Draw(gameTime, false, technique);
                else if (GameState.AnyoneActive)
                {
                    if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                        Unsubscribe(obj);
                }
                else
                {
                    Unsubscribe(obj);
                }
            }
            base.DrawLogic(gameTime, technique);
        }
    }
}
