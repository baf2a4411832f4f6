using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMClientSDK;

using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Devices;
using JaldeMex.CCTV.Activation;

using JaldeMex.Activate;
using Galvoza.Core.Validate;

namespace JaldeMex.CCTV.UI
{
	/////////////////////////////////////////////////////////////////

	/// <summary>
	/// Utility class for initialising RapidCCTV.UIControls.
	/// </summary>
	public static class RCUILib
	{
		/// <summary>
		/// Designer category name.
		/// </summary>
		public const string Category = "RapidCCTV";

		// must host licenses
		#region Locals

		private static string sm_licensePath = null;
		private static IRapidLicense sm_license = null;
		private static bool sm_design = false;
		private static bool sm_init = false;

		#endregion

		// general for master class
		#region Locks

		/// <summary>
		/// Sync for static data
		/// </summary>
		private static SafeLock sm_lock = new SafeLock();

		/// <summary>
		/// Shared sync root.
		/// </summary>
		private static SafeLock SyncRoot
		{
			get
			{
				return sm_lock;
			}
		}
		#endregion

		// General stuff
		#region General Operations
		/// <summary>
		/// Checks the state of the licensing.
		/// </summary>
		private static bool IsLicensed
		{
			get
			{
				using (SyncRoot.Enter())
				{
					// Both a loaded licence and a non-empty path are needed to count as licensed.
					return sm_license != null && !string.IsNullOrEmpty(sm_licensePath);
				}
			}
		}

		/// <summary>
		/// Checks that the system is licensed.
		/// </summary>
		private static void CheckLicensed()
		{
			using (SyncRoot.Enter())
			{
				if (IsLicensed == false)
				{
					throw new InvalidOperationException("Library has not been licensed");
				}
			}
		}

		/// <summary>
		/// Extracts a license param.
		/// </summary>
		/// <param name="license"></param>
		/// <param name="paramName"></param>
		/// <returns></returns>
		private static RCParam GetLicenseParam(IRapidLicense license, string paramName)
		{
			// A null from the licence means the parameter is absent. Null is returned instead of
			// building an RCParam.
			string sParam = license.GetParam(paramName);

			// no param
			if (sParam == null)
			{
				return null;
			}

			// calc value
			return RCParam.FromStringPair(paramName, sParam);
		}

		#endregion

		// initialisation
		#region Init and shutdown

		/// <summary>
		/// Initialised state.
		/// </summary>
		internal static bool IsInitialised
		{
			get
			{
				using (SyncRoot.Enter())
				{
					return sm_init;
				}
			}
		}

		/// <summary>
		/// Gets the current license file path of the SDK.
		/// </summary>
		internal static string LicensePath
		{
			get
			{
				using (SyncRoot.Enter())
				{
					CheckLicensed();

					// return path
					return sm_licensePath;
				}
			}
		}

		/// <summary>
		/// Initialises the library.
		/// This MUST ONLY BE CALLED IN DESIGN TIME!
		/// </summary>
		internal static void InitDesign()
		{
			using (SyncRoot.Enter())
			{
				// do nothing
				if (IsInitialised)
				{
					return;
				}

				// design flag
				sm_design = true;

				// try to init
				string sDontCare;
				// The out text and the return value are both discarded. A failed design-time
				// licence leaves sm_init false, so the next call tries again.
				Initialise("NoID", DevLicensePath, out sDontCare);
			}
		}

		/// <summary>
		/// Gets the default path of the developer license
		/// </summary>
		public static string DevLicensePath
		{
			get
			{
				// get common folder
				string sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				// The developer licence is looked up in the all-users application data folder.
				return System.IO.Path.Combine(sPath, "RapidCCTVDevLicense.ral");
			}
		}

		/// <summary>
		/// Performs the license check on a given license file.
		/// This method merely checks the validity of the file, but does not
		/// actually apply the license to this library instance.  To do this,
		/// you must call the <see cref="Initialise(string,string,out string)"/>
		/// method.
		/// </summary>
		/// <param name="customerID">The ID string of the customer to grant the license to.</param>
		/// <param name="licensePath">The path of the license file.</param>
		/// <param name="licenseInfo">Receives license information if there is an
		/// error in the license.</param>
		/// <returns>True if the license checked out, or false when a licensing error
		/// has occurred.</returns>
		public static bool PerformLicenseCheck(string customerID, string licensePath, out string licenseInfo)
		{
			// licenseInfo is assigned before the argument checks so the out parameter has a value
			// on every return path.
			licenseInfo = String.Empty;
			ParamCheck.NotNullOrEmpty(customerID);
			ParamCheck.NotNullOrEmpty(licensePath);

			using (SyncRoot.Enter())
			{
				// do nothing
				if (IsLicensed)
				{
					LOG.INFO(true, "Already licensed");
					if (licensePath != sm_licensePath)
					{
						LOG.ERROR(true, "License path '{0}' doesn't match '{1}'", licensePath, sm_licensePath);
						throw new ArgumentException("License file doesn't match");
					}

					if (customerID != RAValidator.CustomerID)
					{
						LOG.ERROR(true, "Customer ID '{0}' doesn't match '{1}'", customerID, RAValidator.CustomerID);
						throw new ArgumentException("Customer ID doesn't match");
					}

					return true;
				}

				// register logger
				RAValidator.SetLogger(new LicenseLogger());

				// work out the assembly which spawned this
				System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
				if (asm == null)
				{
					int iFrame = 0;
					while (true)
					{
						System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(iFrame++, false);
						if (frame.GetMethod() == null)
						{
							break;
						}
						asm = frame.GetMethod().DeclaringType.Assembly;
					}
				}

				// initialise validator
				RAValidator.Initialise("LICENSE_VALIDATION_KEY_PLACEHOLDER",
					asm, customerID, sm_design);

				// load in the license path
				RAValidator.AddLocation(licensePath);

				// do checks
				try
				{
					// The licence and its path are stored only after ReadLicense succeeds. On a
					// LicenseException both stay null, so IsLicensed remains false and a later
					// call can try again.
					sm_license = RAValidator.ReadLicense(licensePath);
					sm_licensePath = licensePath;
					return true;
				}
				catch (System.ComponentModel.LicenseException ex)
				{
					// fatal error
					LOG.ERROR(true, "License problem has occurred: {0}", ex);
					// On failure the caller receives the validator's partial licence text through
					// licenseInfo, and the method returns false.
					licenseInfo = RAValidator.GetPartialLicense(true);
					return false;
				}
			}
		}

		/// <summary>
		/// Gets a License 
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static RCParam GetLicenseParam(string name)
		{
			using (SyncRoot.Enter())
			{
				CheckLicensed();

				// grab a param from either license
				return GetLicenseParam(sm_license, name);
			}
		}

		/// <summary>
		/// Initialises the library.
		/// </summary>
		/// <param name="customerID">Identifier string for the customer to grant
		/// the license to.</param>
		/// <param name="licensePath">Path of the license file.</param>
		/// <param name="licenseInfo">Receives information on the license if there
		/// has been some error.</param>
		/// <returns>Returns tru if the library has been initialised restrictively,
		/// false if there has been a failure.  Note, even in the restricted state the
		/// library will support all methods, but may throw situational exceptions.</returns>
		/// <remarks>You should only apply a license to the DLL once per process.  This
		/// is a limitation imposed by our modular license scheme, and will be trying to be
		/// addressed in subsequent releases.</remarks>
		public static bool Initialise(string customerID, string licensePath, out string licenseInfo)
		{
			licenseInfo = String.Empty;

			using (SyncRoot.Enter())
			{
				if (IsInitialised)
				{
					// An initialised library returns true at once without looking at customerID or
					// licensePath, so later calls cannot switch licences.
					return true;
				}

				if (PerformLicenseCheck(customerID, licensePath, out licenseInfo) == false)
				{
					return false;
				}

				#region Log Init

				// init logging outside design
				if (sm_design == false)
				{
					try
					{
						// Constructing and disposing a base control runs its licence check. A
						// LicenseException here returns false with sm_init unset. The finally
						// block logs the validator messages on both the success and failure paths.
						new RCBaseControl().Dispose();
					}
					catch (LicenseException)
					{
						// nothing more to add here...
						licenseInfo = RAValidator.GetPartialLicense(true);
						return false;
					}
					finally
					{
						foreach (string sInfo in RAValidator.LicenseMessages)
						{
							LOG.INFO(true, sInfo);
						}
					}
					#endregion

					// init client lib first
					RCClientLib.Initialise();

					// perform galvoza rapid init
					GalvozaLicenseProvider.RapidClientInit();

					#region SDK Init

					// init sdk
					LOG.INFO(true, "Initialising SDK");
					NMClientLib.Initialise();

					#endregion
				}

				sm_init = true;

				// success
				return true;
			}
		}

		/// <summary>
		/// Initialises the library.
		/// </summary>
		/// <param name="customerID">Identifier string for the customer to grant
		/// the license to.</param>
		/// <returns>Returns tru if the library has been initialised restrictively,
		/// false if there has been a failure.  Note, even in the restricted state the
		/// library will support all methods, but may throw situational exceptions.</returns>
		public static bool Initialise(string customerID)
		{
			using (SyncRoot.Enter())
			{
				if (IsInitialised)
				{
					return true;
				}

				try
				{
					// performs license check
					if (RCActivationLib.PerformLicenseCheck(customerID) == false)
					{
						return false;
					}

					// we can manage to work out the path of the license
					// and the license itself
					sm_licensePath = RCActivationLib.LicensePath;
					sm_license = RCActivationLib.License;

				}
				catch (LicenseException ex)
				{
					LOG.ERROR(true, "License problem has occurred: {0}", ex);
					return false;
				}
				#region Design Check

				// init logging outside design
				if (sm_design == false)
				{
					try
					{
						new RCBaseControl().Dispose();
					}
					catch (LicenseException ex)
					{
						LOG.ERROR(true, "Coudln't create a Base Object while inializing RCUILib: {0}", ex);
						return false;
					}
					finally
					{
						foreach (string sInfo in RAValidator.LicenseMessages)
						{
							LOG.INFO(true, sInfo);
						}
					}

					#endregion

					// init client lib first
					RCClientLib.Initialise();

					// perform galvoza rapid init
					GalvozaLicenseProvider.RapidClientInit();

					#region SDK Init

					// init sdk
					LOG.INFO(true, "Initialising SDK");
					NMClientLib.Initialise();

					#endregion

				}
				sm_init = true;

				// success
				return true;
			}
		}

		/// <summary>
		/// Gets the Version of this DLL
		/// </summary>
		public static Version Version
		{
			get
			{
				return AssemblyVersion.Version;
			}
		}

		/// <summary>
		/// Gets the Date of this DLL
		/// </summary>
		public static DateTime VersionDate
		{
			get
			{
				return AssemblyVersion.VersionDate;
			}
		}

		/// <summary>
		/// Gets a string in the format of 'Version  - Month_Name Day Year'
		/// </summary>
		public static string VersionString
		{
			get
			{
				return AssemblyVersion.VersionString;
			}
		}

        /// <summary>
        /// Gets the date-time of when the license expires.
        /// </summary>
        public static RCTimestamp LicenseExpiry
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    CheckLicensed();

                    // return the expiry date
                    return new RCTimestamp(sm_license.ExpiryUTC, System.TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Shuts down the client SDK.
        /// </summary>
        public static void Shutdown()
        {
            // Only the client SDK is shut down here. sm_init and the licence fields keep their
            // values.
            NMClientLib.Shutdown();
        }
		#endregion
	}
	/////////////////////////////////////////////////////////////////
}
