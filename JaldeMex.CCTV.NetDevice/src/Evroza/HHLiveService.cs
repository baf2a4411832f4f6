/*
 * Exposes each DVR camera as a live endpoint. The count comes from the owning HHDvrBase's
 * VidInputCount, and every index offers motion, video-lost and video-restored events. Targets use
 * the /evroza path that HHDvrBase also uses for playback and PTZ.
 */
using System;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Evroza
{
    internal sealed class HHLiveService : RCLiveServiceBase
    {
        private HHDvrBase Device { get { return base.Device as HHDvrBase; } }

        // From IRCLiveService
        protected override string GetDeviceTarget(int index) {
            return String.Format("/evroza/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index);
        }
        public override string[] GetRaisableEvents(int index) {
            return new string[] {
                RCConst.CoreEvents.MotionDetection,
                RCConst.CoreEvents.VideoLost,
                RCConst.CoreEvents.VideoRestored
            };
        }
        public override int Count {
            get {
                return Device.VidInputCount;
            }
        }
    }
}
