using System;

namespace Galvoza.Core.Messaging
{
	#region ILGetAlarmStatusRequest

	/// <summary>
	/// Message sent to obtain the current status of the alarm
	/// </summary>
	public class ILGetAlarmStatusRequest : ILMessage
	{
		public ILGetAlarmStatusRequest() : base()
		{
			m_nMsgDir	= ILMsgDirection.REQUEST;
			m_nMsgType	= ILMsgType.GETALARMSTATUS;
		}

		/// <summary>
		/// The request has no payload, so fContent is ignored and only the header is produced.
		/// </summary>
		public override byte[] Serialise( bool fContent )
		{
			byte[]	abBytes = null;

			// Cannot serialise just because content portion not supported
			abBytes = base.Serialise( false );

			return abBytes;
		}


	}

	/// <summary>
	/// Response for GetAlarmStatus request above
	/// </summary>
	public class ILGetAlarmStatusRequestReply : ILResponse
	{
		private uint	m_nAlarmStatus;

		public  uint	AlarmStatus
		{
			get
			{
				return m_nAlarmStatus;
			}
			set
			{
				m_nAlarmStatus = value;
			}
		}

		public ILGetAlarmStatusRequestReply( byte[] abData, int nOffset, int nDataSize ) : base()
		{
			// Only the four bytes at nOffset are read, in host byte order. nDataSize plays no
			// part.
			m_nAlarmStatus = BitConverter.ToUInt32( abData, nOffset );
		}
	}
	#endregion

	#region ILSetAlarmStatusRequest
	/// <summary>
	/// Message received to set the alarm status
	/// </summary>
	public class ILSetAlarmStatusRequest : ILMessage
	{
		private uint m_nChannel;
		private uint	m_nAlarmStatus;

		public uint AlarmStatus
		{
			get
			{
				return m_nAlarmStatus;
			}
			set
			{
				m_nAlarmStatus = value;
			}
		}

		public ILSetAlarmStatusRequest( uint nAlarmStatus ) : base()
		{
			m_nMsgDir = ILMsgDirection.REQUEST;
			m_nMsgType = ILMsgType.SETALARMSTATUS;
			m_nAlarmStatus = nAlarmStatus;
		}

		public override byte[] Serialise( bool fContent )
		{
			byte[] abBytes = null;

			try
			{
				// The payload is built only once, so changing AlarmStatus after the first
				// Serialise does not change later output.
				if( null == m_abContent )
				{
					m_abContent = new System.IO.MemoryStream();
					// The status is written in host byte order, unlike the sample request, which
					// converts to network order.
					m_abContent.Write( BitConverter.GetBytes( m_nAlarmStatus ), 0, 4 );
				}

			}
			finally
			{
				// Now ask base class to add header
				abBytes = base.Serialise( true );
			}
			return abBytes;
		}
	} // ILSetAlarmStatusRequest class
	#endregion
}
