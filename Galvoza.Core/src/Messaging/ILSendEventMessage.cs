using System;
using System.Net.Sockets;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// A message class that handles EventLog response messages, plural for multiple
	/// events, this class contains zero or more instances of the IlEventLog class
	/// </summary>

	public class ILSendEventMessage : ILMessage
	{
		/// <summary>
		/// m_nEventCount the count of events contained in m_aEvents
		/// </summary>
		uint m_nEventCount;

		/// <summary>
		/// m_aEvents an array containing m_nEventCount instances of the IlEventLog
		/// class.
		/// </summary>
		ILEventLog[] m_aEvents;

		public uint Count
		{   
			get
			{
				return m_nEventCount;
			}
		}

		public ILEventLog[] Events
		{
			get
			{
				return m_aEvents;
			}
		}

		public ILSendEventMessage( byte[] abData, int nOffset, int nDataSize )
		{
			// size of EventLog message 
			int nConst = 20;

			// The count is the first four bytes at nOffset, read in host byte order by
			// BitConverter. The records follow it.
			m_nEventCount = BitConverter.ToUInt32(abData,nOffset);

			long nAvailable = (long)abData.Length - nOffset - 4;
			// The bound is checked in long and by division, so count times 20 cannot overflow.
			// With 45 bytes after the count, only 2 records fit and a count of 3 throws.
			if( m_nEventCount > nAvailable / nConst )
			{
				throw new ArgumentOutOfRangeException( "abData", "Event count exceeds the size of the message data." );
			}

			m_aEvents = new ILEventLog[ m_nEventCount ];

			// advance past header to payload start
			nOffset += 4;

			// Each 20-byte record holds seconds 4, subseconds 1, reserved 1, type 2, channel 4,
			// Param1 2, Param2 2 and sequence 4.
			for( int i = 0; i < m_nEventCount; ++i )
			{
				// calculate nOffset to instance to read
				int nOffsetToStruct = nOffset + (i*nConst);

				m_aEvents[i].Seconds = BitConverter.ToUInt32( abData, nOffsetToStruct );
				nOffsetToStruct += 4;

				m_aEvents[i].Subseconds = abData[nOffsetToStruct];
				nOffsetToStruct++;

				// reserved byte is skipped
				nOffsetToStruct++;

				m_aEvents[i].EventType = (IlEventLogType)BitConverter.ToUInt16( abData, nOffsetToStruct );
				nOffsetToStruct += 2;

				m_aEvents[i].ChannelID = (int) BitConverter.ToUInt32( abData, nOffsetToStruct );
				nOffsetToStruct += 4;

				m_aEvents[i].Param1 = BitConverter.ToUInt16( abData, nOffsetToStruct );
				nOffsetToStruct += 2;

				m_aEvents[i].Param2 = BitConverter.ToUInt16( abData, nOffsetToStruct );
				nOffsetToStruct += 2;

				m_aEvents[i].SequenceNumber = BitConverter.ToUInt32( abData, nOffsetToStruct );
			}
		}
	} // ILSendEventMessage class
} // cs namespace
