namespace DeRail_2D.Components.GUI.Controls
{
    /// <summary>
    /// Anchor points for GUI positioning
    /// </summary>
    public enum GUIAnchor
    {
        /// <summary>
        /// X is the left edge, Y is the top edge
        /// </summary>
        TopLeft,
        /// <summary>
        /// X is the horizontal center, Y is the top edge
        /// </summary>
        TopCenter,
        /// <summary>
        /// X is the right edge, Y is the top edge
        /// </summary>
        TopRight,
        /// <summary>
        /// X is the left edge, Y is the vertical center
        /// </summary>
        MiddleLeft,
        /// <summary>
        /// X is the horizontal center, Y is the vertical center
        /// </summary>
        Center,
        /// <summary>
        /// X is the far edge, Y is the vertical center
        /// </summary>
        MiddleRight,
        /// <summary>
        /// X is the left edge, Y is the bottom edge
        /// </summary>
        BottomLeft,
        /// <summary>
        /// X is the horizontal center, Y is the bottom edge
        /// </summary>
        BottomCenter,
        /// <summary>
        /// X is the far edge, Y is the bottom edge
        /// </summary>
        BottomRight
    };
}
