// Test helper: one HTTP or RTSP request as a loopback device fake (FakeHttpCamera, FakeRtspCamera) received it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DraviVexSuite.Tests.Fakes
{
	/// <summary>
	/// A request as received: method, target, headers and body, so tests can assert what a layer sent.
	/// </summary>
	public sealed class FakeRequest
	{
		public string Method;
		/// <summary>The target as sent in the request line (absolute URL or path).</summary>
		public string Target;
		/// <summary>Path and query, with any "scheme://host:port" removed.</summary>
		public string Path;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		public string Query { get { int n = Path.IndexOf('?'); return n < 0 ? "" : Path.Substring(n + 1); } }
		public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

		/// <summary>A header's value, or null.</summary>
		public string Header(string strName)
		{
			string strValue;
			return Headers.TryGetValue(strName, out strValue) ? strValue : null;
		}

		public override string ToString()
		{
			return Method + " " + Target;
		}

		/// <summary>
		/// Reads one request (head and Content-Length body); null at the end of the stream. Interleaved
		/// RTSP data frames ('$', channel, 16-bit length) and blank lines between requests are skipped.
		/// </summary>
		internal static FakeRequest Read(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			while (head.Length < 4 || head[head.Length - 1] != '\n' || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
			{
				int b = stream.ReadByte();
				if (b < 0)
					return null;
				if (head.Length == 0 && (b == '\r' || b == '\n'))
					continue;
				if (head.Length == 0 && b == '$')
				{
					stream.ReadByte();
					ReadFully(stream, (stream.ReadByte() << 8) | stream.ReadByte());
					continue;
				}
				head.Append((char)b);
			}
			string[] astrLines = head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			string[] astrFirst = astrLines[0].Split(' ');
			FakeRequest req = new FakeRequest();
			req.Method = astrFirst[0];
			req.Target = astrFirst.Length > 1 ? astrFirst[1] : "";
			req.Path = req.Target;
			int nScheme = req.Target.IndexOf("://");
			if (nScheme >= 0)
			{
				int nSlash = req.Target.IndexOf('/', nScheme + 3);
				req.Path = nSlash < 0 ? "/" : req.Target.Substring(nSlash);
			}
			for (int n = 1; n < astrLines.Length; n++)
			{
				int nColon = astrLines[n].IndexOf(':');
				if (nColon > 0)
					req.Headers[astrLines[n].Substring(0, nColon).Trim()] = astrLines[n].Substring(nColon + 1).Trim();
			}
			string strLength = req.Header("Content-Length");
			if (strLength != null && int.Parse(strLength) > 0)
				req.Body = ReadFully(stream, int.Parse(strLength));
			return req;
		}

		internal static byte[] ReadFully(Stream stream, int nLength)
		{
			byte[] ab = new byte[Math.Max(nLength, 0)];
			int nRead = 0;
			while (nRead < ab.Length)
			{
				int n = stream.Read(ab, nRead, ab.Length - nRead);
				if (n <= 0)
					throw new EndOfStreamException();
				nRead += n;
			}
			return ab;
		}
	}
}
