using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.Server.Library
{
    /// <summary>
    /// A service whose only job is to check the license for the broadcasting product name.
    /// </summary>
    internal class BroadcastLicenseChecker : RCServerService
    {
		protected sealed override string GetLicenseProductName()
		{
			return "PelviVel.Broadcasting";
		}

		public BroadcastLicenseChecker() : base() {}
    }
}
