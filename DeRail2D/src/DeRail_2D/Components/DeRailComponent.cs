/*
 * A GameComponent base that keeps the owning DeRailGame in a typed Game property, so subclasses
 * reach engine members without casting.
 */
using Microsoft.Xna.Framework;
using DeRail_2D;

namespace DeRail_2D.Components
{
    public class DeRailComponent : GameComponent
    {
        #region Properties
        public DeRailGame Game { get; set; }
        #endregion

        #region Constructor
        public DeRailComponent(DeRailGame game)
            : base(game)
        {
            Game = game;
        }
        #endregion
    }
}
