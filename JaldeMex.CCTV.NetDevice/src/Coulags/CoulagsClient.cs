using System;
using System.IO.Ports;
using System.Text;
using Galvoza.Core.DataConn;
using JaldeMex.CCTV.NetDevice.Plockton;

namespace JaldeMex.CCTV.NetDevice.Coulags
{
	/// <summary>
	/// Serial link to a Coulags input interface. A message on the line runs from the SOM character
	/// to the EOM character, and the text between them is passed on as an alarm.
	/// </summary>
	internal class CoulagsClient
	{
		#region ClientException

		[Serializable]
		public class ClientException : Exception
		{
			public ClientException() { }

			public ClientException(string message)
				: base(message)
			{ }

			public ClientException(string message, Exception inner)
				: base(message, inner)
			{ }

			protected ClientException(
			  System.Runtime.Serialization.SerializationInfo info,
			  System.Runtime.Serialization.StreamingContext context)
				: base(info, context) { }
		}
		#endregion

		public enum ERole
		{
			Client
		}

		/// <summary>
		/// Largest message, both delimiters included.
		/// </summary>
		private const int MAX_FRAME_SIZE = 1024;

		private char m_som;
		private char m_eom;
		private SerialConn m_conn;
		private SerialFramer m_framer;

		public event DevAlarmDelegate AlarmReceived;
		public event DevActionDelegate ActionReceived;
		public event DevIndicationDelegate IndicationReceived;

		public CoulagsClient(ERole role, string portName, int baudRate, Parity parity, StopBits stopBits, int dataBits, char SOM, char EOM)
		{
			m_som = SOM;
			m_eom = EOM;

			m_conn = new SerialConn(portName);
			m_conn.BaudRate = baudRate;
			m_conn.Parity = parity;
			m_conn.StopBits = stopBits;
			m_conn.DataBits = dataBits;

			m_framer = new SerialFramer(MAX_FRAME_SIZE);
			m_framer.AddStartToken(SOM);
			m_framer.AddStopToken(EOM);
			m_framer.FrameReceived += new SerialFramer.FrameReceivedDelegate(OnFrameReceived);
			m_framer.ErroredMessageReceived += new SerialFramer.ErroredFramedReceivedDelegate(OnErroredFrameReceived);
		}

		/// <summary>
		/// Opens the port and starts passing received bytes to the framer.
		/// </summary>
		public void Open()
		{
			try
			{
				m_conn.StartReceive(new RxDataHandler(OnDataReceived));
			}
			catch (SerialConn.ConnectionException e)
			{
				throw new ClientException(e.Message, e);
			}
		}

		public void Close()
		{
			m_conn.Close();
		}

		private void OnDataReceived(byte[] buffer, int count, DateTime utcTimestamp)
		{
			m_framer.ProcessRxBuffer(buffer, count);
		}

		/// <summary>
		/// The text between the delimiters is the alarm message and also the alarm's name (id); an
		/// empty message is dropped.
		/// </summary>
		private void OnFrameReceived(byte[] frame)
		{
			string message = Encoding.ASCII.GetString(frame).TrimStart(m_som).TrimEnd(m_eom);
			if (message.Length == 0)
			{
				LOG.WARN(false, "Empty message received");
				return;
			}

			DevAlarmDelegate handler = AlarmReceived;
			if (handler != null)
			{
				handler(new Alarm(message), message);
			}
		}

		private void OnErroredFrameReceived(byte[] frame)
		{
			LOG.WARN(false, "Discarding malformed message: {0}", BitConverter.ToString(frame));
		}
	}
}
