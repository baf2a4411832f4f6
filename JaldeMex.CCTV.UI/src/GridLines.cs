namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines line style that separate items.
	/// </summary>
	[System.FlagsAttribute()]
	public enum GridLines
	{
		/// <summary>
		/// No grid lines.
		/// </summary>
		None = 0,
		/// <summary>
		/// Horizontal line.
		/// </summary>
		Horizontal = 1,
		/// <summary>
		/// Vertical
		/// </summary>
		Vertical = 2,
		/// <summary>
		/// Horizontal and Vertical line.
		/// </summary>
		Both = 3,
	};
}
