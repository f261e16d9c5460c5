/*
 * A root update node runs the tree's update, then blocks until the shared count of nodes still
 * updating reaches zero. It records how many milliseconds the whole pass took.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;

namespace DeRail_2D.Utils.UpdateTree
{
    public class UpdateTree : UpdateTreeNode
    {
        public bool Updating { get; protected set; }
        public int MaxNodes { get; protected set; }

        public volatile int UpdatingNodes;
        public Mutex UpdatingMutex = new Mutex();
        private DateTime UpdateStart;
        public float UpdateTime;
        public int NumberOfNodes = 0;

        /// <summary>
        /// The default node limit is five per hardware thread; for example, 4 hardware threads give
        /// a MaxNodes of 20.
        /// </summary>
        public UpdateTree(float createChildrenThreshold, int mode) : this(createChildrenThreshold, mode, DeRail_2D.Components.Threading.WorkManager.Instance.HardwareThreads * 5)
        {
        }
        public UpdateTree(float createChildrenThreshold, int mode, int maxnodes) : base(null, null, createChildrenThreshold, mode)
        {
            this.MaxNodes = maxnodes;
        }
        public override void Update(GameTime gameTime)
        {
            this.Updating = true;
            UpdateStart = DateTime.Now;
            base.Update(gameTime);
            // UpdatingNodes is read only while holding UpdatingMutex, both here and in the loop
            // below.
            UpdatingMutex.WaitOne();
                int pending = UpdatingNodes;
            UpdatingMutex.ReleaseMutex();
            while (pending > 0)
            {
                // Sleep(0) gives up the rest of the time slice, so this busy-wait lets other
                // threads run while the count stays above zero.
                Thread.Sleep(0);
                UpdatingMutex.WaitOne();
                    pending = UpdatingNodes;
                UpdatingMutex.ReleaseMutex();
            }
            // This time covers both the base update and the wait for pending nodes.
            UpdateTime = (float)(DateTime.Now - UpdateStart).TotalMilliseconds;
            this.Updating = false;
        }
    }
}
