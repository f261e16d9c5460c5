/*
 * Turns a control's offset plus an anchor point of a bounding rectangle into an absolute screen
 * position. A single static instance caches, for each rectangle and anchor, the corner, edge
 * midpoint or centre of that rectangle. pCalculatePosition computes that point on first use and
 * then adds the caller's offset. StaticGUIAnchor re-exposes the nine GUIAnchor values as
 * constants.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.GUI.Controls
{
	public class StaticGUIAnchor
	{
		public const GUIAnchor TopLeft = GUIAnchor.TopLeft;
		public const GUIAnchor TopCenter = GUIAnchor.TopCenter;
		public const GUIAnchor TopRight = GUIAnchor.TopRight;
		public const GUIAnchor MiddleLeft = GUIAnchor.MiddleLeft;
		public const GUIAnchor Center = GUIAnchor.Center;
		public const GUIAnchor MiddleRight = GUIAnchor.MiddleRight;
		public const GUIAnchor BottomLeft = GUIAnchor.BottomLeft;
		public const GUIAnchor BottomCenter = GUIAnchor.BottomCenter;
		public const GUIAnchor BottomRight = GUIAnchor.BottomRight;
	}
	public class GUIAnchors
	{
		/// <summary>
		/// The Dictionary containing the anchor vectors (Lookup table)
		/// </summary>
		private Dictionary<Rectangle, Dictionary<GUIAnchor, Vector2>> Anchors = new Dictionary<Rectangle, Dictionary<GUIAnchor, Vector2>>();
		/// <summary>
		/// Shared instance behind the static CalculatePosition, so every caller uses the same
		/// cache. Entries are never removed; there is one inner dictionary per distinct rectangle
		/// passed in.
		/// </summary>
		private static GUIAnchors Instance = new GUIAnchors();

		/// <summary>
		/// Calculates the position based on the anchor method passed and the viewport of the game.
		/// </summary>
		/// <param name="position">Position</param>
		/// <param name="anchor">The anchor.</param>
		/// <param name="viewport">The viewport the control is bound inside of.</param>
		/// <returns></returns>
		public static Vector2 CalculatePosition(ref Vector2 position, ref GUIAnchor anchor, Rectangle viewport)
		{
			// position and anchor are passed by ref but only read; the result is a new vector.
			return Instance.pCalculatePosition(ref position, ref anchor, ref viewport);
		}

		protected Vector2 pCalculatePosition(ref Vector2 position, ref GUIAnchor anchor, ref Rectangle viewport)
		{
			// Fast path when both keys are already cached, leaving only the addition. Rectangle
			// equality is by value, so any viewport with the same X, Y, Width and Height shares an
			// entry.
			if (Anchors.ContainsKey(viewport) && Anchors[viewport].ContainsKey(anchor))
			{
				return position + Anchors[viewport][anchor];
			}
			switch (anchor)
			{
				case GUIAnchor.TopLeft:
					{
						// Each case creates the inner dictionary for a new rectangle before adding
						// its anchor point.
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y));
					}
					break;
				case GUIAnchor.TopCenter:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						// Halving uses float math, so odd sizes land on half pixels: X 0 with
						// Width 801 gives 400.5.
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y));
					}
					break;
				case GUIAnchor.TopRight:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y));
					}
					break;
				case GUIAnchor.MiddleLeft:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y + (viewport.Height * 0.5f)));
					}
					break;
				case GUIAnchor.Center:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						// Example: viewport (0, 0, 800, 600) caches (400, 300); a position of (10,
						// -20) then returns (410, 280).
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + (viewport.Height * 0.5f)));
					}
					break;
				case GUIAnchor.MiddleRight:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y + (viewport.Height * 0.5f)));
					}
					break;
				case GUIAnchor.BottomLeft:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y + viewport.Height));
					}
					break;
				case GUIAnchor.BottomCenter:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + viewport.Height));
					}
					break;
				case GUIAnchor.BottomRight:
					{
						if (!Anchors.ContainsKey(viewport))
						{
							Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
						}
						Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y + viewport.Height));
					}
					break;
			}
			// An anchor value outside the nine cases adds no entry, so this lookup throws
			// KeyNotFoundException.
			return position + Anchors[viewport][anchor];
		}
	}
}
