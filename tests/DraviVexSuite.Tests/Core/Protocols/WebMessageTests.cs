using System;
using System.IO;
using System.Linq;
using System.Text;
using Galvoza.Core.Messaging;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// WebMessage as MessageTransport drives it: FindMessageHeader, ReadHeader, then Serialise.
	/// The names on both sides come from the embedded Method/Field/Status maps.
	/// </summary>
	public class WebMessageTests
	{
		private static WebMessage Parse(byte[] abData, out uint nHeader, out uint nContent)
		{
			WebMessage msg = new WebMessage();
			bool fRealign;
			Assert.True(msg.FindMessageHeader(abData, 0, (uint)abData.Length, null, out fRealign));
			nHeader = 0;
			nContent = 0;
			byte[] abBoundary = null;
			msg.ReadHeader(abData, 0, (uint)abData.Length, ref nHeader, ref nContent, ref abBoundary);
			return msg;
		}

		[Fact]
		public void RtspRequestParsedAndAnsweredWithContent()
		{
			byte[] abReq = Encoding.ASCII.GetBytes(
				"DESCRIBE rtsp://127.0.0.1:8554/cam1?target=/dev/1 RTSP/1.0\r\n" +
				"CSeq: 7\r\nAccept: application/sdp\r\nUser-Agent: test\r\n\r\n");
			uint nHeader, nContent;
			WebMessage req = Parse(abReq, out nHeader, out nContent);

			Assert.False(req.IsResponse);
			Assert.Equal(MethodType.MT_DESCRIBE, req.Method);
			Assert.Equal(7u, req.CSequence);
			Assert.Equal("127.0.0.1:8554", req.UrlHost);
			Assert.Equal("/cam1", req.UrlPathNoQuery);
			Assert.Equal("/dev/1", req.Query["target"]);
			Assert.Equal(0x00010000u, req.ProtocolVersion);
			Assert.Equal("application/sdp", req[WebMessage.WebHeaderType.WHT_ACCEPT]);
			Assert.Equal((uint)abReq.Length, nHeader);
			Assert.Equal(0u, nContent);

			WebMessage rsp = new WebMessage(req, 200u, "TestServer");
			rsp.AddHeaderField(WebMessage.WebHeaderType.WHT_CONTENT_TYPE, "application/sdp");
			byte[] abBody = Encoding.ASCII.GetBytes("v=0\r\n");
			rsp.Content.Write(abBody, 0, abBody.Length);
			byte[] abRsp = rsp.Serialise(true);
			string strRsp = Encoding.ASCII.GetString(abRsp);

			Assert.StartsWith("RTSP/1.0 200 OK\r\nCSeq: 7\r\nServer: TestServer\r\n", strRsp);
			Assert.Contains("\r\nContent-Type: application/sdp\r\n", strRsp);
			Assert.Contains("\r\nContent-Length: 5\r\n", strRsp);

			WebMessage back = Parse(abRsp, out nHeader, out nContent);
			Assert.True(back.IsResponse);
			Assert.Equal(200u, back.StatusCode);
			Assert.Equal(7u, back.CSequence);
			Assert.Equal("application/sdp", back.ContentType);
			Assert.Equal(5u, nContent);
			Assert.Equal("v=0\r\n", Encoding.ASCII.GetString(abRsp, (int)nHeader, (int)nContent));

			// Binary content goes out byte for byte.
			WebMessage bin = new WebMessage(req, 200u, "TestServer");
			bin.IsContentText = false;
			byte[] abBin = { 0x00, 0xFF, 0x80, 0x0A };
			bin.Content.Write(abBin, 0, abBin.Length);
			abRsp = bin.Serialise(true);
			Parse(abRsp, out nHeader, out nContent);
			Assert.Equal(abBin, abRsp.Skip((int)nHeader));
		}

		[Fact]
		public void HttpRequestWrittenAndParsedBack()
		{
			// As HttpClientSession builds it: GET with options (AcceptMedia | KeepAlive) = HTTP/1.1.
			WebMessage req = new WebMessage((uint)WebMsgServiceType.WSERV_GET, 0, "cam:80", "/snap.jpg",
				WebMsgUrlType.HTTP.ToString(), (uint)WebMsgOptions.WMO_AcceptMedia | (uint)WebOptions.WO_KeepAlive);
			req.AddHeaderField((uint)WebHeaderIndex.HI_Host, "cam:80");
			req.AddHeaderField((uint)WebHeaderIndex.HI_Authorization, "Basic dTpw");
			string strReq = Encoding.ASCII.GetString(req.Serialise(false));

			Assert.StartsWith("GET http://cam:80/snap.jpg HTTP/1.1\r\n", strReq);
			Assert.Contains("\r\nHost: cam:80\r\n", strReq);
			Assert.Contains("\r\nAuthorization: Basic dTpw\r\n", strReq);
			Assert.EndsWith("\r\n\r\n", strReq);
			Assert.DoesNotContain("CSeq", strReq);

			uint nHeader, nContent;
			WebMessage back = Parse(Encoding.ASCII.GetBytes(strReq), out nHeader, out nContent);
			Assert.Equal(MethodType.MT_GET, back.Method);
			Assert.Equal("/snap.jpg", back.UrlPath);
			Assert.Equal("Basic dTpw", back[(uint)WebHeaderIndex.HI_Authorization]);
		}

		[Fact]
		public void HttpResponseWithUnknownHeaderAndBody()
		{
			byte[] abRsp = Encoding.ASCII.GetBytes(
				"HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"abc\"\r\n" +
				"X-Vendor: 1\r\nContent-Length: 2\r\n\r\nno");
			uint nHeader, nContent;
			WebMessage rsp = Parse(abRsp, out nHeader, out nContent);

			Assert.True(rsp.IsResponse);
			Assert.Equal((uint)WebStatusCodes.WSC_Unauthorized, rsp.StatusCode);
			Assert.Equal(0x00010001u, rsp.ProtocolVersion);
			Assert.Equal(2u, nContent);
			Assert.Equal((uint)abRsp.Length - 2, nHeader);
			string strAuth = (string)rsp[(uint)WebHeaderIndex.HI_WWWAuthenticate];
			Assert.Equal("cam", WebMessage.ExtractParamValue(strAuth, "realm", true));
			Assert.Equal("abc", WebMessage.ExtractParamValue(strAuth, "nonce", true));
			// The server's opaque value is sent back with the digest answer.
			string strAnswer = WebMessage.GenerateAuthorisation("DESCRIBE", strAuth + ", opaque=\"xyz\"", "rtsp://cam/1", "u", "p");
			Assert.StartsWith("Digest username=\"u\", realm=\"cam\", nonce=\"abc\"", strAnswer);
			Assert.EndsWith(", opaque=\"xyz\"", strAnswer);
			// Unknown names are kept only in the header list.
			Assert.Contains(rsp.HeaderList, h => h.Name == "X-Vendor" && h.Value == "1");
			Assert.Equal(3, rsp.HeaderList.Count);
		}
	}
}
