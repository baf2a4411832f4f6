namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Special message fields representing standard request & response HTTP headers. 
	/// These are used to characterize the incoming client requests.
	/// </summary>
	public enum FieldType : uint
	{	
		// HTTP headers
		FT_ACCEPT = 1,
		/// <summary>
		/// FT_ACCEPT is 1, so 0 names no header. Members are sequential, so FT_ACCEPT_CHARSET is 2
		/// and FT_WWW_AUTHENTICATE is 47.
		/// </summary>
		FT_ACCEPT_CHARSET,              
		FT_ACCEPT_ENCODING,
		FT_ACCEPT_LANGUAGE,
		FT_ACCEPT_RANGES,
		FT_AGE,
		FT_ALLOW,
		FT_AUTHORIZATION,
		FT_CACHE_CONTROL,
		FT_CONNECTION,
		FT_CONTENT_ENCODING,
		FT_CONTENT_LANGUAGE,
		FT_CONTENT_LENGTH,
		FT_CONTENT_LOCATION,
		FT_CONTENT_MD5,
		FT_CONTENT_RANGE,
		FT_CONTENT_TYPE,
		FT_DATE,
		FT_ETAG,
		FT_EXPECT,
		FT_EXPIRES,
		FT_FROM,
		FT_HOST,
		FT_IF_MATCH,
		FT_IF_MODIFIED_SINCE,
		FT_IF_NONE_MATCH,
		FT_IF_RANGE,
		FT_IF_UNMODIFIED_SINCE,
		FT_LAST_MODIFIED,
		FT_LOCATION,
		FT_MAX_FORWARDS,
		FT_PRAGMA,
		FT_PROXY_AUTHENTICATE,
		FT_PROXY_AUTHORIZATION,
		FT_RANGE,
		FT_REFERER,
		FT_RETRY_AFTER,
		FT_SERVER,
		FT_TE,
		FT_TRAILER,
		FT_TRANSFER_ENCODING,
		FT_UPGRADE,
		FT_USER_AGENT,
		FT_VARY,
		FT_VIA,
		FT_WARNING,
		FT_WWW_AUTHENTICATE,
		// RTSP headers
		FT_BANDWIDTH,
		/// <summary>
		/// The RTSP headers continue the same sequence: FT_BANDWIDTH is 48 and FT_BLOCKSIZE is 49.
		/// </summary>
		FT_BLOCKSIZE,
		FT_CONFERENCE,
		FT_CONTENT_BASE,
		FT_CSEQ,
		FT_PROXY_REQUIRE,
		FT_PUBLIC,
		FT_REQUIRE,
		FT_RTP_INFO,
		FT_SCALE,
		FT_SPEED,
		FT_SESSION,
		FT_SUPPORTED,
		FT_TIMESTAMP,
		FT_TRANSPORT,
		FT_UNSUPPORTED,
		// Custom Headers
		FT_IFRAME,
		/// <summary>
		/// The custom headers follow the RTSP ones, so FT_IFRAME is 64 and FT_XCONTROLOPTS is 65.
		/// </summary>
		FT_XCONTROLOPTS,
		// Cookies
		FT_SET_COOKIE,
		/// <summary>
		/// FT_SET_COOKIE is 66, so FT_COOKIE is 67 and FT_XSESSIONCOOKIE is 68.
		/// </summary>
		FT_COOKIE,
		FT_XSESSIONCOOKIE,
	};
}
