/*
 * Contract for a PTZ control module: set its address, serial port and protocol by name, steer it
 * with pan, tilt and zoom values, and run named controls.
 */
namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// All PTZ display/control modules implementing IPTZControl 
    /// are compatible
    /// </summary>
    public interface IPTZControl
    {
        bool IsCapable { get; }

        bool SetAddress(int address);

        bool SetSerialPort(int port);

        bool SetProtocol(string type);

        bool SetDirection(double pan, double tilt, double zoom);

        /// <summary>
        /// Both argument and result are typed object, so the caller must match the types each
        /// control expects.
        /// </summary>
        object Control(string control, object args);

        string[] ControlsSupported();

        bool AreControlsSupported(params string [] controls);

        string[] ProtocolsSupported();
    }
}
