/*
 * Partitions 2D space into a tree of rectangular nodes so objects and collision partners can be
 * found by area. A node keeps objects in its own list until it holds more than 20, then splits
 * into eight children in four columns by two rows and pushes its objects down. After that, only
 * leaves hold objects, and an object touching several leaves is listed in each. UpdateObjectPos
 * and GetIntersecting first climb to the nearest ancestor that wholly contains the bounds, or to
 * the root, then descend into every child the bounds touch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Debug;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Threading;

namespace DeRail_2D
{
    public class TreeNode
    {
        private int remove_it = 0;
		
		/// <summary>
		/// Counter shared by all nodes, giving each new node the next ID in creation order.
		/// </summary>
		public static int NextID = 0;
		public int ID;
		
		/// <summary>
		/// Integer copy of Min..Max with coordinates truncated toward zero. Every rectangle
		/// containment and intersection test uses it.
		/// </summary>
		public Rectangle Bounds;

        public Vector2 Min { get; protected set; }
        public Vector2 Max { get; protected set; }
        public Vector2 SubDimensions { get; protected set; }
        public Vector2 Dimensions { get; protected set; }
        public Vector2 Center { get; set; }

        public List<TreeNode> SubNodes { get; set; }
        public List<DeRailObject> Objects { get; set; }
        public TreeNode ParentNode { get; set; }
        public bool Root { get; protected set; }

		private Vector2 MinimumSize = Vector2.One;

        public TreeNode(Vector2 min, Vector2 max, Vector2 minimumsize)
        {
			ID = NextID++;
			MinimumSize = minimumsize;
			
            Min = min;
            Max = max;

            Dimensions = Max - Min;
            Center = Min + (Dimensions * 0.5f);
            // Each child is a quarter of the width and half the height, matching the 4 by 2 split.
            // For example, an 800 by 600 node gets 200 by 300 children.
            SubDimensions = new Vector2(Dimensions.X * 0.25f, Dimensions.Y * 0.5f);
			Bounds = new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
			 

            Root = true;
            ParentNode = null;

            Objects = new List<DeRailObject>();
            SubNodes = new List<TreeNode>();            
        }

        public TreeNode(TreeNode parentnode, Vector2 min, Vector2 max, Vector2 minimumsize)
        {
			ID = NextID++;
			MinimumSize = minimumsize;
			
            Min = min;
            Max = max;

            Dimensions = Max - Min;
            Center = Min + (Dimensions * 0.5f);
            SubDimensions = new Vector2(Dimensions.X * 0.25f, Dimensions.Y * 0.5f);
			Bounds = new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
			
            Root = false;
            ParentNode = parentnode;

            Objects = new List<DeRailObject>();
            SubNodes = new List<TreeNode>();
        }

        public void CreateSubs(Vector2 minimumSize)
        {
            // Splitting stops once children would be smaller than minimumSize on either axis. The
            // node then stays a leaf and keeps collecting objects.
            if (SubDimensions.X < minimumSize.X || SubDimensions.Y < minimumSize.Y)
            {
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                Vector2 _min = new Vector2(Min.X + (i * SubDimensions.X), Min.Y);
                Vector2 _max = _min + SubDimensions;
                SubNodes.Add(new TreeNode(this, _min, _max, minimumSize));
            }

            for (int i = 0; i < 4; i++)
            {
                // The bottom row starts half a node lower, so children 4..7 sit below children
                // 0..3.
                Vector2 _min = new Vector2(Min.X + (i * SubDimensions.X), Min.Y + SubDimensions.Y); ;
                Vector2 _max = _min + SubDimensions;
                SubNodes.Add(new TreeNode(this, _min, _max, minimumSize));
            }

            // Runs only after all eight children exist, because re-insertion routes objects down
            // only when SubNodes.Count is 8.
            DistributeObjectsToChildren();
        }
		
		public void Flush()
		{
			Objects.Clear();
			foreach(TreeNode node in SubNodes)
				node.Flush();
		}

        protected void DistributeObjectsToChildren()
        {
            if (SubNodes.Count == 0) return;

            foreach (DeRailObject gameObject in Objects)
            {
                // An object whose position lies inside this node is re-inserted from here, which
                // now sends it into the children. Any other object goes to the parent, or back to
                // this node at the root.
                if (ContainsPosition(gameObject.Position))
                {
                    foreach (TreeNode node in SubNodes)
                    {
                        UpdateObjectPos(gameObject);
                        break;
                    }
                }
                else
                {
                    (ParentNode ?? this).UpdateObjectPos(gameObject);
                }
            }
            Objects.Clear();
        }

        public bool ContainsPosition(Vector2 pos)
        {
                // Inclusive on every edge, so a point on a shared border is inside both
                // neighbouring nodes.
                return pos.X >= Min.X
                    && pos.X <= Max.X
                    && pos.Y >= Min.Y
                    && pos.Y <= Max.Y;
        }
		
		public bool ContainsBounds(ref Rectangle bounds)
		{
			return Bounds.Contains(bounds);
		}
		
		public bool IntersectsBounds(ref Rectangle bounds)
		{
			return Bounds.Intersects(bounds);
		}

        protected void UpdateObjectPos(DeRailObject obj, bool findparent)
        {
			// Climbs while this node does not wholly contain the object's transformed bounds. At
			// the root, which has no parent, the object is handled in place.
			if(findparent && !ContainsBounds(ref obj.TransformedBounds))
            {
                if (ParentNode != null)
                {
                    ParentNode.UpdateObjectPos(obj, true);
                    return;
                }
            }
			
			if(ContainsBounds(ref obj.TransformedBounds) || IntersectsBounds(ref obj.TransformedBounds))
			{
				// Children are called with findparent false so they never climb back up. Each of
				// the eight children keeps the object only if the bounds touch it.
				if (SubNodes.Count == 8)//there are subnodes
				{
                    int update_it = 0;
					while(update_it < SubNodes.Count)
					{
                        SubNodes[update_it].UpdateObjectPos(obj, false);
                        update_it++;
					}
				}
				else if(!Objects.Contains(obj))
				{
					// The Contains check stops an object being listed twice in one leaf. Node ends
					// up as the last leaf that took the object, and leaves it occupied before are
					// not cleared here.
					Objects.Add(obj);
					obj.Node = this;
					// The 21st object triggers a split attempt. If CreateSubs declines, every
					// further add retries it.
					if(Objects.Count > 20)
					{
						CreateSubs(MinimumSize);
					}
				}
			}
        }

        public void UpdateObjectPos(DeRailObject obj)
        {
            UpdateObjectPos(obj, true);
        }

        public void RemoveObject(DeRailObject obj)
        {
            // A split node forwards removal to all children, since the object may be listed in
            // several leaves.
            if (SubNodes.Count == 8)
            {
                remove_it = 0;
                while(remove_it < SubNodes.Count)
                {
                    SubNodes[remove_it].RemoveObject(obj);
                    remove_it++;
                }
            }
            else
            {
                Objects.Remove(obj);
            }
        }

        public TreeNode GetNode(Vector2 position)
        {
            // Points outside this node are resolved from the parent. The root returns itself even
            // when the point lies outside it.
            if (!ContainsPosition(position))
            {
                if (ParentNode != null)
                    return ParentNode.GetNode(position);
                else return this;
            }

            if(SubNodes.Count == 8)
            {
                // For a point on a shared border, the first child in list order wins.
                foreach (TreeNode node in SubNodes)
                {
                    if (node.ContainsPosition(position))
                        return node.GetNode(position);
                }

                return this;
            }
            else return this;
        }

        public List<TreeNode> GetSurrounding()
        {
            // Holds this node plus the leaves one node-width or node-height away in each of the
            // eight directions. Entries can repeat, or be the root when a point lies outside the
            // tree.
            List<TreeNode> nodes = new List<TreeNode>(9);

            nodes.Add(this);
            nodes.Add(GetNode(Center + Dimensions));
            nodes.Add(GetNode(Center - Dimensions));
            nodes.Add(GetNode(Center + new Vector2(Dimensions.X, 0)));
            nodes.Add(GetNode(Center + new Vector2(-Dimensions.X, 0)));
            nodes.Add(GetNode(Center + new Vector2(Dimensions.X, -Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(-Dimensions.X, Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(0, -Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(0, Dimensions.Y)));

            return nodes;
        }
		
		public void GetIntersecting(ref Rectangle newBounds, ref Rectangle currBounds, ref List<TreeNode> nodes, bool findparent)
		{
			// Climbs until a node contains both the new and the current bounds, or until the root
			// is reached.
			if(findparent && (!Bounds.Contains(newBounds) || !Bounds.Contains(currBounds)))
			{
				if(ParentNode != null)
				{
					ParentNode.GetIntersecting(ref newBounds, ref currBounds, ref nodes, true);
					return;
				}
			}
			
			// Adds every leaf touched by either rectangle, so the result covers both the current
			// and the new position.
			if (Bounds.Contains(newBounds) || Bounds.Contains(currBounds) ||
				Bounds.Intersects(newBounds) || Bounds.Intersects(currBounds))
			{
				if (SubNodes.Count == 8)//there are subnodes
				{
					for(int i = 0; i < SubNodes.Count; i++)
    				{
						SubNodes[i].GetIntersecting(ref newBounds, ref currBounds, ref nodes, false);
					}
				}
				else
				{
					nodes.Add(this);
				}
			}
		}

        public List<TreeNode> GetInRadius(Vector2 center, float radius)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            // A radius up to one node width uses the fixed 3 by 3 neighbourhood.
            if (radius <= Dimensions.X)
                return GetSurrounding();

            // Counts whole node widths in the radius, rounded down. For example, width 100 and
            // radius 250 give relrad 2, so 25 points on a 5 by 5 grid are looked up, starting two
            // node sizes before Center.
            int relrad = (int)(radius/Dimensions.X);

            Vector2 min = Center - Dimensions * relrad;

            for (int i = 0; i <= relrad * 2; i++)
            {
                for (int j = 0; j <= relrad * 2; j++)
                {
                    nodes.Add(GetNode(min + new Vector2(j*Dimensions.X,i*Dimensions.Y)));
                }
            }

            return nodes;
        }

		public void CollisionCheck(DeRailObject gameObject, ref Vector2 newPos, ref Vector2 velocity, Rectangle currBounds, ref Rectangle newBounds, ref List<DeRailObject> collidedwith)
		{
            // An object with the CT_WORLD collision type is never tested from here.
            if (gameObject.ContainsCollisionType(StaticCollisionTypes.CT_WORLD)) return;

            Rectangle checkobjbounds;
			foreach (DeRailObject obj in Objects)
			{
				// Objects already in collidedwith, for example found through another leaf, are
				// skipped.
				if (obj != gameObject)
                    if (!collidedwith.Contains(obj))
				{
                    // The other object's bounds are taken at its current Position.
                    checkobjbounds = obj.CalcBounds(obj.Position);

                    if (newBounds.Intersects(checkobjbounds))
					{
                        collidedwith.Add(obj);

						// Collide receives newPos, velocity and newBounds by reference. Later
						// objects in this loop are tested against whatever newBounds holds after
						// the call.
						gameObject.Collide(obj, ref newPos, ref velocity, currBounds, ref newBounds, checkobjbounds);
					}
				}
			}
		}
    }
}
