/*
 * Abstract base for request-handling sites that stores a site type and a virtual path in two
 * forms: as given with a leading slash, and lowercased with a trailing slash. Subclasses supply
 * Process.
 */
using System.Globalization;

namespace Galvoza.WebServer
{
	public abstract class BaseSite
	{
		private SiteType m_type;
		private string m_virtPath;
		private string m_virtPathNormalised;

		public abstract bool Process(HttpRequest req);

		public BaseSite(SiteType type)
		{
			m_type = type;
		}

		public SiteType Type
		{
			get { return m_type; }
		}

		public string VirtualPath
		{
			get { return m_virtPath; }
			set
			{
				// For example, setting "Docs" stores "/Docs" and normalises it to "/docs/".
				m_virtPath = value.StartsWith("/")
					? value
					: "/" + value;
				m_virtPathNormalised = NormalisePath(m_virtPath.EndsWith("/")
					? m_virtPath
					: m_virtPath + "/");
			}
		}

		public string VirtualPathNormalised
		{
			get { return m_virtPathNormalised; }
		}

		public static SiteType GetType(string type)
		{
			// Enum.Parse matches names case-sensitively and throws on unknown names.
			return (SiteType) System.Enum.Parse(typeof(SiteType), type);
		}

		public static string NormalisePath(string path)
		{
			return CultureInfo.InvariantCulture.TextInfo.ToLower(path);
		}

		public static string TerminatePath(string path)
		{
			if(!path.EndsWith("/"))
				return path + "/";
			else
				return path;
		}
	}
}
