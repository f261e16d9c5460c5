/*
 * Draws a game object from a named Sprite animation. At construction it takes the game's shared
 * SpriteBatch. On each Draw it gives the sprite its viewport-relative position, animation, idle
 * flag, per-object seed and view, then draws the object's components.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sprites;

namespace DeRail_2D.Components.Objects
{
    public class AnimatedObject : DeRailObject
    {
        public Sprite Sprite;
        public string Animation = "";
        protected SpriteBatch SpriteBatch;
        public bool Idle;
        public AnimatedObject(Vector2 position, Sprite sprite, string animation)
        {
            this.Position = position;
            this.Sprite = sprite;
            this.Animation = animation;
            this.SpriteBatch = DeRailGame.Instance.SpriteBatch;
        }
        public override void Draw(GameTime gameTime)
        {
            // With no sprite or an empty animation name, the method returns before base.Draw, so
            // the components are skipped too.
            if (Sprite == null || Animation == "")
                return;
            Sprite.Draw(Position - this.ViewPort.Position, Animation, this.Idle, seed, ViewPort.View, SpriteBatch);
            base.Draw(gameTime);
        }
    }
}
