using System;
using System.Text;
using System.IO;
using System.Net;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Encapsulates a command sent by one service element to another.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	internal sealed class CommandMsg : BaseMsg
	{

		public CommandMsg(Guid fromServiceID, Guid fromServiceType, Guid toServiceID, long commandID, string commandData)
			: base(MsgType.Command)
		{
			ParamCheck.False(toServiceID == Guid.Empty);
			ParamCheck.False(fromServiceID == Guid.Empty);
			ParamCheck.False(fromServiceType == Guid.Empty);
			m_fromServiceID = fromServiceID;
			m_fromServiceType = fromServiceType;
			m_toServiceID = toServiceID;
			m_commandID = commandID;
			m_commandData = commandData;
		}


		// Constructs a 'command' element from a serialised byte stream.
		public CommandMsg(MemoryStream stream, IPEndPoint remAddr)
			: base(stream, remAddr)
		{
			m_fromServiceID = new Guid(ReadBytes(stream, 16));
			m_fromServiceType = new Guid(ReadBytes(stream, 16));
			m_toServiceID = new Guid(ReadBytes(stream, 16));
			m_commandID = ReadLong(stream);

			if (stream.Position < Length)
			{
				int dataLength = ReadInt(stream);
				m_commandData = Encoding.UTF8.GetString(ReadBytes(stream, dataLength));
			}
		}


		// Serialises command element into byte stream.
		protected override void Serialise(MemoryStream stream)
		{
			base.Serialise(stream);

			//write data to the buffer from back to our bytes to front
			stream.Write(m_fromServiceID.ToByteArray(), 0, 16);
			stream.Write(m_fromServiceType.ToByteArray(), 0, 16);
			stream.Write(m_toServiceID.ToByteArray(), 0, 16);
			WriteLong(stream, m_commandID);

			if (!string.IsNullOrEmpty(m_commandData))
			{
				byte[] dataBytes = Encoding.UTF8.GetBytes(m_commandData);
				WriteInt(stream, dataBytes.Length);
				stream.Write(dataBytes, 0, dataBytes.Length);
			}
		}


		/// <summary>
		/// Gets the unique identifier for the service instance that sent this message.
		/// </summary>
		public Guid FromServiceID { get { return m_fromServiceID; } }


		/// <summary>
		/// Gets the unique identifier for the service instance type.
		/// </summary>
		public Guid FromServiceType { get { return m_fromServiceType; } }

		/// <summary>
		/// Gets the unique identifier for the service instance that this message is for.
		/// </summary>
		public Guid RecipientServiceID { get { return m_toServiceID; } }

		/// <summary>
		/// Gets the command.
		/// </summary>
		public long CommandID { get { return m_commandID; } }

		/// <summary>
		/// Gets the optional data associated with the command (maybe <see langword="null" />).
		/// </summary>
		public string CommandData { get { return m_commandData; } }

		#region Private Members
		Guid m_fromServiceID, m_fromServiceType, m_toServiceID;
		long m_commandID;
		string m_commandData;

		#endregion
	}
}
