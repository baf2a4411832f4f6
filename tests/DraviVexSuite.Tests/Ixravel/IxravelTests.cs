using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using static DraviVexSuite.Tests.Fakes.FakeKtRecorder;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Ixravel;
using Xunit;

namespace DraviVexSuite.Tests.Ixravel
{
	/// <summary>
	/// Drives IxravelAccess against a fake wavelet recorder speaking KT on TCP (frame: FF FF,
	/// u16 type, u32 length, big-endian, then content); images come as replies to image requests.
	/// </summary>
	public class IxravelTests
	{
		private static readonly byte[] Image = { 0xFF, 0x4F, 0xFF, 0x51, 0x00, 0x2F, 0x00, 0x00, 0x11, 0x22, 0xFF, 0xD9 };

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/ixravel/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		/// <summary>
		/// Default replies of a J2K unit: login accepted, bandwidth acknowledged, every image request
		/// answered with an image of camera 1 stamped dtImage, camera titles.
		/// </summary>
		private static Func<int, byte[], byte[]> Unit(DateTime dtImage)
		{
			return (nType, abContent) =>
			{
				switch (nType)
				{
					case 1280: return Frame(26880, 1, 0, 0, 113);
					case 7: return Frame(25607);
					case 256:
					case 257:
						byte[] abHeader = new byte[46];
						Array.Copy(KtTime(dtImage), 0, abHeader, 6, 4);
						abHeader[29] = 1;	// camera number of a J2K unit
						return Frame(25958, Concat(abHeader, Image));
					case 1: return Frame(25601, Encoding.ASCII.GetBytes("Lobby\0\0\0Gate\0\0\0\0"));
				}
				return null;
			};
		}

		private static IxravelAccess Connect(FakeKtRecorder rec)
		{
			IxravelAccess acc = new IxravelAccess();
			Assert.True(acc.SendCommand(new AccCmd("connect", "/" + rec.Device.Address + "/control/x")).Success);
			return acc;
		}

		private static void Disconnect(IxravelAccess acc, FakeKtRecorder rec)
		{
			acc.SendCommand(new AccCmd("disconnect", "/" + rec.Device.Address + "/control/x"));
			rec.Dispose();
		}

		private static IMediaSource StartSource(IxravelAccess acc, string target, Sink sink)
		{
			Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
			IMediaSource src = acc.GetMediaSource(target);
			src.AttachMediaSink(sink);
			Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);
			return src;
		}

		[Fact]
		public void LiveSourceLogsInBothSessionsAndDeliversRequestedImages()
		{
			DateTime dtImage = new DateTime(2020, 5, 6, 7, 8, 9);
			FakeKtRecorder rec = new FakeKtRecorder(Unit(dtImage));
			IxravelAccess acc = Connect(rec);
			try
			{
				Assert.Equal(2, rec.Device.Connections);		// control and live session
				Assert.NotNull(rec.Request(1280, 1));
				Assert.Equal(50, rec.Request(7, 1)[7]);		// maximum chunk size
				Assert.Equal(new byte[] { 0 }, rec.Request(261, 1));	// full-size images

				Sink sink = new Sink();
				StartSource(acc, "/" + rec.Device.Address + "/video/source/j2k/1", sink);
				Assert.Equal(new byte[] { 0x00, 0x02 }, rec.Request(260));	// camera mask: camera 1
				Assert.Equal(new byte[] { 100, 0, 15 }, rec.Request(256));	// next image, multi-screen

				MediaPacket packet;
				Assert.True(sink.Packets.TryTake(out packet, 5000));
				Assert.Equal(Image, packet.PayLoadDataCopy);
				PacketType flags = PacketType.PKT_STARTOFFRAME | PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME;
				Assert.Equal(flags, packet.Type & flags);
				Assert.Equal(MediaMinorType.MMT_VIDEO_JPEG2000, packet.ProfileInformation.Description.MinorType);
				Assert.Equal(MediaFamilyType.MFT_IXRAVEL, packet.ProfileInformation.Description.MediaFamily);
				Assert.Equal(dtImage, packet.MediaParameters["absDateTime"]);

				// Connecting the streaming session again is refused, and it goes on streaming.
				ISessionControl live = acc.GetDeviceControl("/127.0.0.1/live");
				TargetInvocationException again = Assert.Throws<TargetInvocationException>(() => live.GetType().GetMethod("Connect").Invoke(live, null));
				Assert.IsType<InvalidOperationException>(again.InnerException);
				Assert.True((bool)live.GetType().GetProperty("IsStarted").GetValue(live));
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void RefusedLoginLeavesNoSessionForStreams()
		{
			FakeKtRecorder rec = new FakeKtRecorder((nType, ab) => nType == 1280 ? Frame(26880, 2, 0, 0, 113) : null);
			IxravelAccess acc = new IxravelAccess();
			try
			{
				Assert.False(acc.SendCommand(new AccCmd("connect", "/" + rec.Device.Address + "/control/x")).Success);
				Assert.False(acc.SendCommand(new AccCmd("start", "/" + rec.Device.Address + "/video/source/j2k/1")).Success);
			}
			finally
			{
				rec.Dispose();
			}
		}

		[Fact]
		public void PlaybackControlRepositionsAndRequestsImagesBySpeedAndDirection()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 0, 0);
			DateTime dtImage = dtBegin.AddSeconds(5);
			FakeKtRecorder rec = new FakeKtRecorder(Unit(dtImage));
			IxravelAccess acc = Connect(rec);
			try
			{
				Sink sink = new Sink();
				IMediaSource src = StartSource(acc, "/" + rec.Device.Address + "/video/source/j2k/1/" + dtBegin.Ticks + "/rec1", sink);
				IMediaSourceControl ctrl = src.SourceControl;
				ctrl.Start();
				Assert.Equal(KtTime(dtBegin), rec.Request(262, 0));		// read pointer to the begin time
				MediaPacket packet;
				Assert.True(sink.Packets.TryTake(out packet, 5000));
				Assert.Equal(Image, packet.PayLoadDataCopy);
				Assert.Equal(dtImage, packet.MediaParameters["absDateTime"]);

				ctrl.Speed = -2;
				Assert.Equal(new byte[] { 100, 1, 15 }, rec.Request(257));	// previous image, speed offset 1
				ctrl.AbsPosition = TimeSpan.FromMinutes(10);
				Assert.Equal(KtTime(dtBegin.AddMinutes(10)), rec.Request(262, 1));

				ctrl.Paused = true;		// pausing stops the image requests
				int nRequests = rec.Count(256) + rec.Count(257);
				Thread.Sleep(1000);
				Assert.Equal(nRequests, rec.Count(256) + rec.Count(257));
				ctrl.Paused = false;
				Assert.NotNull(rec.Request(257, rec.Count(257)));
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void ExportSendsEveryBlockInTheSpan()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 0, 0);
			DateTime dtEnd = dtBegin.AddMinutes(1);
			byte[] abBlockData = new byte[4096];
			Func<int, byte[], byte[]> unit = Unit(dtBegin);
			FakeKtRecorder rec = new FakeKtRecorder((nType, ab) =>
			{
				switch (nType)
				{
					case 2560:	// one volume: recorded blocks, start, end; then the unit type
						return Frame(28160, Concat(Be32(2), KtTime(dtBegin.AddHours(-1)), KtTime(dtEnd.AddHours(1)), new byte[] { 113 }));
					case 2564:
						return Frame(25600, Concat(MiniHeader(7, dtBegin, dtBegin.AddSeconds(30)), MiniHeader(8, dtBegin.AddSeconds(30), dtEnd)));
					case 2562:	// block number and volume; the reply carries the block number, flags, data
						for (int i = 0; i < abBlockData.Length; i++)
							abBlockData[i] = ab[3];
						return Frame(25957, Concat(Be32(ab[3]), new byte[] { 0 }, abBlockData));
				}
				return unit(nType, ab);
			});
			IxravelAccess acc = Connect(rec);
			try
			{
				Sink sink = new Sink();
				StartSource(acc, "/" + rec.Device.Address + "/export/source/j2k/1/" + dtBegin.Ticks + "/" + dtEnd.Ticks + "/exp1", sink);
				Assert.Equal(new byte[] { 0 }, rec.Request(2564));	// volume 0
				for (int nBlock = 7; nBlock <= 8; nBlock++)
				{
					MediaPacket packet;
					Assert.True(sink.Packets.TryTake(out packet, 5000), "block " + nBlock);
					Assert.Equal(Concat(Be32(nBlock), new byte[] { 0 }), rec.Request(2562, nBlock - 7));
					byte[] abPayload = packet.PayLoadDataCopy;
					Assert.Equal(abBlockData.Length, abPayload.Length);
					Assert.All(abPayload, b => Assert.Equal(nBlock, b));
				}
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		private static byte[] MiniHeader(int nBlock, DateTime dtStart, DateTime dtEnd)
		{
			return Concat(KtTime(dtEnd), KtTime(dtStart), KtTime(dtEnd), new byte[] { 0, 1 }, Be32(nBlock), new byte[14]);
		}

		[Fact]
		public void CameraTitleRequestGetsItsReplyThroughTheControlSession()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Unit(DateTime.Now));
			IxravelAccess acc = Connect(rec);
			try
			{
				ISessionControl ctl = acc.GetDeviceControl("/127.0.0.1/control");
				using (MsgRspHandler rsp = new MsgRspHandler())
				{
					Assert.True(ctl.SendControlMessage(new KTCameraTitleRequest(), rsp, 0));
					KTCameraTitleRequestReply titles = rsp.ResponseMessage as KTCameraTitleRequestReply;
					Assert.NotNull(titles);
					Assert.Contains("Lobby", Encoding.ASCII.GetString(titles.CameraTitles));
				}
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void PtzProxyPassesRawPtzMessagesWhilePtzNeedsTheLicensedRouter()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Unit(DateTime.Now));
			IxravelAccess acc = Connect(rec);
			try
			{
				string proxy = "/" + rec.Device.Address + "/ptzProxy/source/1";
				Assert.True(acc.SendCommand(new AccCmd("start", proxy)).Success);
				Assert.Equal(true, acc.GetMediaSource(proxy).SourceControl.Control("ptzRawData", Frame(1792, 1, 0x20, 0x05)));
				Assert.Equal(new byte[] { 1, 0x20, 0x05 }, rec.Request(1792));

				Exception ex = Record.Exception(() => acc.SendCommand(new AccCmd("start", "/" + rec.Device.Address + "/ptz/source/1/proxy/host")));
				while (ex != null && !(ex is LicenseException))
					ex = ex.InnerException;
				Assert.NotNull(ex);
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}
	}
}
