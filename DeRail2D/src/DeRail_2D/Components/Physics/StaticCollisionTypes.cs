/*
 * Exposes six CollisionTypes values as static fields. They are not readonly, so an assignment to
 * one is seen by every reader, such as ObjectManager's world-collision test.
 */
namespace DeRail_2D.Components.Physics
{
    public class StaticCollisionTypes
    {
        public StaticCollisionTypes()
        {

        }
        
        public static CollisionTypes CT_UP = CollisionTypes.CT_UP;
        public static CollisionTypes CT_DOWN = CollisionTypes.CT_DOWN;
        public static CollisionTypes CT_LEFT = CollisionTypes.CT_LEFT;
        public static CollisionTypes CT_RIGHT = CollisionTypes.CT_RIGHT;
        public static CollisionTypes CT_WORLD = CollisionTypes.CT_WORLD;
        public static CollisionTypes CT_OBJECT = CollisionTypes.CT_OBJECT;
    }
}
