namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Called with each discovery response for a service type.
	/// </summary>
	public delegate void RCDiscoveryHandler(RCDiscoveryInfo info);
}
