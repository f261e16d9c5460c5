/*
 * Keeps the registered objects in a list and an OctTree, and moves objects between update managers
 * and draw managers. While CollisionCheck runs, register and remove calls are queued instead of
 * applied, so the list and tree stay unchanged during the check. The queues are replayed once the
 * tree check returns. Objects carrying the world collision type return before the check and queue
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Update;

namespace DeRail_2D.Components.Objects
{
    public enum ObjectUpdateOrder
    {
        ObjectFirst,
        ComponentsFirst
    }

    public class ObjectManager : DeRailDrawableComponent, IUpdateable, IDrawable
    {
        public List<DeRailObject> Objects
        {
            get;
            set;
        }

        public OctTree ObjectTree
        {
            get;
            set;
        }

        /// <summary>
        /// True only while CollisionCheck is inside the tree check; RegisterObject and RemoveObject
        /// read it to decide whether to queue.
        /// </summary>
        private bool CheckingCollision = false;
        private List<DeRailObject> InQueue = new List<DeRailObject>();
        private List<DeRailObject> OutQueue = new List<DeRailObject>();
        public ObjectManager(DeRailGame game)
            : base(game)
        {
            UpdateOrder = 1;
            DrawOrder = 0;

            // ObjectTree is not created here; RegisterObject and Flush call into it, so it must be
            // assigned before either runs.
            Objects = new List<DeRailObject>();
        }

        public void RegisterObject(DeRailObject go)
        {
            if (CheckingCollision)
            {
                InQueue.Add(go);
                return;
            }
            // Registering an object twice is a no-op.
            if (Objects.Contains(go))
            {
                return;
            }
            Objects.Add(go);
            ObjectTree.UpdateObjectPos(go);
            go.Register(this);
        }

        public void RemoveObject(DeRailObject go)
        {
            if (CheckingCollision)
            {
                OutQueue.Add(go);
                return;
            }
            // Removing an object that is not registered does nothing.
            if (!Objects.Contains(go))
            {
                return;
            }
            Objects.Remove(go);
            UnsubscribeFromDraw(go);
            UnsubscribeFromUpdate(go);
            go.UnRegister();
        }

        public void Flush()
        {
            foreach(DeRailObject o in Objects)
            {
                if (o.UpdateManager != null)
                    o.UpdateManager.Unsubscribe(o);
                if (o.DrawManager != null)
                    o.DrawManager.Unsubscribe(o);
                o.UnRegister();
            }
            // Cleared after the loop because removing entries from a List inside foreach throws.
            Objects.Clear();
            ObjectTree.Flush();
        }

        /// <summary>
        /// Detaches the object from its previous update manager first, so through this path it sits
        /// in at most one; returns true in every case.
        /// </summary>
        public bool SubscribeToUpdate(DeRailObject go, UpdateManager manager)
        {
            if (go.UpdateManager != null)
                go.UpdateManager.Unsubscribe(go);
            go.UpdateManager = manager;
            manager.Subscribe(go);
            return true;
        }

        public bool SubscribeToDraw(DeRailObject go, DrawManager manager)
        {
            if (go.DrawManager != null)
                go.DrawManager.Unsubscribe(go);
            go.DrawManager = manager;
            manager.Subscribe(go);
            return true;
        }

        /// <summary>
        /// Only the manager's subscription is dropped; go.UpdateManager keeps its old value.
        /// </summary>
        public bool UnsubscribeFromUpdate(DeRailObject go)
        {
            if (go.UpdateManager != null)
                go.UpdateManager.Unsubscribe(go);
            return true;
        }

        public bool UnsubscribeFromDraw(DeRailObject go)
        {
            if (go.DrawManager != null)
                go.DrawManager.Unsubscribe(go);
            return true;
        }

        public void CollisionCheck(DeRailObject gameObject, ref Vector2 newPos, ref Vector2 velocity)
        {
            if (gameObject.ContainsCollisionType(StaticCollisionTypes.CT_WORLD))
                return;

            // Set before the tree check so any RegisterObject or RemoveObject it triggers is
            // queued instead of changing Objects mid-check.
            CheckingCollision = true;
            Rectangle oldBounds = gameObject.TransformedBounds;
            Rectangle newBounds = gameObject.CalcBounds(newPos);
            if (ObjectTree != null)
                ObjectTree.CollisionCheck(gameObject, ref newPos, ref velocity, ref oldBounds, ref newBounds);
            CheckingCollision = false;
            // Replays the queued calls now that the flag is clear, so they take the normal path.
            ProcessInOutQueue();

        }

        /// <summary>
        /// Additions run before removals, so an object queued for both ends up removed: InQueue [A]
        /// and OutQueue [A] register A, then remove it.
        /// </summary>
        protected void ProcessInOutQueue()
        {
            if (InQueue.Count > 0)
            {
                for (int i = 0; i < InQueue.Count; i++)
                {
                    RegisterObject(InQueue[i]);
                }
                InQueue.Clear();
            }
            if (OutQueue.Count > 0)
            {
                for (int i = 0; i < OutQueue.Count; i++)
                {
                    RemoveObject(OutQueue[i]);
                }
                OutQueue.Clear();
            }
        }
    }
}
