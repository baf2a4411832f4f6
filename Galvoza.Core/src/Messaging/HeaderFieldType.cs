namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Header field ids used by the RTSP client; each is the <see cref="FieldType"/> value of that
	/// header, as the Field map numbers it.
	/// </summary>
	public sealed class HeaderFieldType
	{
		public const uint HFT_ACCEPT			= (uint)FieldType.FT_ACCEPT;
		public const uint HFT_AUTHORISATION		= (uint)FieldType.FT_AUTHORIZATION;
		public const uint HFT_CONTENTTYPE		= (uint)FieldType.FT_CONTENT_TYPE;
		public const uint HFT_PUBLIC			= (uint)FieldType.FT_PUBLIC;
		public const uint HFT_RANGE				= (uint)FieldType.FT_RANGE;
		public const uint HFT_RTP_INFO			= (uint)FieldType.FT_RTP_INFO;
		public const uint HFT_SERVER			= (uint)FieldType.FT_SERVER;
		public const uint HFT_SESSION_ID		= (uint)FieldType.FT_SESSION;
		public const uint HFT_SPEED				= (uint)FieldType.FT_SPEED;
		public const uint HFT_TRANSPORT			= (uint)FieldType.FT_TRANSPORT;
		public const uint HFT_USERAGENT			= (uint)FieldType.FT_USER_AGENT;
		public const uint HFT_WWW_AUTHENTICATE	= (uint)FieldType.FT_WWW_AUTHENTICATE;
		/// <summary>
		/// Carries the session event of a TEARDOWN; the server reads it as its x-header.
		/// </summary>
		public const uint HFT_EVENT_NOTIFY		= (uint)FieldType.FT_XCONTROLOPTS;

		private HeaderFieldType()
		{
		}
	}
}
