using System;
using System.Text;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// SDP as the RTSP client reads a DESCRIBE answer and the server writes one; the attribute
	/// tokens come from the embedded SampleDescription map.
	/// </summary>
	public class SessionDescriptionTests
	{
		private const string Sdp =
			"v=0\r\n" +
			"o=GalvozaStreamingServer 1234 5 IN IP4 cam-host\r\n" +
			"s=/cam1\r\n" +
			"c=IN IP4 0.0.0.0\r\n" +
			"t=0 0\r\n" +
			"a=control:*\r\n" +
			"a=range:npt=0.00000-10.50000\r\n" +
			"a=x-sourcecaps:7\r\n" +
			"m=video 0 RTP/AVP 96\r\n" +
			"a=rtpmap:96 H264/90000\r\n" +
			"a=fmtp:96 packetization-mode=1\r\n" +
			"a=control:trackID=1\r\n" +
			"a=framerate:25\r\n" +
			"a=recvonly\r\n" +
			"m=audio 0 RTP/AVP 0\r\n" +
			"a=control:trackID=2\r\n";

		private static SessionDescription Decode(string strSdp)
		{
			SessionDescription sd = new SessionDescription();
			TextMsgBuffer buf = new TextMsgBuffer(Encoding.ASCII.GetBytes(strSdp));
			sd.Decode(buf);
			buf.Dispose();
			return sd;
		}

		private static string Encode(SessionDescription sd)
		{
			TextMsgBuffer buf = new TextMsgBuffer();
			sd.Encode(buf);
			string strOut = Encoding.ASCII.GetString(buf.Buffer);
			buf.Dispose();
			return strOut;
		}

		[Fact]
		public void DescribeAnswerDecodedAndEncodedAgain()
		{
			SessionDescription sd = Decode(Sdp);

			Assert.Equal("/cam1", sd.SessionName);
			Assert.Equal("*", sd.RtspControl);
			Assert.Equal("7", sd.SourceCapabilities);
			Assert.Equal(RangeType.RT_NPT, sd.SessionRange.RangeUnits);
			Assert.Equal("10.50000", sd.SessionRange.RangeEnd);
			Assert.Equal(2, sd.MediaDescriptions.Count);

			MediaDesc video = (MediaDesc)sd.MediaDescriptions[0];
			Assert.Equal(SessionAttributeType.SAT_MEDIA_VIDEO, video.MediaType);
			Assert.Equal(SessionAttributeType.SAT_PROTOCOL_RTPAVP, video.MediaProtocol);
			Assert.Equal("trackID=1", video.MediaControlString);
			Format fmt = (Format)video.MediaFormats[0];
			Assert.Equal(96u, fmt.FormatID);
			Assert.Equal("H264", fmt.RTPMapping.EncodingName);
			Assert.Equal("packetization-mode=1", fmt.FormatParamaters);
			Assert.Equal(SessionAttributeType.SAT_MEDIA_AUDIO, ((MediaDesc)sd.MediaDescriptions[1]).MediaType);

			string strOut = Encode(sd);
			Assert.StartsWith("v=0\r\n", strOut);
			foreach (string strLine in new string[] {
				"s=/cam1", "a=control:*", "a=x-sourcecaps:7", "a=range:npt=0.00000-10.50000",
				"m=video 0 RTP/AVP 96", "a=rtpmap:96 H264/90000", "a=fmtp:96 packetization-mode=1",
				"a=control:trackID=1", "a=framerate:25", "a=recvonly", "m=audio 0 RTP/AVP 0", "a=control:trackID=2" })
			{
				Assert.Contains("\r\n" + strLine + "\r\n", strOut);
			}

			// What was written reads back the same.
			SessionDescription again = Decode(strOut);
			Assert.Equal(2, again.MediaDescriptions.Count);
			Assert.Equal("trackID=2", ((MediaDesc)again.MediaDescriptions[1]).MediaControlString);
		}

		[Fact]
		public void PhoneNumberWrittenBack()
		{
			SessionDescription sd = Decode("v=0\r\no=- 1 1 IN IP4 h\r\ns=x\r\np=+44 1234 567890\r\nt=0 0\r\n");
			Assert.Equal("+44 1234 567890", sd.PhoneList[0]);

			Assert.Contains("\r\np=+44 1234 567890\r\n", Encode(sd));
		}

		[Fact]
		public void MediaPortWithCountDecoded()
		{
			SessionDescription sd = Decode("v=0\r\no=- 1 1 IN IP4 h\r\ns=x\r\nt=0 0\r\nm=video 5000/2 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n");
			MediaDesc md = (MediaDesc)sd.MediaDescriptions[0];
			Assert.Equal((ushort)5000, md.BasePort);
			Assert.Equal((ushort)2, md.PortNumber);

			Assert.Contains("\r\nm=video 5000/2 RTP/AVP", Encode(sd));
		}

		[Fact]
		public void UtcClockRangeAndTcpProfile()
		{
			SessionDescription sd = Decode(
				"v=0\r\no=- 1 1 IN IP4 h\r\ns=x\r\na=range:clock=20240102T030405.250Z-20240102T030415.250Z\r\n" +
				"m=application 0 RTP/AVP/TCP 96\r\na=control:trackID=1\r\n");

			Assert.Equal(RangeType.RT_UTC, sd.SessionRange.RangeUnits);
			TimeSpan tsLength = RtspUtils.UTCDateFromDateString(sd.SessionRange.RangeEnd) -
				RtspUtils.UTCDateFromDateString(sd.SessionRange.RangeStart);
			Assert.Equal(TimeSpan.FromSeconds(10), tsLength);

			// "application" is read as data, with one format named APPLICATION.
			MediaDesc md = (MediaDesc)sd.MediaDescriptions[0];
			Assert.Equal(SessionAttributeType.SAT_MEDIA_DATA, md.MediaType);
			Assert.Equal(SessionAttributeType.SAT_PROTOCOL_RTPTCP, md.MediaProtocol);

			string strOut = Encode(sd);
			Assert.Contains("\r\na=range:clock=20240102T030405.250Z-20240102T030415.250Z\r\n", strOut);
			Assert.Contains("\r\nm=data 0 RTP/AVP/TCP 96\r\n", strOut);
		}
	}
}
