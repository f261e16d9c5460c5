using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using DeRail_2D.Utils.UpdateTree;

namespace DeRail_2D
{
    public class OctTree
    {
        private TreeNode Root { get; set; }
        private Vector4 Edges { get; set; }
        private Vector2 MinimumNodeSize { get; set; }

        private List<TreeNode> collisionchecknodes = new List<TreeNode>();
        private List<DeRailObject> collidedwith = new List<DeRailObject>();

        /// <summary>
        /// Creates a new tree with the given edges.
        /// </summary>
        /// <param name="edges">
        /// X = top edge,
        /// Y = right edge,
        /// Z = bottom edge,
        /// W = left edge,
        /// Edge value is inclusive!
        /// </param>
        public OctTree(Vector4 edges)
        {
            Edges = edges;
            // The edges map to min = (left, top) and max = (right, bottom). For example, edges (0,
            // 640, 480, 0) give a root spanning (0,0) to (640,480).
            Vector2 min = new Vector2(edges.W, edges.X);
            Vector2 max = new Vector2(edges.Y, edges.Z);
            // Subdivision stops once a child would be narrower than 32 or shorter than 32 units.
            MinimumNodeSize = new Vector2(32, 32);
            Root = new TreeNode(min, max, MinimumNodeSize);
            Root.CreateSubs(MinimumNodeSize);
        }

        public void UpdateObjectPos(DeRailObject obj)
        {
            Root.UpdateObjectPos(obj);
        }

        public List<TreeNode> GetSurronding(TreeNode node)
        {
            return node.GetSurrounding();
        }

        public void Flush()
        {
            Root.Flush();
        }

        public void CollisionCheck(DeRailObject gameObject, ref Vector2 newPos, ref Vector2 velocity, ref Rectangle currBounds, ref Rectangle newBounds)
        {
            // World objects never collide with other world objects...
            if (gameObject.ContainsCollisionType(Components.Physics.StaticCollisionTypes.CT_WORLD))
                return;

            // Make sure, we have a node...
            if (gameObject.Node == null)
                Root.UpdateObjectPos(gameObject);
            // Give up, if still no node exists.
            if (gameObject.Node == null)
                return;

            // Both lists are reused across calls, so they must be cleared before each check.
            collisionchecknodes.Clear();

            // With findparent true, the search first climbs from the object's node to one that
            // contains both the current and the new bounds.
            gameObject.Node.GetIntersecting(ref newBounds, ref currBounds, ref collisionchecknodes, true);

            // One list is shared by all visited leaves, so an object stored in several leaves is
            // collided with only once per check.
            collidedwith.Clear();

            foreach (TreeNode node in collisionchecknodes)
                node.CollisionCheck(gameObject, ref newPos, ref velocity, currBounds, ref newBounds, ref collidedwith);
        }
    }
}
