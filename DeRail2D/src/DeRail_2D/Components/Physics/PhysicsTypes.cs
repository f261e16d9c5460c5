/*
 * Names physics behaviours applied to objects; several names are aliases that share one numeric
 * value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DeRail_2D.Components.Objects;


namespace DeRail_2D.Components.Physics
{
    // Different physics formulas to apply to a game object
    public enum PhysicsTypes
    {
        PHYSICS_GRAVITY,
        PHYSICS_MOVEABLE,
        PHYSICS_STATIC,
        PT_GRAVITY = PHYSICS_GRAVITY,
        Gravity = PHYSICS_GRAVITY,
        Rigid = PHYSICS_MOVEABLE,
        /// <summary>
        /// Numbered after Rigid, so it equals PHYSICS_STATIC (2).
        /// </summary>
        Fixed,
        Particle,
        Object,
        None,
        Collider
    }
}
