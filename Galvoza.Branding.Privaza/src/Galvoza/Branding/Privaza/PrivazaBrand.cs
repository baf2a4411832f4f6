/*
 * Fills the Brand base class's three lookup hooks, each passing the requested name to the Branding
 * class's resource manager.
 */
using System;
using Galvoza.Branding.Privaza;

namespace Galvoza.Branding.Privaza
{
	public class PrivazaBrand : Brand
	{
		#region Object Accessors
		protected override Object GetBrandObject(String name)
		{
		    return Galvoza.Branding.Privaza.Branding.ResourceManager.GetObject(name);
		}
		#endregion

		#region String Accessors
		protected override String GetBrandString(String name)
		{
		    // ResourceManager returns null for an unknown name rather than throwing.
		    return Galvoza.Branding.Privaza.Branding.ResourceManager.GetString(name);
		}
		#endregion

		#region Stream Accessors
		protected override System.IO.Stream GetBrandStream(String name)
		{
		    // GetStream returns an unmanaged memory stream over the embedded resource, or null
		    // when the name is absent.
		    return Galvoza.Branding.Privaza.Branding.ResourceManager.GetStream(name);
		}
		#endregion
	}
}
