namespace Galvoza.WebServer
{
	/// <summary>
	/// A folder mapped into a web site.
	/// </summary>
	public class VirtualFolder
	{
	}

	/// <summary>
	/// A folder of a web site that runs as an application and can be stopped.
	/// </summary>
	public class WebApp : VirtualFolder
	{
		public virtual void Stop()
		{
		}
	}
}
