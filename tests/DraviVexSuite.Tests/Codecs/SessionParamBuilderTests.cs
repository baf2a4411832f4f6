using System;
using System.Collections;
using System.Runtime.InteropServices;
using Galvoza.Core.Codecs;
using Galvoza.Core.Media;
using Galvoza.Shared;
using Xunit;

namespace DraviVexSuite.Tests.Codecs
{
	/// <summary>
	/// SessionParamBuilder turning a stream's format parameters into the DecoderInfo/RenderInfo entries the
	/// native sessions get (FileExportSink, VideoControl, FrameTranscodeSink build them this way).
	/// </summary>
	public class SessionParamBuilderTests
	{
		static MediaDescription Video(MediaMinorType minor)
		{
			return new MediaDescription(MediaMajorType.MMT_VIDEO, minor, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
		}

		/// <summary>The declared bytes of an entry, plus <paramref name="nExtra"/> bytes past them.</summary>
		static byte[] Data(IntPtr abData, int nDataLen, int nExtra = 0)
		{
			byte[] ab = new byte[nDataLen + nExtra];
			Marshal.Copy(abData, ab, 0, ab.Length);
			return ab;
		}

		[Fact]
		public void H264_ProfileAndSequenceHeadersArePaddedBeyondTheirLength()
		{
			byte[] abSps = { 0x67, 0x42, 0x00 };
			Hashtable p = new Hashtable();
			p["h264profilelevelid"] = "42E01F";
			p["h264seqparams"] = abSps;
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_H264), p);

				Assert.Equal(2, b.DecoderParameters.Count);
				DecoderInfo pli = b.DecoderParameters.Find(i => i.strInfoTag == "ProfileLevelID");
				Assert.Equal(3, pli.nDataLen);
				Assert.Equal(new byte[] { 0x42, 0xE0, 0x1F, 0, 0, 0, 0, 0, 0, 0, 0 }, Data(pli.abData, pli.nDataLen, 8));
				DecoderInfo sps = b.DecoderParameters.Find(i => i.strInfoTag == "H264SequenceParamSet");
				Assert.Equal(3, sps.nDataLen);
				Assert.Equal(new byte[] { 0x67, 0x42, 0x00, 0, 0, 0, 0, 0, 0, 0, 0 }, Data(sps.abData, sps.nDataLen, 8));
				Assert.Equal(3, abSps.Length);
			}
		}

		[Theory]
		[InlineData(MediaMinorType.MMT_VIDEO_MPEG4)]
		[InlineData(MediaMinorType.MMT_VIDEO_MSMPEG4V3)]
		public void Mpeg4Family_ProfileTimebaseAndConfig(MediaMinorType minor)
		{
			Hashtable p = new Hashtable();
			p["profilelevelid"] = (ushort)0x0103;
			p["videotimebaseden"] = 25;			// any numeric type goes through Convert
			p["videotimebasenum"] = 1L;
			p["config"] = "000001B0";
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaSpecificDecodeParams(Video(minor), p);

				Assert.Equal(new[] { "ProfileLevelID", "FrameRateDen", "FrameRateNum", "MP4ConfigurationData" },
					b.DecoderParameters.ConvertAll(i => i.strInfoTag).ToArray());
				DecoderInfo[] a = b.DecoderParameters.ToArray();
				Assert.Equal(new byte[] { 0x03, 0x01 }, Data(a[0].abData, a[0].nDataLen));
				Assert.Equal(25, BitConverter.ToInt32(Data(a[1].abData, a[1].nDataLen), 0));
				Assert.Equal(1, BitConverter.ToInt32(Data(a[2].abData, a[2].nDataLen), 0));
				Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 0, 0, 0, 0, 0, 0, 0, 0 }, Data(a[3].abData, a[3].nDataLen, 8));
			}
		}

		[Fact]
		public void HikConfigOtherTypesAndEmptyOrNullParameters()
		{
			Hashtable p = new Hashtable();
			p["hikdecconfig"] = "48494B00";
			p["h264profilelevelid"] = "42E01F";
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_HIK), p);
				DecoderInfo hik = Assert.Single(b.DecoderParameters);
				Assert.Equal("HIKDecConfigData", hik.strInfoTag);
				Assert.Equal(new byte[] { 0x48, 0x49, 0x4B, 0x00 }, Data(hik.abData, hik.nDataLen));

				// A type without codec settings, and an empty set, add nothing.
				b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_JPEG), p);
				b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_H264), new Hashtable());
				Assert.Single(b.DecoderParameters);

				Assert.Throws<ArgumentException>(() => b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_H264), null));
			}
		}

		[Fact]
		public void StreamSize_FromDigiresThenExplicitSize_AndSignalFormat()
		{
			Hashtable fmt = new Hashtable();
			fmt["digires"] = "8002000000020000";		// 640 x 512
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				// The codec-specific pass only records the size ...
				b.AddMediaSpecificDecodeParams(Video(MediaMinorType.MMT_VIDEO_DIGIMASTER), fmt);
				Assert.Empty(b.DecoderParameters);

				// ... the decode pass sends it, height first.
				Hashtable pkt = new Hashtable();
				pkt["sigformat"] = SignalFormat.SIGFMT_NTSC;
				b.AddMediaDecodeParams(pkt);
				DecoderInfo[] a = b.DecoderParameters.ToArray();
				Assert.Equal(new[] { "SignalFormat", "StreamHeight", "StreamWidth" }, Array.ConvertAll(a, i => i.strInfoTag));
				Assert.Equal((int)SignalFormat.SIGFMT_NTSC, BitConverter.ToInt32(Data(a[0].abData, a[0].nDataLen), 0));
				Assert.Equal(512, BitConverter.ToInt32(Data(a[1].abData, a[1].nDataLen), 0));
				Assert.Equal(640, BitConverter.ToInt32(Data(a[2].abData, a[2].nDataLen), 0));
			}

			fmt["StreamWidth"] = 720;
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaDecodeParams(fmt);
				DecoderInfo[] a = b.DecoderParameters.ToArray();
				Assert.Equal(new[] { "StreamHeight", "StreamWidth" }, Array.ConvertAll(a, i => i.strInfoTag));
				Assert.Equal(512, BitConverter.ToInt32(Data(a[0].abData, a[0].nDataLen), 0));
				Assert.Equal(720, BitConverter.ToInt32(Data(a[1].abData, a[1].nDataLen), 0));
			}

			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaDecodeParams(new Hashtable());	// no size known: nothing sent
				Assert.Empty(b.DecoderParameters);
			}
		}

		[Fact]
		public void RenderParams_ThrottleAndBufferLength()
		{
			Hashtable p = new Hashtable();
			p["StreamThrottle"] = true;
			p["StreamBuffer"] = 65536;
			using (SessionParamBuilder b = new SessionParamBuilder())
			{
				b.AddMediaRenderParams(p);
				RenderInfo thr = b.RenderParameters.Find(i => i.strInfoTag == "ThrottledRender");
				Assert.Equal(new byte[] { 1 }, Data(thr.abData, thr.nDataLen));
				RenderInfo buf = b.RenderParameters.Find(i => i.strInfoTag == "SampleBufLen");
				Assert.Equal(65536, BitConverter.ToInt32(Data(buf.abData, buf.nDataLen), 0));
				Assert.Equal(2, b.RenderParameters.Count);
			}
		}
	}
}
