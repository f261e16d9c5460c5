/*
 * Draws a list of subscribed objects in one pass and lets objects join or leave while that pass
 * runs. Draw raises the Drawing flag around DrawLogic, so Subscribe and Unsubscribe calls made
 * meanwhile go into InQueue and OutQueue, which ProcessInOutQueues applies once drawing ends.
 * Subclasses supply the actual drawing by overriding DrawLogic. A Stopwatch times each Draw, and
 * the next Update turns the accumulated time into FrameMS; Priority orders managers when a list of
 * them is sorted.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Objects;
#endregion

namespace DeRail_2D.Components.Draw
{
    public class DrawManager : DeRailDrawableComponent,IComparable<DrawManager>
    {
        #region Properties
        public int Priority { get; set; }
        public string Name { get; protected set; }
        protected List<DeRailObject> Subscribers { get; set; }
        protected List<DeRailObject> InQueue { get; set; }
        protected List<DeRailObject> OutQueue { get; set; }
        public bool Drawing { get; protected set; }
        /// <summary>
        /// Milliseconds spent in Draw since the previous Update, e.g. 50,000 ticks at a
        /// Stopwatch.Frequency of 10,000,000 give 5 ms.
        /// </summary>
        public float FrameMS;
        protected Stopwatch Timer = new Stopwatch();
        #endregion

        #region Constructor

        public DrawManager(DeRailGame game)
            : this(game, "DrawManager", 1)
        {
        }
        public DrawManager(DeRailGame game, string name, int priority)
            : base(game)
        {
            Name = name;
            Priority = priority;
            Subscribers = new List<DeRailObject>();
            InQueue = new List<DeRailObject>();
            OutQueue = new List<DeRailObject>();
        }
        #endregion
        #region Functions
        public void Flush()
        {
            // Iterates over a copy because Unsubscribe removes from Subscribers when not drawing.
            foreach (DeRailObject go in Subscribers.ToList())
            {
                Unsubscribe(go);
            }
        }

        /// <summary>
        /// Outside a draw pass, adds go once and points its DrawManager here, returning false for a
        /// repeat. During a pass it only queues go and returns false, even though go will be added
        /// once the pass ends.
        /// </summary>
        public virtual bool Subscribe(DeRailObject go)
        {
            if (!Drawing)
            {
                if (Subscribers.Contains(go))
                {
                    return false;
                }
                Subscribers.Add(go);
                go.DrawManager = this;
                return true;
            }
            else
            {
                InQueue.Add(go);
                return false;
            }
        }

        public virtual bool Unsubscribe(DeRailObject go)
        {
            if (!Drawing)
            {
                // Returns true and clears go.DrawManager whether or not go was in the list.
                Subscribers.Remove(go);
                go.DrawManager = null;
                return true;
            }
            else
            {
                OutQueue.Add(go);
                return false;
            }
        }

        public virtual void DrawLogic(GameTime gameTime)
        {
        }
        public virtual void DrawLogic(GameTime gameTime, string technique)
        {
        }
        public override void Draw(GameTime gameTime)
        {
            Drawing = true;
            // Start and Stop accumulate, so several Draw calls before one Update add up into
            // FrameMS.
            Timer.Start();
            DrawLogic(gameTime);
            Timer.Stop();
            Drawing = false;
            ProcessInOutQueues();
            base.Draw(gameTime);
        }
        /// <summary>
        /// Unlike Draw, this overload is not timed, and it leaves the queues pending when
        /// processqueues is false until a later Draw processes them.
        /// </summary>
        public virtual void Draw(GameTime gameTime, string technique, bool processqueues)
        {
            Drawing = true;
            DrawLogic(gameTime, technique);
            Drawing = false;
            if (processqueues)
            ProcessInOutQueues();
            base.Draw(gameTime);
        }
        protected virtual void ProcessInOutQueues()
        {
            if (Drawing)
            {
                return;
            }
            // Additions are applied before removals, so an object queued for both during one pass
            // ends up unsubscribed.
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
        public override void Update(GameTime gameTime)
        {
            // Converts ticks to milliseconds, then resets so the next frame starts counting from
            // zero.
            FrameMS = (float)Timer.ElapsedTicks/(float)Stopwatch.Frequency*1000f;
            Timer.Reset();
            base.Update(gameTime);
        }
        #endregion

        #region CompareTo
        public int CompareTo(DrawManager other)
        {
            return Priority.CompareTo(other.Priority);
        }
        #endregion 
    }
}
