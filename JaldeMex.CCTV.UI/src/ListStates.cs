namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines the state of ListView control.
    /// </summary>
	public enum ListStates
	{
		/// <summary>
		/// Nothing is trigerring.
		/// </summary>
		stateNone = 0,
		/// <summary>
		/// In the midst of selection (via mouse).
		/// </summary>
		stateSelecting = 1,
		/// <summary>
		/// A column is being selected.
		/// </summary>
		stateColumnSelect = 2,
		/// <summary>
		/// Column's width is being altered.
		/// </summary>
		stateColumnResizing = 3
	} ;
}
