using System;
using System.Collections.Generic;

namespace Galvoza.WebServer
{
	/// <summary>
	/// One parsed HTTP request. Serializable so it can be handed to the ASP.NET host's
	/// AppDomain; its connection travels as a remoting proxy.
	/// </summary>
	[Serializable]
	public class HttpRequest
	{
		#region PRIVATE MEMBERS
		private HttpConnection m_conn;
		private string m_method;
		private string m_rawUrl;
		private string m_uriPath;
		private string m_queryString;
		private string m_version;
		private Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, string> m_query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private byte[] m_body;
		#endregion PRIVATE MEMBERS

		#region CONSTRUCTORS
		/// <summary>
		/// Parses the request line and header lines of <paramref name="head"/> (CRLF separated,
		/// up to the blank line), e.g. "GET /jpeg/media.cgi?target=/cam/1 HTTP/1.1".
		/// </summary>
		public HttpRequest(HttpConnection conn, string head)
		{
			m_conn = conn;
			string[] lines = head.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			string[] parts = lines[0].Split(' ');
			m_method = parts[0];
			m_rawUrl = parts.Length > 1 ? parts[1] : "/";
			m_version = parts.Length > 2 ? parts[2] : "HTTP/1.0";

			int q = m_rawUrl.IndexOf('?');
			m_uriPath = Uri.UnescapeDataString(q < 0 ? m_rawUrl : m_rawUrl.Substring(0, q));
			m_queryString = q < 0 ? string.Empty : m_rawUrl.Substring(q + 1);
			foreach(string pair in m_queryString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = System.Web.HttpUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				m_query[name] = eq < 0 ? string.Empty : System.Web.HttpUtility.UrlDecode(pair.Substring(eq + 1));
			}

			for(int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if(colon > 0)
					m_headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}
		}
		#endregion CONSTRUCTORS

		#region PUBLIC PROPERTIES
		public HttpConnection Connection
		{
			get { return m_conn; }
		}

		public string Method
		{
			get { return m_method; }
		}

		public string RawUrl
		{
			get { return m_rawUrl; }
		}

		/// <summary>
		/// The unescaped path, without the query string.
		/// </summary>
		public string UriPath
		{
			get { return m_uriPath; }
		}

		public string QueryString
		{
			get { return m_queryString; }
		}

		public string Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// Query parameters, decoded; names match case-insensitively.
		/// </summary>
		public Dictionary<string, string> Query
		{
			get { return m_query; }
		}

		public Dictionary<string, string> Headers
		{
			get { return m_headers; }
		}

		public byte[] Body
		{
			get { return m_body; }
			set { m_body = value; }
		}
		#endregion PUBLIC PROPERTIES

		#region PUBLIC METHODS
		public bool HasQuery(string name)
		{
			return m_query.ContainsKey(name);
		}
		#endregion PUBLIC METHODS
	}
}
