using System;
using System.ComponentModel;

using Galvoza.NetMedEx.Utility;

using JaldeMex.Activate;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// Base of the server's services and licence checkers: a remotable object that can only be
    /// created while the server licence holds the product name the service asks for.
    /// </summary>
    public abstract class RCServerService : BaseAsyncMarshalByRef
    {
        /// <summary>
        /// Throws a LicenseException when the licence does not hold GetLicenseProductName(),
        /// including when the library has not been licensed at all.
        /// </summary>
        protected RCServerService()
        {
            LicObj obj = new LicObj(GetLicenseProductName());
            if (null == RAValidator.CheckLicense(obj))
            {
                throw new LicenseException(GetType(), this, "No valid license found");
            }
        }

        /// <summary>
        /// The product name the licence must hold; by default the name of the assembly the
        /// service lives in.
        /// </summary>
        protected virtual string GetLicenseProductName()
        {
            return GetType().Assembly.GetName().Name;
        }

        public void Shutdown()
        {
            BaseDispose();
        }

        #region class LicObj

        [LicenseProvider(typeof(RAValidator))]
        private sealed class LicObj : IRapidLicensedObject
        {
            private string m_productName;

            public LicObj(string productName)
            {
                m_productName = productName;
            }

            string IRapidLicensedObject.LicensePath
            {
                get { return RCServerLib.LicensePath; }
            }

            string IRapidLicensedObject.ProductName
            {
                get { return m_productName; }
            }
        }

        #endregion
    }
}
