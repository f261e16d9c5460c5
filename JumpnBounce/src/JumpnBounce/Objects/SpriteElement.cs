/*
 * A decorative animated sprite placed from a tile layer. It subscribes to SpriteDrawManager, and
 * its update refreshes its node only on the first two calls. It never moves, even though it
 * carries the gravity physics type.
 */
using System;

using Microsoft.Xna.Framework;

using Sprites;

using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;

using JumpnBounce.Interfaces;
using JumpnBounce.Statics;
using JumpnBounce.Objects.Enemies;
using JumpnBounce.GameStates;
using JumpnBounce.Objects.Pickups;
using JumpnBounce.ParticleSystems;
using JumpnBounce.DrawManagers;

namespace JumpnBounce.Objects
{
    public class SpriteElement : AnimatedObject
    {
        int numupdates = 0;

        public SpriteElement(Vector2 position, Sprite sprite, string animation)
            : base(position, sprite, animation)
        {
            // A 16x16 box with Position as its top-left corner, unlike enemies, whose boxes are
            // centred.
            Bounds.X = 0;
            Bounds.Y = 0;
            Bounds.Width = 16;
            Bounds.Height = 16;
            seed = 0;
            Mass = 1;
            physicsTypes.Add(PhysicsTypes.PT_GRAVITY);
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
            }
        }

        public override void Update(GameTime gameTime)
        {
            StartUpdate();
            UpdateLogic(gameTime);
            EndUpdate();
        }

        public override void Register(ObjectManager objectmanager)
        {
            // Only the draw subscription is made here.
            GameState.Current.GetDrawManager("SpriteDrawManager").Subscribe(this);
            base.Register(objectmanager);
        }
    }
}
