namespace Galvoza.Core.Ptz {
    //Biphase Bosch continuous scan drive preset numbers (1 byte)
    internal enum BBVPreset : byte {
        /// <summary>
        /// These are preset numbers used as special functions, not real positions.
        /// </summary>
        ENTER_MENU = 0x5F, //95
        AUTOPAN = 0x63, //99
        RUN_PATROL1 = 0x61, //97
        RUN_PATROL2 = 0x62, //98

        /// <summary>
        /// Aux numbers 1 to 3 reuse small values and are distinct from the high special presets.
        /// </summary>
        AUX_LIGHTS = 0x01,
        AUX_WIPER = 0x02,
        AUX_WASH = 0x03
    }
}
