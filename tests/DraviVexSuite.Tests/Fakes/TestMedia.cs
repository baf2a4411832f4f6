// Test helper: media samples that stand in for a camera's pictures: a tiny baseline JPEG (made once with
// System.Drawing), its RTP/JPEG (RFC 2435) packets, and short H.264 SPS/PPS/IDR NAL units.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DraviVexSuite.Tests.Fakes
{
	public static class TestMedia
	{
		private static byte[] sm_abJpeg;

		/// <summary>A 16x16 baseline JFIF JPEG (FF D8 ... FF D9), made at first use and cached.</summary>
		public static byte[] Jpeg
		{
			get
			{
				lock (typeof(TestMedia))
				{
					if (sm_abJpeg == null)
					{
						using (Bitmap bmp = new Bitmap(16, 16))
						using (MemoryStream ms = new MemoryStream())
						{
							for (int y = 0; y < 16; y++)
							{
								for (int x = 0; x < 16; x++)
								{
									bmp.SetPixel(x, y, Color.FromArgb(x * 16, y * 16, 128));
								}
							}
							bmp.Save(ms, ImageFormat.Jpeg);
							sm_abJpeg = ms.ToArray();
						}
					}
					return sm_abJpeg;
				}
			}
		}

		/// <summary>H.264 NAL units without start codes: Baseline SPS (16x16), PPS and an IDR slice.</summary>
		public static readonly byte[] H264Sps = { 0x67, 0x42, 0xC0, 0x0A, 0xF4, 0xF2 };
		public static readonly byte[] H264Pps = { 0x68, 0xCE, 0x3C, 0x80 };
		public static readonly byte[] H264Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0xFE, 0xF6, 0xF0, 0xFE, 0x05, 0x36, 0x56, 0x04, 0x50 };

		/// <summary>H264Sps, H264Pps and H264Idr, each behind a 00 00 00 01 start code.</summary>
		public static readonly byte[] H264AnnexB = { 0, 0, 0, 1, 0x67, 0x42, 0xC0, 0x0A, 0xF4, 0xF2, 0, 0, 0, 1, 0x68, 0xCE, 0x3C, 0x80,
			0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0xFE, 0xF6, 0xF0, 0xFE, 0x05, 0x36, 0x56, 0x04, 0x50 };

		/// <summary>An SDP fmtp value for H264/96 with the SPS and PPS as sprop-parameter-sets.</summary>
		public static string H264Fmtp
		{
			get
			{
				return "packetization-mode=1;profile-level-id=42C00A;sprop-parameter-sets=" +
					Convert.ToBase64String(H264Sps) + "," + Convert.ToBase64String(H264Pps);
			}
		}

		/// <summary>
		/// A baseline JPEG as RTP/JPEG payloads (RFC 2435): type 0/1 from the luma sampling, Q 255 with
		/// the two 8-bit quantisation tables in the first packet, the scan data cut at nMaxScan bytes.
		/// </summary>
		public static byte[][] JpegRtpPayloads(byte[] abJpeg, int nMaxScan = 1400)
		{
			byte[][] aabTables = new byte[2][];
			int nWidth = 0, nHeight = 0, nType = -1, nScan = -1;
			for (int i = 2; nScan < 0; )
			{
				int nMarker = abJpeg[i + 1];
				int nLen = (abJpeg[i + 2] << 8) | abJpeg[i + 3];
				if (nMarker == 0xDB)
				{
					for (int j = i + 4; j < i + 2 + nLen; j += 65)
					{
						aabTables[abJpeg[j] & 0x0F] = new byte[64];
						Array.Copy(abJpeg, j + 1, aabTables[abJpeg[j] & 0x0F], 0, 64);
					}
				}
				else if (nMarker == 0xC0)
				{
					nHeight = (abJpeg[i + 5] << 8) | abJpeg[i + 6];
					nWidth = (abJpeg[i + 7] << 8) | abJpeg[i + 8];
					nType = abJpeg[i + 11] == 0x22 ? 1 : abJpeg[i + 11] == 0x21 ? 0 : -1;
				}
				else if (nMarker == 0xDA)
				{
					nScan = i + 2 + nLen;
				}
				i += 2 + nLen;
			}
			if (nType < 0 || aabTables[0] == null || aabTables[1] == null)
				throw new NotSupportedException("JPEG sampling or tables not expressible in RFC 2435");

			List<byte[]> payloads = new List<byte[]>();
			int nEnd = abJpeg.Length - 2;
			for (int nOff = nScan; nOff < nEnd; nOff += nMaxScan)
			{
				int nChunk = Math.Min(nMaxScan, nEnd - nOff);
				int nFrag = nOff - nScan;
				MemoryStream ms = new MemoryStream();
				ms.Write(new byte[] { 0, (byte)(nFrag >> 16), (byte)(nFrag >> 8), (byte)nFrag,
					(byte)nType, 255, (byte)(nWidth / 8), (byte)(nHeight / 8) }, 0, 8);
				if (nFrag == 0)
				{
					ms.Write(new byte[] { 0, 0, 0, 128 }, 0, 4);
					ms.Write(aabTables[0], 0, 64);
					ms.Write(aabTables[1], 0, 64);
				}
				ms.Write(abJpeg, nOff, nChunk);
				payloads.Add(ms.ToArray());
			}
			return payloads.ToArray();
		}
	}
}
