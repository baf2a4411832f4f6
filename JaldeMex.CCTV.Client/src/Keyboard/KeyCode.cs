/*
 * Gives each keyboard key its own byte-sized numeric code.
 */
namespace JaldeMex.CCTV.Keyboard
{
    public enum KeyCode : byte
    {
        /// <summary>
        /// Digit codes are neither consecutive nor in digit order (NUM0 is 41, NUM1 is 16, NUM4 is
        /// 28), so a digit's value cannot be found by subtracting NUM0 from its code.
        /// </summary>
        NUM0 = 41,
        NUM1 = 16,
        NUM2 = 17,
        NUM3 = 18,
        NUM4 = 28,
        NUM5 = 29,
        NUM6 = 30,
        NUM7 = 34,
        NUM8 = 35,
        NUM9 = 36,
        CAM = 40,
        MON = 42,
        PLUS = 20,
        MINUS = 32,
        ALARM = 44,
        PRESET = 21,
        PATROL = 33,
        SEQ = 39,
        TRIANGLE = 45,
        PROG = 22,
        HASH = 23,
        WASH = 24,
        WIPE = 25,
        AUTOPAN = 26,
        LIGHT = 27,
        PTZ_CHANGE = 48,
        SW_VER = 49,
        DIL_SW = 50,
        PROG_KEY = 51,
        NO_CHANGE = 63,
        ALL_STOP = 127
    }
}
