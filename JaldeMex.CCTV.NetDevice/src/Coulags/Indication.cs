/*
 * Wraps a message-type string as a device indication with an empty ID and no parameters or fields;
 * ToString returns the wrapped string.
 */
namespace JaldeMex.CCTV.NetDevice.Coulags
{
	public class Indication : RCDevIndication
	{
		private string m_indication;

		public Indication(string msgType)
		{
			m_indication = msgType;
		}

		public override string ID
		{
			get { return ""; }
		}

		public override JaldeMex.CCTV.RCParam[] Parameters
		{
			get { return new JaldeMex.CCTV.RCParam[0]; }
		}

		public override string[] Fields
		{
			get { return new string[0];  }
		}

		public override string ToString()
		{
			return m_indication;
		}
	}
}
