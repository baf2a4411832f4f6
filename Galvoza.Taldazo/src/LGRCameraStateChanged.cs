/*
 * Parses a camera state change from a byte buffer: the camera ID at nOffset and the camera state
 * four bytes later, both unsigned 32-bit values in host byte order.
 */
using System;

namespace Galvoza.Taldazo
{
	class LGRCameraStateChanged
	{
		private UInt32	m_nCamID;
		private UInt32	m_nCamState;

		public UInt32 CamID
		{
			get { return m_nCamID; }
			set { m_nCamID = value; }
		}

		public UInt32 CameraState
		{
			get { return m_nCamState; }
			set { m_nCamState = value; }
		}

		public LGRCameraStateChanged(
			Byte[]		abData,
			Int32		nOffset,
			Int32		nDataSize)
		{
			m_nCamID = BitConverter.ToUInt32 (abData, nOffset);
			m_nCamState = BitConverter.ToUInt32(abData, nOffset + 4);
		}

	}
}
