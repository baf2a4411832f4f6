namespace JaldeMex.Activate
{
	/// <summary>
	/// Provides operation for licensed objects
	/// The object implements this is speak intelligently with
	/// the RapidActivate implementation, at run-time, to query
	/// the class being licensed at run-time for optional custom implementations.
	/// </summary>
	public interface IRapidLicensedObject
	{
		string LicensePath
		{
			get;
		}

		string ProductName
		{
			get;
		}
	}
}
