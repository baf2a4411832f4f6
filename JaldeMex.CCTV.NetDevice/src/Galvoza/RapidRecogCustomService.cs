/*
 * Custom event service with a single index whose only raisable event is the recognition-started
 * event name, returned for any index passed in.
 */
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    internal sealed class RapidRecogCustomService : RCCustomEventServiceBase
    {
        #region Implementation of RCCustomEventService
        public override string[] GetRaisableEvents(int index)
        {
            return new string[] { "PelviVel.Devices.Event.RecognitionStarted" };
        }
        public override int Count
        {
            get { return 1; }
        }
        #endregion
    }
}
