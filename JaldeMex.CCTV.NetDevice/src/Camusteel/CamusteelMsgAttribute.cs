/*
 * Tags a message class with a message type under the fixed device name Camusteel.
 */
namespace JaldeMex.CCTV.NetDevice.Camusteel
{
	public class CamusteelMsgAttribute : SerialMsgTypeAttribute
	{
		private const string DeviceName = @"Camusteel";

		public CamusteelMsgAttribute(string msgType) : base(DeviceName, msgType) { }
	}
}
