using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Runs one <see cref="HttpRequest"/> through the ASP.NET runtime of the host's AppDomain
	/// and writes the response back through the request's <see cref="HttpConnection"/>.
	/// </summary>
	internal class AspNetWorkerRequest : HttpWorkerRequest
	{
		#region PRIVATE MEMBERS
		private HttpRequest m_request;
		private HttpConnection m_conn;
		private StringBuilder m_headers = new StringBuilder();
		private bool m_headersSent;
		#endregion PRIVATE MEMBERS

		public AspNetWorkerRequest()
		{
		}

		public void Process(HttpRequest req)
		{
			m_request = req;
			m_conn = req.Connection;
			HttpRuntime.ProcessRequest(this);
		}

		#region REQUEST DATA
		public override string GetUriPath()
		{
			return m_request.UriPath;
		}

		public override string GetQueryString()
		{
			return m_request.QueryString;
		}

		public override string GetRawUrl()
		{
			return m_request.RawUrl;
		}

		public override string GetHttpVerbName()
		{
			return m_request.Method;
		}

		public override string GetHttpVersion()
		{
			return m_request.Version;
		}

		public override string GetRemoteAddress()
		{
			return m_conn.RemoteEndPoint.Address.ToString();
		}

		public override int GetRemotePort()
		{
			return m_conn.RemoteEndPoint.Port;
		}

		public override string GetLocalAddress()
		{
			return m_conn.LocalEndPoint.Address.ToString();
		}

		public override int GetLocalPort()
		{
			return m_conn.LocalEndPoint.Port;
		}

		public override string GetAppPath()
		{
			return HttpRuntime.AppDomainAppVirtualPath;
		}

		public override string GetAppPathTranslated()
		{
			return HttpRuntime.AppDomainAppPath;
		}

		public override string GetFilePath()
		{
			return m_request.UriPath;
		}

		public override string GetFilePathTranslated()
		{
			return MapPath(GetFilePath());
		}

		public override string MapPath(string virtualPath)
		{
			string appPath = HttpRuntime.AppDomainAppVirtualPath;
			string relPath = virtualPath.Length > appPath.Length ? virtualPath.Substring(appPath.Length) : string.Empty;
			return Path.Combine(HttpRuntime.AppDomainAppPath, relPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
		}

		public override string GetKnownRequestHeader(int index)
		{
			return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
		}

		public override string GetUnknownRequestHeader(string name)
		{
			string value;
			return m_request.Headers.TryGetValue(name, out value) ? value : null;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			List<string[]> headers = new List<string[]>();
			foreach(KeyValuePair<string, string> header in m_request.Headers)
			{
				if(GetKnownRequestHeaderIndex(header.Key) < 0)
					headers.Add(new string[] { header.Key, header.Value });
			}
			return headers.ToArray();
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return m_request.Body;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}
		#endregion REQUEST DATA

		#region RESPONSE
		public override void SendStatus(int statusCode, string statusDescription)
		{
			m_headers.AppendFormat("{0} {1} {2}\r\n", m_request.Version, statusCode, statusDescription);
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			m_headers.AppendFormat("{0}: {1}\r\n", name, value);
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			SendHeaders();
			m_conn.WriteBody(data, 0, length);
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using(FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				SendResponseFromStream(fs, offset, length);
			}
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			using(FileStream fs = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
			{
				SendResponseFromStream(fs, offset, length);
			}
		}

		public override void FlushResponse(bool finalFlush)
		{
			SendHeaders();
		}

		/// <summary>
		/// Closes the connection unless the client asked to keep it alive (HTTP/1.1 by default).
		/// </summary>
		public override void EndOfRequest()
		{
			string connection = GetKnownRequestHeader(HeaderConnection);
			bool keepAlive = connection == null
				? m_request.Version == "HTTP/1.1"
				: string.Compare(connection, "keep-alive", true) == 0;
			if(!keepAlive)
				m_conn.Close();
		}
		#endregion RESPONSE

		#region PRIVATE METHODS
		private void SendHeaders()
		{
			if(m_headersSent)
				return;
			m_headersSent = true;
			m_headers.Append("\r\n");
			m_conn.WriteCustomHeaders(m_headers.ToString());
		}

		private void SendResponseFromStream(Stream stream, long offset, long length)
		{
			SendHeaders();
			stream.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = new byte[8192];
			while(length > 0)
			{
				int n = stream.Read(buffer, 0, (int) Math.Min(buffer.Length, length));
				if(n <= 0)
					break;
				m_conn.WriteBody(buffer, 0, n);
				length -= n;
			}
		}
		#endregion PRIVATE METHODS
	}
}
