using System.Security.Cryptography;

namespace JaldeMex.Activate
{
	/// <summary>
	/// This specifies how multiple instances of an activate product
	/// will be handled when the license is consumed.  This settting
	/// tells RapidActivate how to manage multiple uses of the same product license.
	/// </summary>
	public enum RAInstanceType
	{
		/// <summary>
		/// The license can be shared on a single machine by multiple consumers.
		/// </summary>
		Multiple = 1, 
		/// <summary>
		/// Multiple instances of the same product(name) can be loaded in a process
		/// with the same license.  But, the license can only be used by one process
		/// at a time on an individual machine.  (The license can be used by multiple
		/// instances in the same machine, but not concurrently in multiple processes.)
		/// </summary>
		SinglePerLicense, 
		/// <summary>
		/// The license can be used by only one process at a time on a individual machine.
		/// </summary>
		SinglePerMachine
	}

	/// <summary>
	/// Provides operations for generation new licenses and signing them.
	/// </summary>
	public interface IRapidWriter : IRapidLicense
	{
		//RAD-41 RAD-31
		/// <summary>
		/// Generate a signed activate license using a pub/priv key in (full CAPI blob) and a password.
		///</summary>
		/// <param name="pubPrivKey">Public and private key combination.</param>
		/// <param name="password">Password to decrypt the file with.</param>
		/// <returns>The signed and encrypted license file contents.</returns>
		string GetSignedLicense(RSA pubPrivKey, string password);

		/// <summary>
		/// Add a new product to the license.
		/// </summary>
		/// <param name="name">Product name.</param>
		/// <param name="instanceModel"><see cref="RAInstanceType"/> value for the product.</param>
		void AddProduct(string name, RAInstanceType instanceModel);

		/// <summary>
		/// Add a user defined non-existing or overwrite an existing value.
		/// </summary>
		/// <param name="name">The key name or lookup value for this value.</param>
		/// <param name="value">The data to store for the key/value entry.</param>
		void SetParam(string name, string value);
	}
}
