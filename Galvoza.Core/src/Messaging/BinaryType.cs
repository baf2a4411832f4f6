namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// This enumeration holds the different binary types that are supported
	/// in this API. 
	/// The payload of the binary message must be associated with one of these
	/// types to successfully encode it.  
	/// </summary>
	public enum BinaryType
	{
		/// <summary>
		/// Null is 0, so a default or unset BinaryType reads as Null.
		/// </summary>
		Null,
		Complex,
		Base,
		Enum,
		String,
		Object,
		Array
	}	
	
}
