/*
 * One custom-event source that offers only the generic custom event, whatever index is asked for.
 */
using System.Net.Sockets;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Plockton
{	
    // Plockton specific device (custom event - plockton)
	internal sealed class PlocktonCustomService : RCCustomEventServiceBase
	{
		#region IRCCustomEventService Members

        public override string[] GetRaisableEvents(int index){
            return new string[]{"PelviVel.Event.CustomEvent"};
        }

        public override int Count
        {
            get { return 1; }
        }

		#endregion
	}
}
