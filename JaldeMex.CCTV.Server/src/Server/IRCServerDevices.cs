/*
 * Contract for looking up a device's information by its device ID.
 */
namespace JaldeMex.CCTV.Server
{
  public interface IRCServerDevices
  {
    RCDevice GetDeviceInfo(string deviceID);
  }
}
