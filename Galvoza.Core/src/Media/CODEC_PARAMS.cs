namespace Galvoza.Core.Media
{
	/// <summary>
	/// String constants for Media Packet parameters.
	/// These strings are used to denote parameters that must be exchanged between the codec and the client
	/// </summary>
	public sealed class CODEC_PARAMS
	{
		/// <summary>Corresponds to the framerate to be used for conversion.</summary>
		public const string FRAME_RATE = "FrameRate";
		/// <summary>Corresponds to the framerate to be used for conversion.</summary>
		public const string FRAME_RATE_NUM = "FrameRateNum";
		/// <summary>Corresponds to the framerate to be used for conversion.</summary>
		public const string FRAME_RATE_DEN = "FrameRateDen";
		/// <summary>Corresponds to the quality factor used for attaining the desired bitrate.</summary>
		public const string QUALITY_FACTOR = "QFactor";
		/// <summary>Corresponds to the interval between consecutive IFrames in terms of frames.</summary>
		public const string IFRAME_INTERVAL = "IFrameInterval";
		/// <summary>Corresponds to the aspect ratio being used for conversion.</summary>
		public const string ASPECT_RATIO = "AspectRatio";
		/// <summary>Corresponds to the total number of frames in a GOP being used for conversion.</summary>
		public const string GOP_SIZE = "GopSize";
		/// <summary>Corresponds to the final bitrate that should be attained for the clip being converted/captured.</summary>
		public const string VIDEO_BIT_RATE = "VideoBitRate";
		
		/// <summary>Corresponds to the sample rate to be used for capture.</summary>
		public const string AUDIO_SAMPLE_RATE = "AudioSampleRate";
		/// <summary>Corresponds to no. of audio channels to be used for capture.</summary>
		public const string AUDIO_CHANNEL_NBR = "AudioChannelNumber";
		/// <summary>Corresponds to an bit rate actually being used for audio capture/transcode.</summary>
		public const string AUDIO_BITRATE = "AudioBitRate";
        /// <summary>Corresponds to the sync delta for audio capture/transcode</summary>
        public const string AUDIO_SYNC_DELTA = "AudioSyncDelta";

		/// <summary>Corresponds to the Video config data for MP4 codecs.</summary>
		public const string VIDEO_MP4_CONFIG = "MP4ConfigurationData";
		/// <summary>Depicts the video signal format, NTSC or PAL.</summary>
		public const string VIDEO_SIG_FORMAT = "SignalFormat";
		/// <summary>Corresponds to an H264 Sequence Parameter Set that contains the NALU Header for any frame.</summary>
		public const string VIDEO_H264_SEQ_PS = "H264SequenceParamSet";
		/// <summary>Corresponds to the size of the input video buffer to the decoder.</summary>
		public const string VIDEO_DECODE_BUFFER_LEN = "DecodeBufferLen";
		/// <summary>Corresponds to the configuration data such as Width, Height, FPS etc. for Hikvision decoders.</summary>
		public const string VIDEO_HIK_CONFIG = "HIKDecConfigData";
		/// <summary>Corresponds the profile-level id to be used for negotiating with the RTP server</summary>
		public const string VIDEO_MPEG_PROFILELEVEL = "ProfileLevelID";

		#region Audio/Video Sync params
		/// <summary>
		/// Corresponds to the rate scaling applied to incoming media packets. If the scaling is less
		/// than one then the incoming media will be resampled at the faster rate 
		/// </summary>
		/// <example>a scale factor of 0.9 will resample at 90% of normal speed</example>
		public const string MEDIA_RATE_SCALER = "MediaRateScaler";
		#endregion

		#region Video Custom Image Size Params
		/// <summary>Corresponds to the custom stream width for capture/transcoding</summary>
		public const string STREAM_WIDTH = "StreamWidth";
		/// <summary>Corresponds to the custom stream height for capture/transcoding</summary>
		public const string STREAM_HEIGHT = "StreamHeight";
		#endregion

		#region Throttling Params
		/// <summary>Corresponds to the throttling for a render chain</summary>
		public const string CLIENT_THROTTLING_ENABLED		= "ThrottledRender";
		/// <summary>Corresponds to the sample buffer size for the final render</summary>
		public const string CLIENT_RENDER_SAMPLEBUF			= "SampleBufLen";
		#endregion
	}
}
