/*
 * Holds a list of subscribed objects and updates them through the overridable UpdateLogic. Update
 * raises Updating around UpdateLogic, so Subscribe and Unsubscribe called meanwhile are queued in
 * InQueue and OutQueue and applied by ProcessInOutQueues afterwards; Priority orders managers when
 * sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects;

namespace DeRail_2D.Components.Update
{
    public class UpdateManager : DeRailComponent, IComparable<UpdateManager>
    {
        #region Properties
        public int Priority { get; set; }
        public string Name { get; protected set; }
        protected List<DeRailObject> Subscribers { get; set; }
        protected List<DeRailObject> InQueue { get; set; }
        protected List<DeRailObject> OutQueue { get; set; }
        public bool Updating { get; protected set; }
        #endregion
        #region Constructor
        public UpdateManager(DeRailGame game)
            : this(game,"UpdateManager")
        {
        }
        public UpdateManager(DeRailGame game, string name)
            : base(game)
        {
            Name = name;
            Subscribers = new List<DeRailObject>();
            InQueue = new List<DeRailObject>();
            OutQueue = new List<DeRailObject>();
        }
        #endregion
        public void Flush()
        {
            // Iterates over a copy since Unsubscribe removes from Subscribers when not updating.
            foreach (DeRailObject go in Subscribers.ToList())
            {
                Unsubscribe(go);
            }
        }
        /// <summary>
        /// Outside an update pass, adds go once and sets its UpdateManager, returning false on a
        /// repeat; during a pass it queues go and returns false.
        /// </summary>
        public virtual bool Subscribe(DeRailObject go)
        {
            if (!Updating)
            {
                if (Subscribers.Contains(go))
                {
                    return false;
                }
                Subscribers.Add(go);
                go.UpdateManager = this;
                return true;
            }
            InQueue.Add(go);
            return false;
        }

        public virtual bool Unsubscribe(DeRailObject go)
        {
            if (!Updating)
            {
                // Returns true and clears go.UpdateManager even if go was not subscribed.
                Subscribers.Remove(go);
                go.UpdateManager = null;
                return true;
            }
            OutQueue.Add(go);
            return false;
        }

        protected virtual void UpdateLogic(GameTime gameTime)
        {
        }
        public override void Update(GameTime gameTime)
        {
            Updating = true;
            UpdateLogic(gameTime);
            Updating = false;
            ProcessInOutQueues();
            base.Update(gameTime);
        }
        protected virtual void ProcessInOutQueues()
        {
            if (Updating)
            {
                return;
            }
            // Additions run before removals, so an object queued for both in one pass ends up
            // unsubscribed; repeated additions are rejected by Subscribe's Contains check.
            foreach (DeRailObject go in InQueue)
            {
                Subscribe(go);
            }
            foreach (DeRailObject go in OutQueue)
            {
                Unsubscribe(go);
            }
            InQueue.Clear();
            OutQueue.Clear();
        }
        public int CompareTo(UpdateManager other)
        {
            // Ascending Priority, so lower values come first after List.Sort.
            return Priority.CompareTo(other.Priority);
        }
    }
}
