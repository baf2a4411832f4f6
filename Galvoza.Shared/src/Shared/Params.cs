using System;

namespace Galvoza.Shared
{
	/// <summary>
	/// Contains the names of standard parameters used when manipulating media stream components.
	/// </summary>
    public sealed class PARAMS
    {
        /// <summary>
        /// The class only holds name constants; the constructor throws so it cannot be created,
        /// even by reflection.
        /// </summary>
        private PARAMS()
        {
            throw new InvalidOperationException("Cannot instantiate this class");
        }

        #region Event notification names

		/// <summary>
		/// Event name indicating that the source media has lost infomation - up to params "recPreAlarmTimeSpan" information recorded before this point was still saved.
		/// </summary>
		public const string NMR_REC_EVENT_SOURCE_SHUTDOWN           = "recsourceshutdown";
		/// <summary>
		/// Event name indicating that a recording operation has just begun.
		/// </summary>
        public const string NMR_REC_EVENT_REC_STARTED               = "recstarted";
		/// <summary>
		/// Event name indicating that a recording operation is about to end.
		/// </summary>
        public const string NMR_REC_EVENT_REC_STOPPED               = "recstopped";
		/// <summary>
		/// Event name indicating that a recording operation has been created.
		/// </summary>
        public const string NMR_REC_EVENT_REC_CREATED               = "reccreated";
		/// <summary>
		/// Event name indicating that a recording operation has changed start time (eg because a pre-alarm time needed to be be added to the record).
		/// </summary>
        public const string NMR_REC_EVENT_REC_START_TIME_CHANGED    = "recstartchanged";
		/// <summary>
		/// Event name indicating that a recording component has entered a new chunk and old recording data may be affected by reaping.
		/// </summary>
        public const string NMR_REC_EVENT_NEW_CHUNK                 = "newrecchunk";
		/// <summary>
		/// Event name indicating that a recording component has been closed down - no more recording events can occur after this event.
		/// </summary>
        public const string NMR_REC_EVENT_END                       = "endofrec";
        /// <summary>
        /// Event name indicating that a playback operation has been created.
		/// </summary>
        public const string NMR_PLAY_EVENT_CREATED                  = "playbackcreated";
		/// <summary>
		/// Event name indicating that a playback operation has started.
		/// </summary>
        public const string NMR_PLAY_EVENT_STARTED                  = "playbackstart";
        /// <summary>
        /// Event name indicating that a playback operation has resynchronised - typically after a playback timebase change.
		/// </summary>
        public const string NMR_PLAY_EVENT_RESYNC                   = "resync";
		/// <summary>
		/// Marked obsolete with error=true, so any use of the misspelt name fails to compile; it
		/// keeps the same value "resync" as NMR_PLAY_EVENT_RESYNC.
		/// </summary>
		[Obsolete("Fixing spelling mistake. See NMR_PLAY_EVENT_RESYNC", true)]
		public const string NMR_PLAY_EVENT_RESYCN                   = "resync";
		/// <summary>
		/// Event name indicating that a playback operation has stopped.
		/// </summary>
        public const string NMR_PLAY_EVENT_STOPPED                  = "playbackstop";
		/// <summary>
		/// Event name indicating that a playback operation has closed down - no more events after this one.
		/// </summary>
        public const string NMR_PLAY_EVENT_SHUTDOWN                 = "playbackdispose";
		/// <summary>
		/// Event name indicating the speed of playback has changed. Extra parameter -> varying speed.
		/// </summary>
		public const string NMR_PLAY_EVENT_SPEEDCHANGE              = "speedchange";

        /// <summary>
        /// Event name indicating that the device has gone into video loss.
		/// </summary>
        public const string DEVICE_EVENT_VIDEO_LOSS                 = "devvideoloss";
		/// <summary>
		/// Event name indicating that the device's video has been restored.
		/// </summary>
        public const string DEVICE_EVENT_VIDEO_DETECTED             = "devvideodetect";
		/// <summary>
		/// Event name indicating that the device has detected motion.
		/// </summary>
        public const string DEVICE_EVENT_MOTION_DETECT              = "devmotiondetect";
		/// <summary>
		/// Event name indicating that the device has stopped detecting motion.
		/// </summary>
        public const string DEVICE_EVENT_MOTION_STOPPED             = "devmotionstopped";
		/// <summary>
		/// Event name indicating that the device has detected an alarm.
		/// </summary>
        public const string DEVICE_EVENT_ALARM_ACTIVATED            = "devalarmtrue";
		/// <summary>
		/// Event name indicating that the device has stopped an alarm.
		/// </summary>
        public const string DEVICE_EVENT_ALARM_DEACTIVATED          = "devalarmfalse";
        /// <summary>
        /// Event name indicating that a device has turned an output on.
        /// </summary>
        public const string DEVICE_EVENT_OUTPUT_ACTIVATED           = "devoutputtrue";
        /// <summary>
        /// Event name indicating that a device has turned an output off.
        /// </summary>
        public const string DEVICE_EVENT_OUTPUT_DEACTIVATED         = "devoutputfalse";
		/// <summary>
		/// Event name indicating that communications with the device has been lost (eg through a ping request or physical wire transport).
		/// </summary>
		public const string DEVICE_EVENT_COMMS_LOST                 = "devcommslost";
		/// <summary>
		/// Event name indicating comms with the device have been restored.
		/// </summary>
		public const string DEVICE_EVENT_COMMS_RESTORED             = "devcommsrestored";
		/// <summary>
		/// Event name indicating that the device has failed to establish a comms link.
		/// </summary>
		public const string DEVICE_EVENT_COMMS_INIT_FAIL            = "devcommsinitfail";

        /// <summary>
        /// Event name indicating that a video stream from the server has been lost, often happens when the server goes offline.
        /// </summary>
        public const string DEVICE_EVENT_STREAM_LOST                = "devstreamlost";
		#endregion

		#region Query names
		
		/// <summary>
		/// Username param name (Write-only)
		/// </summary>
		public const string USERNAME                                = "username";
		/// <summary>
		/// Password param name (Write-only)
		/// </summary>
		public const string PASSWORD                                = "password";
		
		/// <summary>
		/// Framerate param name (Value is stored as Double)
		/// </summary>
        public const string FRAMERATE                               = "framerate";
		/// <summary>
		/// Bitrate param name (Value is stored as Double)
		/// </summary>
        public const string BITRATE                                 = "bitrate";
		/// <summary>
		/// Descriptive name for an object
		/// </summary>
        public const string SESSION_NAME                            = "sessionName";
		/// <summary>
		/// Restrict fast forward to generation of just I frames
		/// </summary>
        public const string FASTFORWARD_IFRAMEONLY                  = "ffwdIFrameOnly";
        /// <summary>
        /// Password used for image watermarking (only)
        /// </summary>
        public const string WATERMARK_PASSWORD                      = "watermarkPassword";

		/// <summary>
		/// Type of source media (MediaFamilyVideo or MediaFamilyAudio)
		/// </summary>
		public const string SOURCE_MEDIA_FAMILY                     = "srcType";
		/// <summary>
		/// Field mode of a camera - needs to be setup correctly.
		/// </summary>
        public const string FIELDMODE                               = "fieldmode";

		#endregion

		#region Recording related param names

		/// <summary>
		/// True/False - enable image caching to support pre-alarm recording.
		/// </summary>
        public const string REC_PREALRAM_ENABLED                    = "recPreAlarmEnabled";
		/// <summary>
		/// TimeSpan - amount of time before "now" that must be covered by the caching buffer.
		/// </summary>
        public const string REC_PREALRAM_TIME                       = "recPreAlarmTimeSpan";
        /// <summary>
		/// Int - number of chunks for recording to use
		/// </summary>
        public const string REC_CHUNKCOUNT                          = "recChunkCount";
        /// <summary>
		/// True/False - enable reaping of oldest chunks
		/// </summary>
        public const string REC_REAPING                             = "recReaping";
		/// <summary>
		/// Timespan - the number of seconds covered by each chunk of recording
		/// </summary>
        public const string REC_CHUNKDURATION                       = "recChunkSpan";
		/// <summary>
		/// Int64 - the max length in bytes of each chunk of recording
		/// </summary>
        public const string REC_CHUNKLEN                            = "recChunkLength";
        /// <summary>
        /// String - the file path where recordings saved to files should be stored
        /// </summary>
        public const string REC_RECDIR                              = "recFileStore";
        /// <summary>
        /// String = the file extension where recording chunks should be saved
        /// </summary>
        public const string REC_RECEXT                              = "recFileExtension";
		/// <summary>
		/// String - the meta text to be saved at the start of a recording
		/// </summary>
        public const string REC_STARTMETA                           = "recStartMeta";
		/// <summary>
		/// String - the meta text to be embedded at the end of a recording
		/// </summary>
        public const string REC_ENDMETA                             = "recEndMeta";
        /// <summary>
        /// String - the meta text to embed at recording points where it is known that the input stream has stalled
        /// </summary>
        public const string REC_VIDEOLOSS_META						= "recVidLossMeta";
		/// <summary>
		/// Timespan - period between I frames
		/// </summary>
        public const string REC_KEYFRAMEPERIOD                      = "recKeyFramePeriod";
		/// <summary>
		/// Int - write data in blocks of this size to files
		/// </summary>
        public const string REC_WRITESIZE                           = "recWriteSize";
		/// <summary>
		/// Optional guid - identifies a new recording with the same id so that blocks can be merged.
		/// </summary>
		public const string REC_SEGMENT_RECID                       = "recSegRecID";
		/// <summary>
		/// True/False - avoid throttling writes in response to a full disk.
		/// </summary>
		public const string REC_NO_THROTTLE                         = "recNoThrottle";
		/// <summary>
		/// DateTime - time in UTC time of when recording should start.
		/// </summary>
		public const string REC_UTC_STARTTIME                       = "recUtcStartTime";
		/// <summary>
		/// Write recording using new file format (ECERecord).
		/// </summary>
		public const string REC_USE_NEW_FORMAT						= "recUseNewFormat";
		#endregion

		#region Bulk Transcoding param names

		/// <summary>
		/// Emulate the frame rate dictated by the file during import, so in multi-speed playback
		/// the frames are spaced at exactly the right intervals. In the case of CPS recordings,
		/// the frame rate may be reduced in recordings with gaps.
		/// This does not emulate gaps in the recordings.
		/// See FILE_SIGNAL_FORMAT
		/// </summary>
        public const string FILEIMPORT_FR_EMULATION                 = "fiFREmulation";
		/// <summary>
		/// Transcoding - frame rate of output route
		/// </summary>
        public const string TRANS_FRAMERATE                         = "transFramerate";
		/// <summary>
		/// Transcoding - bitrate of output route
		/// </summary>
        public const string TRANS_BITRATE                           = "transBitrate";
		/// <summary>
		/// Transcoding - quality of output route
		/// </summary>
        public const string TRANS_QUALITY                           = "transQuality";
		/// <summary>
		/// Transcoding - enforcement of periodic transmission of I frames
		/// </summary>
        public const string TRANS_IFRAME                            = "transIFrame";
		/// <summary>
		/// Transcoding - image width, in pixels, of output route
		/// </summary>
		public const string TRANS_WIDTH                             = "transWidth";
		/// <summary>
		/// Transcoding - image height, in pixels, of output route
		/// </summary>
        public const string TRANS_HEIGHT                            = "transHeight";
        /// <summary>
        /// Transcoding - audio sample rate, in samples per second of output route
        /// </summary>
        public const string TRANS_SAMPLERATE                        = "transSampleRate";
        /// <summary>
        /// Transcoding - audio bitrate, in bits per second of output route
        /// </summary>
        public const string TRANS_AUDIO_BITRATE                     = "transAudioBitRate";
        /// <summary>
        /// Transcoding - maximum difference, in milliseconds, permitted between audio and video timestamps
        /// </summary>
        public const string TRANS_AUDIO_SYNCDELTA                   = "transAudSyncDelta";
        /// <summary>
        /// Transcoding - target codec type of output route
        /// </summary>
		public const string TRANS_CODEC                             = "transCodec";
        /// <summary>
        /// Transcoding - perform resampling on the route such that it always produces output images of a defined resolution, even if the input differs. Specify new resolution in 'transWidth' and 'transHeight'.
        /// </summary>
		public const string TRANS_RESOLUTION_NORMALISE              = "resNorm";
        /// <summary>
        /// Transcoding - Use MPEG-4 Simple profile
        /// </summary>
		public const string TRANS_CODEC_MPEG4                       = "mpeg4Simple";
        /// <summary>
        /// Transcoding - Use MJPEG
        /// </summary>
		public const string TRANS_CODEC_JPEG                        = "mjpeg";
        /// <summary>
        /// Transcoding - Use H.264/AVC, typically only available in Pro+ licences
        /// </summary>
        public const string TRANS_CODEC_H264                        = "h264";
        /// <summary>
        /// Transcoding - Use FLV container to multiplex audio and video, used with FlashLazy GUI
        /// </summary>
        public const string TRANS_CODEC_FLV                         = "videoflv";
        /// <summary>
        /// Transcoding - Use ASF container to multiplex audio and video, used with WMPLazy GUI
        /// </summary>
        public const string TRANS_CODEC_ASF                         = "videoasf";
		/// <summary>
		/// SIGNAL_CPS signals GUID_NULL - notifies request to emulate a CPS signal structure (single speed playback gaps, multi-speed smooth playback)
		/// SIGNAL_DBLSPEED signals GUID_NULL - notifies reuqest to emulate dual speed cameras structure (single speed playback smooth, multi-speed playback gaps)
		/// </summary>
        public const string FILE_SIGNAL_FORMAT                      = "fileSignalFormat";
		#endregion

		#region Real-time Playback related param names
		
		/// <summary>
		/// Optional UTC start position for filters that accept playback messages.
		/// </summary>
        public const string PLAY_PRM_START_POSITION_UTC             = "absStartPositionUTC";
		/// <summary>
		/// DateTime - contains the actual capture time of the picture that is now flowing on the playback route
		/// </summary>
		public const string SOURCE_REAL_TIMESTAMP                   = "sourceRealTimestamp";
		/// <summary>
		/// True - operation is inside the "NMR_PLAY_EVENT_RESYNC" event handler
		/// </summary>
        public const string PLAY_CTRL_NEAREST_IFRAME                = "playNearestKeyFrame";
		/// <summary>
		/// True - operation is inside the "NMR_PLAY_EVENT_RESYNC" event handler, but asks for the nearest I frame to a 90kHz resolution timestamp
		/// </summary>
        public const string PLAY_CTRL_NEAREST_IFRAME90Khz           = "playNearestKeyFrame90Khz";
		/// <summary>
		/// Couple with NMR_PLAY_EVENT_RESYNC to skip any I frame that might be at the current position - useful for 'previous IFrame' requests.
		/// </summary>
        public const string PLAY_CTRL_SKIP_NEAREST_IFRAME			= "playSkipNearestKeyFrame";
        public const string PLAY_CTRL_SKIP_ONE_IFRAME_BW            = "playSkipOneIFrameBW";
        /// <summary>
        /// Asks to step forward by a single frame from the current playback position.
        /// </summary>
        public const string PLAY_CTRL_SKIP_ONE_FRAME_FW             = "playSkipOneFrameFW";
		/// <summary>
		/// Set a faked framerate at a video transcoding or playback filter
		/// </summary>
        public const string PLAY_CTRL_FRAME_RATE_THROTTLE           = "frameRateThrottle";
        #endregion

		#region PTZ Control

		// Cdome
		/// <summary>
		/// PTZ protocol known as cdomev1
		/// </summary>
        public const string PTZ_CDOME_V1                            = "cdomev1";
		// Alview
		/// <summary>
		/// PTZ protocol known as Alview V1
		/// </summary>
        public const string PTZ_ALLVIEW_V1                          = "allviewv1";
		// Netvu
		/// <summary>
		/// PTZ protocol known as IP Netvu V1
		/// </summary>
        public const string PTZ_NETVU_V1                            = "netvuv1";
		// ZR DHC1630
		/// <summary>
		/// PTZ protocol known as ZR DHC1630.
		/// </summary>
        public const string PTZ_ZR_DHC1630                          = "zrdhc1630";
        // Pelco-P
        /// <summary>
        /// Pelco Protocol 'P'
        /// </summary>
        public const string PTZ_PELCO_P = "pelcop";
        // Pelco-D
        /// <summary>
        /// Pelco Protocol 'D'
        /// </summary>
		public const string PTZ_PELCO_D                             = "pelcod";
		// BicomIP
		/// <summary>
		/// PTZ protocol known as BICOM.
		/// </summary>
		public const string PTZ_BICOM_IP                            = "bicomip";
		// Welbevel-E
		/// <summary>
		/// Provisional support for Welbevel Type E PTZ protocol
		/// </summary>
        public const string PTZ_WELBEVEL                             = "welbevel";
		// PrivazaPT32
		/// <summary>
		/// Provisional support for PrivazaPT32 PTZ protocol
		/// </summary>
        public const string PTZ_GANZPT_V32                          = "ganzptv32";
		// Vicon
		/// <summary>
		/// Provisional support for Vicon PTZ protocol
		/// </summary>
        public const string PTZ_VICON                               = "vicon";
		// Overview
		/// <summary>
		/// Provisional support for Overview PTZ protocol
		/// </summary>
        public const string PTZ_OVERVIEW                            = "overview";
		// Sensormatic
		/// <summary>
		/// Provisional support for Sensormatic PTZ protocol
		/// </summary>
        public const string PTZ_SENSORMATIC                         = "sensormatic";
		// BBV CX series serial
		/// <summary>
		/// Provisional support for BBV CX series serial PTZ protocol
		/// </summary>
        public const string PTZ_BBV                                 = "bbv";
		// Epipheo Digimaster
		/// <summary>
		/// Provisional support for Epipheo Digimaster PTZ protocol
		/// </summary>
        public const string PTZ_DIGIMASTER                          = "digimaster";
		// PTZ IP Direct
		/// <summary>
		/// Bypass - PTZ Operations addressed to the input stream address will send packets to the
		/// device without series encapsulation, using 'ptzRawData'. Useful with IP Matrix switches.
		/// </summary>
        public const string PTZ_IP_DIRECT                           = "direct";
		// PTZ IP Proxy
		/// <summary>
		/// PTZ Operations can be sent via another host running a nmPtzProxy - useful when NAT causes
		/// address translation between source and target addresses.
		/// </summary>
        public const string PTZ_IP_PROXY                            = "ipproxy";
		/// <summary>
		///  When using serial PTZ protocols, but parameter is ignored by the Netvu filter.
		///  When using 'direct' or 'proxy', this item supplies the IP address of the PTZ target.
		/// </summary>
		public const string PTZ_DEST_ADDRESS                        = "ptzDestAddress";
		/// <summary>
		///  When using serial PTZ protocols, but parameter is ignored by the Netvu filter.
		///  When using 'direct' or 'proxy', this item supplies the source IP address of the PTZ reply,
		///  so that PTZ commands should only be accepted if they come from that source (improves security through ambiguity)
		/// </summary>
		public const string PTZ_SRC_ADDRESS                         = "ptzSrcAddress";
		/// <summary>
		/// Contents of the packet to send when using 'direct' or 'proxy' PTZ protocol.
		/// </summary>
        public const string PTZ_RAW_DATA                            = "ptzRawData";
		#endregion

        #region Devices

        /// <summary>
        /// Generic state value for a device - contains CODES.STATE_STOPPED, CODES.STARTING, CODES.CONNECTING, CODES.NEGOTIATING, CODES.RECEIVING, CODES.STOPPING, et al
        /// </summary>
        public const string STATE                                   = "state";

        #endregion

        #region Responder specific

        /// <summary>
        /// Optional port number to which an initiating responder should bind its rtsp listening socket.
        /// </summary>
        public const string RSP_RTSP_PORT                           = "rtspport";
        /// <summary>
        /// Optional port number to which an initiating responder should bind its http listening socket.
        /// </summary>
        public const string RSP_HTTP_PORT                           = "httpport"; 

        #endregion
    }
}
