using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace DeRail_2D.Components
{
    /// <summary>
    /// A class that stores information about viewport position and location
    /// </summary>
    public class DeRailViewPort
    {
				/// <summary>
				/// Position is kept alongside View, which sprite drawing receives.
				/// </summary>
				public Vector2 Position;
				public Rectangle View;
    }
}
