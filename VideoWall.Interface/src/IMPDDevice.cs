using System.Collections.Generic;

namespace VideoWall
{
  /// <summary>
  /// This interface manages the list of available devices in MPD
  /// </summary>
  public interface IMPDDevice : IMPDModule
  {
    /// <summary>
    /// adds the given device to the list of available devices
    /// </summary>
    /// <param name="device">device to add</param>
    void AddDevice(MPDDevice device);

    /// <summary>
    /// removes the given device from the list of available devices
    /// </summary>
    /// <param name="id">id of the device</param>
    void RemoveDevice(string id);

    /// <summary>
    /// lists the available devices
    /// </summary>
    /// <returns>List of MPDDevice instances</returns>
    List<MPDDevice> ListDevices();

    /// <summary>
    /// gets the device stored for the given target
    /// </summary>
    /// <param name="target">URI of the device</param>
    /// <returns>valid MPDDevice instance, if found, false invalid</returns>
    MPDDevice GetDevice(string target);

    /// <summary>
    /// gets the device from the given id
    /// </summary>
    /// <param name="id">the device id</param>
    /// <returns>valid MPDDevice instance, if found, false invalid</returns>
    MPDDevice GetDeviceFromID(string id);
  }
}
