namespace Galvoza.Core.Media
{
	/// <summary>
	/// String constants for RTPMITS session parameters.
	/// These strings are used to denote parameters that are
	/// exchanged through the Session Description Protocol (SDP).
	/// </summary>
	public sealed class MEDIA_SESSION_PARAMS
	{
        /// <summary>(Optional) Corresponds to the Mpeg4 Video Configuration data.</summary>
		public const string	MP4_CONFIG			= "config";
        /// <summary>(Optional) Corresponds to the Mpeg4 Video Profile+Level.</summary>
		public const string MP4_PANDL			= "profilelevelid";
        /// <summary>(Optional) Corresponds to the H264 video Profile+Level.</summary>
		public const string H264_PANDL			= "h264profilelevelid";
        /// <summary>(Optional) Corresponds to the H264 video StartCodes insertion for the Payload.</summary>
		public const string H264_STARTCODE_STREAM	= "h264startcodeinsert";
        /// <summary>(Optional) Corresponds to the H264 video Packetization mode.</summary>
		public const string H264_PACKETIZATION_MODE	= "h264packetizationmode";
        /// <summary>(Optional) Corresponds to the SequenceParamterSet for the H264 video.</summary>
		public const string H264_SEQ_PARAMSET		= "h264seqparams";
        /// <summary>(Optional) Corresponds to the H.264 Extra Configuration data.</summary>
		public const string H264_FMTP				= "h264fmtp";
        /// <summary>(Optional) Corresponds to a special Configuration string for the Hikvision decoder.</summary>
        public const string HIK_DEC_CONFIG			= "hikdecconfig";

        /// <summary>(Optional) Corresponds to a converted resolution if different from the source.</summary>
		public const string DIGI_RESOLUTION			= "digires";
		
		/// <summary>(Deprecated)Denotes whether the session should start with throttoling enabled.</summary>
		public const string STREAM_THROTTLE			= "StreamThrottle";
		/// <summary>(Deprecated)Denotes whether to start the session initially buffering packets at the server.</summary>
		public const string STREAM_BUFFERING		= "StreamBuffer";
		/// <summary>(Optonal) Denotes whether the packetizer should try any stripping/conversion on the media passed down already at the Server.</summary>
		public const string CREATE_ON_MEDIA			= "CreateOnMedia";

        /// <summary>(Optional) Corresponding to the denominator of the timebase for the video.</summary>
        public const string VIDEO_TIMEBASE_DEN = "videotimebaseden";
        /// <summary>(Optional) Corresponding to the numerator of the timebase for the video.</summary>
        public const string VIDEO_TIMEBASE_NUM = "videotimebasenum";
	}

    /// <summary>
    /// Enumerated values to be used with the RTPMITS packets.
    /// </summary>
    public sealed class MEDIA_PKT_PARAMS
    {
        /// <summary>(Optional)For filewriters to overwrite the Source media start time for packets.</summary>
        public const string START_TIME              = "mediastarttime";
        /// <summary>(Deprecated)Corresponds to an incremental factor relative to the clock tick.</summary>
        public const string SPEED					= "speed";
        /// <summary>(Deprecated)Corresponds to a unique streamID for numbering streams.</summary>
        public const string STREAM_ID				= "streamid";
        /// <summary>(Optional)Corresponds to the Npt time (since start) for the packets.</summary>
        public const string NPT_TIME                = "absTime";
        /// <summary>(Optional)Corresponds to the true framerate for a video packet.</summary>
        public const string FRAME_RATE              = "framerate";
        /// <summary>(Optional)Corresponds to the absolute time of the packet.</summary>
        public const string ABS_TIME                = "absDateTime";
        /// <summary>(Optional)Corresponds to the signal format (NTSC/PAL) for the packet.</summary>
        public const string SIGNAL_FORMAT           = "sigformat";
        /// <summary>(Optional)Corresponds to the actual stream width of the packet (<see cref="MEDIA_SESSION_PARAMS.DIGI_RESOLUTION"/>).</summary>
        public const string STREAM_WIDTH			= "StreamWidth";
        /// <summary>(Optional)Corresponds to the actual stream height of the packet (<see cref="MEDIA_SESSION_PARAMS.DIGI_RESOLUTION"/>).</summary>
        public const string STREAM_HEIGHT			= "StreamHeight";
        /// <summary>(Optional)Corresponds to the rtp header of a packet.</summary>
        public const string RTP_HEADER			= "rtpheader";
    }
}
