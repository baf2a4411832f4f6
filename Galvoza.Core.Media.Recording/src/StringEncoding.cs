namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for StringEncoding.
	/// </summary>
	public enum	StringEncoding
	{
		/// <summary>
		/// Values are Windows code page numbers, usable with Encoding.GetEncoding.
		/// </summary>
		ASCII					= 20127,
		UNICODE					= 1200,
		UTF7					= 65000,
		UTF8					= 65001
	}

}
