#if _ANDROID_
#endif
using DeRail_2D;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRailInput;
using Sprites;
using Tilesets;
using JumpnBounce.Statics;
namespace JumpnBounce.Objects.Enemies
{
    public class PlatformEnemy:Enemy,Interfaces.IMakeEnemyTurn
    {
        public PlatformEnemy(Vector2 position, Sprite sprite, string animation):base(position,sprite,animation)
        {
            Enabled = true;
            if (GlobalSettings.Instance.PlatformBounds.Width < 0)
            {
                Bounds.Y = 0;
                Bounds.Height = 8;
                GlobalSettings.Instance.PlatformBounds = Bounds;
            }
            else
            {
                Bounds = GlobalSettings.Instance.PlatformBounds;
            }
        }

        int numupdates = 0;
        #region Handle Updating

        public override void UpdateLogic(GameTime gameTime)
        {
            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
        }
        #endregion

        public bool Enabled { get; set; }
    }
}
