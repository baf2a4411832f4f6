using System;
using JaldeMex.CCTV.Activation.RCActivation;

namespace JaldeMex.CCTV.Activation
{
    /// <summary>
    /// Description of RCActivator.
    /// </summary>
    public static class RCActivator
    {
        // A pointer to the activation service, lazy-loaded
        private static RCActivationService sm_activator = null;

        /// <summary>
        /// The service is created on first access and the same instance serves every later call.
        /// </summary>
        private static RCActivationService Activator
        {
            get { return sm_activator ?? (sm_activator = new RCActivationService()); }
        }


        /// <summary>
        /// Activate.
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <param name="activationID"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        public static IAsyncResult BeginActivateLicense(string licenseInfo, string activationID, AsyncCallback callback, object asyncState)
        {

            // Pass the IAsyncResult returned here to EndActivateLicense; both calls go through the
            // one shared service instance.
            return Activator.BeginActivateLicense(licenseInfo, activationID, callback, asyncState);
        }


        /// <summary>
        /// ActivateLicense.
        /// <param name="licenseInfo">licenseInfo</param>
        /// </summary>
        public static string ActivateLicense(string licenseInfo, string activationID)
        {
            // This blocks until the service answers.
            return Activator.ActivateLicense(licenseInfo, activationID);
        }


        /// <summary>
        /// EndActivateLicense.
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        public static string EndActivateLicense(IAsyncResult asyncResult)
        {
            return Activator.EndActivateLicense(asyncResult);
        }
    }
}
