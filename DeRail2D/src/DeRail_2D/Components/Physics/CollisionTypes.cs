/*
 * Names collision categories: four directions, world, object and none, followed by gameplay tags
 * such as Solid, Deadly, Enemy and Platform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DeRail_2D.Components.Objects;

namespace DeRail_2D.Components.Physics
{
    public enum CollisionTypes
    {
        CT_UP,
        CT_DOWN,
        CT_LEFT,
        CT_RIGHT,
        CT_WORLD,
        CT_OBJECT,
        CT_NONE,
        Solid,
        Stompable,
        Deadly,
        Interactable,
        Big,
        Event,
        Small,
        PlayerObject,
        PhysicsAffected,
        Enemy,
        Platform
    };
}
