using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Utils.Collections;
using DeRail_2D.Components.Objects.ObjectComponents;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Draw;

namespace DeRail_2D.Components.Objects
{
    public class DeRailObject : IHasKey
    {
        #region Attributes
        /// <summary>
        /// The ViewPort of the current scene.
        /// </summary>
        protected DeRailViewPort ViewPort;

        /// <summary>
        /// Unique IDentifier.
        /// </summary>
        public static int NextOID = 0;
        
        public List<ObjectComponent> Components { get; protected set; }

        public int OID { get; protected set; }
        /// <summary>
        /// The key for IHasKey is the OID, so it is only as unique as the OIDs assigned.
        /// </summary>
        public int UniqueKey { get { return OID; } }
        
        public DateTime LastUpdate { get; protected set; }
        public bool Updating { get; protected set; }
        public ObjectUpdateOrder UpdateOrder { get; set; }

        /// <summary>
        /// Next(255) yields 0 to 254, so the seed is never 255.
        /// </summary>
        public byte seed = (byte)Random.Shared.Next(255);
        
        /// <summary>
        /// Lists of different collisions and physics types assigned to this object.
        /// </summary>
        public List<CollisionTypes> collisionTypes = new List<CollisionTypes>();
        public List<PhysicsTypes> physicsTypes = new List<PhysicsTypes>();
        
        /// <summary>
        /// Standard dimension of the object.
        /// Doesn't have to correspond to the texture size.
        /// </summary>
        public Rectangle Bounds;
        public Rectangle TransformedBounds;

        /// <summary>
        /// Position Vector2 and last calculated velocity Vector2.
        /// </summary>
        public Vector2 Position = Vector2.Zero;
        public Vector2 Velocity = Vector2.Zero;
        private Vector2 LastPosition { get; set; }
        public bool Moved { get; set; }

        /// <summary>
        /// Physical mass in kg.
        /// </summary>
        public float Mass = 1f;
		
        /// <summary>
        /// True while this object is standing on the ground.
        /// </summary>
        public bool onGround;
        #endregion
        #region Members
        /// <summary>
        /// Initializing variables and standard values.
        /// </summary>
        public DeRailObject()
        {
            this.ViewPort = DeRailGame.Instance.ViewPort;
            this.AssignOID();
            // Starting far from any real position makes the first EndUpdate see a change, so Moved
            // is set and TransformedBounds is filled on the first update.
            this.LastPosition = Vector2.One * float.MaxValue;
            this.UpdateOrder = ObjectUpdateOrder.ObjectFirst;
        }
    
        /// <summary>
        /// Register this object to an object manager.
        /// </summary>
        /// <param name="objectmanager">Object to register to.</param>
        public virtual void Register(ObjectManager objectmanager)
        {
            this.ObjectManager = objectmanager;
        }

        /// <summary>
        /// Unregisters this object from the ObjectManager.
        /// </summary>
        public virtual void UnRegister()
        {
            this.ObjectManager = null;
        }

        /// <summary>
        /// Awards a new unique OID (Object ID) to this object.
        /// </summary>
        public void AssignOID()
        {
            // Sequential IDs from a static counter shared by all instances, starting at 0.
            OID = NextOID;
            NextOID++;
        }

        /// <summary>
        /// Assigns the given OID (Object ID).
        /// </summary>
        /// <param name="oid">(Object ID) to assign.</param>
        /// <returns>Always true.</returns>
        public bool AssignOID(int oid)
        {
            OID = oid;
            // Keeps the counter above every ID handed out, so later automatic IDs don't reuse it.
            // Example: assigning 10 while NextOID is 3 sets NextOID to 11. An ID below NextOID
            // leaves the counter alone and is not checked for being in use.
            if (OID >= NextOID)
                NextOID = OID + 1;
            return true;
        }

        /// <summary>
        /// Stamps this Object with the current DateTime as last update.
        /// </summary>
        public void UpdateLastUpdated()
        {
            LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Returns a component assigend to this object with the given name/content, but null if not found.
        /// </summary>
        /// <param name="name">Name of the component to return/find.</param>
        /// <returns>The component assigned to this object called name, null if not found.</returns>
        public ObjectComponent GetComponent(string name)
        {
            // Returns the first component whose Name matches. Returns null when the list is unset
            // or nothing matches.
            if (Components != null)
                foreach (ObjectComponent oc in Components)
                    if (oc.Name == name)
                        return oc;
            return null;
        }

        /// <summary>
        /// Performs actions needed before updating this DeRailObject.
        /// Sets Updating = true.
        /// </summary>
        public virtual void StartUpdate()
        {
            // Updating is true only between StartUpdate and EndUpdate, so other code can tell when
            // this object is in the middle of its own update.
            this.Updating = true;
        }
        /// <summary>
        /// Performs actions needed after updating this DeRailObject.
        /// Sets Updating = false.
        /// </summary>
        public virtual void EndUpdate()
        {
            this.Updating = false;

            // Check for movement...
            if (Position != LastPosition)
            {
                Moved = true;
                LastPosition = Position;
            }

            // Update the screen position, even if Object didn't move on its own (world could have moved).
            if (Moved)
            {
                // Position is truncated toward zero. Example: Bounds.X -8 with Position.X 100.7
                // gives X 92.
                TransformedBounds.X = Bounds.X + (int)Position.X;
                TransformedBounds.Y = Bounds.Y + (int)Position.Y;
                TransformedBounds.Width = Bounds.Width;
                TransformedBounds.Height = Bounds.Height;
            }
        }
        #region Update
        /// <summary>
        /// Updates all appended components.
        /// </summary>
        public virtual void UpdateComponents(GameTime gameTime)
        {
            if (Components != null)
                foreach (ObjectComponent component in Components)
                    component.Update(gameTime);
        }
        /// <summary>
        /// Updates this DeRailObject.
        /// </summary>
        /// <param name="gameTime">GameTime as xna GameTime object.</param>
        public virtual void Update(GameTime gameTime)
        {
            this.StartUpdate();

            // Update Order
            switch (UpdateOrder)
            {
                case ObjectUpdateOrder.ComponentsFirst:
                    UpdateComponents(gameTime);
                    UpdateLogic(gameTime);
                    break;
                case ObjectUpdateOrder.ObjectFirst:
                    UpdateLogic(gameTime);
                    UpdateComponents(gameTime);
                    break;
            }

            // Runs after logic and components, so the movement check sees this frame's final
            // Position.
            this.EndUpdate();
        }

        /// <summary>
        /// Node in which this object resides (for performance).
        /// </summary>
        public TreeNode Node;

        /// <summary>
        /// Keeps the spatial tree in step with Position. It is called at the end of UpdateLogic, so
        /// overrides of UpdateLogic that skip the base must call it themselves.
        /// </summary>
        public virtual void UpdateNode()
        {
            if (Node != null)
                Node.UpdateObjectPos(this);
            else
                ObjectManager.ObjectTree.UpdateObjectPos(this);
        }
        
        public ObjectManager ObjectManager;
        public UpdateManager UpdateManager;
        public DrawManager DrawManager;

        /// <summary>
        /// Logical Update function. Overwrite this to do your job.
        /// </summary>
        public virtual void UpdateLogic(GameTime gameTime)
        {
            // Local container for write operations
            Vector2 newpos = Position;
            Vector2 newvelocity = Velocity;
			
            // Temporary force counter, all forces to be applied.
            Vector2 a = Vector2.Zero;
			Vector2 f = Vector2.Zero;

            // Deltatime
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			
            // Object physics (no world physics)
			this.ApplyPhysics(ref f);
            // The summed force is turned into a velocity change over this frame's elapsed seconds.
            // A zero dt leaves the velocity and position unchanged.
            a = Physics.Physics.CalcAcceleration(f, this.Mass) * dt;
			newvelocity = Physics.Physics.CalcVelocity(this.Velocity, a);
			// Only downward (positive Y) speed is capped. Upward speed is unlimited. Example: 20
			// becomes 15.
			if (newvelocity.Y > 15) newvelocity.Y = 15;
			// A small positive fall speed is raised to 1, so a falling object always moves at
			// least 1 unit per second. Example: 0.3 becomes 1. Zero and negative values are kept.
			if ((newvelocity.Y > 0) && (newvelocity.Y < 1))
				newvelocity.Y = 1;
			newpos += newvelocity * dt;
			
            // Desired collision with the world (Object manager) and other objects.
			this.ObjectManager.CollisionCheck(this, ref newpos, ref newvelocity);
			
            // if Velocity dictates Movement, then the Object can't possibly be on the ground!
			if (newvelocity.Y != 0)
				onGround = false;

            // Updating position and new velocity.
            Position = newpos;
            Velocity = newvelocity;

            // Runs after Position is assigned so the tree files the object under its new location.
            // Without a Node it falls back to the manager's tree, which again needs a registered
            // ObjectManager.
            this.UpdateNode();
        }

        /// <summary>
        /// Calculates the bounds at the given position.
        /// </summary>
        /// <param name="position">The position of the object at which to calculate bounds.</param>
        /// <returns>The bounds in world coordinates to the given position.</returns>
        public virtual Rectangle CalcBounds(Vector2 position)
        {
            // Same offset as TransformedBounds, with truncation toward zero. Example: Bounds at
            // (-8, -16) and position (50.9, 20.2) gives (42, 4).
            Rectangle result = Bounds;
            result.X += (int)position.X;
            result.Y += (int)position.Y;
            return result;
        }

        /// <summary>
        /// This function is called every time this object and another collied in an update step. Implement to respond accordingly.
        /// Don't execute any heavy code, as this function is being called for EVERY instance! You don't want to connect to MySQL on every collision for all instances...
        /// </summary>
        /// <param name="obj">The object this object collided with.</param>
        /// <param name="me_v1">velocity of this object before the collision.</param>
        /// <param name="me_v2">velocity of this object after the collision (corrected by physics).</param>
        /// <param name="other_v1">velocity of the other object before the collision.</param>
        /// <param name="other_v2">velocity of the other object after the collision.</param>
        public virtual void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Be very careful with this one!!
        }

        public virtual void ApplyPhysics(ref Vector2 forces)
        {
            // If the Object is gravitiable, then apply gravitional forces...
            if (ContainsPhysicsType(Physics.PhysicsTypes.PHYSICS_MOVEABLE) && ContainsPhysicsType(Physics.PhysicsTypes.PHYSICS_GRAVITY))
                forces += Physics.Physics.GravityForce2D(this.Mass);
        }

        
        /// <summary>
        /// Collision callcalculation method. Do not override at all, if not absolutely and perfectly sure of what your're doing.
        /// </summary>
        /// <param name="obj">The object to check collision with.</param>
        /// <param name="newPos">The (to-be) new position. Change when colliding.</param>
        /// <param name="newVelocity">The (to-be) new velocity. Change opposed to previous velocity.</param>
        /// <param name="currBounds">The (here current) bounds. newpos - curbounds = new collision bounds.</param>
        /// <param name="newBounds">The (to-be) new bounds if collision occurs. DO NOT CHANGE HERE! ONLY CHANGE newPos and newVelocity.</param>
        /// <param name="objBounds">The (current) bounds of this other object.</param>
        public virtual void Collide(DeRailObject obj, ref Vector2 newPos, ref Vector2 newVelocity, Rectangle currBounds, ref Rectangle newBounds, Rectangle objBounds)
        {
			
			// 'obj' must be the world object, so that collision is always symmetrical (necessary in TreeNode for double collision)
			if (obj.ContainsCollisionType(StaticCollisionTypes.CT_WORLD))
			{
                // Only obj is tested for CT_WORLD, so only the moving object's newPos and
                // newVelocity are corrected. obj's position and velocity are never changed here.
                if (onGround)
                {
                    // Collision up/down...
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_DOWN) && ContainsCollisionType(StaticCollisionTypes.CT_UP))
                    {
                        // The object's bottom lands on obj's top. checkhigh >= 0 means the current
                        // bottom is still at or above obj's top; checklow < 0 means the new bottom
                        // has sunk into it. Example: obj top 100, current bottom 98, new bottom
                        // 104 gives checkhigh 2 and checklow -4, so the object is lifted 4 to rest
                        // exactly at 100.
                        int checklow = (objBounds.Y - (newBounds.Y + newBounds.Height));
                        int checkhigh = (objBounds.Y - (currBounds.Y + currBounds.Height));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.Y = 0;
                            newPos.Y += checklow;
                            newBounds.Y += checklow;
                            onGround = true;
                            // Rectangle.Intersects does not count touching edges as overlap, so
                            // after the snap this normally returns early with both handlers called
                            // once. If the rectangles still overlap on the other axis, the next
                            // direction check runs on the corrected newBounds.
                            if (!newBounds.Intersects(objBounds))
                            {
                                // This object gets its velocity before and after the snap. obj's
                                // velocity is unchanged, so it is passed as both before and after.
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_UP) && ContainsCollisionType(StaticCollisionTypes.CT_DOWN))
                    {
                        // The mirror case: the object's top hits obj's bottom. checklow is the
                        // overlap, and subtracting a negative value pushes the object down. Unlike
                        // landing, this leaves onGround untouched.
                        int checklow = (newBounds.Y - (objBounds.Y + objBounds.Height));
                        int checkhigh = (currBounds.Y - (objBounds.Y + objBounds.Height));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.Y = 0;
                            newPos.Y -= checklow;
                            newBounds.Y -= checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    // Collision left/right...

                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_RIGHT) && ContainsCollisionType(StaticCollisionTypes.CT_LEFT))
                    {
                        int checklow = (objBounds.X - (newBounds.X + newBounds.Width));
                        int checkhigh = (objBounds.X - (currBounds.X + currBounds.Width));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.X = 0;
                            newPos.X += checklow;
                            newBounds.X += checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_LEFT) && ContainsCollisionType(StaticCollisionTypes.CT_RIGHT))
                    {
                        int checklow = (newBounds.X - (objBounds.X + objBounds.Width));
                        int checkhigh = (currBounds.X - (objBounds.X + objBounds.Width));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.X = 0;
                            newPos.X -= checklow;
                            newBounds.X -= checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Move horizontal and check...
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_RIGHT) && ContainsCollisionType(StaticCollisionTypes.CT_LEFT))
                    {
                        int checklow = (objBounds.X - (newBounds.X + newBounds.Width));
                        int checkhigh = (objBounds.X - (currBounds.X + currBounds.Width));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.X = 0;
                            newPos.X += checklow;
                            newBounds.X += checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_LEFT) && ContainsCollisionType(StaticCollisionTypes.CT_RIGHT))
                    {
                        int checklow = (newBounds.X - (objBounds.X + objBounds.Width));
                        int checkhigh = (currBounds.X - (objBounds.X + objBounds.Width));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.X = 0;
                            newPos.X -= checklow;
                            newBounds.X -= checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    // Move vertical and check...
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_DOWN) && ContainsCollisionType(StaticCollisionTypes.CT_UP))
                    {
                        int checklow = (objBounds.Y - (newBounds.Y + newBounds.Height));
                        int checkhigh = (objBounds.Y - (currBounds.Y + currBounds.Height));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.Y = 0;
                            newPos.Y += checklow;
                            newBounds.Y += checklow;
                            onGround = true;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_UP) && ContainsCollisionType(StaticCollisionTypes.CT_DOWN))
                    {
                        int checklow = (newBounds.Y - (objBounds.Y + objBounds.Height));
                        int checkhigh = (currBounds.Y - (objBounds.Y + objBounds.Height));
                        if ((checkhigh >= 0) && (checklow < 0))
                        {
                            newVelocity.Y = 0;
                            newPos.Y -= checklow;
                            newBounds.Y -= checklow;
                            if (!newBounds.Intersects(objBounds))
                            {
                                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                }

                // If no collision needs to be corrected, then just hit regularly!
                OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
			} 
			else
			{
				// Neither of the object has priority, so just hit regularly!
				OnCollide(obj, this.Velocity, newVelocity, obj.Velocity, obj.Velocity);
                obj.OnCollide(this, obj.Velocity, obj.Velocity, this.Velocity, newVelocity);
			}
        }
        #endregion
        #region Draw
        /// <summary>
        /// Draws all of this object's components...
        /// </summary>
        /// <param name="gameTime">XNA GameTime</param>
        public virtual void DrawComponents(GameTime gameTime)
        {
            if (Components != null)
                foreach (ObjectComponent c in Components)
                    c.Draw(gameTime);
        }
        /// <summary>
        /// Checks, if this object has the given collision type!
        /// </summary>
        /// <param name="type">Collision type to check for.</param>
        /// <returns>true, if type is contained. false, otherwise.</returns>
        public bool ContainsCollisionType(CollisionTypes type)
        {
            // Linear scan; an empty list gives false, and duplicate entries do no harm.
            for (CCT_i = 0; CCT_i < this.collisionTypes.Count; CCT_i++)
                if (this.collisionTypes[CCT_i] == type)
                    return true;
            return false;
        }
        /// <summary>
        /// Checks, if this object has the given physics type!
        /// </summary>
        /// <param name="type">Physics type to check for.</param>
        /// <returns>true, if type is contained. false, otherwise.</returns>
        public bool ContainsPhysicsType(PhysicsTypes type)
        {
            for (CPT_i = 0; CPT_i < this.physicsTypes.Count; CPT_i++)
                if (this.physicsTypes[CPT_i] == type)
                    return true;
            return false;
        }
        private int CCT_i;
        private int CPT_i;
        /// <summary>
        /// Performs The drawing operation of this DeRailObject.
        /// </summary>
        /// <param name="gameTime">XNA GameTime</param>
        public virtual void Draw(GameTime gameTime)
        {
            DrawComponents(gameTime);
        }
        /// <summary>
        /// The frame during which this DeRailObject has been drawn for the last time.
        /// </summary>
        protected uint LastDrawnOnFrame = 0;
        /// <summary>
        /// Checks, if this Objcet has already been drawn this frame.
        /// </summary>
        public bool DrawnThisFrame { get { return (LastDrawnOnFrame == DeRailGame.Instance.PerformanceTracker.CurrentFrame); } }
        /// <summary>
        /// Perform the drawing operation, but only if not drawn yet...
        /// </summary>
        /// <param name="gameTime">XNA GameTime</param>
        public virtual bool Draw(GameTime gameTime, bool onlyOnce)
        {
            // Only onlyOnce calls check and stamp the frame. A plain Draw, or onlyOnce false,
            // never marks the object as drawn. Returns false only when the draw was skipped.
            if (onlyOnce && DrawnThisFrame)
                return false;

            Draw(gameTime);

            if (onlyOnce)
                LastDrawnOnFrame = DeRailGame.Instance.PerformanceTracker.CurrentFrame;

            return true;
        }
        /// <summary>
        /// Perform the drawing operation, with a technique and performing a check, if only drawn once.
        /// </summary>
        /// <param name="gameTime">XNA GameTime</param>
        public virtual bool Draw(GameTime gameTime, bool onlyOnce, string technique)
        {
            return Draw(gameTime, onlyOnce);
        }
        #endregion
        #endregion
    }
}
