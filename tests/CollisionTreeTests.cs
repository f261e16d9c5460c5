/*
 * Checks two behaviours of TreeNode on a 512 by 256 root at the origin with 32 by 32 as its third
 * vector. Inserting enough objects must make the root build eight subnodes and hand an object
 * lying over its left edge to the first one. A radius query from a subnode must reach the nodes
 * around it. Placed builds the 16 by 16 objects the first test inserts.
 */
using System.Collections.Generic;
using DeRail_2D;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>The collision tree's nodes, which the ObjectManager's collision checks walk (job 6).</summary>
    public class CollisionTreeTests
    {
        /// <summary>
        /// Bounds start at the position truncated to int, so (-8, 100) gives a rectangle from x -8
        /// to 8, straddling the root's left edge at 0.
        /// </summary>
        private static DeRailObject Placed(float x, float y)
        {
            DeRailObject placed = new DeRailObject();
            placed.Position = new Vector2(x, y);
            placed.TransformedBounds = new Rectangle((int)x, (int)y, 16, 16);
            return placed;
        }

        [Fact]
        public void UpdateObjectPos_ARootThatSplitsHandsAnObjectOverItsEdgeToItsSubnode()
        {
            // Read only for the getter's effect; the local is never used.
            TestGame unused = TestGame.Game;
            TreeNode root = new TreeNode(Vector2.Zero, new Vector2(512, 256), new Vector2(32, 32));
            DeRailObject overEdge = Placed(-8, 100);
            root.UpdateObjectPos(overEdge);
            for (int i = 0; i < 20; i++)
                root.UpdateObjectPos(Placed(200 + i, 30));

            Assert.Equal(8, root.SubNodes.Count);
            Assert.Contains(overEdge, root.SubNodes[0].Objects);
        }

        [Fact]
        public void GetInRadius_WiderThanTheNode_ReturnsTheNodeAndItsNeighboursOnEverySide()
        {
            TreeNode root = new TreeNode(Vector2.Zero, new Vector2(512, 256), new Vector2(32, 32));
            root.CreateSubs(new Vector2(32, 32));
            TreeNode node = root.SubNodes[1];

            // The radius is 1.5 node widths from the node's centre. Nine results mean the node
            // itself and eight others, of which indices 0, 2 and 6 are checked by name.
            List<TreeNode> near = node.GetInRadius(node.Center, node.Dimensions.X * 1.5f);

            Assert.Equal(9, near.Count);
            Assert.Contains(node, near);
            Assert.Contains(root.SubNodes[0], near);
            Assert.Contains(root.SubNodes[2], near);
            Assert.Contains(root.SubNodes[6], near);
        }
    }
}
