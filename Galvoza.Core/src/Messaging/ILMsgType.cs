/*
 * Defines the byte message codes of ILMsgType and, beside them, the parameter, event-log, PTZ
 * command, error and product code enums of the same protocol layer. ILMsgType is split into blocks
 * with gaps between them: 0x00–0x01, 0x20–0x40 and 0x65–0x70. The event-log enums hold single-bit
 * values that can be ORed and masked. The HTR16 parameter enums share one pattern of 0, 1 and 2.
 * None of these enums carries [Flags], and C# accepts duplicate or unlisted values without
 * complaint, so a new code has to be checked against the existing ones by hand.
 */
namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Message type.
	/// </summary>
	public enum ILMsgType : byte
	{
		NOTYPE		=0x00,		// No type, Send binary support (not in documentation)
		CONNECT		=0x01,
		/// <summary>
		/// Codes jump from 0x01 to 0x20, and 0x26, 0x28, 0x2D, 0x2E and 0x35 are also unassigned
		/// within this block.
		/// </summary>
		LOGIN		=0x20,
		GETSYSINFO  =0x21,
		/// <summary>Request the server to begin the live stream.</summary>
		STARTLIVE   =0x22,
		STOPLIVE    =0x23,
		STARTPLAY   =0x24,
		STOPPLAY    =0x25,
		GETEVENTLOG =0x27,
		STARTBACKUP =0x29,
		STOPBACKUP  =0x2A,
		PTZ         =0x2B,
		GETCURRENTTIME  =0x2C,
		GETSETUP    =0x2F,
		SETSETUP    =0x30,
		RELEASESETUP=0x31,
		
		GETACCOUNTINFO  =0x32,
		DISCONNECTCLIENT=0x33,
		GETFUNCTABLE    =0x34,
		AUDIO_MUTE		=0x36,
		GETCAMERATITLE	=0x37,
		GETCOVERT_STATUS=0x38,
		GETPTZSTATUS	=0x39,
		GETALARMSTATUS	=0x3A,
		SETALARMSTATUS	=0x3B,
		GET_HDD_SIZE	=0x3C,
		GETTIMEZONE		=0x3D,
		GETDATETIMEDISPLAYFORMAT		=0x3E,
		GETCAMERANOVIDEOSTATUS			=0x3F,
		GETTIMELINE_HTR16				=0x40,
		
		/// <summary>
		/// The second block runs without gaps from 0x65 to 0x70, and 0x41 to 0x64 are unassigned.
		/// </summary>
		DISCONNECT		=0x65,
		SENDEVENT		=0x66,
		KEEPALIVE   =0x67,
		LOCALSETUPSTARTED=0x68,
		CHANGENETWORKAUDIO=0x69,
		CHANGECAMERATITLE =0x6A,
		CHANGECOVERT      =0x6B,
		CHANGE_PTZ		=0x6C,
		CHANGEALARM		=0x6D,
		CHANGETIMEZONE	=0x6E,
		CHANGENOVIDEOSTATUS	=0x6F,
		CHANGEDATETIMEFORMAT	=0x70,

	}
	/// <summary>
	/// Same three values as the user-event, motion-detection and sensor parameter enums below: 0
	/// for OFF, 1 for ON and 2 for NR.
	/// </summary>
	public enum ILHTR16VideoLossParam
	{
		VIDEO_LOSS_OFF  =0x00,
		VIDEO_LOSS_ON   =0x01,
		VIDEO_LOSS_NR   =0x02
	}

	public enum ILHTR16VUserEventParam
	{
		USER_EVENT_OFF  =0x00,
		USER_EVENT_ON   =0x01,
		USER_EVENT_NR   =0x02
	}

	public enum ILHTR16MotionDetectParam
	{
		MOTION_DETECTION_OFF    =0x00,
		MOTION_DETECTION_ON     =0x01,
		MOTION_DETECTION_NR     =0x02
	}
	public enum ILHTR16EventLogSensorParam
	{
		SENSOR_INPUT_OFF        =0x00,
		SENSOR_INPUT_ON         =0x01,
		SENSOR_INPUT_NR         =0x02
	}	
	/// <summary>
	/// These are single bits from 0x04 to 0x40, with 0x01 and 0x02 not used here. Because there is
	/// no [Flags], Enum.ToString prints a combined value such as 0x14 as a bare number.
	/// </summary>
	public enum ILEventLogVideoType
	{
      LOG_VIDEO_MOTION_DETECTION_ON = 0x04,
      LOG_VIDEO_MOTION_DETECTION_OFF = 0x08,
      LOG_VIDEO_MOTION_DETECTION_START = 0x10,
      /// <summary>
      /// Used by the net-device drivers; the record bits take the next free bits.
      /// </summary>
      RECORD_START = 0x20,
      RECORD_STOP = 0x40
	}
	/// <summary>
	/// Seven single bits from 0x0001 to 0x0040, so all of them together make 0x7F.
	/// </summary>
	public enum ILEventLogAlarmType
	{
      LOG_ALARM_OUT_START = 0x0001,
      LOG_ALARM_OUT_STOP = 0x0002,
      LOG_ALARM_IN_START = 0x0004,
      LOG_ALARM_IN_STOP = 0x0008,
      /// <summary>
      /// Used by the net-device drivers; video loss and motion take the next free bits.
      /// </summary>
      VIDEO_LOSS = 0x0010,
      MOTION_START = 0x0020,
      MOTION_STOP = 0x0040
	}
	/// <summary>
	/// Eight single bits from 0x01 to 0x80, so a mask of every HDD event is 0xFF.
	/// </summary>
	public enum ILEventLogHDDType
	{
		LOG_HDD_NEW_DISK_FORMAT	= 0x00000001,
		LOG_HDD_LEGACY_DISK_FORMAT = 0x00000002,
		LOG_HDD_ADD_DETECTION	= 0x00000004,
		LOG_HDD_LOSS_DETECTION	= 0x00000008,
		LOG_HDD_FULL_DETECTION	= 0x00000010,
		LOG_HDD_OVERWRITE_START	= 0x00000020,
		LOG_HDD_OVERWRITE_STOP	= 0x00000040,
		LOG_HDD_DELETE_DATA		= 0x00000080
	}
	public enum ILEventLogScheduleType
	{
		LOG_SCHEDULE_TIME_ON = 0x00000001,
		LOG_SCHEDULE_TIME_OFF = 0x00000002
	}
	/// <summary>
	/// Fifteen single bits from 0x0001 to 0x4000, and the next free bit is 0x8000.
	/// </summary>
	public enum ILEventLogSystemType
	{
		LOG_SYSTEM_LOCAL_LOG_ON			= 0x00000001, 
		LOG_SYSTEM_LOCAL_LOG_OFF		= 0x00000002,
		LOG_SYSTEM_NETWORK_LOG_ON		= 0x00000004,
		LOG_SYSTEM_NETWORK_LOG_OFF		= 0x00000008,
		LOG_SYSTEM_POWER_ON				= 0x00000010,
		LOG_SYSTEM_POWER_OFF			= 0x00000020,
		LOG_SYSTEM_ABNORMAL_SHUTDOWN_DETECTED = 0x00000040,
		LOG_SYSTEM_ABNORMAL_SHUTDOWN_RECOVERY = 0x00000080,
		LOG_SYSTEM_CONNECTION_LOSS_DETECTED = 0x00000100,	
		LOG_SYSTEM_SETUP				= 0x00000200,
		LOG_SYSTEM_VIDEO_SIGNAL_IN		= 0x00000400,
		LOG_SYSTEM_VIDEO_SIGNAL_OUT		= 0x00000800,
		LOG_SYSTEM_PANIC_RECORD_START	= 0x00001000,
		LOG_SYSTEM_PANIC_RECORD_STOP	= 0x00002000,
        LOG_SYSTEM_SCHEDULED_ARCHIVE    = 0x00004000,
	}
	/// <summary>
	/// CONTINUE sits at 0x8000, which leaves 0x0004 to 0x4000 unused here, so a mask of all three
	/// values is 0x8003.
	/// </summary>
	public enum ILEventLogRecordType
	{
		LOG_RECORD_START	=0x00000001,
		LOG_RECORD_STOP		=0x00000002,
		LOG_RECORD_CONTINUE	=0x00008000
	}
	/// <summary>
	/// Four single bits, 0x01 to 0x08. The next enum holds the same four numbers, so values from
	/// the two can't be told apart once they are cast to int.
	/// </summary>
	public enum ILEventLogRecordStopType
	{
		LOG_RECORD_START_MANUAL		=0x00000001,
		LOG_RECORD_START_ALARM		=0x00000002,
		LOG_RECORD_START_MOTION		=0x00000004,
		LOG_RECORD_START_SCHEDULE	=0x00000008
	}
	public enum ILEventLogRecordStartType
	{
		LOG_RECORD_STOP_MANUAL		=0x00000001,
		LOG_RECORD_STOP_ALARM		=0x00000002,
		LOG_RECORD_STOP_MOTION		=0x00000004,
		LOG_RECORD_STOP_SCHEDULE	=0x00000008
	}


	/// <summary>
	/// Unlike the event-log bit enums above, these are consecutive codes 0x00 to 0x1C held in a
	/// ushort. ORing two of them gives another member's code: 0x01 | 0x02 yields 0x03, which is
	/// SYSTEM_RECOVERED.
	/// </summary>
	public enum ILHTR16EventLogType : ushort
	{
		SYSTEM_STARTED    = 0x00,
		SYSTEM_SHUTDOWN   = 0x01,
		ABNORMAL_SHUTDOWN_DETECTED= 0x02,
		SYSTEM_RECOVERED  = 0x03,
		SYSTEM_TIME_CHANGED = 0x04,
		SYSTEM_FW_UPGRADE   = 0x05,
		SYSTEM_FORMAT       = 0x06,
		SYSTEM_CHECKDISK    = 0x07,
		LOCAL_LOG_ON        = 0x08,
		LOCAL_LOG_OFF       = 0x09,
		REMOTE_LOG_ON       = 0x0A,
		REMOTE_LOG_OFF      = 0x0B,
		RECORD_SETUP_CHANGED= 0x0C,
		SYSTEM_SETUP_CHANGED= 0x0D,
		SENSOR_INPUT      = 0x0E,
		MOTION_DETECTION  = 0x0F,
		VIDEO_IN          = 0x10,
		VIDEO_LOSS        = 0x11,
		USER_EVENT        = 0x12,
		SMART_WARNING     = 0x13,
		HDD_OVER_TEMP     = 0x14,
		HDD_FULL          = 0x15,
		HDD_OW            = 0x16,
		RECORD_STARTED    = 0x17,
		RECORD_STOPPED    = 0x18,
		NR              = 0x19,
		/// <summary>
		/// Used by the net-device drivers; the three disk errors take the codes after NR.
		/// </summary>
		HDD_F_ERR			= 0x1A,
		HDD_W_ERR			= 0x1B,
		HDD_DELETE			= 0x1C
	}
	/// <summary>
	/// Consecutive byte codes from 0x00 to 0x13. Casting any other byte still yields an
	/// ILPTZCommand, so a switch over it needs a default branch.
	/// </summary>
	public enum ILPTZCommand : byte
	{
		PTZ_STOP    =0x00,
		PTZ_LEFT    =0x01,
		PTZ_RIGHT   =0x02,
		PTZ_UP      =0x03,
		PTZ_DOWN    =0x04,
		PTZ_ZOOM_WIDE=0x05,
		PTZ_ZOOM_TELE=0x06,
		PTZ_FOCUS_FAR=0x07,
		PTZ_FOCUS_NEAR=0x08,
		PTZ_PRESET_SET=0x09,
		PTZ_PRESET_RUN=0x0A,
		PTZ_SWING_RUN=0x0B,
		PTZ_SWING_STOP=0x0C,
		PTZ_PATTERN_START=0x0D,
		PTZ_PATTERN_STOP=0x0E,
		PTZ_PATTERN_RUN=0x0F,
		PTZ_IRIS_OPEN=0x10,
		PTZ_IRIS_CLOSE=0x11,
		PTZ_AUTO_PEN=0x12,
       PTZ_SEQUENCE=0x13,
	}
	public enum ILMsgError : byte
	{
		/// <summary>
		/// Zero is the only success value. Every error code lies between 0x0F and 0x1F, and 0x01 to
		/// 0x0E are unassigned, so testing against NOERROR detects any failure.
		/// </summary>
		NOERROR				=0x00,
		ERROR_SOCKET		=0x0F,
		ERROR_TIMEOUT		=0x10,
		ERROR_CONNFAIL		=0x11,
		ERROR_CONNFAIL_DATA	=0x12,
		ERROR_READ			=0x13,
		ERROR_WRITE			=0x14,
		ERROR_USERID        =0x15,
		ERROR_PASSWD        =0x16,
		ERROR_NOTIMPL       =0x17,
		ERROR_CLIENT_FULL   =0x18,
		ERROR_NO_AUTHORITY  =0x19,
		ERROR_NEED_DISCONNECT_OTHER	=0x1A,
		ERROR_BACKUP_BY_ADMIN       =0x1B,
		ERROR_DISCONNECT_FAIL       =0x1C,
		ERROR_LOCAL_SETUP			=0x1D,
		ERROR_NOT_ENOUGH_MEMORY		=0x1E,
		/// <summary>
		/// The unit's code for BUSY is not known here, so it takes the next unused code.
		/// </summary>
		BUSY				=0x1F,
	}
	/// <summary>
	/// Codes are not in ascending order, since HTL1612 is 0x05 but is declared after HTL0824's
	/// 0x08. Values such as 0x01, 0x04, 0x06 and 0x0C are unassigned, so a new model's code must be
	/// checked against every value here, not just the last one.
	/// </summary>
	public enum ILProductVersion
	{
		UNKNOWN	=0x00,
		STD0412 =0x02,
		HTL0412 =0x03,
		HTL0812 =0x07,
		HTL0824 =0x08,
		HTL1612 =0x05,
		HTL1624 =0x09,
		HTR1648 =0x0A,
		HTR0824 =0x0B,
		HTS0412 =0x0D,
		HTS0812 =0x11,
		HTS1612 =0x0F,
		HTM0412 =0x17,
		HTM0812 =0x1B,
		HTM1612 =0x19,
		/// <summary>
		/// These models' codes are not known here, so they take the codes after the last
		/// one above.
		/// </summary>
		DIGEYE_M5	=0x1C,
		DIGEYE_M5_1	=0x1D,
		DIGEYE_M5_2	=0x1E,
		DIGEYE_M7	=0x1F,
		DIGEYE_M7_1	=0x20,
	}
}
