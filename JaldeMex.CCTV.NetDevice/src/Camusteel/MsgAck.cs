/*
 * Handles the one-character acknowledgement messages. QualifyMsgType maps that single character to
 * ACK or NACK, Deserialise stores the result as the type, and Serialise turns the stored type back
 * into its character.
 */
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Camusteel
{
	using JaldeMex.CCTV.NetDevice.Coulags;

	[CamusteelMsgAttribute("ACK")]
	[CamusteelMsgAttribute("NACK")]
	public class MsgAck : MsgBase
	{
		private const char DELIMITER_ACK = '\x06';
		private const char DELIMITER_NACK = '\x15';

		public static string QualifyMsgType(string serializedMessage)
		{
			// Anything but exactly one character is rejected here, including the empty string.
			if(serializedMessage.Length != 1)
				throw new SerialMsgBase.MessageException("Malformed Message");

			if(serializedMessage[0] == DELIMITER_ACK)
				return "ACK";
			else if(serializedMessage[0] == DELIMITER_NACK)
				return "NACK";
			else
				throw new SerialMsgBase.MessageException("Could not identify message type");
		}
		
		public MsgAck(string msgType) : base(msgType)
		{}
		
		public MsgAck(string msgType, string[] fields) : base(msgType)
		{}
		
		public override void Deserialise(string serialisedMessage)
		{
			m_msgType = QualifyMsgType(serialisedMessage);
		}
		
		public Indication Indication
		{
			get { return new Indication(this.m_msgType); }
		}

		public override string Serialise()
		{
			StringBuilder sb = new StringBuilder();
			
			// Any type other than ACK serialises as the NACK character, not just NACK itself.
			if(m_msgType == "ACK")
				sb.Append(DELIMITER_ACK);
            else
				sb.Append(DELIMITER_NACK);
			
			return sb.ToString();
		}
	}
}
