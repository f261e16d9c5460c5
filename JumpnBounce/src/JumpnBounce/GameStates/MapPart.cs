/*
 * A positioned map texture that draws itself only when it overlaps the view, shifted into
 * view-relative coordinates. Its finalizer disposes the texture, so the texture is treated as
 * owned by this part.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace JumpnBounce.GameStates
{
    public class MapPart
    {
        public Texture2D Texture;
        public Vector2 Position = Vector2.Zero;

        public MapPart(Vector2 position, Texture2D texture)
        {
            this.Position = position;
            this.Texture = texture;
        }

        ~MapPart()
        {
            // Any other MapPart sharing this Texture would lose it too when this one is collected.
            if (Texture != null && !Texture.IsDisposed)
                Texture.Dispose();
        }

        public void Draw(SpriteBatch spriteBatch, ref Rectangle view)
        {
            if (Texture == null || Texture.IsDisposed)
                return;

            // Culling by texture size. With view.X 100 and a 64-wide texture, any X below 36 puts
            // the right edge left of the view and is skipped. The other three checks do the same
            // for the right, top and bottom sides.
            if (Position.X < view.X - Texture.Width)
                return;
            if (Position.X > view.X + view.Width)
                return;

            if (Position.Y < view.Y - Texture.Height)
                return;
            if (Position.Y > view.Y + view.Height)
                return;

            // Subtracting the view origin turns world position into screen position.
            spriteBatch.Draw(Texture, Position - new Vector2(view.X, view.Y), Color.White);
        }
    }
}
