/*
 * Two small services: a trigger source per device trigger, addressed by FullNetworkAddress, and
 * one custom-event source.
 */
using System.Net.Sockets;

using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Evroza
{
	#region Evroza Trigger Service
	internal sealed class HHTrigService : RCTriggerServiceBase
	{
		#region Information accessors
		private HHDvrBase Device { get { return base.Device as HHDvrBase; } }

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/evroza/{0}/bio/source/{1}", FullNetworkAddress, index);
		}

		public override int Count {
			get {
				// The trigger count comes from the owning HHDvrBase, so it follows that device.
				return Device.TriggerCount;
			}
		}
		#endregion
	};

	#endregion

	#region Generic Event Packet handling (Custom)

    //<!--@@KLUDGE: slight strangeness here--@@-->
    //ethically we would probably actually want some custom events that the device was supporting here.
    internal sealed class HHCustomService : RCCustomEventServiceBase
    {
        #region IRCCustomEventService Members

        /// <summary>
        /// The index is ignored. The single source always offers just the generic custom event.
        /// </summary>
        public override string[] GetRaisableEvents(int index){
            return new string[]{"PelviVel.Event.CustomEvent"};
        }

        public override int Count
        {
            get { return 1; }
        }

        #endregion
    }
	#endregion
}
