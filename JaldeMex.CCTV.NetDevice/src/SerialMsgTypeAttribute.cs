using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Names a message type of a serial device that the marked SerialMsgBase class handles; one
	/// class may handle several types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public class SerialMsgTypeAttribute : Attribute
	{
		private string m_device;
		private string m_msgType;

		public SerialMsgTypeAttribute(string device, string msgType)
		{
			m_device = device;
			m_msgType = msgType;
		}

		public string Device
		{
			get { return m_device; }
		}

		public string MsgType
		{
			get { return m_msgType; }
		}
	}
}
