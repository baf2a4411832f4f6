
/*
 * Live video service for Lanririx devices. It reports the input count given at construction and
 * asks the owning LanririxDevBase for each input's stream path, name and description. MotionTarget
 * builds the source path that LanririxDevBase compares against incoming motion events.
 */
namespace JaldeMex.CCTV.NetDevice.Lanririx
{
    internal sealed class LanririxLiveService : RCLiveServiceBase
    {
        private int m_inputs;

        public int MaxInputCount = 1;
        public LanririxLiveService(int inputs)            
        {
            m_inputs = inputs;
        }

        private LanririxDevBase Device
        {
            get
            {
                // The as-cast gives null for an owner not derived from LanririxDevBase, and
                // the overrides below would then throw NullReferenceException.
                return base.Device as LanririxDevBase;
            }
        }

        protected override string GetDeviceTarget(int index)
        {
            return Device.GetLiveTarget(index);
        }

        protected override string GetDeviceName(int index)
        {
            return Device.GetDeviceName(index);
        }

        protected override string GetDeviceDesc(int index)
        {
            return Device.GetDeviceDesc(index);
        }

        public override int Count
        {
            get 
            {
                return m_inputs;
            }
        }

        public override string[] GetRaisableEvents(int index)
        {
            // Every input offers the same four events, whatever the index.
            return new string[]
            {    
                RCConstLookup.DeviceEventNames.MotionDetection,
                RCConstLookup.DeviceEventNames.MotionStopped,
                RCConstLookup.DeviceEventNames.VideoLost,
                RCConstLookup.DeviceEventNames.VideoRestored
            };
        }

        public string MotionTarget(int index)
        {
            // Unlike the device's live target, this path has no codec segment; e.g. index 2 gives
            // "/lanririx/<addr>/video/source/2".
            return string.Format("/lanririx/{0}/video/source/{1}", this.FullNetworkAddress, index);
        }
    }
}
