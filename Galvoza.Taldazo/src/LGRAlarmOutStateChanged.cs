/*
 * Parses an alarm-output state change from a byte buffer: the camera ID at nOffset and the output
 * state four bytes later, both unsigned 32-bit values in host byte order.
 */
using System;

namespace Galvoza.Taldazo
{
	class LGRAlarmOutStateChanged
	{
		UInt32 m_nCamID;

		public UInt32 CamID
		{
			get { return m_nCamID; }
			set { m_nCamID = value; }
		}

		UInt32 m_nAOState;

		public UInt32 AlarmOutputState
		{
			get { return m_nAOState; }
			set { m_nAOState = value; }
		}

		public LGRAlarmOutStateChanged(
			Byte[]		abData,
			Int32		nOffset,
			Int32		nDataSize)
		{
			m_nCamID = BitConverter.ToUInt32(abData, nOffset);
			m_nAOState = BitConverter.ToUInt32(abData, nOffset + 4);
		}
	}
}
