using System;
using System.Net.Sockets;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
	#region ILSendEventHTR16Message

	/// <summary>
	/// A message class that handles EventLog response messages, plural for multiple
	/// events, this class contains zero or more instances of the IlEventLog class.
	/// This message is for the HTR 16 Model 16000
	/// </summary>

	public class ILSendEventHTR16Message : ILMessage
	{
		/// <summary>
		/// m_nEventCount the count of events contained in m_aEvents
		/// </summary>
		private uint m_nEventCount;

		/// <summary>
		/// m_aEvents an array containing m_nEventCount instances of the IlEventLog
		/// class.
		/// </summary>
		private ILHTR16EventLog[] m_aEvents;

		public uint Count
		{   
			get
			{
				return m_nEventCount;
			}
		}

		public ILHTR16EventLog[] Events
		{
			get
			{
				return m_aEvents;
			}
		}

		public ILSendEventHTR16Message( byte[] abData, int nOffset, int nDataSize )
		{
			// size of EventLog message 
			int nConst = 272;

			m_nEventCount = BitConverter.ToUInt32(abData,nOffset);

			long nAvailable = (long)abData.Length - nOffset - 4;
			// This is the same bound as the 20-byte model. With 600 bytes after the count, only 2
			// records fit and a count of 3 throws.
			if( m_nEventCount > nAvailable / nConst )
			{
				throw new ArgumentOutOfRangeException( "abData", "Event count exceeds the size of the message data." );
			}

			m_aEvents = new ILHTR16EventLog[ m_nEventCount ];

			// advance past header to payload start
			nOffset += 4;

			// Each 272-byte record holds seconds 4, subseconds 1, type 1, Param1 1, Param2 1,
			// reserved 8 and text 256.
			for( int i = 0; i < m_nEventCount; ++i )
			{
				m_aEvents[i] = new ILHTR16EventLog();
				// calculate nOffset to instance to read
				int nOffsetToStruct = nOffset + (i*nConst);

				m_aEvents[i].Seconds = BitConverter.ToUInt32( abData, nOffsetToStruct );
				nOffsetToStruct += 4;

				m_aEvents[i].Subseconds = abData[nOffsetToStruct];
				nOffsetToStruct++;

				// The event type is a single byte here, unlike the two-byte type of the other
				// model.
				m_aEvents[i].EventType = (ILHTR16EventLogType)abData[nOffsetToStruct];
				nOffsetToStruct++;

				m_aEvents[i].Param1 = abData[nOffsetToStruct];
				nOffsetToStruct++;

				m_aEvents[i].Param2 = abData[nOffsetToStruct];
				nOffsetToStruct++;

				// Advance past reserved area
				nOffsetToStruct += 8;

				// Exactly 256 bytes are copied. Array.Copy throws if Text is null or shorter than
				// that.
				Array.Copy(abData,nOffsetToStruct, m_aEvents[i].Text,0,256);
			}
			return;
		}
	} // ILSendEventHTR16Message class
	#endregion

} // cs namespace
