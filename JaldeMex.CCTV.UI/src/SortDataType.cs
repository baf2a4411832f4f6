using System;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines the types of sort that is available.
	/// </summary>
	public enum SortDataType
	{
		/// <summary>
		/// Not used - Column is not sortable.
		/// </summary>
		None,
		/// <summary>
		/// Ordinal string sort.
		/// </summary>
		String,
		/// <summary>
		/// Integer string sort.
		/// </summary>
		Integer,
		/// <summary>
		/// Double sort.
		/// </summary>
		Double,
		/// <summary>
		/// Date sort
		/// </summary>
		Date,
		/// <summary>
		/// User-defined sort
		/// </summary>
		Custom
	} ;
}
