namespace JaldeMex.CCTV.NetDevice.Sytator
{
    /// <summary>
    /// Major event code of an NVE event record (byte 1 of the record read by SytatorEventInfo).
    /// </summary>
    /// <remarks>
    /// UNVERIFIED: the numeric codes are not given anywhere in this code base and have not been
    /// checked against a device; they are assumed to count up from 1 in the order below.
    /// </remarks>
    internal enum SYTATOR_EVENT : byte
    {
        MOTION_DETECTION = 1,
        TRIGGER_INPUT = 2,
        VIDEO_STATUS_CHANGE = 3
    }

    /// <summary>
    /// Minor event code of an NVE event record (byte 2). The code reads it but interprets no
    /// value, so no members are named.
    /// </summary>
    internal enum SYTATOR_EVENT_INFO : byte
    {
    }
}
