using System;
using System.Collections;
using System.Threading;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;

namespace Galvoza.Calder
{
	/// <summary>
	/// MJPEG read from a recorded file. Each PDU the file receiver hands on is a 12-byte
	/// little-endian MJpegScanHeader (nSOS 0xFFFD, nPduLen counting the header) followed by one
	/// JPEG frame, which goes to the sinks as a whole key frame.
	/// </summary>
	internal class MJPEGSource : CalderSrcBase
	{
		private const int MJPEG_HEADER_LEN = 12;
		private const ushort MJPEG_SOS = 0xFFFD;
		/// <summary>
		/// As for the elementary TS sources, file frames wait up to this long for the first sink.
		/// </summary>
		public const int SINK_TIMEOUT = 5000;

		private ISourceTable m_srcTable = null;
		private ManualResetEvent m_evStart = new ManualResetEvent(false);

		/// <summary>
		/// File source. The configuration is the file's key=value header; "vpinterlaced" other
		/// than "yes" makes the stream plain (progressive) MJPEG.
		/// </summary>
		public MJPEGSource(string name, string filePath, ArrayList configInfo, ISourceTable srcTable)
			: base(name, new MediaDescription(MediaMajorType.MMT_VIDEO, GetMinorType(configInfo), MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE), filePath)
		{
			if(srcTable == null)
			{
				throw new ArgumentNullException();
			}

			m_srcTable = srcTable;
			base.RxTimeout = -1;
			base.InitTimeout = -1;
			base.CleanUp = false;
		}

		private static MediaMinorType GetMinorType(ArrayList configInfo)
		{
			foreach(string[] pair in configInfo)
			{
				if(pair.Length > 1 && pair[0] == "vpinterlaced" && pair[1] != "yes")
				{
					return MediaMinorType.MMT_VIDEO_MJPEG;
				}
			}
			return MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED;
		}

		protected override void OnSinkAttach()
		{
			m_evStart.Set();
		}

		protected override void ProcessData(byte[] buffer, int count)
		{
			if(buffer == null || count < MJPEG_HEADER_LEN)
			{
				return;
			}

			MJpegScanHeader scanHdr = new MJpegScanHeader();
			scanHdr.nSOS = BitConverter.ToUInt16(buffer, 0);
			scanHdr.nPduLen = BitConverter.ToUInt16(buffer, 2);
			scanHdr.nHeaderLen = BitConverter.ToUInt16(buffer, 4);
			scanHdr.nSequence = BitConverter.ToUInt16(buffer, 6);
			scanHdr.nTimestamp = BitConverter.ToUInt32(buffer, 8);

			if(scanHdr.nSOS != MJPEG_SOS || scanHdr.nPduLen > count || scanHdr.nHeaderLen > scanHdr.nPduLen)
			{
				LOG.WARN("Invalid MJPEG scan header");
				return;
			}

			// The receiver reuses its buffer for the next PDU, so the frame is copied out.
			byte[] abFrame = new byte[scanHdr.nPduLen - scanHdr.nHeaderLen];
			Array.Copy(buffer, scanHdr.nHeaderLen, abFrame, 0, abFrame.Length);

			MediaPacket mPacket = new MediaPacket(new SrcProfInfo(base.Description, Get90KHzTimestamp(), scanHdr.nSequence, 0), abFrame);
			mPacket.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_KEYFRAME;

			if(m_fFileConn)
			{
				m_evStart.WaitOne(SINK_TIMEOUT, false);
			}
			base.SendMediaToSinks(mPacket);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					m_srcTable.RemoveSource(base.SourceName);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
