/*
 * The attribute binds this device type to its type ID, and construction builds a live service for
 * 16 video inputs and registers it with the base device.
 */
namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    [RCNetDeviceAttribute(MceDev16Input.DevTypeID)]
    internal sealed class MceDev16Input : RCNetDeviceBase
    {
        public const string DevTypeID = "4445ED5D8F5843A3A4A464444F60C2A5";

        public const int VideoInputs = 16;

        private MceLiveSvc m_liveSvc;

        public MceDev16Input(RCDevice device)
            : base(device)
        {
            m_liveSvc = new MceLiveSvc(VideoInputs);

            RegisterService(m_liveSvc);
        }
    }
}
