using System;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
	#region Event and parameter names

	/// <summary>
	/// Event types raised by RCRecorder, as RCRecConst names them for the clients.
	/// </summary>
	internal static class Events
	{
		public const string DiskCritical = RCRecConst.Events.DiskSpaceCritical;
		public const string DiskLow = RCRecConst.Events.DiskSpaceLow;
		public const string RCRecPlayClosed = RCRecConst.Events.PlayClosed;
	}

	/// <summary>
	/// Event parameters raised by RCRecorder, as RCRecConst names them for the clients.
	/// </summary>
	internal static class Params
	{
		public const string FreeDiskBytes = RCRecConst.EventParams.FreeDiskBytes;
		public const string DiskEventLevel = RCRecConst.EventParams.DiskEventLevel;
		public const string DiskEventDir = RCRecConst.EventParams.DiskEventDir;
		public const string RecordJobID = RCRecConst.EventParams.JobID;
		public const string PlayID = RCRecConst.EventParams.PlayID;
	}

	/// <summary>
	/// Resource that events concerning the whole recorder (disk space) are raised against.
	/// </summary>
	internal static class Global
	{
		public const string UniversalResource = RCEvent.UniversalResource;
	}

	#endregion

	/// <summary>
	/// Values shared by the recorder's classes.
	/// </summary>
	internal static class SharedInfo
	{
		/// <summary>
		/// How long a caller waits for the recorder's lock before giving up: the lock's own default.
		/// </summary>
		public static readonly TimeSpan DefSyncTimeout = SafeLock.DefaultWait;
	}

	/// <summary>
	/// Reports a failure inside the recorder to the caller; the failure itself is the inner exception.
	/// </summary>
	internal sealed class NonPublicException : Exception
	{
		public NonPublicException(Exception inner)
			: base(inner.Message, inner)
		{
		}
	}
}
