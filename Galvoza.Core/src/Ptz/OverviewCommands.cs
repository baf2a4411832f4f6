/*
 * Uint code tables for one PTZ protocol: commands, header bits, one named preset and the response
 * code for each command.
 */
namespace Galvoza.Core.Ptz {
    public enum OverviewCommands : uint {
        GoToPosition = 1,
        PanTiltVelocity = 4,
        ZoomFocusVelocity = 5,
        ResumeAction = 8,
        StoreCurrentView = 9,
        ReturnPositionData = 10,
        ReturnTourData = 11,
        StoreTourData = 14,
        StartTour = 20,
        ReturnCurrentLocation = 49,
        RelayControl = 51,
        MenuControl = 63,
        GoToAbsolutePosition = 76,
        StartWash = 91,
        StartWipe = 92,
        StopWipe = 93,
        PTFZIVelocity = 255
    }

    /// <summary>
    /// Each value is a single bit (8, 16, 32, 64), so the values can be ORed together without
    /// overlap.
    /// </summary>
    public enum OverviewHeader : uint {
        NoResponse = 8,
        LongAddress = 16,
        DestTypeMaster = 32,
        DestTypeHead = 64
    }

    public enum OverviewPresets : uint {
        Wash = 98
    }

    /// <summary>
    /// Each response equals its command plus 128; for example, GoToPosition 1 becomes 129 and
    /// StartWash 91 becomes 219. PTFZIVelocity is the exception: 255 plus 128 would not fit in a
    /// byte, and its value stays 255.
    /// </summary>
    public enum OverviewResponses : uint {
        GoToPosition = 129,
        PanTiltVelocity = 132,
        ZoomFocusVelocity = 133,
        ResumeAction = 136,
        StoreCurrentView = 137,
        ReturnPositionData = 138,
        ReturnTourData = 139,
        StoreTourData = 142,
        StartTour = 148,
        ReturnCurrentLocation = 177,
        RelayControl = 179,
        MenuControl = 191,
        GoToAbsolutePosition = 204,
        StartWash = 219,
        StartWipe = 220,
        StopWipe = 221,
        PTFZIVelocity = 255
    }
}
