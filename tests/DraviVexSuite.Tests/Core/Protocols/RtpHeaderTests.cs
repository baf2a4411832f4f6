using System;
using System.IO;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// RTP headers as the RTSP client reads each interleaved or UDP packet (CDSFRtpDataHeader over
	/// the packet bytes) and as the server's channels write them.
	/// </summary>
	public class RtpHeaderTests
	{
		[Fact]
		public void CameraPacketParsedFromBytes()
		{
			// V=2, X=1, CC=1; M=1, PT=96; seq 0x1234; ts 0x01020304; SSRC; one CSRC;
			// extension profile 0xBEDE with one word; then 2 payload bytes.
			byte[] abPkt = {
				0x91, 0xE0, 0x12, 0x34, 0x01, 0x02, 0x03, 0x04, 0xDE, 0xAD, 0xBE, 0xEF,
				0x00, 0x00, 0x00, 0x2A,
				0xBE, 0xDE, 0x00, 0x01, 0x11, 0x22, 0x33, 0x44,
				0x65, 0x88 };
			CDSFRtpDataHeader hdr = new CDSFRtpDataHeader(new MemoryStream(abPkt));

			Assert.True(hdr.Validate());
			Assert.False(hdr.IsCSRTPHeader);
			Assert.True(hdr.IsMarker);
			Assert.Equal(96, hdr.PayLoadType);
			Assert.Equal((ushort)0x1234, hdr.SequenceNumber);
			Assert.Equal(0x01020304u, hdr.TimeStamp);
			Assert.Equal(0xDEADBEEFu, hdr.SSRC);
			Assert.Equal(new uint[] { 42 }, hdr.CSRCList);
			Assert.Equal(new uint[] { 0x11223344 }, hdr.ExtendedData);
			// The payload starts after the header.
			Assert.Equal(abPkt.Length - 2, hdr.MessageLength);
		}

		[Fact]
		public void CdsfExtensionWrittenAndReadBack()
		{
			CDSFRtpDataHeader tx = new CDSFRtpDataHeader(true);
			tx.Version = 2;
			tx.SequenceNumber = 7;
			tx.TimeStamp = 90000;
			tx.SSRC = 0x01020304;
			tx.IsMarker = true;
			tx.IsIFrame = true;
			tx.IsStartOfFrame = true;
			tx.MediaFamily = MediaFamilyType.MFT_UNKNOWN;
			tx.MediaMajor = MediaMajorType.MMT_VIDEO;
			tx.MediaMinor = MediaMinorType.MMT_VIDEO_H264;
			tx.AbsoluteTimestamp = TimeSpan.FromSeconds(3);
			tx.CSWaterMark = new byte[] { 1, 2, 3, 4, 5 };
			byte[] abHdr = tx.Serialise();

			Assert.Equal(0x90, abHdr[0]);
			Assert.Equal(0xE0, abHdr[1]);

			CDSFRtpDataHeader rx = new CDSFRtpDataHeader(new MemoryStream(abHdr));
			Assert.True(rx.IsCSRTPHeader);
			Assert.Equal(abHdr.Length, rx.MessageLength);
			Assert.Equal((ushort)7, rx.SequenceNumber);
			Assert.Equal(90000u, rx.TimeStamp);
			Assert.True(rx.IsMarker && rx.IsIFrame && rx.IsStartOfFrame);
			Assert.False(rx.IsOSDData);
			Assert.Equal(MediaMajorType.MMT_VIDEO, rx.MediaMajor);
			Assert.Equal(MediaMinorType.MMT_VIDEO_H264, rx.MediaMinor);
			Assert.Equal(TimeSpan.FromSeconds(3), rx.AbsoluteTimestamp);
			Assert.True(rx.IsWaterMarked);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, rx.CSWaterMark);
		}

		[Fact]
		public void Rfc2250VideoHeaderReadFromPacketBytes()
		{
			// After a 2-byte prefix: T=1, TR=0x155, S=1, B=1, E=1, picture type 1.
			byte[] abPkt = { 0xAA, 0xBB, 0x05, 0x55, 0x39, 0x00 };
			Rfc2250VidHeader hdr = new Rfc2250VidHeader(abPkt, 2);
			Assert.Equal(0x05553900u, hdr.Value);
			Assert.Equal(0x155u, hdr.TR);
			// The packet is left as it was, so it reads the same again.
			Assert.Equal(new byte[] { 0xAA, 0xBB, 0x05, 0x55, 0x39, 0x00 }, abPkt);
			Assert.Equal(hdr.Value, new Rfc2250VidHeader(abPkt, 2).Value);
		}
	}
}
