namespace Galvoza.SDKs.NMRecordSDK {
	using System;
    using System.Drawing.Imaging;
    using System.IO;
    using Galvoza.Core.Data;
    using Galvoza.Shared;
    using Galvoza.Shared.Data;
    using System.Drawing;

	/// <summary>
	/// Marked serializable so events can cross serialization boundaries by value; whatever is put
	/// in Data must then be serializable too, or sending the event fails.
	/// </summary>
	[Serializable]
	public sealed class NmrEvent 	{
		public string Type;		// type of event
		public string Name;		// characterizing this event
		public string ID;		// session opaque ID emitting this event
		public object Data;		// extra data...
		public string Message;
		public DateTime TimeStamp;

		/// <summary>
		/// Null and empty are both treated as having no message; a whitespace-only message still
		/// counts as a message.
		/// </summary>
		public bool HasMessage {get{ return (Message!=null)&&(Message!=string.Empty); }}
	}

	/// <summary>
	/// Entry point to one server: recorder, player and database are separate facets, and events can
	/// either be pulled with PollEvents or pushed to registered sinks.
	/// </summary>
	public interface INmrServer : IPropContainer {
        INmrRecorder GetRecorder();
        INmrPlayer GetPlayer();
		INmrDatabase GetDatabase();

		NmrEvent[] PollEvents(DateTime since);
		/// <summary>
		/// Every sink registered here should later be passed to UnregisterEventSink, or the server
		/// can keep calling it.
		/// </summary>
		void RegisterEventSink(INmrEventSink sink);
		void UnregisterEventSink(INmrEventSink sink);
	}

    /// <summary>
    /// Recording side of the server; the string returned by StartSession is the recid every other
    /// session member here expects.
    /// </summary>
    public interface INmrRecorder {
        int GetMaxActiveSessionCount();
        int GetCurrentActiveSessionCount();
        /// <summary>
        /// Lists the recording sessions that are currently running; GetMaxActiveSessionCount gives
        /// the limit for starting more.
        /// </summary>
        NmrRecSet GetActiveSessions();
        /// <summary>
        /// If id is a session id, the info is filled in with the recording of that session.
        /// In this case the caller sets if it wants meta data and record parameters.
        /// If id is a recording (i.e. either an imported or a "real" one) the info is retrieved
        /// and the flags are ignored.
        /// </summary>
        NmrRecSet GetRecordingInfo(string id, bool fIncludeMeta, bool fIncludeRecoredParams);

        NmrRecSet GetSessionInfo(string recid);
        void GetAggregateStats(out Double nDiskReadThroughput, out Double nDiskWriteThroughput, out Double nNetInputBitrate, out Double nNetOutputBitrate);
        void GetSessionStats(string recid, out InputStatistics inputStats, out WriteStatistics writeStats);
        /// <summary>
        /// Returns the id to use as recid for RestartSession, UpdateRecordingParams, AddMetaData,
        /// StopSession and the stats calls.
        /// </summary>
        string StartSession(string source, NamedValue[] srcProps, NamedValue[] recProps);
        void RestartSession(string recid, NamedValue[] srcProps, NamedValue[] recProps);
        void UpdateRecordingParams(string recid, NamedValue[] recProps);
        void AddMetaData(string recid, string data, bool persistent);
        void StopSession(string recid, NamedValue[] propList);

        void DeleteSession(string id);
        void DeleteSession(string id, bool force);

        /// <summary>
        /// Export annotated frames as still pictures.
        /// </summary>
		/// <param name="nSessionID">Session that contains frames</param>
		/// <param name="interval"></param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="fIFrameOnly">Show iFrames only</param>
		/// <param name="imgFormat">Encoding type</param>
		/// <param name="resolution">Thumb nail size (also affects aspect ratio)</param>
        /// <param name="optEncodingParams">Optional encoding properties</param>
		/// <param name="exportFrameCallback">Where to send frames</param>
		/// <param name="userParam">Return address</param>
		void ExportFrames(string nSessionID, TimeSpan interval, DateTime startTime, DateTime endTime, bool fIFrameOnly, ImageFormat imgFormat, Size resolution, NamedValue[] optEncodingParams, ExportFrameCallback exportFrameCallback, object userParam);
        /// <param name="nSessionID">Session that will be exported</param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="strFileName">Path to file</param>
		/// <param name="optProgCallback">Optional: Callback to provide progress information</param>
        /// <param name="userParam">Optional: Callback parameter to uniquely identify a process and its callback(s)</param>
		/// <param name="strExportID"></param>
		void ExportSession(string nSessionID, string strFileName, DateTime startTime, DateTime endTime, ProgressUpdateHandler optProgCallback, Object userParam, FileFormat fileFormat, SignalFormat sigFormat, string strExportID, NamedValue[] optEncodingParams);
		/// <summary>
		/// Takes the strExportID the caller supplied to ExportSession, so callers that want to
		/// cancel must pick an id they can tell apart from their other exports.
		/// </summary>
		void CancelExport(string strExportID);
		/// <param name="strAudioSessionID">One of the streams contained in the file</param>
		/// <param name="strFileName">Path to the file</param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="optProgCallback">Optional: Callback to provide progress information</param>
        /// <param name="userParam">Optional: Callback parameter to uniquely identify a process and its callback(s)</param>
        /// <param name="optEncodingParams">Optional: Encoding parameters</param>
        void ExportAVSession(string strVideoSessionID, string strAudioSessionID, string strFileName, DateTime startTime, DateTime endTime, ProgressUpdateHandler optProgCallback, Object userParam, FileFormat fileFormat, SignalFormat sigFormat, NamedValue[] optEncodingParams);
        /// <summary>
        /// Creates a new recording by concatenating another one with the recorded stream, 
        /// as it exists from the start time to end time.
        /// </summary>
        string CreateSegment(string id, DateTime start, DateTime end);
        /// <summary>
        /// Creates a new recording by concatenating another recording with the recorded stream, 
        /// with optional parameters that can change the encoding and/or export
        /// (in relevant cases).
        /// </summary>
        /// <param name="id"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        string CreateSegmentEx(string id, DateTime start, DateTime end, NamedValue[] options);
		
        /// <summary>
		/// Create a new recording by importing a locally stored recording on the server side.
        /// </summary>
        /// <param name="file">Realtive or absolute path to the recording on the server fs</param>
        /// <param name="location">Logical local name of the server that identifies an archive</param>
        /// <returns>Id of new recording</returns>
		string ImportSession(string file, string location);
		/// <param name="file">Realtive or absolute path to the recording on the server fs</param>
		/// <param name="location">Logical local name of the server that identifies an archive</param>
		/// <param name="callback">Optional: Delegate to pass progress if the job takes longer</param>
        /// <param name="userParam">Optional: Callback parameter to uniquely identify a process and its callback(s)</param>
		/// <returns>Id of new recording</returns>
		string ImportSession(string file, string location, ProgressUpdateHandler callback, Object userParam);
		/// <param name="stream">Uploaded file. Note that the stream is read from start to end, so it does NOT need to be seekable.</param>
		/// <param name="location">Logical local name of the server that identifies an archive</param>
		/// <param name="callback">Delegate to pass result when done</param>
		/// <param name="progress">Optional: Delegate to pass progress if the job takes longer</param>
		/// <param name="userParam">Caller object, will be passed back via valid <paramref name="callback"/>.</param>
        /// <param name="deleteOnFail">Delete created session if import was unsuccessful.</param>
		/// <returns>Id of new recording</returns>
		string ImportSessionFromStream(Stream stream, string location, ImportSessionCallback callback, ProgressUpdateHandler progress, Object userParam, bool deleteOnFail);


        /// <param name="id">Recording id</param>
        /// <param name="output">Output stream</param>
        /// <param name="callback">Optional: Callback to provide progress information</param>
        /// <param name="userParam">Optional: Callback parameter to uniquely identify a process and its callback(s)</param>
		void ExportSessionToStream(string id, Stream output, ProgressUpdateHandler callback, Object userParam);
        /// <param name="id"></param>
        /// <returns>Calculated lifetimed in timespan, or TimeSpan.MaxValue</returns>
        System.TimeSpan ReapRecording(string id, NamedValue[] recProps, DateTime reapDateTime);
    }

    /// <summary>
    /// Playback side of the server; session ids returned here refer to playback sessions, not to
    /// the recordings they play.
    /// </summary>
    public interface INmrPlayer {
        int GetMaxSessionCount();
        int GetCurrentSessionCount();
        /// <summary>
		/// Start a session. Played samples will be sent to installed playout device.
		/// The "no name" method (CreateSession) sends the data to the default audio device.
		/// </summary>
        NmrPlaySet CreateSession(string recid);

		/// <summary>
		/// The "named" variant (CreateSessionEx) allows the caller to specify a sink via "sink".
		/// URI is an appropriate sink URI, such as file:///&lt;path&gt;, tcp://AA.BB.CC.DD:port or udp://AA.BBB.CC.DD:port
		/// via the sink parameter. The sinkProps points to additional sink-specific parameters.
		/// The playProps parameter specifies playing parameters. (See NmrRecPropertyName).
		/// </summary>
        NmrPlaySet CreateSessionEx(string recid, bool start, string sink, NamedValue[] sinkProps, NamedValue[] playProps);

		/// <summary>
		/// Start a multi-stream session. Each of the recordings in the aStreamParams are played back 
		/// simultaneously and sent to a single sink (default audio device if not specified).
		/// For multi-stream playback you must specify a sink URI (tcp, udp or file).
		/// The StreamParams class is used to specified per each stream; URI for sorce (a session or recording ID)
		/// and a set of name-value pairs for stream-specific parameters.
		/// All names are defined in NMRecordSDK.Constants.NmrRecPropertyName.
		/// For multi-media streams (such as video) _DATASTREAM_ID_ should be specified for each stream.
		/// </summary>
        string CreateMultiSession(StreamParams[] aStreamParams, bool fStart, NamedValue[] playProps);
        /// <summary>
        /// Takes a playback session id, such as one from CreateMultiSession, not a recording id.
        /// </summary>
        void DeleteSession(string id);
        void GetAggregateStats(out Double nDiskReadThroughput, out Double nDiskWriteThroughput, out Double nNetInputBitrate, out Double nNetOutputBitrate);
        void GetSessionStats(string id, out ReadStatistics readStats, out NetSendStatistics[] aSendStats);
        NmrPlaySet GetSessionInfo(string id);
        NmrPlaySet GetSessions();
		/// <summary>
		/// Filters playback sessions by the recording they play; recid is a recording id, not a
		/// playback session id.
		/// </summary>
		NmrPlaySet GetSessionsByRec(string recid);
        void AddMetaData(string id, string data, bool persistent);
    }

    /// <summary>
    /// Read and annotate access to stored recordings; GetRecordingInfo and GetSessionInfo take the
    /// same arguments as their INmrRecorder counterparts.
    /// </summary>
    public interface INmrDatabase {
        int GetSessionCount();
        bool HasRecording(string id);
        NmrRecSet GetRecordingInfo(string id, bool fIncludeMeta, bool fIncludeRecoredParams);
        NmrRecSet GetSessionInfo(string id);
        void AddMetaData(string recid, string meta, bool persistent);
		/// <param name="recid">Recording id</param>
		/// <param name="from">Lower bound on metadata time stamp</param>
		/// <param name="until">Upper bound on metadata time stamp</param>
		/// <param name="metaRegex">Reg expr search pattern</param>
		/// <param name="metaTypes">Bit combinations of meta data types (has to mismatch for mismatch to be considered)</param>
		/// <returns></returns>
		NmrRecSet GetSessionMetaData(string recid, DateTime from, DateTime until, string metaRegex, NmrMetaFlags metaTypes);
        NmrRecSet GetAllSessions();
        /// <summary>
        /// active and inactive are separate flags, so a caller can ask for either state or both in
        /// one call.
        /// </summary>
        NmrRecSet GetSessionsByState(bool active, bool inactive, string creatorID, string sourceRegex, string metaRegex, NmrMetaFlags metaTypes);
        /// <param name="from">Lower bound on creation (start) time of the recording</param>
        /// <param name="until">Upper bound on creation (start) time of the recording</param>
        /// <param name="sourceMatch">Look in the source id (well, URI) (Find matches of sourceMatch in URI to consider)</param>
        /// <param name="regex">Reg expr filter on metadata string</param>
        /// <param name="metaTypes">Supported types, see <see cref="NmrMetaFlags"/></param>
        NmrRecSet GetSessionsByDateTime(DateTime from, DateTime until, bool fullSpanOnly, string sourceMatch, string regex, NmrMetaFlags metaTypes);
    }

    /// <summary>
    /// Push counterpart of INmrServer.PollEvents; the source argument lets one sink serve several
    /// servers and tell them apart.
    /// </summary>
    public interface INmrEventSink {
        void SendEvent(INmrServer source, NmrEvent nmrEvent);
    }

}
