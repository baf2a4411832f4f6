using System;
using System.Collections.Generic;

namespace VideoWall
{
  /// <summary>
  /// additional functionality for layout that supports Network Cameras and Envisions etc.
  /// </summary>
  public interface IMPDCoViSupport : IMPDModule
  {
    /// <summary>
    /// sets the Scan Manager IP address and port
    /// </summary>
		/// <param name="ipAddress">ip address</param>
		/// <param name="port">port</param>
		/// <param name="userName">user name</param>
		/// <param name="password">password</param>
		void SetScanManager(string ipAddress, int port, string userName, string password);

    /// <summary>
    /// Gets the Scan Manager IP address and port
    /// </summary>
    /// <param name="ipAddress">current ip</param>
		/// <param name="port">current port</param>
		/// <param name="userName">current user name</param>
		void GetScanManagerInfo(out string ipAddress, out int port, out string userName);

    /// <summary>
    /// configures the device to play the channel of the given camera.
    /// </summary>
    /// <param name="view">The view to play camera on</param>
    /// <param name="cameraGuid">The Guid of the camera to play</param>
    /// <param name="channelNo">The display channel to play on.</param>
		void Connect(int view, Guid cameraGuid, int channelNo);

    /// <summary>
    /// disconnects the device
    /// </summary>
    /// <param name="view">view of the device to disconnect from</param>
		void Disconnect(int view);

    /// <summary>
    /// lists all the alternate devices to which the system is now connected or might connect
    /// </summary>
    /// <returns>list of MPDDevice</returns>
    List<MPDDevice> ListDevices(); 
  }
}
