/*
 * Custom event service with one endpoint that, for any index, lists a single custom event as the
 * only one it can raise.
 */
namespace JaldeMex.CCTV.NetDevice.Torridon {
    /// <summary>
    /// Custom event test service.
    /// </summary>
    internal sealed class TorridonCustomService : RCCustomEventServiceBase 
    {
        public override string[] GetRaisableEvents(int index)
        {
            return new string[] { "PelviVel.Event.CustomEvent" };
        }

        public override int Count
        {
            get { return 1; }
        }
    }
}
