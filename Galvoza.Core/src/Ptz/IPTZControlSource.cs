/*
 * Contract for a PTZ command source that mirrors most of IPTZControl's setters and controls and
 * adds a byte pipe: outgoing buffers leave through the PtzSendData delegate it is given, and
 * incoming bytes arrive through PtzDataReceived.
 */
namespace Galvoza.Core.Ptz
{
    public delegate void PtzSendDataDelegate(object sender, byte[] buffer);
    public interface IPTZControlSource
    {
        bool SetAddress(int address);
        bool SetProtocol(string type);
        bool SetSerialPort(int port);

        bool SetDirection(double pan, double tilt, double zoom);

        object Control(string control, object args);

        bool AreControlsSupported(params string[] controls);
        string[] ControlsSupported();
        void PtzDataReceived(object sender, byte[] buffer);

        PtzSendDataDelegate PtzSendData { set; }
    }
}
