/*
 * Live video service for Welvara devices, with an input count from 1 to MaxInputCount checked at
 * construction. Each input's ID is its index, and its stream path uses MPEG-4.
 */
namespace JaldeMex.CCTV.NetDevice.Welvara
{
    internal sealed class WelvaraLiveService : RCLiveServiceBase
    {
        private int m_inputs;

        public int MaxInputCount = 16;
        public WelvaraLiveService(int inputs)
        {
            // MaxInputCount is set by a field initializer, so it already holds 16 when the
            // constructor body runs.
            global::Galvoza.NetMedEx.Utility.ParamCheck.WithinRange(1, inputs, MaxInputCount);
            m_inputs = inputs;
        }

        private WelvaraDevBase Device
        {
            get
            {
                return base.Device as WelvaraDevBase;
            }
        }

        protected override int GetInputID(int index)
        {
            // The input ID is the index itself once it passes the range check.
            global::Galvoza.NetMedEx.Utility.ParamCheck.WithinRange(0, index, m_inputs);

            return index;
        }

        protected override string GetDeviceTarget(int index)
        {
            // E.g. index 3 gives "/welvara/<addr>/video/source/mpeg4/3".
            return string.Format("/welvara/{0}/video/source/mpeg4/{1}",
                NetworkAddress,index);
        }

        public override int Count
        {
            get
            {
                return m_inputs;
            }
        }
    }
}
