/*
 * Enumerations for the Taldazo message code: status request flags and their combine mode, camera
 * types, camera states and frame types.
 */
using System;

////////////////////////////////////////////////////////////////////////
//
//
//
//
//	SrmDefs.cs---Srm communication definition and message structure.
//
//
//
//
////////////////////////////////////////////////////////////////////////
namespace Galvoza.Taldazo
{	
	/// <summary>
	/// Each value is a distinct power of two, so several can be OR-ed into one request mask.
	/// </summary>
	[Flags]
	public enum CMS_ASK_FLAGS : uint
	{
		CAM_STATUS		= 1,
		ARMIN_STATUS	= 2,
		ARMOUT_STATUS	= 4,
		REMOTE_COUNT	= 8,
		DB_OVERWRITED	= 16,
		DB_REC_SIZE		= 32,
		EVENT_OCCUR		= 64,
		POS_OCCUR		= 128,
		HDD_STATUS		= 256,
		EMG_MONITOR		= 512,
		PORT_CHANGE		= 1024,
		NET_INFO_CHANGE	= 2048,
	}

	[Flags]
	public enum CMS_ASK_FLAGS_MODE : uint
	{
		AND		= 0,
		OR		= 1,
		RESET	= 2,
	}

	public enum CMS_CAMTYPE : uint
	{
		NONE	= 0,
		NORMAL	= 1,
		PTZ		= 2,
		COVI	= 4,
		IPCAM	= 8,
	}

	/// <summary>
	/// ATMPOS equals POS combined with ATM (0x10000 | 0x20000). GetRecordingTime compares timeline
	/// event types against NOSIGANL and DISABLED.
	/// </summary>
	public enum CMS_CMASTATE : uint
	{
		SIGNAL		= 0,
		NOSIGANL	= 1,
		DISABLED	= 2,
		NOTCON		= 4,
		IREC		= 0x100,
		POS			= 0x10000,
		ATM			= 0x20000,
		ATMPOS		= 0x30000,
		COVERT		= 0x10000000,
	}

	//Video/Audio compression formats
	public enum CMS_CODECFMT : ushort
	{
		/// <summary>
		/// NONE and AUTO share the value 0, so they cannot be told apart once stored.
		/// </summary>
		NONE		= 0,
		AUTO		= 0,
		I			= 1,
		P			= 2,
		B			= 3,
	}
}
