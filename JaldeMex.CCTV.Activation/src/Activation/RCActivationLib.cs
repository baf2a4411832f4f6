using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using JaldeMex.Activate;

namespace JaldeMex.CCTV.Activation
{
    /// <summary>Checks, activates and manages the licences of the framework. A customer keeps one master
    /// licence and any number of upgrade licences, each in its own file named after its activation key
    /// (master.&lt;key&gt;.ral, upgrade.&lt;key&gt;.ral), in a folder of its own per customer ID. Every licence
    /// is validated by RAValidator before it is used or saved.</summary>
    public static class RCActivationLib
    {
        #region Constants

        /// <summary>
        /// The public key the licences are signed with. The vendor's key is not known, so this stays a
        /// placeholder and RAValidator refuses every licence.
        /// </summary>
        private const string PublicKey = "PUBLIC_LICENSE_KEY_PLACEHOLDER";

        private const string MasterPrefix = "master.";
        private const string UpgradePrefix = "upgrade.";
        private const string LicenseExtension = ".ral";

        #endregion //Constants

        #region Member Variables

        private static readonly Regex sm_keyPattern = new Regex(@"^[\w-]+$");
        private static readonly object sm_syncRoot = new object();
        private static string sm_customerID;
        private static string sm_licensePath;
        private static IRapidLicense sm_license;

        #endregion //Member Variables

        #region Properties

        /// <summary>Gets the customer ID of the last check or activation</summary>
        public static string CustomerID
        {
            get { return sm_customerID; }
        }

        /// <summary>Gets the full path of the master licence of the last successful check, or null</summary>
        public static string LicensePath
        {
            get { return sm_licensePath; }
        }

        /// <summary>Gets the master licence of the last successful check, or null</summary>
        public static IRapidLicense License
        {
            get { return sm_license; }
        }

        #endregion //Properties

        #region Licence check

        /// <summary>
        /// Reads and validates the customer's master licence.
        /// </summary>
        /// <param name="customerID">the customer ID the licence must be issued to</param>
        /// <returns>true when a valid master licence was read; LicensePath and License then name it</returns>
        public static bool PerformLicenseCheck(string customerID)
        {
            lock (sm_syncRoot)
            {
                sm_license = null;
                sm_licensePath = null;
                Initialise(customerID);

                string path = FindMaster(GetBaseDirectory(customerID));
                if (path == null)
                {
                    LOG.WARN(true, "No license found in '{0}'", GetBaseDirectory(customerID));
                    return false;
                }

                try
                {
                    sm_license = RAValidator.ReadLicense(path);
                    sm_licensePath = Path.GetFullPath(path);
                    return true;
                }
                catch (LicenseException ex)
                {
                    LOG.WARN(true, "License check failed: {0}", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks the format of an activation key (letters, digits, '_' and '-').
        /// </summary>
        public static bool MatchLicense(string key)
        {
            return key != null && sm_keyPattern.IsMatch(key);
        }

        /// <summary>
        /// Tells whether the customer has a master licence file, valid or not.
        /// </summary>
        public static bool DoesLicenseExist(string customerID)
        {
            return FindMaster(GetBaseDirectory(customerID)) != null;
        }

        #endregion //Licence check

        #region Activation

        /// <summary>
        /// Activates a key online: sends this machine's activation data to the activation service and
        /// saves the licence it answers with, once that licence validates.
        /// </summary>
        /// <param name="master">true for the master licence (replacing any other), false for an upgrade</param>
        /// <returns>false when the service answers nothing or the answer is not a valid licence</returns>
        /// <exception cref="Exception">the activation service could not be called or refused</exception>
        public static bool Activate(string customerID, string key, bool master)
        {
            lock (sm_syncRoot)
            {
                Initialise(customerID);

                string reply = RCActivator.ActivateLicense(RAValidator.GetPartialLicense(true), key);
                if (String.IsNullOrEmpty(reply))
                {
                    LOG.WARN(true, "Empty activation response for key '{0}'", key);
                    return false;
                }

                string temp = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(temp, reply);
                    return Install(customerID, key, master, temp);
                }
                finally
                {
                    File.Delete(temp);
                }
            }
        }

        /// <summary>
        /// Gets this machine's activation data, to be sent to the vendor for an offline activation.
        /// </summary>
        /// <exception cref="InvalidOperationException">the data can't be created</exception>
        public static string GetPartialActivationData(string customerID)
        {
            lock (sm_syncRoot)
            {
                Initialise(customerID);

                string data = RAValidator.GetPartialLicense(true);
                if (data == null)
                {
                    string reason = null;
                    foreach (string message in RAValidator.LicenseMessages)
                    {
                        reason = message;
                    }
                    LOG.InvalidOperationException("Could not create the activation data: {0}", reason);
                }
                return data;
            }
        }

        /// <summary>
        /// Saves an offline activated master licence file as the customer's master licence.
        /// </summary>
        /// <returns>false when the file is not a valid licence</returns>
        public static bool SaveOfflineActivatedMaster(string customerID, string key, string ralPath)
        {
            lock (sm_syncRoot)
            {
                Initialise(customerID);
                return Install(customerID, key, true, ralPath);
            }
        }

        /// <summary>
        /// Saves an offline activated upgrade licence file as one of the customer's upgrades.
        /// </summary>
        /// <returns>false when the file is not a valid licence</returns>
        public static bool SaveOfflineActivatedUpgrade(string customerID, string key, string ralPath)
        {
            lock (sm_syncRoot)
            {
                Initialise(customerID);
                return Install(customerID, key, false, ralPath);
            }
        }

        /// <summary>
        /// Deletes the licence file of a key.
        /// </summary>
        /// <returns>true when a file was deleted</returns>
        public static bool RemoveLicense(string customerID, string key)
        {
            if (!MatchLicense(key))
            {
                return false;
            }

            lock (sm_syncRoot)
            {
                string dir = GetBaseDirectory(customerID);
                bool removed = false;
                try
                {
                    foreach (string prefix in new string[] { MasterPrefix, UpgradePrefix })
                    {
                        string path = Path.Combine(dir, prefix + key + LicenseExtension);
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                            removed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WARN(true, "Failed to remove license '{0}': {1}", key, ex.Message);
                    return false;
                }
                return removed;
            }
        }

        #endregion //Activation

        #region Licence information

        /// <summary>
        /// Gets the keys of the customer's licences, the creation and expiry of the master licence (when
        /// it is valid) and the time it was activated. Keys are null and dates MinValue where there is none.
        /// </summary>
        public static RCActivationInfo GetActivationInfo(string customerID)
        {
            lock (sm_syncRoot)
            {
                string dir = GetBaseDirectory(customerID);
                string master = FindMaster(dir);
                DateTime creationUTC = DateTime.MinValue;
                DateTime expiryUTC = DateTime.MinValue;
                DateTime activationUTC = DateTime.MinValue;

                if (master != null)
                {
                    activationUTC = File.GetLastWriteTimeUtc(master);
                    IRapidLicense license = ReadLicense(master);
                    if (license != null)
                    {
                        creationUTC = license.CreationUTC;
                        expiryUTC = license.ExpiryUTC;
                    }
                }

                return new RCActivationInfo(master == null ? null : GetKey(master, MasterPrefix),
                    GetUpgradeKeys(dir), creationUTC, expiryUTC, activationUTC);
            }
        }

        /// <summary>
        /// Gets a parameter of the checked master licence.
        /// </summary>
        /// <returns>the parameter, or null when there is no licence or it lacks the parameter</returns>
        public static RCParam GetLicenseParam(string name)
        {
            lock (sm_syncRoot)
            {
                return GetLicenseParam(sm_license, name);
            }
        }

        /// <summary>
        /// Gets a parameter of an upgrade licence of the checked customer.
        /// </summary>
        /// <returns>the parameter, or null when the upgrade is not valid or lacks the parameter</returns>
        public static RCParam GetLicenseParam(string name, string upgradeKey)
        {
            lock (sm_syncRoot)
            {
                if (sm_customerID == null || !MatchLicense(upgradeKey))
                {
                    return null;
                }

                string path = Path.Combine(GetBaseDirectory(sm_customerID), UpgradePrefix + upgradeKey + LicenseExtension);
                return GetLicenseParam(ReadLicense(path), name);
            }
        }

        /// <summary>
        /// Gets a parameter of the checked master licence followed by that of each valid upgrade holding it.
        /// </summary>
        public static RCParam[] GetLicenseParamWithUpgrades(string name)
        {
            lock (sm_syncRoot)
            {
                List<RCParam> result = new List<RCParam>();
                RCParam param = GetLicenseParam(name);
                if (param != null)
                {
                    result.Add(param);
                }

                if (sm_customerID != null)
                {
                    string[] upgrades = GetUpgradeKeys(GetBaseDirectory(sm_customerID));
                    foreach (string key in upgrades ?? new string[0])
                    {
                        param = GetLicenseParam(name, key);
                        if (param != null)
                        {
                            result.Add(param);
                        }
                    }
                }
                return result.ToArray();
            }
        }

        #endregion //Licence information

        #region Helpers

        /// <summary>
        /// Sets up RAValidator for the customer.
        /// </summary>
        private static void Initialise(string customerID)
        {
            RAValidator.SetLogger(new LicenseLogger());
            RAValidator.Initialise(PublicKey, Assembly.GetEntryAssembly(), customerID, false);
            RAValidator.AddLocation(GetBaseDirectory(customerID));
            sm_customerID = customerID;
        }

        /// <summary>
        /// The folder of the customer's licences, in the user's local application data (the common one
        /// is not writable on Linux).
        /// </summary>
        private static string GetBaseDirectory(string customerID)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), customerID);
        }

        /// <summary>
        /// Validates a licence file and copies it in under the key; a master replaces the other masters.
        /// </summary>
        private static bool Install(string customerID, string key, bool master, string source)
        {
            try
            {
                RAValidator.ReadLicense(source);
            }
            catch (LicenseException ex)
            {
                LOG.WARN(true, "License for key '{0}' is not valid: {1}", key, ex.Message);
                return false;
            }

            string dir = GetBaseDirectory(customerID);
            Directory.CreateDirectory(dir);
            if (master)
            {
                foreach (string old in Directory.GetFiles(dir, MasterPrefix + "*" + LicenseExtension))
                {
                    File.Delete(old);
                }
            }
            File.Copy(source, Path.Combine(dir, (master ? MasterPrefix : UpgradePrefix) + key + LicenseExtension), true);
            LOG.INFO(true, "Saved license for key '{0}'", key);
            return true;
        }

        /// <summary>
        /// The customer's master licence file, or null.
        /// </summary>
        private static string FindMaster(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir, MasterPrefix + "*" + LicenseExtension);
            return files.Length > 0 ? files[0] : null;
        }

        /// <summary>
        /// The keys of the upgrade licence files, or null.
        /// </summary>
        private static string[] GetUpgradeKeys(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir, UpgradePrefix + "*" + LicenseExtension);
            string[] keys = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                keys[i] = GetKey(files[i], UpgradePrefix);
            }
            return keys;
        }

        private static string GetKey(string path, string prefix)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            return name.Substring(prefix.Length);
        }

        /// <summary>
        /// The checked master licence when it is the file asked for, else the file read anew; null when it
        /// is not valid.
        /// </summary>
        private static IRapidLicense ReadLicense(string path)
        {
            if (sm_license != null && Path.GetFullPath(path) == sm_licensePath)
            {
                return sm_license;
            }
            try
            {
                return RAValidator.ReadLicense(path);
            }
            catch (LicenseException ex)
            {
                LOG.INFO(true, "License '{0}' not read: {1}", path, ex.Message);
                return null;
            }
        }

        private static RCParam GetLicenseParam(IRapidLicense license, string name)
        {
            if (license == null)
            {
                return null;
            }
            string value = license.GetParam(name);
            if (value == null)
            {
                return null;
            }
            return RCParam.FromStringPair(name, value);
        }

        #endregion //Helpers
    }
}
