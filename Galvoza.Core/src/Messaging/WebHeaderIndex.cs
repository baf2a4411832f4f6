namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Header field ids used by the HTTP client; each is the <see cref="FieldType"/> value of that
	/// header.
	/// </summary>
	public enum WebHeaderIndex : uint
	{
		HI_Authorization	= FieldType.FT_AUTHORIZATION,
		HI_Host				= FieldType.FT_HOST,
		HI_UserAgent		= FieldType.FT_USER_AGENT,
		HI_WWWAuthenticate	= FieldType.FT_WWW_AUTHENTICATE,
		HI_SetCookie		= FieldType.FT_SET_COOKIE,
		HI_Cookie			= FieldType.FT_COOKIE
    }
}
