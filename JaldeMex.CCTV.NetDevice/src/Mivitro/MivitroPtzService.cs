/*
 * Supplies the PTZ endpoints of a Mivitro device. The input count is range-checked against
 * MaxInputCount when the object is built, and each index maps to the target path
 * "/mivitro/{NetworkAddress}/ptz/sink/{index}".
 */
using JaldeMex.CCTV.NetDevice;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Mivitro 
{
	internal sealed class MivitroPtzService : RCPtzServiceBase {
		
		private int m_inputs;
		/// <summary>
		/// Used as the upper bound in the constructor's range check. The field initializer runs
		/// before the constructor body, so that check sees 30.
		/// </summary>
		public int MaxInputCount = 30;

		public MivitroPtzService(int inputs) : base() {
			ParamCheck.WithinRange(1, inputs, MaxInputCount);
			m_inputs = inputs;
		}
		private MivitroDevBase Device 
		{
			get 
			{
				return base.Device as MivitroDevBase;
			}
		}

		protected override int GetInputID(int index) 
		{
			ParamCheck.WithinRange(0, index, m_inputs);
			return index;
		}
		protected override string GetDeviceTarget(int index) 
		{
			return string.Format("/mivitro/{0}/ptz/sink/{1}", NetworkAddress, index);
		}

		public override int Count 
		{
			get { return m_inputs; }
		}
	}
}
