using System;
using System.Collections.Generic;
using System.Reflection;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Builds the messages of one serial device from received text. The factory name is the device
	/// name of the SerialMsgTypeAttribute marks; the subclass tells the base message type of a text.
	/// </summary>
	public abstract class SerialMsgFactory
	{
		#region FactoryException

		public class FactoryException : Exception
		{
			public FactoryException() { }

			public FactoryException(string message)
				: base(message)
			{ }

			public FactoryException(string message, Exception inner)
				: base(message, inner)
			{ }

			protected FactoryException(
			  System.Runtime.Serialization.SerializationInfo info,
			  System.Runtime.Serialization.StreamingContext context)
				: base(info, context) { }
		}
		#endregion

		/// <summary>
		/// The message classes of this device in this assembly, keyed by message type.
		/// </summary>
		private Dictionary<string, Type> m_msgTypes = new Dictionary<string, Type>();

		public SerialMsgFactory(string factoryName)
		{
			foreach (Type type in GetType().Assembly.GetTypes())
			{
				foreach (SerialMsgTypeAttribute attr in type.GetCustomAttributes(typeof(SerialMsgTypeAttribute), false))
				{
					if (attr.Device == factoryName)
						m_msgTypes[attr.MsgType] = type;
				}
			}
		}

		/// <summary>
		/// Gives the message type that picks the class for a received text.
		/// </summary>
		public abstract string DetermineBaseMsgType(string msgString);

		/// <summary>
		/// Creates the message of the text's base type and reads the text into it.
		/// </summary>
		public SerialMsgBase CreateMessage(string msgString)
		{
			string msgType = DetermineBaseMsgType(msgString);
			Type type;
			if (!m_msgTypes.TryGetValue(msgType, out type))
				throw new FactoryException(String.Format("No message class for type {0}", msgType));

			SerialMsgBase msg = (SerialMsgBase)Activator.CreateInstance(type, new object[] { msgType });
			msg.Deserialise(msgString);
			return msg;
		}
	}
}
