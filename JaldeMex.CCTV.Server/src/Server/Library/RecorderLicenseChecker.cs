/*
 * Service subclass that runs the license provider's recording initialization on construction and
 * reports a fixed product name for licensing.
 */
using Galvoza.Core.Validate;
namespace JaldeMex.CCTV.Server.Library
{
    internal class RecorderLicenseChecker : RCServerService
	{
		internal RecorderLicenseChecker():base()
		{
			Galvoza.Core.Validate.GalvozaLicenseProvider.RapidRecordInit();
		}

		protected sealed override string GetLicenseProductName()
		{
			return "PelviVel.Recording";
		}

	}
}
