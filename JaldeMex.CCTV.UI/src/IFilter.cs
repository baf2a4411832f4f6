namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Defines interface for filter.
	/// </summary>
	public interface IFilter
	{
		/// <summary>
		/// Determine if the given item belongs to the filtered dataset.
		/// </summary>
		/// <param name="o">The item object.</param>
		/// <returns>
		/// True - Item belongs to the filtered dataset, False otherwise.
		/// </returns>
		bool Belongs(object o);
	}
}
