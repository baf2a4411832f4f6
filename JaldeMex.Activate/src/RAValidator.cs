using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Licence provider of the RapidActivate licences: reads and validates licence files
	/// against the product's public key and claims products out of them for licensed objects.
	/// </summary>
	public sealed class RAValidator : LicenseProvider
	{
		/// <summary>
		/// Password the licence files are encrypted with. The vendor's password is not known,
		/// so this stays a placeholder and every licence fails at decryption.
		/// </summary>
		internal const string Password = "RAL_PASSWORD_PLACEHOLDER";

		/// <summary>
		/// An expiry closer than this counts as a trial lock.
		/// </summary>
		private static readonly TimeSpan MaxTrial = TimeSpan.FromDays(30);

		private static object sm_syncRoot = new object();
		private static RSA sm_key;
		private static Assembly sm_entry;
		private static string sm_customerID;
		private static bool sm_designTime;
		private static ArrayList sm_locations = new ArrayList();
		private static Hashtable sm_licenses = new Hashtable();
		private static List<string> sm_messages = new List<string>();

		#region Setup

		/// <summary>
		/// Sets the logger the library logs to
		/// </summary>
		public static void SetLogger(IRapidLogger logger)
		{
			LOG.Logger = logger;
		}

		/// <summary>
		/// Initialises the validator
		/// </summary>
		/// <param name="publicKey">RSA public key (XML) the licences are signed with</param>
		/// <param name="entry">entry assembly</param>
		/// <param name="customerID">customer ID the licences must be issued to</param>
		/// <param name="designTime">are we running in design time?</param>
		/// <remarks>A key that can't be imported is recorded and leaves the validator without
		/// a key, so every licence is refused; it doesn't throw.</remarks>
		public static void Initialise(string publicKey, Assembly entry, string customerID, bool designTime)
		{
			lock (sm_syncRoot)
			{
				sm_messages.Clear();
				sm_licenses.Clear();
				sm_entry = entry;
				sm_customerID = customerID;
				sm_designTime = designTime;
				sm_key = null;

				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				try
				{
					rsa.FromXmlString(publicKey);
					sm_key = rsa;
				}
				catch (Exception ex)
				{
					rsa.Clear();
					AddMessage("Invalid public key: {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// Adds a location licences are kept in
		/// </summary>
		public static void AddLocation(string path)
		{
			lock (sm_syncRoot)
			{
				string full = Path.GetFullPath(path);
				if (!sm_locations.Contains(full))
				{
					LOG.INFO("Adding license location '{0}'", full);
					sm_locations.Add(full);
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Customer ID given to Initialise
		/// </summary>
		public static string CustomerID
		{
			get { return sm_customerID; }
		}

		/// <summary>
		/// Messages recorded by the checks since Initialise
		/// </summary>
		public static IEnumerable<string> LicenseMessages
		{
			get
			{
				lock (sm_syncRoot)
				{
					return sm_messages.ToArray();
				}
			}
		}

		#endregion

		#region Checks

		/// <summary>
		/// Reads and validates a licence file
		/// </summary>
		/// <exception cref="LicenseException">the licence is not valid</exception>
		public static IRapidLicense ReadLicense(string path)
		{
			lock (sm_syncRoot)
			{
				if (sm_key == null)
				{
					string msg = AddMessage("No valid public key to check license '{0}'", path);
					throw new LicenseException(typeof(RAValidator), null, msg);
				}

				try
				{
					LicenseReader reader = new LicenseReader(sm_key, path, MaxTrial, 
						sm_entry, sm_customerID, sm_designTime);
					sm_licenses[Path.GetFullPath(path)] = reader;
					return reader;
				}
				catch (Exception ex)
				{
					string msg = AddMessage("Failed to read license '{0}': {1}", path, ex.Message);
					throw new LicenseException(typeof(RAValidator), null, msg, ex);
				}
			}
		}

		/// <summary>
		/// Checks the licence named by the object and claims its product
		/// </summary>
		/// <returns>the licence, or null when the object is not licensed</returns>
		public static IRapidLicense CheckLicense(IRapidLicensedObject item)
		{
			lock (sm_syncRoot)
			{
				try
				{
					if (item == null)
					{
						throw new ArgumentNullException("item");
					}

					LicenseReader reader = sm_licenses[Path.GetFullPath(item.LicensePath)] as LicenseReader;
					if (reader == null)
					{
						reader = (LicenseReader)ReadLicense(item.LicensePath);
					}

					reader.ClaimProductLicense(item);
					return reader;
				}
				catch (Exception ex)
				{
					AddMessage("License check failed for '{0}': {1}", 
						item == null ? null : item.ProductName, ex.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the activation request of this machine, encrypted with the public key
		/// </summary>
		/// <returns>the request, or null when it can't be built</returns>
		public static string GetPartialLicense(bool allowVM)
		{
			lock (sm_syncRoot)
			{
				try
				{
					if (sm_key == null)
					{
						throw new InvalidOperationException("No valid public key");
					}

					return new LicensePartial(allowVM, sm_customerID, null).GetPartialLicense(sm_key);
				}
				catch (Exception ex)
				{
					AddMessage("Failed to create partial license: {0}", ex.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the licence of a licensed object
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			License license = CheckLicense(instance as IRapidLicensedObject) as License;

			if (license == null && allowExceptions)
			{
				throw new LicenseException(type, instance);
			}

			return license;
		}

		#endregion

		/// <summary>
		/// Records and logs a message
		/// </summary>
		private static string AddMessage(string fmt, params object[] args)
		{
			string msg = String.Format(fmt, args);
			LOG.WARN("{0}", msg);
			lock (sm_syncRoot)
			{
				sm_messages.Add(msg);
			}
			return msg;
		}
	}
}
