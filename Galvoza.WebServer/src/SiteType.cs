/*
 * Declares the connection-closed callback signature and the kinds of site.
 */
using Galvoza.Core;

namespace Galvoza.WebServer
{
	public delegate void ConnectionClosedEvent(object sender, string connID);

	public enum SiteType
	{
		NONE = 0,
		ASPNET = 1,
		HTML = 2,
		MEDIA = 3
	}
}
