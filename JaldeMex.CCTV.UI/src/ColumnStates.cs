namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines the state of a list view column header.
	/// </summary>
	public enum ColumnStates
	{
        /// <summary>
		/// currently plain.
		/// </summary>
		csNone = 0,
        /// <summary>
		/// column is in pressed state.
		/// </summary>
		csPressed = 1,
        /// <summary>
		/// column is in hot state.
		/// </summary>
		csHot = 2,
	};
}
