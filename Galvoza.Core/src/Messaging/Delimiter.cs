namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Special message characters used to delimit the incoming client requests.
	/// </summary>
	public enum Delimiter : uint
	{
		/// <summary>
		/// Values run 0 to 8 in declaration order.
		/// </summary>
		FirstLine,
		UrlType,
		UrlHost,
		UrlPath,
		Protocol,
		MajorVer,
		MinorVer,
		FieldName,
		FieldValue
	}
}
