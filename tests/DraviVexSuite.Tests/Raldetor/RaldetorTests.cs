using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.MediaStream;
using Galvoza.Raldetor;
using Galvoza.Shared;
using Xunit;

namespace DraviVexSuite.Tests.Raldetor
{
	/// <summary>
	/// RaldetorAccess rewrites camera targets into /mediastream RTSP targets (video multicast,
	/// data on a dedicated TCP connection) and forwards them through the router, which refuses
	/// here; the rewritten targets are then started on the mediastream layer (Galvoza.MediaStream) against fake
	/// cameras, as the router would hand them on, and the PTZ control tunnels its serial frames
	/// onto the data source.
	/// </summary>
	public class RaldetorTests
	{
		private static string Rewrite(RaldetorAccess acc, string target)
		{
			return (string)typeof(RaldetorAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(acc, new object[] { target });
		}

		/// <summary>Starts a forwarded target on the mediastream layer; returns the source the router would hand out.</summary>
		private static IMediaSource StartOnMediaStream(StreamAccess ms, string forwarded)
		{
			string local = forwarded.Substring("/mediastream".Length);
			AccCmd start = new AccCmd("start", local);
			start.AddParam("srcType", "raldetorsrc");
			AccResp resp = ms.SendCommand(start);
			Assert.True(resp.Success, resp.Message);
			return ms.GetMediaSource(local);
		}

		[Fact]
		public void VideoStartForwardsAMulticastTargetForTheNextStreamNumber()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				RaldetorAccess acc = new RaldetorAccess();
				string target = "/" + cam.Address + "/video/source/mjpeg/0";
				AccResp resp = acc.SendCommand(new AccCmd("start", target));
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);
				string forwarded = Rewrite(acc, target);
				Assert.Equal("/mediastream/RTSP/multicast/" + cam.Address + "/video/source/1", forwarded);

				using (StreamAccess ms = new StreamAccess())
				{
					IMediaSource src = StartOnMediaStream(ms, forwarded);
					Assert.Equal("/1", cam.WaitForRequest("DESCRIBE").Path);
					Assert.Equal(MediaMajorType.MMT_VIDEO, src.Description.MajorType);
				}
			}
		}

		/// <summary>
		/// An RTSP camera describing one data stream whose SETUP points the client at a dedicated
		/// TCP connection on nDataPort (FakeRtspCamera only offers interleaved or UDP transport).
		/// </summary>
		private static FakeTcpDevice DataCamera(int nDataPort)
		{
			return new FakeTcpDevice(ab =>
			{
				string strText = Encoding.ASCII.GetString(ab);
				int nEnd = strText.IndexOf("\r\n\r\n");
				if (nEnd < 0)
					return (0, null);
				string strMethod = strText.Substring(0, strText.IndexOf(' '));
				StringBuilder reply = new StringBuilder("RTSP/1.0 200 OK\r\n");
				string strBody = "";
				foreach (string strLine in strText.Substring(0, nEnd).Split(new[] { "\r\n" }, StringSplitOptions.None))
				{
					if (strLine.StartsWith("CSeq:"))
						reply.Append(strLine + "\r\n");
					else if (strLine.StartsWith("Transport:") && strMethod == "SETUP")
						reply.Append(strLine + ";server_port=" + nDataPort + "\r\n");
				}
				if (strMethod == "OPTIONS")
					reply.Append("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n");
				else if (strMethod == "DESCRIBE")
					strBody = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Data\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\nm=data 0 RTP/AVP 96\r\na=rtpmap:96 data/90000\r\n";
				else
					reply.Append("Session: 12345678;timeout=60\r\n");
				if (strBody.Length > 0)
					reply.Append("Content-Type: application/sdp\r\nContent-Length: " + strBody.Length + "\r\n");
				return (nEnd + 4, Encoding.ASCII.GetBytes(reply.Append("\r\n").Append(strBody).ToString()));
			});
		}

		[Fact]
		public void PtzFramesGoOntoTheDedicatedTcpDataSource()
		{
			using (FakeTcpDevice data = new FakeTcpDevice(ab => (ab.Length, null)))
			using (FakeTcpDevice cam = DataCamera(data.Port))
			using (StreamAccess ms = new StreamAccess())
			{
				RaldetorAccess acc = new RaldetorAccess();
				string target = "/" + cam.Address + "/data/source/data";
				Assert.Contains("LicenseException", acc.SendCommand(new AccCmd("start", target)).Message);
				string forwarded = Rewrite(acc, target);
				Assert.Equal("/mediastream/RTSP/DEDICATED_TCP/" + cam.Address + "/data/source/data", forwarded);

				IMediaSource channel = StartOnMediaStream(ms, forwarded);
				Assert.True(ms.SendCommand(new AccCmd("startstream", forwarded.Substring("/mediastream".Length))).Success);

				RaldetorPtzSrcCtrl ptz = new RaldetorPtzSrcCtrl(new NetNode(cam.Address), "", "", "0");
				IMediaSourceControl ctrl = ptz;
				Assert.Equal(true, ctrl.Control(PtzCommands.SetProtocol, PARAMS.PTZ_PELCO_D));
				Assert.Equal(true, ctrl.Control(PtzCommands.SetAddress, 3));
				// the data channel is opened through the router, which refuses; hand the layer the
				// source it would have looked up
				Assert.Throws<LicenseException>(() => ctrl.Control(PtzCommands.EnablePTZ, true));
				typeof(RaldetorPtzSrcCtrl).GetField("m_mChan", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ptz, channel);

				// the session's keep-alive frames (FF 40 00 00 3F) may come first
				int nBefore = data.Received.Length;
				Assert.True(ptz.SetDirection(-50, 0, 0));
				Assert.True(data.WaitReceived(nBefore + 12));
				byte[] ab = data.Received;
				int n = nBefore;
				while (ab[n + 1] == 0x40)
					n += 5;
				Assert.Equal(new byte[] { 0xFF, 0x41, 0x00, 7 }, new[] { ab[n], ab[n + 1], ab[n + 2], ab[n + 3] });
				Assert.Equal(0xFF, ab[n + 4]);		// the protocol's sync byte
				Assert.Equal(3, ab[n + 5]);			// camera address
				Assert.Equal(0x04, ab[n + 7] & 0x04);	// pan left
				byte xor = 0;
				for (int i = n; i < n + 11; i++)
					xor ^= ab[i];
				Assert.Equal(xor, ab[n + 11]);
			}
		}
	}
}
