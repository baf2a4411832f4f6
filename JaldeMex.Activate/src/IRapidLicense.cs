using System;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Provides operations to query the license object and it's properties.
	/// </summary>
	public interface IRapidLicense : IDisposable
	{
		/// <summary>The comma delimited developer specified customer that this
		/// license was created for.  Leave internal whitespace
		/// characters doing a find and replace on "w/"", i.e.
		/// there should be no whitespace internally to the comma delimited
		/// key/value pairs. If commas or quotes need to be embedding
		/// in the strings encode them as html as below (only commas
		/// and quotes will be encoded into html).
		///
		/// NOTE:  You can create your own key/value pairs by including
		/// additional comma delimted ',' sub-strings in the string, or you
		/// can edit the license programmtically via accessing the methods
		/// on the IRALicenseWriter as decribed in the developer Help.
		///
		/// "Some license info, "&comma;", some more text, 
		/// "&quot;" embedded quotes."
		///
		/// License comment cannot be null, gets set to ""
		/// if they don't really want a comment.
		///</summary>
		string CustomerID
		{
			get;
		}

		/// <summary>
		///  A unique license identifier, assigned sequentially by default.
		///</summary>
		string LicenseID
		{
			get;
		}

		/// <summary>
		///  A hash of the machine with the identification hardware for the machine.
		///</summary>
		string MachineHash
		{
			get;
		}
    
		/// <summary> Creation date/time in UTC. </summary>
		DateTime CreationUTC
		{
			get;
		}
		
		/// <summary> Expiration date/time in UTC in System.DateTime format.
		/// If the license is for perpetual operation, this is its
		/// creation date plus 999 years.
		/// </summary>
		DateTime ExpiryUTC
		{
			get;
		}

		/// <summary>
		/// This license only unlocks use of the RapidActivate Designer Tools
		/// and not the actual Product(s) in this license
		/// </summary>
		///<param>
		/// Indicates if this license is being used for Design Time only.
		///</param>
		bool DesignTime
		{
			get;
		}

		/// <summary> Lock to machine on which the license is issued. </summary>
		bool MachineLocked
		{
			get;
		}

		/// <summary> Lock to assembly on which the license is issued. </summary>
		bool AssemblyLocked
		{
			get;
		}

		/// <summary> Lock to strong name assemblies if true</summary>
		bool StrongNameLocked
		{
			get;
		}

		/// <summary> Lock to certificate assemblies if true</summary>
		bool CertificateLocked
		{
			get;
		}

		/// <summary> Indicates if the license can be used on a VM or not </summary>
		bool VMAllowed
		{
			get;
		}
		
		/// <summary>
		/// Get the product(s) represented by this license.  All the passed in
		/// product names are specified at compile time and cannot be changed after the
		/// the license is generated.  Although you can create new products and
		/// modify the license definition at runtime, and the users
		/// will not know that they have extra licensed features that
		/// you didn't sell to them.
		/// </summary>
		RAProduct[] GetProducts();

		/// <summary>
		/// Get a parameter defined when the license was generated
		/// </summary>
		string GetParam(string name);
	}
}
