namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// The various types of grid line appearances.
    /// </summary>
    public enum RCGridLineStyles
    {
        /// <summary>
        /// Grid lines won't be drawn.
        /// </summary>
        gridNone,
        /// <summary>
        /// Dots will be used to draw the grid lines.
        /// </summary>
        gridDashed,
        /// <summary>
        /// Solid line will be used to draw the grid lines.
        /// </summary>
        gridSolid
    }
}
