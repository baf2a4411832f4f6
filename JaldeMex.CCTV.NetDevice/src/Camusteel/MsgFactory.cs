/*
 * Picks a base message type from length alone. One character goes to MsgAck for ACK or NACK,
 * longer strings are DATA, and empty input fails.
 */
namespace JaldeMex.CCTV.NetDevice.Camusteel
{
	internal class MsgFactory : SerialMsgFactory
	{
		public MsgFactory(string factoryName) : base(factoryName)
		{
			// Fills the shared type map so that MsgData can qualify data message types.
			MsgData.InitializeTypeMap();
		}
		
		public override string DetermineBaseMsgType(string msgString)
		{
			if(msgString.Length == 1)
			{
				return MsgAck.QualifyMsgType(msgString);
			}
			else if (msgString.Length > 1)
			{
				return "DATA";
			}
			else
			{
				throw new SerialMsgFactory.FactoryException("Could not identify the message type");
			}
		}
	}
}
