using System;

namespace VideoWall
{
	/// <summary>
	/// Indicates the current state of a view
	/// </summary>
	[Serializable]
	public enum MPDViewState
	{
		/// <summary>
		/// view is connected
		/// </summary>
		Connected,

		/// <summary>
		/// view is establishing a new connection
		/// </summary>
		Connecting,

    /// <summary>
    /// view is disconnected
    /// </summary>
    Disconnected
	}

  /// <summary>
  /// Encapsulates the state of a view
  /// </summary>
	[Serializable]
	public struct MPDViewStatus
	{
		/// <summary>
		/// index of this view
		/// </summary>
		public int Index;

		/// <summary>
		/// indicates if the view is connected
		/// </summary>
		public MPDViewState State;

    /// <summary>
    /// the device currently connected to
    /// </summary>
    public MPDDevice CurrentDevice;

		/// <summary>
		/// a snapshot of the view
		/// </summary>
		public byte[] Snapshot;

    /// <summary>
    /// constructor for MPDViewStatus class
    /// </summary>
    /// <param name="index">index of the view</param>
    /// <param name="state">connection status</param>
    /// <param name="device">the device that the view is connected to (if any)</param>
    /// <param name="snap">snapshot of the view (if any)</param>
    public MPDViewStatus(int index, MPDViewState state, MPDDevice device, byte[] snap)
    {
      // Stores the device by value and the snapshot array by reference.
      Index = index;
      State = state;
      CurrentDevice = device;
      Snapshot = snap;
    }
  }
}
