/*
 * Parses an alarm-input state change from a byte buffer: the alarm ID at nOffset and the input
 * state four bytes later, both unsigned 32-bit values in host byte order.
 */
using System;

namespace Galvoza.Taldazo
{
	class LGRAlarmInStateChanged
	{
		UInt32	m_nAlarmID;

		public UInt32 AlarmID
		{
			get { return m_nAlarmID; }
			set { m_nAlarmID = value; }
		}

		UInt32 m_nAIState;

		public UInt32 AlarmInputState
		{
			get { return m_nAIState; }
			set { m_nAIState = value; }
		}

		public LGRAlarmInStateChanged(
			Byte[]		abData,
			Int32		nOffset,
			Int32		nDataSize)
		{
			m_nAlarmID = BitConverter.ToUInt32(abData, nOffset);
			m_nAIState = BitConverter.ToUInt32(abData, nOffset + 4);
		}
	}
}
