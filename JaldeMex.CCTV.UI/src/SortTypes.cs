namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines the algorithm that is used for sorting.
	/// </summary>
	public enum SortTypes
	{
		/// <summary>
		/// No sorting.
		/// </summary>
		None,
		/// <summary>
		/// The insert sort algorithm. This has a running time of O(n^2) (fast for small n).
		/// </summary>
		InsertionSort,
		/// <summary>
		/// The merge sorting algorithm. This has a running time of O(n log n).
		/// </summary>
		MergeSort,
		/// <summary>
		/// The MSDN River quick sorting algorithm. This has a running time of O(n^2) worst case, but generally O(n log n).
		/// </summary>
		QuickSort
	};
}
