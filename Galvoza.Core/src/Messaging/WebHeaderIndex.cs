namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Header field ids used by the HTTP client; each is the <see cref="FieldType"/> value of that
	/// header.
	/// </summary>
	public enum WebHeaderIndex : uint
	{
		HI_Authorization	= (uint)FieldType.FT_AUTHORIZATION,
		HI_Host				= (uint)FieldType.FT_HOST,
		HI_UserAgent		= (uint)FieldType.FT_USER_AGENT,
		HI_WWWAuthenticate	= (uint)FieldType.FT_WWW_AUTHENTICATE,
		HI_SetCookie		= (uint)FieldType.FT_SET_COOKIE,
		HI_Cookie			= (uint)FieldType.FT_COOKIE
	}
}
