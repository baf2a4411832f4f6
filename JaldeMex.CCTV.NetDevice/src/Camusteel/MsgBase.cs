/*
 * Shared abstract base for Camusteel messages; it adds nothing beyond SerialMsgBase.
 */
namespace JaldeMex.CCTV.NetDevice.Camusteel
{
	public abstract class MsgBase : SerialMsgBase
	{
		public MsgBase(string msgType) : base(msgType) { }
	}
}
