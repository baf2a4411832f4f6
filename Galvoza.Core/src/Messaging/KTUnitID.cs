namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Constants that define which kind of unit we are talking to.
    /// </summary>
    public enum KTUnitID : byte
    {
        /// <summary>
        /// Most unit families sit on multiples of 16 (0 to 112). From 128 upwards the values are
        /// single steps with gaps, and J2K at 113 falls outside the grid.
        /// </summary>
        DVR1 = 0,
        DVR2 = 16,
        DSR = 32,
        DVMRe = 48,
        MV3 = 64,
        DVS = 80,
        SVM = 96,
        MVT = 112,
        J2K = 113,
        VSR1 = 128,
        VSR4 = 129,
        CODEC = 130,
        IPCAMERA = 131,
        VSR16 = 133,
        SYMSAFE = 135,
        BLADE = 137,
    }
}
