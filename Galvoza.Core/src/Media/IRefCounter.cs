namespace Galvoza.Core.Media
{
	/// <summary>
	/// Reference count interface
	/// </summary>
	public interface IRefCounter
	{
		/// <summary>
		/// Increment reference count
		/// </summary>
		void Addref();

		/// <summary>
		/// Decrement reference count
		/// </summary>
		void Release();
	}
}
