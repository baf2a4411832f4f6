namespace VideoWall
{
  /// <summary>
  /// This interface encapsulates connection control in MPD
  /// </summary>
  public interface IMPDControl : IMPDModule
  {
		/// <summary>
    /// connects a video device to the given view and optionally persists the connection
		/// </summary>
		/// <param name="view">The view to connect to</param>
    /// <param name="device">the device to connect as view source</param>
		/// <param name="persist">true to persist, false to only connect (the current source for the view will not be changed)</param>
		void Connect(int view, MPDDevice device, bool persist);

		/// <summary>
    /// disonnects the device on the given view
		/// </summary>
		/// <param name="view">the view index to disconnect</param>
    void Disconnect(int view);
  }
}
