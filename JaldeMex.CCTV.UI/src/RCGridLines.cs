namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Which type of grid lines to be drawn
    /// </summary>
    public enum RCGridLines
    {
        /// <summary>
        /// Both horizontal and vertical.
        /// </summary>
        gridBoth,
        /// <summary>
        /// Only vertical lines.
        /// </summary>
        gridVertical,
        /// <summary>
        /// Only horizontal lines.
        /// </summary>
        gridHorizontal
    }
}
