/*
 * Holds process-wide licensing and initialisation state for the server library in static fields
 * guarded by one SafeLock. A license is read either by PerformLicenseCheck from a license file, or
 * from RCActivationLib through the shorter Initialise overload. Both paths fill sm_license and
 * sm_licensePath, which IsLicensed tests. Initialise then runs the server and requested feature
 * license checkers, registers access layers and sets sm_init. CreateWebServer requires that flag
 * and asks the access router to start listening, keeping the reported HTTP port; license queries
 * such as GetLicenseParam and LicenseExpiry throw until a license has been read.
 */
using System;
using System.IO;
using System.ComponentModel;

using JaldeMex.Activate;
using JaldeMex.CCTV.Activation;
using JaldeMex.CCTV.Server.Library;

using Galvoza.Core.Access;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// Library that provides CCTV server functionality
    /// </summary>
    public static class RCServerLib
    {
        /// <summary>
        /// Set together when a license is read; IsLicensed requires both, so a license without a
        /// path counts as unlicensed.
        /// </summary>
        static string sm_licensePath = null;
        static IRapidLicense sm_license = null;

        static readonly SafeLock sm_lock = new SafeLock();

        /// <summary>
        /// Set only at the end of a successful Initialise and never cleared, so initialisation
        /// happens once per process.
        /// </summary>
        static bool sm_init = false;

        static SafeLock SyncRoot
        {
            get
            {
                return sm_lock;
            }
        }

        static bool IsLicensed
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    return null != sm_license && !string.IsNullOrEmpty(sm_licensePath);
                }
            }
        }

        static bool IsInitialised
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
        /// Returns null for a parameter the license lacks; otherwise the name and string value are
        /// converted by RCParam.FromStringPair.
        /// </summary>
        static RCParam GetLicenseParam(IRapidLicense license, string paramName)
        {
            string val = license.GetParam(paramName);
            if (null == val)
            {
                return null;
            }

            return RCParam.FromStringPair(paramName, val);
        }

        /// <summary>
        /// Throws until PerformLicenseCheck or the short Initialise overload has stored a license.
        /// </summary>
        internal static void CheckLicensed()
        {
            using (SyncRoot.Enter())
            {
                if (!IsLicensed)
                {
                    throw new InvalidOperationException("Library has not been licensed yet");
                }
            }
        }

        internal static void CheckInitialised()
        {
            using (SyncRoot.Enter())
            {
                if (!IsInitialised)
                {
                    throw new InvalidOperationException("Library has not been initialised");
                }
            }
        }

        /// <summary>
        /// Throws while unlicensed rather than returning null.
        /// </summary>
        internal static string LicensePath
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    CheckLicensed();

                    return sm_licensePath;
                }
            }
        }

        /// <summary>
        /// HTTP port of the web server created by CreateWebServer()
        /// </summary>
        public static int HTTPPort
        {
            // Stays 0 until CreateWebServer gets a successful reply that carries an httpport
            // parameter.
            get
            {
                return sm_httpPort;
            }
        }

        /// <summary>
        /// Returns the path of the development license
        /// </summary>
        public static string DevLicensePath
        {
            // Built under the machine-wide application data folder on each read; the file is not
            // checked for existence here.
            get
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(appData, "RapidCCTVDevLicense.ral");
            }
        }

        /// <summary>
        /// Get a particular license parameter
        /// </summary>
        /// <param name="name">Name of License r Attribute</param>
        /// <returns>The named license parameter</returns>
        public static RCParam GetLicenseParam(string name)
        {
            // The name is passed on unchecked; a parameter the license lacks yields null.
            using (SyncRoot.Enter())
            {
                CheckLicensed();

                return GetLicenseParam(sm_license, name);
            }
        }

        /// <summary>
        /// Server library build date
        /// </summary>
        public static DateTime VersionDate
        {
            get
            {
                return AssemblyVersion.VersionDate;
            }
        }

        /// <summary>
        /// Server library version string
        /// </summary>
        public static string VersionString
        {
            get
            {
                return AssemblyVersion.VersionString;
            }
        }

        /// <summary>
        /// Server library build number
        /// </summary>
        public static Version Version
        {
            get
            {
                return AssemblyVersion.Version;
            }
        }

        /// <summary>
        /// Server library licence expiry date, but only if license has been checked
        /// </summary>
        public static RCTimestamp LicenseExpiry
        {
            get
            {
                // ExpiryUTC is wrapped with a zero offset, so the timestamp is expressed in UTC.
                using (SyncRoot.Enter())
                {
                    CheckLicensed();

                    return new RCTimestamp(sm_license.ExpiryUTC, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Perform a license check
        /// </summary>
        /// <param name="customerID">Your customer's unique ID</param>
        /// <param name="licensePath">Path to the license file</param>
        /// <param name="licenseInfo">Receive a partial license that can be sent to a software vendor if there is a problem</param>
        /// <returns>Whether the license check was successful or not</returns>
        public static bool PerformLicenseCheck(string customerID, string licensePath, out string licenseInfo)
        {
            // Assigned before any check so every normal return has a value; only a failed read
            // replaces the empty string.
            licenseInfo = string.Empty;

            ParamCheck.NotNullOrEmpty(customerID);
            ParamCheck.NotNullOrEmpty(licensePath);

            using (SyncRoot.Enter())
            {
                // A repeat call succeeds only with the same path and customer ID; a mismatch
                // throws instead of reading again, so a process stays bound to the first license
                // it read.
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

                RAValidator.SetLogger(new LicenseLogger());

                // GetEntryAssembly returns null when the process was started from unmanaged code.
                // The loop then walks frames outward from this method until StackFrame runs past
                // the stack and GetMethod returns null, which leaves ass as the declaring assembly
                // of the outermost frame.
                System.Reflection.Assembly ass = System.Reflection.Assembly.GetEntryAssembly();
                if (null == ass)
                {
                    int i = 0;

                    while (true)
                    {
                        System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(i++, false);
                        if (null == frame.GetMethod())
                        {
                            break;
                        }

                        ass = frame.GetMethod().DeclaringType.Assembly;
                    }
                }

                RAValidator.Initialise("PUBLIC_LICENSE_KEY_PLACEHOLDER", ass, customerID, false);
                RAValidator.AddLocation(licensePath);

                // Only LicenseException is caught, and it becomes a false result plus a partial
                // license to send to the vendor; other exceptions propagate. The finally block
                // logs the validator's messages after a success or a failure.
                try
                {
                    sm_license = RAValidator.ReadLicense(licensePath);
                    sm_licensePath = licensePath;
                    return true;
                }
                catch (LicenseException)
                {
                    licenseInfo = RAValidator.GetPartialLicense(true);
                    return false;
                }
                finally
                {
                    foreach (string s in RAValidator.LicenseMessages)
                    {
                        LOG.INFO(true, s);
                    }
                }
            }
        }

        /// <summary>
        /// The license check runs before sm_init is tested, so every call, even after
        /// initialisation, repeats the path and customer ID checks of PerformLicenseCheck. A null
        /// reqLicenses array is treated as empty.
        /// </summary>
        public static bool Initialise(string customerID, string licensePath, out string licenseInfo, params string[] reqLicenses)
        {
            licenseInfo = string.Empty;

            if (null == reqLicenses)
            {
                reqLicenses = new string[0];
            }

            using (SyncRoot.Enter())
            {
                if (!PerformLicenseCheck(customerID, licensePath, out licenseInfo))
                {
                    LOG.ERROR(true, "Failed to validate license");
                    return false;
                }

                if (IsInitialised)
                {
                    LOG.INFO(true, "Already initialised");
                    return true;
                }

                LOG.INFO(true, "*********************************************************");
                LOG.INFO(true, "** Initialising Server Library");
                LOG.INFO(true, "** Server Library Build Number:\t{0}", AssemblyVersion.Version);
                LOG.INFO(true, "** Server Library Build Date:\t{0}", AssemblyVersion.VersionDate);
                LOG.INFO(true, "** Server Library Version:\t\t{0}", AssemblyVersion.VersionString);
                LOG.INFO(true, "** Interface Library Version:\t{0}", RCInterfaceLib.Version);
                LOG.INFO(true, "*********************************************************");

                // This is thrown rather than reported as false; sm_init stays unset while the
                // license already read stays stored.
                if (AssemblyVersion.IsTainted)
                {
                    throw new ApplicationException("Built from tainted source tree");
                }

                try
                {
                    // The checkers are built only for what their constructors do, and a
                    // LicenseException from any of them ends the loop. The server checker always
                    // runs, so naming "RapidCCTV.Server" adds nothing, and an unknown name fails
                    // like a failed check. For example, {"RapidCCTV.Recording","X"} runs the
                    // server and recorder checks and then fails on X.
                    new ServerLicenseChecker();
                    foreach (string s in reqLicenses)
                    {
                        switch (s)
                        {
                            case "RapidCCTV.Server":
                                break;

                            case "RapidCCTV.Recording":
                                new RecorderLicenseChecker();
                                break;

                            case "RapidCCTV.Broadcasting":
                                new BroadcastLicenseChecker();
                                break;

                            case "RapidCCTV.Mapping":
                                new MappingLicenseChecker();
                                break;

                            default:
                                throw new LicenseException(typeof(RCServerLib), null, "No license for " + s);
                        }
                    }
                }
                catch (LicenseException e)
                {
                    LOG.ERROR(true, "Failed to initialise licenses: {0}", e);
                    licenseInfo = RAValidator.GetPartialLicense(true);
                    return false;
                }

                LOG.INFO(true, "Registering Access Layers");
                // Registration comes after every license check passes and before sm_init is set,
                // so CreateWebServer, which requires sm_init, only runs once layers are
                // registered.
                AccRouter.GetInstance().RegisterAccessLayers(Galvoza.Core.AccessLoader.LayerLoader.AccessLayers);

                sm_init = true;
                return true;
            }
        }

        /// <summary>
        /// Returns early when already initialised, before any license work. The license comes from
        /// RCActivationLib and is copied into the same fields PerformLicenseCheck fills, so
        /// IsLicensed and the license getters work on both paths. A failed feature check here
        /// returns false without a partial license.
        /// </summary>
        public static bool Initialise(string customerID, params string[] reqLicenses)
        {
            if (null == reqLicenses)
            {
                reqLicenses = new string[0];
            }

            using (SyncRoot.Enter())
            {
                if (IsInitialised)
                {
                    LOG.INFO(true, "Already initialised");
                    return true;
                }

                if (!RCActivationLib.PerformLicenseCheck(customerID))
                {
                    LOG.ERROR(true, "Failed to validate license");
                    return false;
                }

                sm_licensePath = RCActivationLib.LicensePath;
                sm_license = RCActivationLib.License;

                LOG.INFO(true, "*********************************************************");
                LOG.INFO(true, "** Initialising Server Library");
                LOG.INFO(true, "** Server Library Build Number:\t{0}", AssemblyVersion.Version);
                LOG.INFO(true, "** Server Library Build Date:\t{0}", AssemblyVersion.VersionDate);
                LOG.INFO(true, "** Server Library Version:\t\t{0}", AssemblyVersion.VersionString);
                LOG.INFO(true, "** Interface Library Version:\t{0}", RCInterfaceLib.Version);
                LOG.INFO(true, "*********************************************************");

                if (AssemblyVersion.IsTainted)
                {
                    throw new ApplicationException("Built from tainted source tree");
                }

                try
                {
                    new ServerLicenseChecker();
                    foreach (string s in reqLicenses)
                    {
                        switch (s)
                        {
                            case "RapidCCTV.Server":
                                break;

                            case "RapidCCTV.Recording":
                                new RecorderLicenseChecker();
                                break;

                            case "RapidCCTV.Broadcasting":
                                new BroadcastLicenseChecker();
                                break;

                            case "RapidCCTV.Mapping":
                                new MappingLicenseChecker();
                                break;

                            default:
                                throw new LicenseException(typeof(RCServerLib), null, "No license for " + s);
                        }
                    }
                }
                catch (LicenseException e)
                {
                    LOG.ERROR(true, "Failed to initialise licenses: {0}", e);
                    return false;
                }

                LOG.INFO(true, "Registering Access Layers");
                AccRouter.GetInstance().RegisterAccessLayers(Galvoza.Core.AccessLoader.LayerLoader.AccessLayers);

                sm_init = true;
                return true;
            }
        }
        
        /// <summary>
        /// Does not hold SyncRoot; IsInitialised takes the lock only to read the flag. A virtual
        /// path such as "cam" becomes "/cam", while a null or empty one adds nothing to the
        /// address. Uri.EscapeDataString throws on a null physicalPath.
        /// </summary>
        public static bool CreateWebServer(RCWebServerType type, string physicalPath, string virtualPath)
        {
			if (!IsInitialised)
			{
                LOG.ERROR(false, "Must call Initialise() before calling CreateWebServer()");
				return false;
			}

			AccRouter router = AccRouter.GetInstance();
			if (!string.IsNullOrEmpty(virtualPath) && !virtualPath.StartsWith("/"))
			{
				virtualPath = "/" + virtualPath;
			}

			string serverType = string.Empty;
			// Unknown enum values throw a plain Exception before any command is sent.
			switch (type)
			{
				case RCWebServerType.ASPNET:
					serverType = "ASPNET";
					break;
				case RCWebServerType.MEDIA:
					serverType = "MEDIA";
					break;
				case RCWebServerType.HTML:
					serverType = "HTML";
					break;

				default:
					throw new Exception("Unknown web server type!");
			}

			// For example, Page type, physical path "C:\web" and virtual path "/cam" give
			// ".../Server/ASPNET/C%3A%5Cweb/cam"; escaped, a Unix path ("/srv/web") stays one hop.
			string op = string.Format("/mediastream/HTTP/TCP/0.0.0.0:80/Server/{0}/{1}{2}", serverType, Uri.EscapeDataString(physicalPath), virtualPath);
			// resp.Success only decides whether HTTPPort is updated; the method returns true once
			// the command has been sent. Only the first httpport parameter is used, and its value
			// is narrowed to int.
			AccResp resp = router.SendCommand("listen", op);
			if (resp.Success)
			{
				foreach (AccParam p in resp.Params)
				{
					if ("httpport" == p.Name)
					{
						sm_httpPort = (int) p.AsInteger;
						break;
					}
				}
			}

			return true;
        }

        /// <summary>
        /// Backing value for HTTPPort; it starts at 0.
        /// </summary>
        public static int sm_httpPort;
    }
}
