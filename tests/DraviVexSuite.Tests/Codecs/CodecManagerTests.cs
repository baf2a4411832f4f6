using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Galvoza.Core.Codecs;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Xunit;

namespace DraviVexSuite.Tests.Codecs
{
	/// <summary>Records what CodecManager logs.</summary>
	public class CodecLogFixture : IDecodersLog
	{
		public readonly List<string> Lines = new List<string>();

		public CodecLogFixture()
		{
			// As Galvoza.SDKs.NMAccessSDK, Galvoza.SDKs.NMClientSDK, Galvoza.SDKs.NMRecordSDK.Server start it: once, before any session.
			CodecManager.Initialise(this);
		}

		void Add(string level, string fmt, object[] args)
		{
			lock (Lines)
				Lines.Add(level + " " + string.Format(fmt, args));
		}

		public void Debug(string fmt, params object[] args) { Add("DEBUG", fmt, args); }
		public void Info(string fmt, params object[] args) { Add("INFO", fmt, args); }
		public void Warn(string fmt, params object[] args) { Add("WARN", fmt, args); }
		public void Error(string fmt, params object[] args) { Add("ERROR", fmt, args); }
		public void Fatal(string fmt, params object[] args) { Add("FATAL", fmt, args); }
	}

	/// <summary>
	/// CodecManager over the codec stand-in (stubs/CodecManager, reached through Galvoza.Core.Codecs.dll.config):
	/// a library with no codec, so sessions open but give no output.
	/// </summary>
	public class CodecManagerTests : IClassFixture<CodecLogFixture>
	{
		readonly CodecLogFixture m_log;

		public CodecManagerTests(CodecLogFixture log)
		{
			m_log = log;
		}

		[Fact]
		public void Initialise_ExtractsWhatItHasLoadsEachLibraryAndReachesTheExports()
		{
			string[] lines;
			lock (m_log.Lines)
				lines = m_log.Lines.ToArray();

			// The embedded DLLs are absent: each one only logs, and its empty file is still loaded.
			Assert.Equal(10, Array.FindAll(lines, l => l.StartsWith("WARN Failed to extract native library")).Length);
			Assert.Equal(10, Array.FindAll(lines, l => l.StartsWith("INFO Loading library")).Length);
			Assert.DoesNotContain(lines, l => l.StartsWith("FATAL"));
			Assert.Contains("INFO Library has been initiailised", lines);
			Assert.True(new CodecManager().IsInit);

			string strDir = Array.Find(lines, l => l.StartsWith("DEBUG Temporary directory is ")).Substring(29);
			Assert.True(File.Exists(Path.Combine(strDir, "CodecManager.dll")));

			// A second start neither extracts again nor fails.
			CodecManager.Initialise(m_log);
			lock (m_log.Lines)
				Assert.Equal(10, m_log.Lines.FindAll(l => l.StartsWith("INFO Loading library")).Count);
		}

		[Fact]
		public void FileExport_CreatesStartsWritesAndClosesTheFile()
		{
			// As FileExportSink: parameters from the builder, CreateEncodedFile, Start, TranscodeMediaDataEx per
			// packet, DisposeMediaNode.
			string strFile = Path.Combine(Path.GetTempPath(), "codecs-export-" + Guid.NewGuid().ToString("N") + ".avi");
			MediaDescription desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H264, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
			desc.AddFormatParameter("h264profilelevelid", "42E01F");
			try
			{
				int nHandle;
				using (SessionParamBuilder p = new SessionParamBuilder())
				{
					p.AddEncodeParam("FrameRate", BitConverter.GetBytes(25), 4);
					p.AddMediaSpecificDecodeParams(desc, desc.FormatParameters);
					nHandle = CodecManager.CreateEncodedFile((int)desc.MediaFamily, (int)desc.MinorType, (int)desc.MajorType, 0, 352, 288,
						p.DecoderParameters.ToArray(), p.DecoderParameters.Count, p.EncoderParameters.ToArray(), p.EncoderParameters.Count,
						1, strFile, null, IntPtr.Zero);
				}
				Assert.True(nHandle >= 0);

				IntPtr pInfo;
				int nInfo;
				Assert.True(CodecManager.Start(nHandle, 0, out pInfo, out nInfo));
				Assert.Equal(IntPtr.Zero, pInfo);		// no codec: nothing for the caller to free
				Assert.Equal(0, nInfo);

				byte[] abPacket = { 0xEE, 0xEE, 0, 0, 1, 0x65 };
				IntPtr pOut, pEncInfo;
				int nOut, nEncInfo;
				uint nFlags;
				ulong nTs;
				using (SessionParamBuilder p = new SessionParamBuilder())
				{
					p.AddMediaDecodeParams(desc.FormatParameters);
					Assert.True(CodecManager.TranscodeMediaDataEx(nHandle, abPacket, 2, 4, 1, 400000UL, 0, p.DecoderParameters.ToArray(),
						p.DecoderParameters.Count, out pOut, out nOut, out nFlags, out nTs, out pEncInfo, out nEncInfo));
				}
				Assert.Equal(IntPtr.Zero, pOut);
				Assert.Equal(0, nOut);
				Assert.True(CodecManager.DisposeMediaNode(nHandle));

				Assert.Equal(new byte[] { 0, 0, 1, 0x65 }, File.ReadAllBytes(strFile));
			}
			finally
			{
				File.Delete(strFile);
			}
		}

		[Fact]
		public void Decoder_OpensButDecodesAndCapturesNothing()
		{
			// As VideoControl: a decoder with decode parameters, a frame, a zoom, a snapshot.
			using (SessionParamBuilder p = new SessionParamBuilder())
			{
				Galvoza.Shared.SignalFormat sig = Galvoza.Shared.SignalFormat.SIGFMT_PAL;
				System.Collections.Hashtable fmt = new System.Collections.Hashtable();
				fmt["sigformat"] = sig;
				p.AddMediaDecodeParams(fmt);
				int nDec = CodecManager.CreateDecoderEx(0, (int)MediaMinorType.MMT_VIDEO_H264, (int)MediaMajorType.MMT_VIDEO, 352, 288,
					0xFF000000, null, IntPtr.Zero, p.DecoderParameters.ToArray(), (uint)p.DecoderParameters.Count, true, 0);
				Assert.True(nDec >= 0);

				IntPtr pRender, pDecoder;
				Assert.True(CodecManager.DecodeEncodedData(nDec, new byte[] { 0, 0, 1, 0x65 }, 0, 4, 0UL, 0, 1.0f, false,
					p.DecoderParameters.ToArray(), p.DecoderParameters.Count, out pRender, out pDecoder));
				Assert.Equal(IntPtr.Zero, pRender);
				Assert.Equal(IntPtr.Zero, pDecoder);
				Assert.True(CodecManager.VideoRegionZoom(nDec, new Rectangle(10, 20, 100, 50)));
				CodecManager.ClearVideoRegionZoom(nDec);
				Assert.Equal(IntPtr.Zero, CodecManager.CaptureScreen(nDec));
				Assert.True(CodecManager.DisposeMediaNode(nDec));
			}
		}
	}
}
