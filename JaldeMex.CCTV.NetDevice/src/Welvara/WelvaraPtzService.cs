/*
 * A PTZ service with one sink per input, addressed by NetworkAddress and zero-based index.
 */
using System.Net.Sockets;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Welvara
{
	internal sealed class WelvaraPtzService : RCPtzServiceBase
	{
		#region Instance variables
		private int m_inputs;

        public int MaxInputCount = 16;
		#endregion

		#region Constructor/Destructor
		public WelvaraPtzService(int inputs){
			// The field initializer has already run, so the limit here is 16.
			ParamCheck.WithinRange(1, inputs, MaxInputCount);
			m_inputs = inputs;
		}
		#endregion
		
		private WelvaraDevBase Device { get { return base.Device as WelvaraDevBase; } }

		protected override int GetInputID(int index) {
			// The index is checked against m_inputs with ParamCheck and then returned unchanged,
			// so the input ID equals the index.
			ParamCheck.WithinRange(0, index, m_inputs);
			return index;
		}

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/welvara/{0}/ptz/sink/{1}", NetworkAddress, index);
		}
		
		#region Information accessors
		public override int Count {
			get {
				return m_inputs;
			}
		}

		#endregion
	}
}
