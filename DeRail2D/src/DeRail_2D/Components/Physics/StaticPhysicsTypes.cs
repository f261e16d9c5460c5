/*
 * Re-exposes the three PhysicsTypes values as public static fields of a class.
 */
namespace DeRail_2D.Components.Physics
{
    public class StaticPhysicsTypes
    {
        public static PhysicsTypes PHYSICS_GRAVITY = PhysicsTypes.PHYSICS_GRAVITY;
        public static PhysicsTypes PHYSICS_MOVEABLE = PhysicsTypes.PHYSICS_MOVEABLE;
        public static PhysicsTypes PHYSICS_STATIC = PhysicsTypes.PHYSICS_STATIC;
    }
}
