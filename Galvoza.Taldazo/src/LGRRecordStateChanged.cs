/*
 * Parses a recording state change from a byte buffer: the camera ID at nOffset and the recording
 * type four bytes later, both unsigned 32-bit values in host byte order.
 */
using System;

namespace Galvoza.Taldazo
{
	class LGRRecordStateChanged
	{
		private UInt32	m_nCamID;
		private UInt32	m_nRecType;

		public UInt32 CamID
		{
			get { return m_nCamID; }
			set { m_nCamID = value; }
		}

		public UInt32 RecordingType
		{
			get { return m_nRecType; }
			set { m_nRecType = value; }
		}

		public LGRRecordStateChanged(
			Byte[]		abData,
			Int32		nOffset,
			Int32		nDataSize)
		{
			m_nCamID = BitConverter.ToUInt32(abData, nOffset);
			m_nRecType = BitConverter.ToUInt32(abData, nOffset + 4);
		}
	}
}
