using System;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// SDP Session Attribute type.
	/// </summary>
	public enum SessionAttributeType : ushort
	{
		/// <summary>
		/// Numbering starts at 1, so 0 names no attribute. Every later member is one more than the
		/// one before it, so inserting or reordering members shifts the value of every member after
		/// it. The trailing comments give the SDP syntax each value stands for.
		/// </summary>
		SAT_BANDWIDTH_CT = 1,	// bandwidth-info ;
		SAT_BANDWIDTH_AS,		// bandwidth-info ;
		SAT_BANDWIDTH_USER,		// ; bandwidth-info ;
		SAT_ENCRYPT_CLEAR,		// "k=" "clear" ":" encryption-key
		SAT_ENCRYPT_BASE64,		// "k=" "base64" ":" encryption-key ;
		SAT_ENCRYPT_URI,		// "k=" "uri" ":" encryption-key ;
		SAT_ENCRYPT_PROMPT,		// "k=" "prompt" [encryption-key] ;
		SAT_MEDIA_AUDIO,		// SDP media type attribute values
		SAT_MEDIA_VIDEO,		// SDP media type attribute values
		SAT_MEDIA_APPLICATION,	// SDP media type attribute values
		SAT_MEDIA_DATA,			// SDP media type attribute values
		SAT_MEDIA_CONTROL,		// SDP media type attribute values
		SAT_PROTOCOL_RTPAVP,	// SDP protocol type attribute value "RTP/AVP"
		SAT_PROTOCOL_UDP,		// SDP protocol type attribute value
		SAT_PROTOCOL_RTPTCP,	// SDP protocol type attribute value 
		SAT_ATTR_RTPMAP,		// sdp attribute
		SAT_ATTR_CATEGORY,		// sdp attribute
		SAT_ATTR_KEYWORDS,		// sdp attribute
		SAT_ATTR_TOOL,			// sdp attribute
		SAT_ATTR_PACKET_TIME,	// sdp attribute
		SAT_ATTR_RECVONLY,		// sdp attribute
		SAT_ATTR_SENDRECV,		// sdp attribute
		SAT_ATTR_SENDONLY,		// sdp attribute
		SAT_ATTR_ORIENT,		// sdp attribute
		SAT_ATTR_TYPE,			// sdp attribute
		SAT_ATTR_CHARSET,		// sdp attribute
		SAT_ATTR_SDPLANG,		// sdp attribute
		SAT_ATTR_LANG,			// sdp attribute
		SAT_ATTR_FRAMERATE,		// sdp attribute
		SAT_ATTR_QUALITY,		// sdp attribute
		SAT_ATTR_FMTP,			// sdp attribute
		SAT_ORIENT_PORTRAIT,	// sdp attribute value
		SAT_ORIENT_LANDSCAPE,	// sdp attribute value
		SAT_ORIENT_SEASCAPE,	// sdp attribute value
		SAT_CONFERENCE_BROADCAST,	// sdp attribute value
		SAT_CONFERENCE_MEETING,		// sdp attribute value	
		SAT_CONFERENCE_MODERATED,	// sdp attribute value
		SAT_CONFERENCE_TEST,		// sdp attribute value
		SAT_CONFERENCE_OTHER,		// sdp attribute value
		SAT_ATTR_ETAG,			// rtsp specific attribute
		SAT_ATTR_NPT,			// npt time specification attribute
		SAT_ATTR_SMPTE,			// smpte timstamp attribute
		SAT_ATTR_UTC,			// utc timestamp attribute
		/// <summary>
		/// SAT_ATTR_SOURCECAPS is last in the list; a new member added after it leaves all existing
		/// values unchanged.
		/// </summary>
		SAT_ATTR_SOURCECAPS,	// rtsp source capabilities attribute

		//	Names used by the media description, format and range encoders
	};
}
