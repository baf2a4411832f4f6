namespace JaldeMex.CCTV.Utility {
    /// <summary>
    /// Handles a watch that was not refreshed or removed within its timeout.
    /// </summary>
    public delegate void RCWatchdogEventHandler(object sender, RCWatchdogEventArgs e);
}
