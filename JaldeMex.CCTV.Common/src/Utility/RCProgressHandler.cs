namespace JaldeMex.CCTV.Utility
{
	/// <summary>
	/// Handles a progress event.
	/// </summary>
	public delegate void RCProgressHandler(object sender, RCProgressEventArgs e);
}
