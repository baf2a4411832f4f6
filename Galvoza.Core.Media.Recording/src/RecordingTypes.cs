using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;

namespace Galvoza.Core.Media.Recording
{
	public enum RecordState : byte
	{
		IDLE		= 0,
		RECORDING	= 1
	}

	public enum MediaPlayDir : uint
	{
		PLAY_FORWARD				= 0,
		PLAY_BACKWARD				= 1
	}

	public enum MediaUnits : byte
	{
		SIZE_UNITNBR				= 0,
		TIME_SECONDS				= 1,
		SIZE_BYTES					= 2
	}

	public enum MediaSegmentationType : byte
	{
		/// <summary>
		/// Samples sit in the file's own mdat.
		/// </summary>
		SELFREF						= 0,
		/// <summary>
		/// Samples go to separate segment files.
		/// </summary>
		EXTERNAL					= 1
	}

	/// <summary>
	/// OVERWRITE and PRE_ALARM_ONLY are consecutive values, not separate bits.
	/// </summary>
	public enum MediaWrapFlags : uint
	{
		NO_OVERWRITE				= 0,
		OVERWRITE					= 1,
		PRE_ALARM_ONLY				= 2
	}

	/// <summary>
	/// Values are powers of two, so they can be combined as bits.
	/// </summary>
	public enum MediaFileFlags : uint
	{
		NONE						= 0,
		PRE_ALARM_BUFFER			= 1,
		USER_PROTECTED				= 2,
		EVENT_PROTECTED				= 4
	}

	/// <summary>
	/// Flags of a url atom in the index's dref list.
	/// </summary>
	public enum MediaDRefFlags : uint
	{
		NO_FLAGS					= 0,
		PRE_ALARM_SEGMENT			= 1
	}

	/// <summary>
	/// Compression of a track's samples, stored in the tinf CompressionID column.
	/// </summary>
	public enum MediaCompressionType : uint
	{
		COMPRESSOR_BASELINE			= 0
	}

	/// <summary>
	/// Bounds of the pre-alarm segment duration, in seconds.
	/// </summary>
	public sealed class PreAlarmLimits
	{
		private PreAlarmLimits()
		{
		}

		public const uint ONE_MINUTE	= 60;
		public const uint ONE_HOUR		= 3600;
	}
}
