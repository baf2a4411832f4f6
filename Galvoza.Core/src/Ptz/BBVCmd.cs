namespace Galvoza.Core.Ptz {
    //Biphase Bosch continuous scan drive commands (1 byte)
    internal enum BBVCmd : byte {
        //Functions
        PRESET_SET = 0x03,
        /// <summary>
        /// Values match PDCmd's SET/CLR/GO preset, SET/CLEAR aux and ZOOM_SPEED (3, 5, 7, 9, 11,
        /// 37).
        /// </summary>
        PRESET_CLR = 0x05,
        PRESET_GO = 0x07,

        //Controls
        AUX_ON = 0x09,
        AUX_OFF = 0x0B,
        ZOOM_SPEED = 0x25
    }
}
