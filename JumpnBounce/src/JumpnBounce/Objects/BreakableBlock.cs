#if _ANDROID_
#endif
using System;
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
namespace JumpnBounce.Objects
{
    public class BreakableBlock:AnimatedObject,Interfaces.IMakeEnemyTurn
    {
        public bool Enabled { get; set; }

        public bool DrawEnabled = true;

        public BreakableBlock(Vector2 position, Sprite sprite):base(position,sprite,"Idle")
        {
            Enabled = true;
            Bounds.X = 0;
            Bounds.Y = 0;
            Bounds.Width = 16;
            Bounds.Height = 16;
            Mass = 1.0f;
            seed = 0;


            physicsTypes.Add(DeRail_2D.Components.Physics.PhysicsTypes.Fixed);

            collisionTypes.Add(CollisionTypes.Solid);
            collisionTypes.Add(CollisionTypes.Stompable);
            collisionTypes.Add(CollisionTypes.Deadly);
            collisionTypes.Add(CollisionTypes.Interactable);
            collisionTypes.Add(StaticCollisionTypes.CT_WORLD);
            collisionTypes.Add(StaticCollisionTypes.CT_UP);
            collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            collisionTypes.Add(StaticCollisionTypes.CT_LEFT);
            collisionTypes.Add(StaticCollisionTypes.CT_RIGHT);
        }
        int numupdates = 0;
        #region Handle Updating

        public override void Update(GameTime gameTime)
        {
            if (Enabled == false)
            {
                if (Node != null)
                {
                    Node.RemoveObject(this);
                    DrawManager.Unsubscribe(this);
                    Node = null;
                }

                return;
            }


            if (numupdates < 2)
            {
                numupdates++;
                UpdateNode();
                TransformedBounds = this.CalcBounds(Position);
                Moved = false;
            }


        }
        #endregion

        public override void Register(ObjectManager objectmanager)
        {
            GameState.Current.GetDrawManager("SpriteDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            base.Register(objectmanager);
        }
        #region Handle Events

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            if (Enabled == false)
                return;

            if (obj is global::JumpnBounce.Objects.PlayerObject)
            {
                if (((global::JumpnBounce.Objects.PlayerObject)obj).Smashing == true || ((global::JumpnBounce.Objects.PlayerObject)obj).UpSmashing == true)
                {
                    if (other_v1.Y != 0 && other_v2.Y == 0)
                    {
                        SoundManager.PlayCue("Break_1",this);
                        Enabled = false;
                        DrawEnabled = false;
                        ((global::JumpnBounce.Objects.PlayerObject)obj).Smashing = false;
                        collisionTypes.Clear();
                        SaveGame.PuzzleRun.Current.CurrentExtrasScore += GlobalSettings.Instance.BreakBlock_Points;
                        Break();
                    }
                }
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
        #endregion

        #region Handle Drawing

        public void Break()
        {
            Enabled = false;
            DrawEnabled = false;
            collisionTypes.Clear();
            ParticleSystems.BreakablePS.GetSystem(Sprite.SID).Burst(Position);
        }
       
        public override void Draw(GameTime gameTime)
        {
            if (DrawEnabled)
                base.Draw(gameTime);

        }
        #endregion
    }
}
