namespace Galvoza.SDKs.LicenseSDK
{
	/// <summary>
	/// Handles progress notifications sent while the system information is gathered.
	/// </summary>
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
