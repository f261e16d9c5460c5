/*
 * A DrawableGameComponent base that stores the owning DeRailGame and captures its GraphicsDevice
 * at construction.
 */
using Microsoft.Xna.Framework;
using DeRail_2D;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DeRail_2D.Components
{
    public class DeRailDrawableComponent : DrawableGameComponent
    {
        #region Properties
        public DeRailGame Game { get; set; }
        protected GraphicsDevice GraphicsDevice {get;set;}
        #endregion

        #region Constructor
        public DeRailDrawableComponent(DeRailGame game)
            : base(game)
        {
            // Captured once here, so this holds whatever device the game had when the component
            // was built.
            GraphicsDevice = game.GraphicsDevice;
            Game = game;
        }
        #endregion
    }
}
