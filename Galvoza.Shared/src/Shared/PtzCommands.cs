using System;

namespace Galvoza.Shared
{
	/// <summary>
	/// Contains the commands accepted by PTZ filters as string.
	/// </summary>
    public sealed class PtzCommands
    {
        /// <summary>
        /// The class only holds command name constants; the constructor throws so it cannot be
        /// created, even by reflection.
        /// </summary>
        private PtzCommands()
        {
            throw new InvalidOperationException("Cannot instantiate this class");
        }

		/// <summary>
		/// Command to enable PTZ via the filterviewer front panel
        /// </summary>
        public const string EnablePTZ           = "PTZ_EnablePTZ";
		/// <summary>
		/// New camera detected by higher level codec, try and retrieve its state machine state for recording
		/// </summary>
        public const string GetPTZState         = "PTZ_GetPTZState";
		/// <summary>
		/// Command (value is a protocol name).
		/// </summary>
        public const string SetProtocol         = "PTZ_SetProtocol";
		/// <summary>
		/// Command (value is a socket address) - for proxy/direct IP operation only.
		/// </summary>
        public const string SetAddress          = "PTZ_SetAddress";
		/// <summary>
		/// Command (value is a serial port address) - for serial port operation only.
		/// </summary>
        public const string SetSerialPort       = "PTZ_SetSerialPort";
		/// <summary>
		/// Response - returns a COMS to form a protocol filter command list - values are string protocol names.
		/// </summary>
        public const string GetProtocols        = "PTZ_GetProtocols";

		/// <summary>
		/// Response - returns the number of preset points on the camera.
		/// </summary>
        public const string PresetGetCount      = "PTZ_PresetGetCount";
		/// <summary>
		/// Command (value is a COMS - array with 1 = integer32 preset number, 2 = time span dwell time).
		/// </summary>
        public const string PresetDefinePreset  = "PTZ_PresetDefinePreset";
		/// <summary>
		/// Command (value is an integer32 preset number to seek).
		/// </summary>
        public const string PresetSeekPreset    = "PTZ_PresetSeekPreset";
		/// <summary>
		/// Response - returns a COMS containing an array of string arrays (preset number, dwell time) describing the presets at the camera.
		/// </summary>
        public const string PresetGetDefinedPresets = "PTZ_PresetGetDefinedPresets";
		/// <summary>
		/// Command (value is a pair of doubles defining a bounding box).
		/// </summary>
        public const string SetDirection        = "PTZ_SetDirection";
		/// <summary>
		/// Command (value is float64[3] containing pan, tilt and zoom).
		/// </summary>
        public const string AbsoluteSeekPosition= "PTZ_AbsoluteSeekPosition";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AbsoluteGetPosition = "PTZ_AbsoluteGetPosition";

		/// <summary>
		/// Response (value is integer32 recording count).
		/// </summary>
        public const string MimicGetCount       = "PTZ_MimicGetCount";
		/// <summary>
		/// Command (value is integer32 tour number).
		/// </summary>
        public const string MimicStartRecording = "PTZ_MimicStartRecording";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MimicStopRecording  = "PTZ_MimicStopRecording";
		/// <summary>
		/// Command (value is integer32 tour number).
		/// </summary>
        public const string MimicStartPlayback  = "PTZ_MimicStartPlayback";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MimicStopPlayback   = "PTZ_MimicStopPlayback";

		/// <summary>
		/// Response - returns a COMS per database tour response containing two byte arrays (wall clock time of message and the PTZ's raw response).
		/// </summary>
        public const string MimicGetDefinedTours= "PTZ_MimicGetDefinedTours";

		/// <summary>
		/// Command.
		/// </summary>
        public const string FocusNear           = "PTZ_FocusNear";
		/// <summary>
		/// Command.
		/// </summary>
        public const string FocusFar            = "PTZ_FocusFar";
		/// <summary>
		/// Command.
		/// </summary>
        public const string FocusStop           = "PTZ_FocusStop";

		/// <summary>
		/// Command.
		/// </summary>
        public const string IrisOpen            = "PTZ_IrisOpen";
		/// <summary>
		/// Command.
		/// </summary>
        public const string IrisClose           = "PTZ_IrisClose";
		/// <summary>
		/// Command.
		/// </summary>
        public const string IrisStop            = "PTZ_IrisStop";

		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuDisplayMenu     = "PTZ_MenuDisplayMenu";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuSelectItem      = "PTZ_MenuSelectItem";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuMoveUp          = "PTZ_MenuMoveUp";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuMoveDown        = "PTZ_MenuMoveDown";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuMoveLeft        = "PTZ_MenuMoveLeft";
		/// <summary>
		/// Command.
		/// </summary>
        public const string MenuMoveRight       = "PTZ_MenuMoveRight";

		/// <summary>
		/// Command.
		/// </summary>
        public const string WashOn              = "PTZ_WashOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string WashOff             = "PTZ_WashOff";
		/// <summary>
		/// Command.
		/// </summary>
        public const string WiperOn             = "PTZ_WiperOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string WiperOff            = "PTZ_WiperOff";

		/// <summary>
		/// Command.
		/// </summary>
        public const string LightOn             = "PTZ_LightOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string LightOff            = "PTZ_LightOff";
		/// <summary>
		/// Command.
		/// </summary>
        public const string InfraRedOn          = "PTZ_InfraRedOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string InfraRedOff         = "PTZ_InfraRedOff";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoIrisOn          = "PTZ_AutoIrisOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoIrisOff         = "PTZ_AutoIrisOff";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoPanOn           = "PTZ_AutoPanOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoPanOff          = "PTZ_AutoPanOff";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoFocusOn         = "PTZ_AutoFocusOn";
		/// <summary>
		/// Command.
		/// </summary>
        public const string AutoFocusOff        = "PTZ_AutoFocusOff";

		/// <summary>
		/// Response - returns the number of AUX outputs present (value is integer32).
		/// </summary>
        public const string AuxGetCount         = "PTZ_AuxGetCount";
		/// <summary>
		/// Command - value is integer32 >=0.
		/// </summary>
        public const string AuxSetOn            = "PTZ_AuxSetOn";
		/// <summary>
		/// Command - value is integer32 >=0.
		/// </summary>
        public const string AuxSetOff           = "PTZ_AuxSetOff";
		/// <summary>
		/// Response - returns aux IDs and their current values (aux id, integer32 value) as a COMS
		/// </summary>
        public const string AuxGetValue         = "PTZ_AuxGetValue";

		/// <summary>
		/// Command - value is a boolean - true = flip, false = unflip
		/// </summary>
        public const string Flip                = "PTZ_Flip";
    }
}
