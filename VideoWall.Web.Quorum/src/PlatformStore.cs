using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace VideoWall.Web.Quorum
{
	[XmlRoot(ElementName = "SupportedPlatformStore", IsNullable = false)]
	public class PlatformStore
	{
		Dictionary<string, PlatformInfo> m_supportedDevices;
		/// <summary>
		/// Parses the XML as an array of PlatformInfo keyed by GetPlatformString(). Any failure,
		/// including a duplicate key, is logged and leaves the store with whatever entries were
		/// added before the failure, which may be none.
		/// </summary>
		public PlatformStore(string platXml)
		{
			m_supportedDevices = new Dictionary<string, PlatformInfo>();
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof (PlatformInfo[]));

				using (StringReader sr = new StringReader(platXml))
					using (XmlTextReader stReader = new XmlTextReader(sr))
					{
						// Clearing the resolver stops external entities and DTDs from being
						// fetched while parsing.
						stReader.XmlResolver = null;
						PlatformInfo[] platforms = (PlatformInfo[]) serializer.Deserialize(stReader);
						if (platforms != null)
						{
							foreach (PlatformInfo pinfo in platforms)
							{
								// Add throws on a duplicate platform string, which ends loading at
								// that entry.
								m_supportedDevices.Add(pinfo.GetPlatformString(), pinfo);
							}
						}
					}
			}
			catch (Exception ex)
			{
				Log.ERROR("PlatformStore","Error: Unknown exception {0}, empty Platform store returned.",ex.ToString());
			}
		}

		/// <summary>
		/// Write the current state (supported devices) of the platform store to an xml file.
		/// </summary>
		/// <param name="path">The path name of the file that is to be written</param>
		public void ToFile(string path)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof (PlatformInfo[]));
				// FileMode.Create truncates an existing file, so a failure during serialization
				// can leave it partial.
				using (FileStream fs = File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
					using (XmlTextWriter writer = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
					{
						// The lock covers only the copy and write here; the constructor, the
						// lookups and AddAPlatform do not take it.
						lock (m_supportedDevices)
						{
							PlatformInfo[] platforms = new PlatformInfo[m_supportedDevices.Count];
							// Array order follows dictionary enumeration, not the order of the
							// loaded XML.
							m_supportedDevices.Values.CopyTo(platforms, 0);
							serializer.Serialize(writer, platforms);
						}
					}
			}
			catch (DirectoryNotFoundException ex)
			{
				Log.ERROR("PlatformStore","Error: File not written: {0}",ex.ToString());
			}
			catch (Exception ex)
			{
				Log.ERROR("PlatformStore","Error: Unknown exception: {0}",ex.ToString());
			}
		}

		/// <summary>
		/// Query if the store is empty i.e nothing supported
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			return (m_supportedDevices.Count <= 0);
		}


		/// <summary>
		/// Get the platform names which have been supported
		/// </summary>
		/// <returns></returns>
		public string[] GetPlatforms()
		{
			string[] ret = new string[m_supportedDevices.Count];
			m_supportedDevices.Keys.CopyTo(ret, 0);
			return ret;
		}

		/// <summary>
		/// Get PlatformInfo for the specified platform. Returns null if platform specified
		/// is not supported.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public PlatformInfo GetPlatform(string name)
		{
			// Returns null instead of throwing, unlike GetParams and GetArrayOfParams.
			if (m_supportedDevices.ContainsKey(name))
				return m_supportedDevices[name];
			else
				return null;
		}

		/// <summary>
		/// Get an array of parameters for a specific platform
		/// </summary>
		/// <param name="platform">The platform name</param>
		/// <returns></returns>
		public string[] GetParams(string platform)
		{
			string[] parms = null;
			try
			{
				// A missing name surfaces as KeyNotFoundException and is rethrown as
				// PlatformStoreException; a null name goes to the general handler instead.
				parms = m_supportedDevices[platform].GetParams();
			}
			catch (KeyNotFoundException)
			{
				Log.WARN("PlatformStore", "Could not find platform: {0} : in the dictionary of supported platforms", platform);
				throw new PlatformStoreException(string.Format("Error: Could not find specified platform: {0}", platform));
			}
			catch (Exception ex)
			{
				Log.ERROR("PlatformStore", "Unknown exception while Getting the array of parameter names for {0}:{1}", platform, ex.ToString());
				// Only a generic message is rethrown; the details go to the log.
				throw new PlatformStoreException("Error: Unexpected Exception. See Event log.");
			}
			return parms;
		}

		/// <summary>
		/// Get an array of the parameter sets for a specific platform
		/// </summary>
		/// <param name="platform">The platform name</param>
		/// <returns></returns>
		public PlatformParam[] GetArrayOfParams(string platform)
		{
			PlatformParam[] parms = null;
			try
			{
				parms = m_supportedDevices[platform].GetParamArray();
			}
			catch (KeyNotFoundException)
			{
				Log.WARN("PlatformStore", "Could not find platform: {0} : in the dictionary of supported platforms", platform);
				throw new PlatformStoreException(string.Format("Error: Could not find specified platform: {0}", platform));
			}
			catch (Exception ex)
			{
				Log.ERROR("PlatformStore", "Unknown exception while Getting the array of parameters for {0}:{1}", platform, ex.ToString());
				throw new PlatformStoreException("Error: Unexpected Exception. See Event log.");
			}
			return parms;
		}

		public void AddAPlatform(PlatformInfo platform)
		{
			// Throws ArgumentException if a platform with the same string already exists.
			m_supportedDevices.Add(platform.GetPlatformString(), platform);
		}
	}
}
