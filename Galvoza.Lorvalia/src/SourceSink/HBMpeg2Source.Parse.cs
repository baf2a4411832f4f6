using System;

using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;

namespace Galvoza.Lorvalia.SourceSink
{
	internal sealed partial class HBMpeg2Source
	{
		// Index just after the start code 00 00 01 xx found in buffer[offset .. count), or -1
		private int GetStartCode(byte[] buffer, int count, int offset, int startCode)
		{
			return RtspUtils.GetStartCode(buffer, count - offset, offset, (uint)startCode);
		}

		// Reads the stream parameters of the sequence header and its extension (ISO 13818-2
		// 6.2.2.1, 6.2.2.3), the frame duration among them, then the picture as BaseMedSrc does
		private new void ParseVideoES(byte[] buffer, int count, bool fAligned, out bool fPictStart, out PictureCodingType pct)
		{
			int nSeq = GetStartCode(buffer, count, 0, SEQ_START_CODE);
			if (nSeq >= 0 && nSeq + 4 <= count)
			{
				m_nWidth = (buffer[nSeq] << 4) | (buffer[nSeq + 1] >> 4);
				m_nHeight = ((buffer[nSeq + 1] & 0x0F) << 8) | buffer[nSeq + 2];
				m_nAspectRatioCode = buffer[nSeq + 3] >> 4;
				int nFrameRateCode = buffer[nSeq + 3] & 0x0F;
				if (nFrameRateCode > 0 && nFrameRateCode < anFrameRates.Length)
					m_nFrameRate = anFrameRates[nFrameRateCode];

				int nExt = GetStartCode(buffer, count, nSeq, SEQ_EXT_CODE);
				if (nExt >= 0 && nExt + 6 <= count && (buffer[nExt] >> 4) == 1)
				{
					m_nExtStartCodeID = buffer[nExt] >> 4;
					m_nProfileAndLevel = ((buffer[nExt] & 0x0F) << 4) | (buffer[nExt + 1] >> 4);
					m_nProgSeq = (buffer[nExt + 1] >> 3) & 0x01;
					m_nChromaFormat = (buffer[nExt + 1] >> 1) & 0x03;
					m_nWidthExt = ((buffer[nExt + 1] & 0x01) << 1) | (buffer[nExt + 2] >> 7);
					m_nHeightExt = (buffer[nExt + 2] >> 5) & 0x03;
					m_nBitRateExt = ((buffer[nExt + 2] & 0x1F) << 7) | (buffer[nExt + 3] >> 1);
					m_nVbvBufferExt = buffer[nExt + 4];
					m_nLowDelay = buffer[nExt + 5] >> 7;
					m_nFRExtN = (buffer[nExt + 5] >> 5) & 0x03;
					m_nFRExtD = buffer[nExt + 5] & 0x1F;
				}

				if (m_nFrameRate > 0)
					m_nFrameDuration90khz = (int)(90000 * (m_nFRExtD + 1) / (m_nFrameRate * (m_nFRExtN + 1)));
			}

			base.ParseVideoES(buffer, count, fAligned, out fPictStart, out pct);
		}
	}
}
