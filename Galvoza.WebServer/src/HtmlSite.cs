using System.IO;
using System.Text;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Serves static files from a physical folder; a path with no file under it is declined
	/// (404).
	/// </summary>
	public class HtmlSite : BaseSite
	{
		private string m_physPath;

		public HtmlSite(string physPath) : base(SiteType.HTML)
		{
			m_physPath = physPath;
		}

		public override bool Process(HttpRequest req)
		{
			// The part of the path below the site's virtual path, e.g. "/docs/a/b.html" -> "a/b.html".
			string relPath = req.UriPath.Length > VirtualPathNormalised.Length
				? req.UriPath.Substring(VirtualPathNormalised.Length)
				: string.Empty;
			string file = Path.Combine(m_physPath, relPath.Replace('/', Path.DirectorySeparatorChar));
			if(!File.Exists(file))
				return false;

			byte[] data = File.ReadAllBytes(file);
			StringBuilder sb = new StringBuilder();
			sb.Append("HTTP/1.0 200 OK\r\n");
			sb.Append("Content-Type: ");
			sb.Append(System.Web.MimeMapping.GetMimeMapping(file));
			sb.Append("\r\nContent-Length: ");
			sb.Append(data.Length.ToString());
			sb.Append("\r\n\r\n");

			req.Connection.WriteCustomHeaders(sb.ToString());
			req.Connection.WriteBody(data, 0, data.Length);
			return true;
		}
	}
}
