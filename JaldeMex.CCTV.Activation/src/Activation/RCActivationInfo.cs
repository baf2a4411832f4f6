using System;

namespace JaldeMex.CCTV.Activation
{
    /// <summary>This class provides the underlying information for software locking on the framework level.
    /// This class contains the basic activation key, as well as a list of upgrade keys. There are also some dates
    /// available, the creation date of the license, and the expiry date for the whole package, plus the activation
    /// date of the license.</summary>
    public class RCActivationInfo
    {
        #region Member Variables

        private string m_activationKey;
        private string[] m_upgradeKeys;
        private DateTime m_creationUTC;
        private DateTime m_expiryUTC;
        private DateTime m_activationUTC;

        #endregion //Member Variables

        #region Construction

        public RCActivationInfo(string activationKey, string[] upgradeKeys, DateTime creationUTC, DateTime expiryUTC, DateTime activationUTC)
        {
            // Keys and the upgrade array are stored by reference; changes the caller makes to the
            // array later show through UpgradeKeys.
            m_activationKey = activationKey;
            m_upgradeKeys = upgradeKeys;

            // all dates are utc
            m_creationUTC = creationUTC;
            m_expiryUTC = expiryUTC;
            m_activationUTC = activationUTC;
        }

        #endregion //Construction

        #region Properties

        /// <summary>Gets the license key for the master license</summary>
        public string ActivationKey
        {
            get { return m_activationKey; }
        }

        /// <summary>Gets the upgrade keys, or null if there are none</summary>
        public string[] UpgradeKeys
        {
            get 
            {
                // An empty array is reported as null, so callers need only one check for no
                // upgrades.
                if (m_upgradeKeys == null || m_upgradeKeys.Length == 0)
                {
                    return null;
                }
                // Returns the stored array itself, so callers can alter its elements.
                return m_upgradeKeys;
            }
        }

        /// <summary>Gets the date the license was created in UTC time</summary>
        public DateTime CreationUTC
        {
            get { return m_creationUTC; }
        }

        /// <summary>Gets the expiry date for the license in UTC time. It is important to check the upgrade license list
        /// to see if any of those are still valid as well!</summary>
        public DateTime ExpiryUTC
        {
            get { return m_expiryUTC; }
        }

        /// <summary>Gets the date when the license was activated in UTC time.</summary>
        public DateTime ActivationUTC
        {
            get { return m_activationUTC; }
        }

        #endregion //Properties
    }
}
