using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galvoza.Core.Media;
using Galvoza.SDKs.NMClientSDK;
using Galvoza.Shared;
using DraviVexSuite.Tests.Fakes;
using Xunit;

namespace DraviVexSuite.Tests.ClientSdk
{
	/// <summary>
	/// The client SDK behind its licence: the video window a VideoClient plays into (decoding through
	/// the codec stand-in), the audio played and sent, and the refusing licence check.
	/// </summary>
	public class ClientSdkTests
	{
		/// <summary>
		/// A source as the router hands one to a client: packets and controls pushed by the test.
		/// </summary>
		private sealed class TestSource : BaseMedSrc
		{
			public TestSource(string name, MediaDescription desc) : base(name, desc) { }
			public void Push(MediaPacket packet) { SendMediaToSinks(packet); }
			public void Control(MediaSnkCtrl ctrl) { ControlSinks(ctrl, null); }
		}

		/// <summary>
		/// The far end of a talk-back or PTZ data connection: keeps what it receives; takes one major
		/// type if Accepts is set.
		/// </summary>
		private sealed class CaptureSink : IMediaSink
		{
			public readonly List<MediaPacket> Packets = new List<MediaPacket>();
			public MediaMajorType? Accepts;
			private IMediaSource m_src;
			public IStatHandler[] StatHandlers { get { return null; } }
			public string SinkName { get { return "/test/far/sink"; } }
			public bool CanHandle(MediaDescription desc) { return Accepts == null || desc.MajorType == Accepts; }
			public void ControlSink(MediaSnkCtrl ctrl, object data) { }
			public void SendMedia(MediaPacket mPacket) { lock (Packets) Packets.Add(mPacket); }
			public void RegisterSource(IMediaSource src) { m_src = src; }
			public void UnregisterSource(IMediaSource src) { m_src = null; }
			public IMediaSource Source { get { return m_src; } }
		}

		private static Type SdkType(string name)
		{
			return typeof(NMClientLib).Assembly.GetType("Galvoza.SDKs.NMClientSDK." + name, true);
		}

		[Fact]
		public void InitialiseIsRefusedWithoutLicence()
		{
			Assert.Throws<LicenseException>(() => NMClientLib.Initialise());
			Assert.False(NMClientLib.IsInitialised);
			Assert.Throws<InvalidOperationException>(() => NMClientLib.CreateLightweightClient());
		}

		[Fact]
		public void ShutdownOffTheUiThreadDisposesTheControlsBeforeItReturns()
		{
			Control ctl = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				ctl = new Control();
				IntPtr h = ctl.Handle;
				ready.Set();
				// Pumps until the control is disposed: under Mono, Application.ExitThread in a loop without a form
				// posts its quit to the thread that first used Windows Forms, ending that thread's next dialog.
				while (!ctl.IsDisposed)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
			});
			ui.IsBackground = true;
			ui.Start();
			Assert.True(ready.WaitOne(10000));

			// As Initialise leaves the library (its licence is refused here), with a control the application left behind.
			BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
			typeof(NMClientLib).GetField("sm_init", flags).SetValue(null, true);
			((System.Collections.ArrayList)typeof(NMClientLib).GetField("sm_medCtrls", flags).GetValue(null)).Add(ctl);
			ctl.BeginInvoke(new Action(() => Thread.Sleep(500)));	// the UI thread is busy when Shutdown is called
			NMClientLib.Shutdown();
			bool disposed = ctl.IsDisposed;
			Assert.False(NMClientLib.IsInitialised);
			Assert.True(disposed);
			Assert.True(ui.Join(10000));
		}

		[Fact]
		public void VideoClientPlaysASourceThroughItsWindow()
		{
			using (VideoClient client = new VideoClient())
			{
				client.Size = new Size(400, 200);
				client.CreateControl();
				IMediaSink sink = (IMediaSink)typeof(VideoClient)
					.GetField("m_vidWindow", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);

				List<string> events = new List<string>();
				client.PlayStarted += (s, e) => events.Add("started");
				client.PlayStopped += (s, e) => events.Add("stopped");
				client.SourceClosed += (s, e) => events.Add("closed " + e.SourceName);

				MediaDescription desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG,
					MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
				TestSource src = new TestSource("/test/camera/1", desc);
				src.AttachMediaSink(sink);

				// The window's panel got a decoder session from the codec library.
				IStatHandler[] stats = sink.StatHandlers;
				Assert.Contains(stats, h => h is DecoderStats);
				Assert.Contains(stats, h => h is RenderStats);

				src.Control(MediaSnkCtrl.STARTED);
				MediaPacket key = new MediaPacket(new SrcProfInfo(desc, 9000), TestMedia.Jpeg);
				key.Type = PacketType.PKT_KEYFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_ENDOFFRAME;
				src.Push(key);
				Assert.Equal(1, src.SinkCount);			// decoding threw nothing
				Assert.Null(client.ScreenCapture);		// the stand-in holds no picture
				src.Control(MediaSnkCtrl.PAUSED);
				src.Control(MediaSnkCtrl.SOURCE_SHUTDOWN);

				Assert.Equal(new[] { "started", "stopped", "closed /test/camera/1" }, events.ToArray());

				// The picture keeps its aspect ratio, centred in the control.
				client.KeepAspectRatio = true;
				Assert.Equal(new Rectangle(78, 0, 244, 200), client.VideoRectangle);

				src.DetachMediaSink(sink);
				Assert.Empty(sink.StatHandlers);		// the decoder session is gone
				src.Dispose();
			}
		}

		[Fact]
		public void DataSourceCarriesBytesToADataSink()
		{
			Type type = SdkType("DataSource");
			BaseMedSrc src = (BaseMedSrc)Activator.CreateInstance(type, true);
			// The PTZ sinks of the access layers take data only.
			CaptureSink ptz = new CaptureSink();
			ptz.Accepts = MediaMajorType.MMT_DATA;
			try
			{
				src.AttachMediaSink(ptz);
				type.GetMethod("SendData").Invoke(src, new object[] { new byte[] { 9, 1, 2, 3, 9 }, 1, 3 });
				Assert.Equal(new byte[] { 1, 2, 3 }, ptz.Packets.Single().MediaData);
			}
			finally
			{
				src.Dispose();
			}
		}

		[Fact]
		public void MuLawEncoderEncodesLinearSamples()
		{
			MethodInfo encode = SdkType("MuLawEncoder").GetMethod("Encode", BindingFlags.Static | BindingFlags.Public);
			byte[] ulaw = (byte[])encode.Invoke(null, new object[] { new short[] { 0, 1000, -1000, 32767, -32768 } });
			Assert.Equal(new byte[] { 0xFF, 0xCE, 0x4E, 0x80, 0x00 }, ulaw);
		}

		[Fact]
		public void AudioSinkDecodesG711ToPcm16()
		{
			MethodInfo decode = SdkType("AudioSink").GetMethod("Decode", BindingFlags.Static | BindingFlags.NonPublic);
			Func<MediaMinorType, byte[], short[]> pcm = (minor, data) =>
			{
				byte[] le = (byte[])decode.Invoke(null, new object[] { minor, data, 0, data.Length });
				return le == null ? null : Enumerable.Range(0, le.Length / 2).Select(i => BitConverter.ToInt16(le, 2 * i)).ToArray();
			};

			Assert.Equal(new short[] { 0, 988, -988, 32124, -32124 },
				pcm(MediaMinorType.MMT_AUDIO_G711_ULAW, new byte[] { 0xFF, 0xCE, 0x4E, 0x80, 0x00 }));
			Assert.Equal(new short[] { 8, -8, 32256 }, pcm(MediaMinorType.MMT_AUDIO_G711_ALAW, new byte[] { 0xD5, 0x55, 0xAA }));
			Assert.Null(pcm(MediaMinorType.MMT_VIDEO_JPEG, new byte[] { 1, 2 }));
		}

		[Fact]
		public void AudioSourceSendsTheMicrophoneAsMuLaw()
		{
			BaseMedSrc src = (BaseMedSrc)Activator.CreateInstance(SdkType("AudioSource"), true);
			CaptureSink far = new CaptureSink();
			try
			{
				src.AttachMediaSink(far);
				for (int i = 0; i < 100 && far.Packets.Count == 0; i++)
					Thread.Sleep(20);

				MediaPacket pkt;
				lock (far.Packets) pkt = far.Packets.First();
				Assert.Equal(MediaMinorType.MMT_AUDIO_G711_ULAW, pkt.ProfileInformation.Description.MinorType);
				// 20 ms of silence from the sound-in stand-in.
				Assert.Equal(Enumerable.Repeat((byte)0xFF, 160).ToArray(), pkt.MediaData);
			}
			finally
			{
				src.Dispose();
			}
		}
	}
}
