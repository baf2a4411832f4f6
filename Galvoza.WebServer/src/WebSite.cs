using System.Collections;

namespace Galvoza.WebServer
{
	/*
	** PUBLIC CLASS <WebSite>
	*/
	public class WebSite : WebApp
	{
		
		
		// PRIVATE MEMBERS
		private Hashtable _webApps = new Hashtable();
		private Hashtable _virtualFolderMap = new Hashtable();
		
		
		/*
		** CONSTRUCTORS
		*/
		// DEFAULT CTOR
		public WebSite()
		{
		}
		
		
		/*
		** PUBLIC PROPERTIES
		*/
		// GET/SET <VirtualFolderMap>
		[System.Xml.Serialization.XmlIgnore]
		internal Hashtable VirtualFolderMap
		{
			get { return _virtualFolderMap; }
		} // END PROPERTY [VirtualFolderMap]
		// GET/SET <WebApps>
		[System.Xml.Serialization.XmlIgnore]
		internal Hashtable WebApps
		{
			get { return _webApps; }
		} // END PROPERTY [WebApps]
		
		public void Stop()
		{
			WebApp webApp;
			// VIRTUAL FOLDER MAPS
			foreach(VirtualFolder folder in VirtualFolderMap.Values)
			{
				if( folder is WebApp)
				{
					webApp = ((WebApp)folder);
			
					webApp.Stop();
				}
			}
			base.Stop();
		}
	}
}
