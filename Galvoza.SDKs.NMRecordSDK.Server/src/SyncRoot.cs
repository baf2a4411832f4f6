/*
 * Holds the string keys under which settings live in the shared property table, with one sealed
 * holder class each for the server, database, player and recorder. The server looks up its RTSP
 * address and its event history length through these keys, so renaming a value changes which
 * stored setting is found.
 */
namespace Galvoza.SDKs.NMRecordSDK
{
	internal sealed class SPROPS
	{
		public const string RTSPADDR = "svrRtspAddr";
		public const string LOCATION = "svrBaseLocation";
		/// <summary>
		/// Stored as a TimeSpan with a default of ten minutes, and cast to TimeSpan directly on
		/// every router event, so a value of another type throws.
		/// </summary>
		public const string EVENTHIST = "svrEventHistory";
		
		private SPROPS ()
		{
			// Static class
		}
	}	

	internal sealed class DPROPS
	{
		public const string ERRENDMETA = "dbFaultEndMeta";
		public const string SAVEWAIT = "dbSaveTimerLockWait";
		public const string SAVEPERIOD = "dbSavePeriod";
		
		public const string DBTYPE = "dbDatabaseType";
		public const string FILEPATH = "dbFilePath";
		public const string TABLENAME_CONSTANTS = "dbTableNameConstants";
		public const string TABLENAME_RECORDINGS = "dbTableNameRecordings";
		public const string TABLENAME_REC_METADATA = "dbTableNameRecordMetaData";
		public const string TABLENAME_REC_PARAMS = "dbTableNameRecordParams";		
		
		private DPROPS ()
		{
			// Static class
		}
	}	

	internal sealed class PPROPS
	{
		public const string MAXSINKS = "playMaxSinks";
		public const string CTRL_GETNEARESTIFRAME = "playNearestKeyFrame";
		public const string CTRL_GETNEARESTIFRAME90Khz = "playNearestKeyFrame90Khz";
		public const string CTRL_SKIP_BACKWARD = "playSkipOneIFrameBW";
		public const string CTRL_SKIP_FORWARD = "playSkipOneFrameFW";
		public const string CTRL_SKIP_NEARESTIFRAME = "playSkipNearestKeyFrame";
		public const string CTRL_FR_THROTTLE = "frameRateThrottle";
		
		private PPROPS () {
			//static class
		}
	}
	
	internal sealed class RPROPS
	{
		public const string PREALARM_MODE_ENABLED = "recPreAlarmEnabled";		
		public const string PREALARM_TIME = "recPreAlarmTimeSpan";

		public const string CHUNKCOUNT = "recChunkCount";
		public const string CHUNKSPAN = "recChunkSpan";
		public const string CHUNKLEN = "recChunkLength";
		public const string RECDIR = "recFileStore";
		public const string RECSFX = "recFileSuffix";

		public const string STARTMETA = "recStartMeta";
		public const string ENDMETA = "recEndMeta";
		public const string SAVEPERIOD = "recSavePeriod";
		public const string KEYFRAMEPERIOD = "recKeyFramePeriod";
		
		public const string RECWRITESIZE = "recWriteSize";
		
		private RPROPS()
		{
			// Static class
		}
	}
}
