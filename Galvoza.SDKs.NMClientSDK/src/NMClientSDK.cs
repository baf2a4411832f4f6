/*
 * Declares internal byte or uint command codes for several camera pan-tilt-zoom protocols, a
 * handler type for resolution change events, and the public interfaces for audio clients, audio
 * and data providers and pan-tilt-zoom providers, which only declare members.
 */
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.Sockets;
using Galvoza.Core.Media;
using Galvoza.NetMedEx;
using Galvoza.SDKs.NMClientSDK;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK {
	#region Enums
	internal enum PTZMode : byte {
		SENDRECV = 0x0,
		SENDONLY = 0x1,
		RECVONLY = 0x2
	}

	/// <summary>
	/// Codes are all odd, from 3 to 39, with 13 skipped.
	/// </summary>
	internal enum PPCmd:byte {
		SET_PRESET = 3,
		CLR_PRESET = 5,
		GO_PRESET = 7,
		AUTO_SCAN_START = 9,
		AUTO_SCAN_STOP = 11,
		REMOTE_RESET = 15,
		ZONE_START = 17,
		ZONE_END = 19,
		WRITE_CHAR = 21,
		CLR_SCREEN = 23,
		ALARM_ACK = 25,
		ZONE_SCAN_ON = 27,
		ZONE_SCAN_OFF = 29,
		PATTERN_START = 31,
		PATTERN_STOP = 33,
		RUN_PATTERN = 35,
		ZOOM_SPEED = 37,
		FOCUS_SPEED = 39
	}

	/// <summary>
	/// Preset numbers run down from 99 to 92, then 34 and 33.
	/// </summary>
	internal enum PPPreset:byte {
		SCAN_BEGIN_AUTO = 99,
		SCAN_BEGIN_FRAME = 98,
		SCAN_BEGIN_RANDOM = 97,
		SCAN_STOP = 96,
		ENTER_MENU = 95,
		REMOTE_RESET = 94,
		LIMIT_STOP_RIGHT = 93,
		LIMIT_STOP_LEFT = 92,
		HOME = 34,
		FLIP = 33
	}

	/// <summary>
	/// Each member is one direction bit for its axis, so names share values: LEFT, DOWN and OUT are
	/// 0, RIGHT, UP and IN are 1, and a value converted back to a name cannot tell which axis was
	/// meant.
	/// </summary>
	internal enum BiComPTZMovement:byte {
		LEFT = 0x00,
		RIGHT = 0x01,
		UP = 0x01,
		DOWN = 0x00,
		IN = 0x01,
		OUT = 0x00
	}

	/// <summary>
	/// Codes run without gaps from 0x0 to 0x17.
	/// </summary>
	internal enum DS2Command:byte {
		IRIS_OPEN = 0x0,
		ZOOM_IN = 0x1,
		TILT_UP_ONE = 0x2,
		ZOOM_OUT = 0x3,
		PAN_LEFT_ONE = 0x4,
		IRIS_CLOSE = 0x5,
		PAN_RIGHT_ONE = 0x6,
		FOCUS_NEAR = 0x7,
		TILT_DOWN_ONE = 0x8,
		FOCUS_FAR = 0x9,
		STOP_TILT = 0xA,
		STOP_PAN = 0xB,
		STOP_ZOOM = 0xC,
		STOP_IRIS_AND_FOCUS = 0xD,
		STOP_ALL_MOTORS = 0xE,
		PAN_SPEED = 0xF,
		TILT_SPEED = 0x10,
		SELECT_CAMERA = 0x11,
		AUX_RELAY_CONTROL = 0x12,
		STORE_PRESET = 0x13,
		GOTO_PRESET_POSITION = 0x14,
		PATROL_MODE = 0x15,
		AUTO_PAN = 0x16,
		CLEAR_PRESET = 0x17,

		/// <summary>
		/// The preset number sent again after STORE_PRESET. It has no code of its own and is not in
		/// DS2Message's table, which skips it.
		/// </summary>
		PTZ_PRESETNO = 0xFF
	}

	/// <summary>
	/// Codes are grouped by hundreds: 2xx move the head, 3xx drive zoom, focus and iris, 4xx
	/// presets, auto-pan, patterns and aux, 7xx the camera menu, 801 status speed; uint holds
	/// values above 255.
	/// </summary>
	internal enum LGRPTZCommand : uint {
		PTZ_UP = 201,
		PTZ_DOWN = 202,
		PTZ_LEFT = 203,
		PTZ_RIGHT = 204,
		PTZ_STOP = 205,
		PTZ_LEFTUP = 206,
		PTZ_LEFTDOWN = 207,
		PTZ_RIGHTUP = 208,
		PTZ_RIGHTDOWN = 209,

		PTZ_ZOOM_IN = 301,
		PTZ_ZOOM_OUT = 302,
		PTZ_FOCUS_IN = 303,
		PTZ_FOCUS_OUT = 304,
		PTZ_IRIS_OPEN = 305,
		PTZ_IRIS_CLOSE = 306,
		PTZ_FOCUS_AUTO = 309,
		PTZ_FOCUS_MANUAL = 310,
		PTZ_IRIS_AUTO = 311,
		PTZ_IRIS_MANUAL = 312,

		PTZ_PRESET = 401,
		PTZ_SET = 402,
		PTZ_AUTOPAN = 405,
		PTZ_AUTOPAN_STOP = 406,
		PTZ_AUTOPAN_START_POS = 407,
		PTZ_AUTOPAN_END_POS = 408,
		PTZ_PATTERN_RUN = 410,
		PTZ_PATTERN_START = 411,
		PTZ_PATTERN_STOP = 412,
		PTZ_AUX_ON = 413,
		PTZ_AUX_OFF = 414,

		PTZ_CAMERA_MENU = 701,
		PTZ_CAMERA_ENTER = 702,
		PTZ_CAMERA_MENU_CLEAR = 705,
        PTZ_STATUS_SPEED = 801
	}

	#endregion

	#region Delegates
	internal delegate void ResChangeHandler(object sender, ResChangeArgs args);
	#endregion

	#region Interfaces

	/// <summary>
	/// The range Volume takes comes from MinVolume and MaxVolume, not from fixed values.
	/// </summary>
	public interface IAudioClient : IMediaClient, IMediaControl {
		void   Mute();
		void   Unmute();
		bool   IsMuted { get; }
		int    Volume { get; set; }
		int    MaxVolume { get; }
		int    MinVolume { get; }
	}

	public interface IAudioProvider : IMediaProvider, IMediaControl {
		void   Mute();
		void   Unmute();
		bool   IsMuted { get; }
	}

	public interface IDataProvider : IMediaProvider, IMediaControl {
		void SendData(byte[] data);
		void SendData(byte[] buffer, int offset, int count);
	}
	/// <summary>
	/// Control takes a control name and an untyped argument and returns an untyped result, so
	/// callers must know what each control expects; AreControlsSupported checks names first.
	/// </summary>
	public interface IPTZProvider
	{

		bool SetAddress(int address);

		bool SetProtocol(string type);

		bool SetDirection(double pan, double tilt, double zoom);

		object Control(string control, object args);

		// Lets a plugin determine whether the given PTZ controls are supported.
		bool AreControlsSupported(params string[] controls);

	}

}
#endregion
