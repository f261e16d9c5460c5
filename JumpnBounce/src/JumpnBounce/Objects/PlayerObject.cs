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
using Microsoft.Xna.Framework.Input;
using DeRailInput;
using Sprites;
using Tilesets;
using JumpnBounce.Statics;

namespace JumpnBounce.Objects
{
    public class PlayerObject : AnimatedObject
    {
        private static PlayerObject Current = null;
        public static string LeftAnim = "Left";
        public static string SmashLeftAnim = "Smash_Left";
        public static string JumpLeftAnim = "Jump_Left";
        public static string RightAnim = "Right";
        public static string SmashRightAnim = "Smash_Right";
        public static string JumpRightAnim = "Jump_Right";
        public static string PickupRightAnim = "Life_Right";
        public static string PickupLeftAnim = "Life_Left";

        public float JumpAbility = 11.0f;
        public float DoubleJumpAbility = 11.0f; //Helps the current momentum that we have to go up after we smash
        public float SmashForce = 14.0f; //Smash force does not need mass that we have
        public float Speed = 240.0f;
        public Vector2 Acceleration = Vector2.Zero;
        public bool DoubleJumped = false;
        public bool Smashing = false;
        public bool UpSmashing = false;
        public bool DisableInput = false;
        public bool HasHitEnd = false;
        public bool LostLife = false;

        protected bool DoTelePort = false;
        protected Vector2 TelePortPos = Vector2.Zero;

        private float timeSinceLastDeath = 0;
       

        private SpriteAnimation anim;

        public PlayerObject(Vector2 position, Sprite sprite, string animation) : base(position, sprite, animation)
        {
            Current = this;
            if (GlobalSettings.Instance.PlayerBounds.Width < 0)
            {
                Bounds.X = -8;
                Bounds.Y = -8;
                Bounds.Width = 16;
                Bounds.Height = 16;
                GlobalSettings.Instance.PlayerBounds = Bounds;
            }
            else
            {
                Bounds = GlobalSettings.Instance.PlayerBounds;
            }
            Mass = 1.0f;

            physicsTypes.Add(DeRail_2D.Components.Physics.PhysicsTypes.Rigid);
            physicsTypes.Add(DeRail_2D.Components.Physics.PhysicsTypes.Gravity);

            collisionTypes.Add(CollisionTypes.Solid);
            collisionTypes.Add(CollisionTypes.Stompable);
            collisionTypes.Add(CollisionTypes.Deadly);
            collisionTypes.Add(CollisionTypes.Interactable);
            collisionTypes.Add(CollisionTypes.CT_UP);
            collisionTypes.Add(CollisionTypes.CT_DOWN);
            collisionTypes.Add(CollisionTypes.CT_LEFT);
            collisionTypes.Add(CollisionTypes.CT_RIGHT);

            GoalPoint();
        }

        public static void StartPickupAnimation()
        {
            if (Current.Velocity.X < 0)
                Current.Animation = PickupLeftAnim;
            else if (Current.Velocity.X > 0)
                Current.Animation = PickupRightAnim;
            else
            {
                if (Current.Animation.EndsWith(LeftAnim))
                    Current.Animation = PickupLeftAnim;
                else if (Current.Animation.EndsWith(RightAnim))
                    Current.Animation = PickupRightAnim;
            }
            SpriteAnimation anim = Current.Sprite.GetAnimation(Current.Animation);
            anim.Start();
        }

        public void GoalPoint()
        {
            Vector2 dir = LevelSettings.GoalPosition - Position;
            if (dir.X > 0)
                Animation = RightAnim;
            else if (dir.X < 0)
                Animation = LeftAnim;

            SpriteAnimation anim = Current.Sprite.GetAnimation(Current.Animation);
            anim.Start();
        }

        public void TelePort(Vector2 pos)
        {
            TelePortPos = pos;
            DoTelePort = true;
        }

        #region Handle Events
        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            if ((LostLife == true) || (HasHitEnd == true))
                return;

            if (SaveGame.PuzzleRun.Current.Lives < 0 && SaveGame.PuzzleRun.Current.CurrentExtraLife <= 0)
                return;

            if (obj is global::JumpnBounce.Objects.Enemies.Enemy)
            {
                if ((LostLife == false) && (timeSinceLastDeath > 0.2f))
                {
                    SoundManager.PlayCue("Death_1",this);
                    LostLife = true;
                    SaveGame.PuzzleRun.Current.Lives--;
                
                    timeSinceLastDeath = 0;
                    if (SaveGame.PuzzleRun.Current.CurrentExtraLife > 0 && SaveGame.PuzzleRun.Current.Lives < 0)
                    {
                        SaveGame.PuzzleRun.Current.Lives++;
                        SaveGame.PuzzleRun.Current.CurrentExtraLife--;
                    }

                    GameStates.PuzzleState.Splat(Position);
                    if (SaveGame.PuzzleRun.Current.Lives >= 0)
                    {
                        if (SaveGame.PuzzleRun.Current.HasCheckpoint)
                            TelePort(SaveGame.PuzzleRun.Current.Checkpoint);
                        else
                            TelePort(LevelSettings.StartPosition);

                        GameStates.PuzzleState.DoFreeze(GlobalSettings.Instance.DeathDelay, "");
                    }
                    else
                    {
                        SaveGame.PuzzleRun.Current.ApplyCurrent(false);

                        GameStates.PuzzleState.DoFade(GlobalSettings.Instance.DeathDelay, "Continue");
                    }
                }
            }
            else if (obj is LevelEnd)
            {
                if (HasHitEnd == false)
                {
                    HasHitEnd = true;
                    if (GameState.Current is GameStates.PuzzleState)
                    {
                        ((GameStates.PuzzleState)GameState.Current).NextLevel();
                    }
                }
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
        #endregion

        #region Handle Input and Updating
        public override void UpdateLogic(GameTime gameTime)
        {
            anim = Sprite.GetAnimation(Animation);
            if (DoTelePort && !GameStates.PuzzleState.Current.Freeze)
            {
                
                    Position = TelePortPos;
                    Velocity = Vector2.Zero;
                    DoTelePort = false;
                    GoalPoint();
                    ParticleSystems.PlayerPS.GetSystem().Spawn(Position);
               
            }

            float elapsedSeconds = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            timeSinceLastDeath += elapsedSeconds;

            //Check if we need to jump
            if (onGround)
            {
                Velocity.Y = (-Mass) * JumpAbility;
                onGround = false;
                DoubleJumped = false;
                Idle = false;
                Smashing = false;
                SoundManager.PlayCue("Bounce_1", this);
            }


            if (UpSmashing== true)
            {
                if (Velocity.Y > 0)
                    UpSmashing = false;
            }

            if (DisableInput == false)
            {
                //Check if we are walking left or right first;
                if (InputHelper.Instance.IsLeft())
                {
                    Velocity.X = -(Speed);


                    if ((Animation == LeftAnim) == false)
                    {
                        if (anim.Looped == true)
                            Animation = LeftAnim;
                        else
                        {
                            if (Animation == SmashRightAnim)
                                Animation = SmashLeftAnim;
                            else if (Animation == JumpRightAnim)
                                Animation = JumpLeftAnim;
                            else if (Animation == PickupRightAnim)
                                Animation = PickupLeftAnim;
                        }
                    }

                }
                else if (InputHelper.Instance.IsRight())
                {
                    Velocity.X = Speed;


                    if ((Animation == RightAnim) == false)
                    {
                        if (anim.Looped == true)
                            Animation = RightAnim;
                        else
                        {
                            if (Animation == SmashLeftAnim)
                                Animation = SmashRightAnim;
                            else if (Animation == JumpLeftAnim)
                                Animation = JumpRightAnim;
                            else if (Animation == PickupLeftAnim)
                                Animation = PickupRightAnim;
                        }
                    }

                }
                else
                {
                    Velocity.X = 0;

                }

                if (anim != null)
                {
                    if (anim.Name != Animation)
                    {
                        SpriteAnimation oldanim = anim;
                        anim = Sprite.GetAnimation(Animation);
                        //If both animations are not looped then pick up where we left off
                        if (anim.Looped == false)
                        {
                            anim.PassedTime = oldanim.PassedTime;
                            anim.CurrentFrame = oldanim.CurrentFrame;
                            anim.Ended = oldanim.Ended;
                        }
                    }
                }

                if ((InputHelper.Instance.IsButtonPressed(Buttons.A) == true) && (DoubleJumped == false))
                {
                    Velocity.Y = -(Mass) * DoubleJumpAbility;
                    DoubleJumped = true;
                    UpSmashing = true; // this sets us so we cannot get an extra bounce
                    Smashing = false; // as smashing is not true, we do not get an extra bounce
                    SoundManager.PlayCue("Jump_1", this);
                    if (Velocity.X > 0)
                        Animation = JumpRightAnim;
                    else if (Velocity.X < 0)
                        Animation = JumpLeftAnim;
                    else
                    {
                        if (Animation.EndsWith(LeftAnim))
                            Animation = JumpLeftAnim;
                        else
                            Animation = JumpRightAnim;
                    }



                    anim = Sprite.GetAnimation(Animation);
                    anim.Start();

                }

                if ((Smashing == false) && (InputHelper.Instance.IsButtonPressed(Buttons.B) == true))
                {

                    Velocity.Y = SmashForce;
                    Smashing = true;
                    UpSmashing = false; // Up smashing to false, as we want to play the flash effect
                    DoubleJumped = false;// As we are falling, we want to reset the flag so that we can
                    // double jump if we land on an interactable object
                    if (Velocity.X > 0)
                        Animation = SmashRightAnim;
                    else if (Velocity.X < 0)
                        Animation = SmashLeftAnim;
                    else
                    {
                        if (Animation.EndsWith(LeftAnim))
                            Animation = SmashLeftAnim;
                        else
                            Animation = SmashRightAnim;
                    }

                    anim = Sprite.GetAnimation(Animation);
                    anim.Start();
                }
                
            }

            Vector2 NewPos = Position;


            Vector2 newVel = Velocity;

            Acceleration = Vector2.Zero;
            Vector2 Acc = Vector2.Zero;

            ApplyPhysics(ref Acc);
            Acceleration = Physics.CalcAcceleration(Acc, Mass) * elapsedSeconds;

            newVel = Physics.CalcVelocity(Velocity, Acceleration);
            NewPos += newVel * elapsedSeconds;
            LostLife = false;

            float vy = newVel.Y;

            ObjectManager.CollisionCheck(this,ref NewPos, ref newVel);
            
            
            if (newVel.Y != 0)
                onGround = false;
            else
            {
                if (vy > 0)
                {
                    ParticleSystems.PlayerPS.GetSystem().Bounce(NewPos + new Vector2(0,8));
                }
            }

            Position = NewPos;

            Velocity = newVel;

            if ((Smashing == true) || (DoubleJumped == true))
            {
                ParticleSystems.PlayerPS.GetSystem().Trace(Position);
            }

            UpdateNode();

            if (anim != null)
            {
                if (anim.Ended)
                {
                    if (Velocity.X > 0)
                        Animation = RightAnim;
                    else if (Velocity.X < 0)
                        Animation = LeftAnim;
                    else
                    {
                        if (Animation.EndsWith(LeftAnim))
                            Animation = LeftAnim;
                        else
                            Animation = RightAnim;
                    }
                }
            }
        }
        #endregion

        #region Handle Drawing
        public override void Draw(GameTime gameTime)
        {
            if (DoTelePort == false && !GameStates.PuzzleState.Current.Freeze)
                base.Draw(gameTime);           
        }
        #endregion

        
    }
}
