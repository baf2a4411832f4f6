/*
 * Numbers session description element kinds 0 to 16 in declaration order, so inserting or
 * reordering members shifts the values after them.
 */
using System;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// SDP Description Message Type.
	/// </summary>
	public enum SessionDescriptionType : ushort
	{
		SD_ADJUSTMENT_TIME = 0,
		SD_ATTRIBUTE,
		SD_ATTRIBUTE_VALUE,
		SD_BANDWIDTH,
		SD_CONNECTION,
		SD_EMAIL,
		SD_ENCRYPTION_KEY,
		SD_ENCRYPTION_KEY_VALUE,
		SD_INFORMATION,
		SD_MEDIA,
		SD_ORIGIN,
		SD_PHONE_NUMBER,
		SD_PROTOCOL_VERSION,
		SD_REPEAT_TIME,
		SD_SESSION_NAME,
		SD_TIME,
		SD_URI
	} ;
}
