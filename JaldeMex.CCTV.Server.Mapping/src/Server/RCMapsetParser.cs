/*
 * Handles mapsets on disk. It unpacks an uploaded zip into a folder and finds mapset folders,
 * meaning direct subfolders holding index.htm, along with their .htm pages. It also parses pages
 * as XHTML into a MapObjectTable keyed by map ID. GetPageObjects collects map-control object tags
 * and GetPageTriggers collects video trigger links. Both load each page into an XmlDocument
 * through the shared resolver and only log validation problems. The type cannot be instantiated.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using ICSharpCode.SharpZipLib.Zip;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV.MapControls;

namespace JaldeMex.CCTV.Server
{
    // Static class
	public sealed class RCMapsetParser
	{
        private const string NamespaceName = "ns";
        private const string DefNamespace = "http://www.w3.org/1999/xhtml";

		// Static ---------------------------------

        private static MapsetResolver sm_resolver = new MapsetResolver();

        public const string MapIndexPage = "index.htm";
		public const string MapPageSuffix = ".htm";
		public const string MapPagePattern = "*.htm";
        /// <summary>
        /// {0} is the namespace prefix and {1} the map control DLL file name. The query matches
        /// object elements under body whose classid starts with that name and that have a param
        /// child named ObjectID.
        /// </summary>
        public const string XPathQueryPattern = "//{0}:body//{0}:object[starts-with(@classid,'{1}')][{0}:param[@name='ObjectID']]";

        /// <summary>
        /// File name of the assembly holding RCMapApplet, used as the classid prefix that marks
        /// map-control objects.
        /// </summary>
        private static readonly string MapControlDllName = Path.GetFileName(typeof(RCMapApplet).Assembly.Location);
        private static readonly string MapAlarmTypeName = typeof(RCMapAlarm).FullName;
        private static readonly string MapCameraTypeName = typeof(RCMapCamera).FullName;

        /// <summary>
        /// Unzip a map zip file at <paramref name="mapsetFile"/> to the destination folder,
        /// which will be created automatically.
        /// </summary>
        /// <param name="mapsetFile">the file path of a zip file</param>
        /// <param name="destination">the folder where zip entries will be extracted</param>
        public static void ExtractMapset(string mapsetFile, string destination)
        {
            // The trailing separator keeps a sibling folder from passing the prefix check. With
            // destination C:\maps, an entry ..\maps2\x resolves to C:\maps2\x, which does not
            // start with C:\maps\.
            string root = Path.GetFullPath(destination);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            using (FileStream stream = File.OpenRead(mapsetFile))
            {
                ZipFile zipFile = new ZipFile(stream);
                foreach (ZipEntry entry in zipFile)
                {
                    // Directory entries are skipped; folders are created from each file's own path
                    // below.
                    if (entry.IsDirectory)
                    {
                        continue;
                    }
                    string path = Path.GetFullPath(Path.Combine(destination, entry.Name));
                    // An entry that resolves outside the destination throws and stops extraction,
                    // but files already written stay on disk.
                    if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.ERROR(true, "Zip entry '{0}' lies outside the destination folder", entry.Name);
                        throw new ArgumentException("Zip entry lies outside the destination folder");
                    }
                    string folder = Path.GetDirectoryName(path);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    using (Stream instream = zipFile.GetInputStream(entry))
                    using (FileStream outstream = File.Create(path))
                    {
                        byte[] buffer = new byte[4096];
                        int read;
                        // Copies the entry in 4096-byte blocks until Read returns 0.
                        while ((read = instream.Read(buffer, 0, 4096)) > 0)
                        {
                            outstream.Write(buffer, 0, read);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Walks depth first, so pages in subfolders are added before the pages of the current
		/// folder.
		/// </summary>
		private static void PrivFindPages(string dir, ArrayList list)
        {
            string[] dirs = Directory.GetDirectories(dir);
            int i;
			if (dirs != null)
            {
				for (i = 0; i < dirs.Length; i++)
				{
                    PrivFindPages(Path.Combine(dir, dirs[i]), list);
				}
            }
            string[] files = Directory.GetFiles(dir, MapPagePattern);
			if (files != null)
            {
            	for (int j = 0; j < files.Length; j++)
            	{
                    list.Add(Path.Combine(dir, files[j]));
            	}
            }
        }

        /// <summary>
        /// Returns the text after the last separator, for example maps\lobby gives lobby; a
        /// trailing separator gives an empty string and a name without separators is returned as
        /// is.
        /// </summary>
        public static string MapsetNameFromFolder(string folder)
        {
            int lastsep = folder.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastsep < 0)
            {
                return folder;
            }
            return folder.Substring(lastsep + 1);
        }

		/// <summary>
		/// Only direct subfolders are checked, and not recursively.
		/// </summary>
		public static string[] GetMapsetFolders(string rootFolder)
		{
			ParamCheck.DirectoryExists(rootFolder);
			ArrayList list = new ArrayList();
			string[] dirs = Directory.GetDirectories(rootFolder);
			if (dirs != null)
			{
				for (int i = 0; i < dirs.Length; i++)
				{
					string[] indexPage = Directory.GetFiles(dirs[i], MapIndexPage);
					// A subfolder counts only when the search finds exactly one index.htm.
					if (indexPage.Length == 1)
					{
						list.Add(dirs[i]);
					}
				}
			}
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Throws when the top folder lacks index.htm. Otherwise it returns every .htm page under
		/// the folder and its subfolders, index.htm included.
		/// </summary>
		public static string[] FindMapsetPages(string folderpath)
        {
            // see if it has an index.htm
        	string[] files = Directory.GetFiles(folderpath, MapIndexPage);
			if (files.Length < 1)
            {
                // no index page
                throw new ArgumentException(string.Format("Mapset has no '{0}' page", MapIndexPage));
            }
            
			// -- scan every .htm page and look for mapping objects -- //

            // first, find all the pages
			ArrayList list = new ArrayList();
			PrivFindPages(folderpath, list);

			return (string[])list.ToArray(typeof(string));
		}

		internal static void GetPageObjects(string page, string folder, MapObjectTable table)
		{
			LOG.INFO(true, "Parsing map objects for page '{0}'", page);
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.None;
			settings.ValidationEventHandler += OnValidateError;
            settings.XmlResolver = sm_resolver;
			// The XHTML DOCTYPE is allowed to load, and its external references go through
			// sm_resolver.
			settings.ProhibitDtd = false;
			settings.IgnoreWhitespace = true;
			settings.ConformanceLevel = ConformanceLevel.Auto;
			using (XmlReader reader = XmlReader.Create(page, settings))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
				nsmgr.AddNamespace(NamespaceName, DefNamespace);
				string query = string.Format(XPathQueryPattern, NamespaceName, MapControlDllName);
				XmlNodeList items = doc.SelectNodes(query, nsmgr);
				foreach (XmlNode node in items)
				{
					string objname = node.SelectNodes("@classid")[0].Value;
					// The classid is read as the DLL name, one separator character, then the type
					// name. The Substring skips the name plus that character, so a classid only
					// one character longer yields an empty type name.
					if (objname.Length <= MapControlDllName.Length)
					{
						LOG.WARN(true, "HTML object classid '{0}' has no type name. Skipping node.", objname);
						continue;
					}
					objname = objname.Substring(MapControlDllName.Length + 1);
					// Use "standard"/current Map control assembly namespace for icons in service messages
					if (objname == MapAlarmTypeName)
					{
						objname = "PelviVel.Mapping.Type.Alarm";
					}
					else if (objname == MapCameraTypeName)
					{
						objname = "PelviVel.Mapping.Type.Camera";
					}
					// XmlNodeList's indexer returns null when the list is empty, so a missing
					// attribute becomes null and the node is skipped.
					XmlNode idAttribute = node.SelectNodes("@id")[0];
					string objid = idAttribute == null ? null : idAttribute.Value;
					if (string.IsNullOrEmpty(objid))
					{
						LOG.WARN(true, "HTML object tag does not have an ID attribute. Skipping node.");
						continue;
					}
					query = string.Format("{0}:param[@name='ObjectID']/@value", NamespaceName);
					XmlNode valueAttribute = node.SelectNodes(query, nsmgr)[0];
					string objmapid = valueAttribute == null ? null : valueAttribute.Value;
					if (string.IsNullOrEmpty(objmapid))
					{
						LOG.WARN(true, "ObjectID is null or empty. Skipping node.", string.Empty);
						continue;
					}
					// Across nodes and pages sharing one table, the last object with a given
					// ObjectID wins.
					if (table.ContainsKey(objmapid))
					{
						LOG.WARN(true, "ObjectID '{0}' already used. Replacing...", objmapid);
					}
					// just the file name, no folder
					string filename = Path.GetFileName(page);
					table[objmapid] = new RCMapObject(objid, objname, objmapid, null, filename);
				}
			}
		}

		internal static void GetPageTriggers(string page, string folder, MapObjectTable table)
		{
			LOG.INFO(true, "Parsing triggers for page '{0}'", page);
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.None;
			settings.ValidationEventHandler += OnValidateError;
            settings.XmlResolver = sm_resolver;
			settings.ProhibitDtd = false;
			using (XmlReader reader = XmlReader.Create(page, settings))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				XPathNavigator nav = doc.CreateNavigator();
				XPathNodeIterator iter = nav.Select("//@href[starts-with(.,'video://targets')]");
				while (iter.MoveNext())
				{
					string value = iter.Current.Value;
					Match match = Regex.Match(value, @"video://targets(?<trigger>(/[a-zA-Z0-9_.\-]+)+)(((\?)?$)|((\?(?<query>[^;:/&=?]+=[^;:/&=?]*)(&((?<query>[^;:/&=?]+=[^;:/&=?]*)))*)?$))", RegexOptions.Compiled);
					if (!match.Success)
					{
						LOG.INFO(true, "HREF: {0} doesn't match the trigger syntax", value);
						continue;
					}
					string objid = match.Groups["trigger"].Value;
					if (table.ContainsKey(objid))
					{
						LOG.WARN(true, "TriggerID '{0}' already used. Replacing...", objid);
					}
					// just the file name, no folder
					string filename = Path.GetFileName(page);
					// Each trigger gets a fresh random GUID as its object ID and is typed as a
					// camera.
					table[objid] = new RCMapObject(Guid.NewGuid().ToString(), "PelviVel.Mapping.Type.Camera", objid, null, filename);
				}
			}
		}

		/// <summary>
		/// Validation problems are logged as warnings and never stop loading.
		/// </summary>
		private static void OnValidateError(object sender, ValidationEventArgs e)
		{
			LOG.WARN(true, "Page validation error: {0}:{1}", e.Severity, e.Message);
		}

        /// <summary>
        /// Throws so that the class is usable only through its static members.
        /// </summary>
        private RCMapsetParser()
        {
            // static methods only
            throw new InvalidOperationException("Cannot instantiate this class");
        }
	}
}
