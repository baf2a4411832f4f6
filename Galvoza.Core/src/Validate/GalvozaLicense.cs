using System;
using System.Xml;
using System.ComponentModel;

namespace Galvoza.Core.Validate
{
	/// <summary>
	/// GalvozaLicense provides a minimal implementation of a class derived
	/// from the System.Compoment.License class. it uses an API that returns
	/// values from the license when they are required.
	/// </summary>
	internal class GalvozaLicense:License, INetMediaLicense, IDisposable
	{
		#region private members
		private string m_lic;
		private int m_version;
		#endregion

		#region public members
		public GalvozaLicense (string lic, int ver)
		{
			//Save the license key and version
			m_lic = lic;
			m_version = ver;
		}//END GalvozaLicense

		public override string LicenseKey
		{
			get
			{
				return m_lic;
			}
		}//END LicenseKey

		public int Version
		{
			get
			{
				return m_version;
			}
		}//END Version

		public string this [string tag]
		{
			get
			{
				//parse the xml document to locate this information
				XmlDocument doc = new XmlDocument ();
				// A null resolver stops the document from fetching external entities or DTDs while
				// loading.
				doc.XmlResolver = null;
				doc.PreserveWhitespace = true;
				// The licence XML is parsed again on every lookup; malformed XML throws here.
				doc.LoadXml (m_lic);

				XmlNodeList nodes = doc.GetElementsByTagName(tag);
				
				if(nodes.Count > 0)
				{
					// Only the first element with the tag is used. A missing tag yields an empty
					// string, not null.
					XmlElement xmlElement = (XmlElement)nodes[0];
					return xmlElement.InnerText;
				}//END if
				
				return "";
			}//END get
		}//END this

		override public void Dispose ()
		{
			//Nothing to be done here
		}//END Dispose
		#endregion
	}//END class
}//END namespace
