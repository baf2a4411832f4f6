namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Specifies the sort order of an item comparion.
	/// </summary>
	public enum SortDirections
	{
		/// <summary>
		/// Item A &lt; Item B.
		/// </summary>
		SortAscending,
		/// <summary>
		/// Item A &gt; Item B.
		/// </summary>
		SortDescending
	} ;
}
