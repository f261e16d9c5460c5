/*
 * Draws a panel at (20, 20) showing the frame and update rates and the average update and draw
 * times from the game's performance tracker, with the text placed 12 right and 22 down from the
 * panel's corner.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Debug
{
    public class PerformanceHUD
    {
        private DeRailGame Game;
        private Texture2D Texture;
        private SpriteFont Font;
        private Vector2 Position = new Vector2( 20, 20 );
        private Vector2 TextOffset = new Vector2( 12, 22 );

        public PerformanceHUD( DeRailGame game )
        {
            Game = game;
            // A missing panel texture or font is ignored here, and Draw then does nothing.
            try {
                Texture = game.Content.Load<Texture2D>( @"GUI\Panels\Panel_128x128_75" );
                Font = game.Content.Load<SpriteFont>( @"Fonts\Arial" );
            }
            catch (Exception)
            {
            }
        }

        public void Draw() 
        {
            if( Texture == null || Font == null ) {
                return;
            }

            string value = string.Format( "FPS: {0}\nUPS: {1}\n\nAverages:\nUpdate: {2}\nDraw: {3}", Game.PerformanceTracker.FPS, Game.PerformanceTracker.UPS, Game.PerformanceTracker.AverageUpdate.ToString( "0.00" ), Game.PerformanceTracker.AverageDraw.ToString( "0.00" ) );

            // Opens and closes its own sprite batch, so Draw must be called while no other Begin
            // on the shared SpriteBatch is open.
            Game.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
            Game.SpriteBatch.Draw( Texture, Position, Color.White );
            Game.SpriteBatch.DrawString( Font, value, Position + TextOffset, Color.Black );
            Game.SpriteBatch.End();
        }
    }
}
