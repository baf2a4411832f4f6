namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Interface for objects with a custom binary layout.
	/// </summary>
	public interface ICustomLayout
	{
		/// <summary>
		/// Write the object to the binary writer.
		/// </summary>
		void SerliseObject(RawBinaryWriter writer, object context, BinaryElement be, object obj);

		/// <summary>
		/// Read the object from the binary reader.
		/// </summary>
		object DeserliseObject(RawBinaryReader reader, object context, BinaryElement be);
	}
}
