namespace JALRINEX.DraviVexSuite.ClientUI
{
    /// <summary>
    /// What a DraviVexViewer is showing: nothing, live video, live video under PTZ control or a
    /// recording, or a stream that is still starting.
    /// </summary>
    public enum ViewState
    {
        Idle,
        Live,
        Ptz,
        Play,
        STARTING_VIDEO,
        STARTING_PLAYBACK
    }
}
