namespace JaldeMex.CCTV.Server.Library {
	using Galvoza.Core.Validate;
	using Galvoza.NetMedEx.Utility;
   
   using JaldeMex.CCTV;
   using JaldeMex.CCTV.NetDevice;

   /// <summary>
   /// For use by the RapidCCTV.Server assembly.
   /// </summary> 
   internal class ServerLicenseChecker : RCServerService {
      
      /// <summary>
      /// Licence initialisation runs on construction, before the service is used.
      /// </summary>
      internal ServerLicenseChecker() {
         GalvozaLicenseProvider.RapidServerInit();
      }

      /// <summary>
      /// Overriden to stop failure due to this assembly being placed in the GAC or not loaded into the 
      /// name-space that this implementation lives in.
      /// </summary>
      /// <returns>Overriding product name</returns>
      protected override sealed string GetLicenseProductName() {
         // A fixed product name, so the licence lookup does not depend on where the assembly was
         // loaded from.
         return "RapidCCTV.Server";
      }
   }
}
