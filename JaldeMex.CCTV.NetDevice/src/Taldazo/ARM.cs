/*
 * Holds on (1) and off (0) values for inputs and outputs.
 */
namespace JaldeMex.CCTV.NetDevice.Taldazo
{
	public class ARM
	{
		public const uint IN_ON  = 1;
		public const uint IN_OFF = 0;

		public const uint OUT_ON  = 1;
		public const uint OUT_OFF = 0;
	}
}
