using System;
using System.Collections;
using System.Threading;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Deerpark
{
	/// <summary>
	/// MJPEG from UDP datagrams or from a recorded file. Each PDU is a 12-byte
	/// little-endian MJpegScanHeader (nSOS 0xFFFD, nPduLen counting the header) followed by one
	/// JPEG frame, which goes to the sinks as a whole key frame.
	/// </summary>
	internal class MJPEGSource : DeerparkSrcBase
	{
		const int MJPEG_HEADER_LEN = 12;
		const ushort MJPEG_SOS = 0xFFFD;
		/// <summary>
		/// File frames wait up to this long for the first sink, as FileStreamSource does.
		/// </summary>
		const int SINK_ATTACH_TIMEOUT = 10*1000;

		private ISourceTable m_srcTable;
		private ManualResetEvent m_evStart = new ManualResetEvent(false);

		/// <summary>
		/// The minor type starts as interlaced MJPEG; a "vpinterlaced" entry other than "yes"
		/// makes it plain MJPEG (DeerparkSrcBase.ParseConfigInfo).
		/// </summary>
		private static MediaDescription NewDescription()
		{
			return new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED, MediaFamilyType.MFT_DEERPARK, ProfileType.PFL_NONE);
		}

		internal MJPEGSource(string name, NetNode localAddr, NetNode remAddr, ArrayList configInfo, ISourceTable srcTable)
			: base(name, NewDescription(), localAddr, remAddr, configInfo)
		{
			m_srcTable = srcTable;
		}

		internal MJPEGSource(string name, string filePath, ArrayList configInfo, ISourceTable srcTable)
			: base(name, NewDescription(), filePath, configInfo)
		{
			m_srcTable = srcTable;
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

			MJpegScanHeader scanHeader = new MJpegScanHeader();
			scanHeader.nSOS = BitConverter.ToUInt16(buffer, 0);
			scanHeader.nPduLen = BitConverter.ToUInt16(buffer, 2);
			scanHeader.nHeaderLen = BitConverter.ToUInt16(buffer, 4);
			scanHeader.nSequence = BitConverter.ToUInt16(buffer, 6);
			scanHeader.nTimestamp = BitConverter.ToUInt32(buffer, 8);

			if(scanHeader.nSOS != MJPEG_SOS || scanHeader.nPduLen > count || scanHeader.nHeaderLen > scanHeader.nPduLen)
			{
				LOG.WARN("Invalid MJPEG scan header");
				return;
			}

			// The file receiver reuses its buffer for the next PDU, so the frame is copied out.
			byte[] abFrame = new byte[scanHeader.nPduLen - scanHeader.nHeaderLen];
			Array.Copy(buffer, scanHeader.nHeaderLen, abFrame, 0, abFrame.Length);

			MediaPacket mPacket = new MediaPacket(new SrcProfInfo(Description, Get90KHzTimestamp(), scanHeader.nSequence, 0), abFrame);
			mPacket.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_KEYFRAME;

			if(m_fFileConn)
			{
				m_evStart.WaitOne(SINK_ATTACH_TIMEOUT, false);
			}
			SendMediaToSinks(mPacket);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing && m_srcTable != null)
				{
					m_srcTable.RemoveSource(SourceName);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
