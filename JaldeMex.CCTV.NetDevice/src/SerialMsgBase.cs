using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// A message of a serial device protocol. A subclass turns the message into the text sent on the
	/// line (Serialise) and reads it back from a received frame (Deserialise).
	/// </summary>
	public abstract class SerialMsgBase
	{
		#region MessageException

		public class MessageException : Exception
		{
			public MessageException() { }

			public MessageException(string message)
				: base(message)
			{ }

			public MessageException(string message, Exception inner)
				: base(message, inner)
			{ }

			protected MessageException(
			  System.Runtime.Serialization.SerializationInfo info,
			  System.Runtime.Serialization.StreamingContext context)
				: base(info, context) { }
		}
		#endregion

		/// <summary>
		/// The message type; Deserialise may replace it with the type the received text qualifies.
		/// </summary>
		protected string m_msgType;

		public SerialMsgBase(string msgType)
		{
			m_msgType = msgType;
		}

		public string MsgType
		{
			get { return m_msgType; }
		}

		public abstract string Serialise();

		public abstract void Deserialise(string serialisedMessage);
	}
}
