namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Where an overlay is placed on the video, and whether it is stretched.
    /// </summary>
    public enum RCAnchor
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Centre,
        TopCentre,
        BottomCentre,
        LeftCentre,
        RightCentre,
        TopLeftStretched,
        TopRightStretched,
        BottomLeftStretched,
        BottomRightStretched,
        CentreStreched,
        TopCentreStreched,
        BottomCentreStreched,
        LeftCentreStreched,
        RightCentreStreched,
        Fill,
        Center = Centre
    }

    /// <summary>
    /// The playback actions a player reports in its playback notifications.
    /// </summary>
    public enum PlayAction
    {
        Connect,
        Disconnect,
        Play,
        Pause,
        Resume,
        Stop,
        PositionAbsolute,
        PositionRelative,
        Speed,
        StepForward,
        StepBackward
    }

    /// <summary>
    /// The operations handed to views.
    /// </summary>
    public enum RCOperation
    {
        Control,
        DragDrop,
        DragEnter
    }

    /// <summary>
    /// Static view ports refuse view and layout changes.
    /// </summary>
    public enum RCViewPortMode
    {
        Dynamic,
        Static,
        RVPM_FULLSCREEN
    }

    /// <summary>
    /// What an RCBrowseCtrl browses for.
    /// </summary>
    public enum BrowseCtrlType
    {
        Load,
        Save,
        Path
    }
}
