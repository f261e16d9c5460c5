using System;
using DeRail_2D.Utils.UpdateTree;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Debug;

namespace DeRail_2D.Components.Update
{
	/// <summary>
	/// The tree changes only when the base list accepts the change, so the two stay in step.
	/// </summary>
	public class QuadTreeUpdateManager : UpdateManager
	{
		/// <summary>
		/// The tree the scene is managed with.
		/// </summary>
		private UpdateTree SceneTree { get; set; }
		/// <summary>
		/// The amount of time taken to update the tree.
		/// </summary>
		public float UpdateTime { get { return SceneTree.UpdateTime; } }
		/// <summary>
		/// The number of nodes currently in the tree.
		/// </summary>
		public int NumberOfNodes { get { return SceneTree.NumberOfNodes; } }

		public QuadTreeUpdateManager(DeRailGame game, string name)
			: base(game, name)
		{
			SceneTree = new UpdateTree(10f, UpdateTreeMode.UpdateTimeMode);
		}

		public QuadTreeUpdateManager(DeRailGame game)
			: this(game, "QuadTreeUpdateManager")
		{
		}

		protected override void UpdateLogic(GameTime gameTime)
		{
			SceneTree.Update(gameTime);
		}

		/// <summary>
		/// The object enters the tree only if the base subscription succeeded.
		/// </summary>
		public override bool Subscribe(DeRailObject go)
		{
			if (base.Subscribe(go))
			{
				SceneTree.AddObject(go);
				return true;
			}
			return false;
		}

		public override bool Unsubscribe(DeRailObject go)
		{
			if (base.Unsubscribe(go))
			{
				SceneTree.RemoveObject(go);
				return true;
			}
			return false;
		}
	}
}
