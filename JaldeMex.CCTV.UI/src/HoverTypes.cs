namespace JaldeMex.CCTV.UI
{
        /// <summary>
        /// The types of Tool-tip related hover events that can occur.
        /// </summary>
    public enum HoverTypes
    {
        /// <summary>
        /// A Tool-tip should be shown.
        /// </summary>
        HoverStart = 0,
        /// <summary>
        /// The current Tool-tip should disappear.
        /// </summary>
        HoverEnd = 1
    }
}
