using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Debug;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using Microsoft.Xna.Framework;
using System.Threading;

namespace DeRail_2D.Utils.UpdateTree {
	/// <summary>
	/// Comparer to compare nodes based on their number of objects in the subtree they root.
	/// </summary>
	public class ObjectNumberComparer : IComparer<UpdateTreeNode> {
		/// <summary>
		/// Comparer code.
		/// </summary>
		/// <param name="x">First node.</param>
		/// <param name="y">Second node.</param>
		/// <returns>1 if x has more objects than y, -1 if x has fewer objects than y, 0 if they have the same amount of objects.</returns>
		public int Compare(UpdateTreeNode x, UpdateTreeNode y) {
			// The ordering is ascending, so after Children.Sort the least loaded child is at index
			// 0.
			return x.NumberOfObjects.CompareTo(y.NumberOfObjects);
		}
	}
	/// <summary>
	/// Comparer to compare nodes based on their average update time in the subtree they root.
	/// </summary>
	public class UpdateTimeComparer : IComparer<UpdateTreeNode> {
		/// <summary>
		/// Comparer code.
		/// </summary>
		/// <param name="x">First node.</param>
		/// <param name="y">Second node.</param>
		/// <returns>1 if x has longer updaet time than y, -1 if x has shorter update than y, 0 if they have the same upate time.</returns>
		public int Compare(UpdateTreeNode x, UpdateTreeNode y) {
			return x.AverageUpdateTime.CompareTo(y.AverageUpdateTime);
		}
	}

	/// <summary>
	/// Modes that put this particular update tree into will cause it to break nodes if they contain too many objects or take too long.
	/// </summary>
	public class UpdateTreeMode {
		/// <summary>
		/// Nodes will break if the number of objects in them would be above the allowable limit.
		/// </summary>
		public const int ObjectNumberMode = 0; 
		/// <summary>
		/// Nodes will break if the average update time of the objects would be above the allowable limit.
		/// </summary>
		public const int UpdateTimeMode = 1; 
		/// <summary>
		/// <inheritdoc cref="ObjectNumberComparer"/>
		/// </summary>
		public static ObjectNumberComparer ObjectNumberComparer = new ObjectNumberComparer();
		/// <summary>
		/// <inheritdoc cref="UpdateTimeComparer"/>
		/// </summary>
		public static UpdateTimeComparer UpdateTimeComparer = new UpdateTimeComparer();
	}

	/// <summary>
	/// Represents a Node in an <see cref="UpdateTree"/>.
	/// </summary>
	public class UpdateTreeNode {
		/// <summary>
		/// Mutex for <see cref="Children"/>.
		/// </summary>
		protected Mutex ChildrenMutex = new Mutex();
		/// <summary>
		/// Threshold above which the node's branch will have nodes created. Object number or update time in ms, depends on <see cref="Mode"/>.
		/// </summary>
		private float CreateChildrenThreshold = 500; //Default values
		/// <summary>
		/// Gametime to pass to all the object's update functions when updating.
		/// </summary>
		GameTime GameTime;
		/// <summary>
		/// Is this node the root?
		/// </summary>
		public bool Root;
		/// <summary>
		/// Is this node a leaf node? Leaf nodes are the ones whose objects get updated.
		/// </summary>
		public bool Leaf = true;
		/// <summary>
		/// Running average of the update time of the node's objects.
		/// </summary>
		float AvgUpdateTime = 0f;
		/// <summary>
		/// Mutex for Objects.
		/// </summary>
		protected Mutex ObjectsMutex = new Mutex();
		/// <summary>
		/// <inheritdoc cref="UpdateTreeMode"/>
		/// </summary>
		public int Mode { get; protected set; }
		/// <summary>
		/// Parent node of this node. If null, this is the root.
		/// </summary>
		public UpdateTreeNode Parent { get; protected set; }
		/// <summary>
		/// <inheritdoc cref="UpdateTree"/>
		/// </summary>
		public UpdateTree Tree { get; protected set; }
		/// <summary>
		/// List of child nodes.
		/// </summary>
		public List<UpdateTreeNode> Children { get; protected set; }
		/// <summary>
		/// List of objects in the node.
		/// </summary>
		public List<DeRailObject> Objects { get; protected set; }
		/// <summary>
		/// Records when this node started updating, for update time calculation.
		/// </summary>
		DateTime UpdateStart;
		/// <summary>
		/// Records if the node is currently running its update code.
		/// </summary>
		bool Updating;
		/// <summary>
		/// Dictionary that stores which nodes which objects are in.
		/// </summary>
		protected Dictionary<int, UpdateTreeNode> NodesForOID { get; set; }
		/// <summary>
		/// Number of objects in the node and its children, recursively.
		/// </summary>
		public int NumberOfObjects {
			get {
				int c;
				// A leaf whose Objects was nulled by a split counts as zero.
				if (Leaf) {
					c = 0;
					ObjectsMutex.WaitOne();
					if (Objects != null) {
						c = Objects.Count;
					}
					ObjectsMutex.ReleaseMutex();
					return c;
				}
				else {
					c = 0;
					ChildrenMutex.WaitOne();
					if (Children != null) {
						foreach (UpdateTreeNode n in Children) {
							c += n.NumberOfObjects;
						}
					}
					ChildrenMutex.ReleaseMutex();
					return c;
				}
			}
		}
		/// <summary>
		/// Average update time in ms of objects in the node and its children, recursively.
		/// </summary>
		public float AverageUpdateTime {
			get {
				if (Leaf) {
					return AvgUpdateTime;
				}
				else {
					float c = 0;
					ChildrenMutex.WaitOne();
					if (Children != null) {
						foreach (UpdateTreeNode n in Children) {
							c += n.AverageUpdateTime;
						}
					}
					ChildrenMutex.ReleaseMutex();
					// This is the unweighted mean of the children's averages. For example,
					// children with 2, 0, 0, 0 and 4 ms give 6 / 5 = 1.2 ms.
					if (c > 0) {
						return c / Children.Count;
					}
					return 0;
				}
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tree">Tree to belong to. If this node is the root, function assigns it.</param>
		/// <param name="parent">Parent of this node. If null, this node must be the root.</param>
		/// <param name="createChildrenThreshold">Threshold to create more children. The meaning of this depends on the mode.</param>
		/// <param name="mode">Mode of this node.</param>
		public UpdateTreeNode(UpdateTree tree, UpdateTreeNode parent, float createChildrenThreshold, int mode) {
			Tree = tree;
			Parent = parent;
			// The root is never a leaf, and it alone owns the OID lookup.
			if (Parent == null) {
				Root = true;
				Leaf = false;
				NodesForOID = new Dictionary<int, UpdateTreeNode>();
			}
			// UpdateTree passes a null tree, so the root assigns itself.
			if (Tree == null && this is UpdateTree) {
				Tree = this as UpdateTree;
			}
			Mode = mode;

			CreateChildrenThreshold = createChildrenThreshold;

			Objects = new List<DeRailObject>();

			// The root splits right away. Other nodes start as leaves and count towards
			// NumberOfNodes.
			if (Root) {
				CreateChildren();
			}
			else {
				Tree.NumberOfNodes++;
			}
		}

		/// <summary>
		/// Internal method to actually create the children of this node (and distribute the objects to them).
		/// </summary>
		protected virtual void CreateChildren() {
			if(Children == null)
				Children = new List<UpdateTreeNode>();

			ChildrenMutex.WaitOne();
			// NumberOfNodes counts leaves: every non-root node adds one when created, and each
			// split removes one.
			Tree.NumberOfNodes--; //No longer a leaf, so decrement counter.
			Leaf = false;
			// A split always creates five children.
			for (int c = 0; c < 5; c++) {
				UpdateTreeNode n = new UpdateTreeNode(Tree, this, CreateChildrenThreshold, Mode);
				//We do NOT let children create their own children immediately. This makes it much easier to ensure that there will not be too many nodes.
				Children.Add(n);
			}
			ChildrenMutex.ReleaseMutex();

			//Now distribute objects of this node to the children.
			ObjectsMutex.WaitOne();
			// Objects is set to null after distributing. This is how AddObject and RemoveObject,
			// waiting on ObjectsMutex, detect that the leaf has split and re-route.
			DistributeObjectsToChildren();
			Objects.Clear();
			Objects = null;
			ObjectsMutex.ReleaseMutex();
		}

		/// <summary>
		/// Internal methods to sort children based on <see cref="Mode"/>.
		/// </summary>
		protected virtual void SortChildren() {
			ChildrenMutex.WaitOne();
			switch (Mode) {
				case UpdateTreeMode.ObjectNumberMode:
					Children.Sort(UpdateTreeMode.ObjectNumberComparer);
					break;
				case UpdateTreeMode.UpdateTimeMode:
					Children.Sort(UpdateTreeMode.UpdateTimeComparer);
					break;
			}
			ChildrenMutex.ReleaseMutex();
		}

		/// <summary>
		/// Determines if this node should break into children. Conditions depend on mode.
		/// -Threshold of objects in node and the maximum allowable number of nodes has not been exceeded, or
		/// -Threshold of update time for objects in node and the maximum allowable number of nodes has not been exceeded.
		/// </summary>
		/// <returns>True if the node should break, false otherwise.</returns>
		protected virtual bool ShouldCreateChildren() {
			// Once NumberOfNodes exceeds MaxNodes, no node splits, whatever the load.
			if (Tree.NumberOfNodes > Tree.MaxNodes) {
				return false;
			}
			switch (Mode) {
				case UpdateTreeMode.ObjectNumberMode:
					return (NumberOfObjects > CreateChildrenThreshold);
				case UpdateTreeMode.UpdateTimeMode:
					return (AverageUpdateTime > CreateChildrenThreshold);
			}
			return false;
		}

		/// <summary>
		/// Distributes the node's objects to its children (who are about to be created for the first time).
		/// </summary>
		protected virtual void DistributeObjectsToChildren() {
			ObjectsMutex.WaitOne();
			// The children are re-sorted before each object, so each one goes to the currently
			// least loaded child. In object-number mode, ten objects over five empty children end
			// up two per child.
			foreach (DeRailObject go in Objects) {
				ChildrenMutex.WaitOne();
				SortChildren();
				Children[0].AddObject(go);
				ChildrenMutex.ReleaseMutex();
			}
			ObjectsMutex.ReleaseMutex();
		}

		/// <summary>
		/// Tells a node to add an object. 
		/// -If the node is a leaf, it will just add the object.
		/// -If the node is not a leaf, it will delegate the job to the proper leaf node.
		/// </summary>
		/// <param name="go">The object to add.</param>
		public void AddObject(DeRailObject go) {
			if (Leaf) {
				// Waits until a running worker has finished updating this leaf before its list is
				// changed.
				while (Updating) {
					Thread.Sleep(0);
				}
				ObjectsMutex.WaitOne();
				if (Objects == null) {
					//The node broke into children while we waited, so they take the object.
					ObjectsMutex.ReleaseMutex();
					// This node is no longer a leaf, so the retry delegates to a child.
					AddObject(go);
					return;
				}
				Objects.Add(go);
				// Registering with the root lets RemoveObject reach the leaf directly by OID.
				RegisterObjectNode(go.OID, this);
				ObjectsMutex.ReleaseMutex();

				// The split runs after the mutex is released. All objects, including the new one,
				// then move to the children.
				if (ShouldCreateChildren()) {
					CreateChildren();
					Debugger.WriteLine("UpdateTreeNode Created Children");
				}
			}
			else {
				ChildrenMutex.WaitOne();
				SortChildren();
				//Children are sorted, so the first child is the least loaded one.
				Children[0].AddObject(go);
				ChildrenMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Internally used method to update a node's objects. Saves the time so that objects have update times.
		/// </summary>
		protected virtual void UpdateObjects() {
			Updating = true;
			UpdateStart = DateTime.Now;
			ObjectsMutex.WaitOne();
			if (Objects != null) {
				foreach (DeRailObject go in Objects) {
					if (go != null) {
						go.Update(GameTime);
					}
				}
			}
			ObjectsMutex.ReleaseMutex();
			// This is a moving average that gives the latest run half the weight. For example, a
			// previous 4 ms and a current 2 ms give 3 ms.
			AvgUpdateTime = (AvgUpdateTime * .5f) + (float)((DateTime.Now-UpdateStart).TotalMilliseconds * .5f);

			//If we should, create children now (just in case)
			if (ShouldCreateChildren()) {
				CreateChildren();
				Debugger.WriteLine("UpdateTreeNode Created Children");
			}

			// The counter is decremented only after any split, so UpdateTree.Update also waits for
			// that work.
			Tree.UpdatingMutex.WaitOne();
			Tree.UpdatingNodes--;
			Tree.UpdatingMutex.ReleaseMutex();
			// Cleared last, so AddObject and Update keep waiting until the whole task is finished.
			Updating = false;
		}
		
		/// <summary>
		/// Update method for a node.
		/// </summary>
		/// <param name="gameTime">Gametime to use for object updates.</param>
		public virtual void Update(GameTime gameTime) {
			// Waits for the previous update of this node to finish.
			while (Updating) {
				Thread.Sleep(0);
			}
			GameTime = gameTime;
			if (Leaf) {
				ObjectsMutex.WaitOne();
				//If we have objects, queue our update. (We will be updated on a seperate thread then)
				if (Objects != null && NumberOfObjects > 0) {
					Tree.UpdatingMutex.WaitOne();
					// The counter is incremented before queueing so the tree's wait loop cannot
					// see zero before the task starts.
					Tree.UpdatingNodes++;
					Tree.UpdatingMutex.ReleaseMutex();
					WorkManager.NewTask(new WorkItem(UpdateObjects), false);
				}
				ObjectsMutex.ReleaseMutex();
				return; //Don't do any more
			}
			else {
				ChildrenMutex.WaitOne();
				//Not a leaf, so delegate. Order doesn't matter here.
				if (Children != null) {
					foreach (UpdateTreeNode n in Children) {
						n.Update(gameTime);
					}
				}
				ChildrenMutex.ReleaseMutex();

			}
		}

		/// <summary>
		/// Records which node objects with the supplied id are in. Called when an object is placed in the tree.
		/// </summary>
		/// <param name="oid">Object to register.</param>
		/// <param name="node">Node the object is in.</param>
		protected virtual void RegisterObjectNode(int oid, UpdateTreeNode node) {
			if (Root == false) {
				if (Parent != null) {
					Parent.RegisterObjectNode(oid, node);
				}
			}
			else {
				lock (NodesForOID) {
					if (NodesForOID.ContainsKey(oid)) {
						// Re-registering overwrites the entry, so only the latest leaf per OID is
						// kept.
						NodesForOID[oid] = node;
						return;
					}
					else {
						NodesForOID.Add(oid, node);
					}
				}
			}
		}

		/// <summary>
		/// De-Registers an object's node. Called when object is removed from the tree.
		/// </summary>
		/// <param name="oid">Object to de-register.</param>
		/// <param name="node">Node to de-register with.</param>
		protected virtual void DeRegisterObjectNode(int oid, UpdateTreeNode node) {
			if (Root == false) {
				if (Parent != null) {
					Parent.DeRegisterObjectNode(oid, node);
				}
			}
			else {
				lock (NodesForOID) {
					// The entry is removed only while it still points at this node, so a stale
					// deregistration cannot drop a newer placement.
					if (NodesForOID.ContainsKey(oid) && NodesForOID[oid] == node) {
						NodesForOID.Remove(oid);
					}
				}
			}
		}

		/// <summary>
		/// Internal method to remove an object. If the node is the root, it will have the correct child make the removal.
		/// </summary>
		/// <param name="go">Object to remove.</param>
		public virtual void RemoveObject(DeRailObject go) {
			//If this isn't a leaf, we use lookup through root's dictionary to access the appropriate leaf.
			if(Leaf) {
				ObjectsMutex.WaitOne();
				if (Objects == null) {
					//The node broke into children while we waited, so the object is in one of them now.
					ObjectsMutex.ReleaseMutex();
					// The removal restarts at the root, which looks up the current leaf by OID.
					Tree.RemoveObject(go);
					return;
				}
				Objects.Remove(go);
				DeRegisterObjectNode(go.OID, this);
				ObjectsMutex.ReleaseMutex();
				return;
			}
			else if (Root && NodesForOID.ContainsKey(go.OID)) {
				NodesForOID[go.OID].RemoveObject(go);
			}
		}
	}
}
