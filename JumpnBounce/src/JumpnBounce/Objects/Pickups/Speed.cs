/*
 * A pickup that starts on its "Idle" animation and, when collected, does nothing beyond the base
 * pickup handling.
 */
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using Microsoft.Xna.Framework;
using Sprites;
using DeRail_2D;

namespace JumpnBounce.Objects.Pickups
{
    public class Speed : Pickup
    {
        public Speed(Vector2 position, Sprite sprite):base(position,sprite,"Idle")
        {

        }

        public override void OnPickup()
        {
            base.OnPickup();
            
        }
    }
}
