/*
 * Parses an event report from ten bytes starting at nOffset, in host byte order: a 32-bit camera
 * ID, then a 32-bit event value, then a 16-bit duration at offset 8.
 */
using System;

namespace Galvoza.Taldazo
{
	class LGREventOccurred
	{
		private UInt32	m_nCamID;
		private UInt32	m_nEvent;
		private UInt16	n_nDurationTime;

		public UInt32 CamID
		{
			get { return m_nCamID; }
			set { m_nCamID = value; }
		}

		public UInt32 CamEvent
		{
			get { return m_nEvent; }
			set { m_nEvent = value; }
		}

		public UInt16 EventDuration
		{
			get { return n_nDurationTime; }
			set { n_nDurationTime = value; }
		}

		public LGREventOccurred(
			Byte[]		abData,
			Int32		nOffset,
			Int32		nDataSize)
		{
			m_nCamID = BitConverter.ToUInt32 (abData, nOffset);
			m_nEvent = BitConverter.ToUInt32(abData, nOffset + 4);
			n_nDurationTime = BitConverter.ToUInt16(abData, nOffset + 8);
		}
	}
}
