using System;
using System.ComponentModel;
using System.IO;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The server library and its services stay behind the licence: with the placeholder keys and
    /// no licence file every check refuses.
    /// </summary>
    public class ServerLicenceTests
    {
        [Fact]
        public void Licence_LibraryAndServicesRefuse()
        {
            // The id the server activates under; no activated licence exists on this machine.
            Assert.False(RCServerLib.Initialise("f00c6a05-9ea9-4ddf-954b-b10e549831f1"));

            string dir = StoreFiles.NewDir();
            try
            {
                string ral = Path.Combine(dir, "Test.Product.ral");
                File.WriteAllText(ral, "not a licence");
                string info;
                Assert.False(RCServerLib.PerformLicenseCheck("Test.Customer", ral, out info));
                Assert.False(RCServerLib.Initialise("Test.Customer", ral, out info));

                // Unlicensed, the library gives no licence details and no service can be created.
                Assert.Throws<InvalidOperationException>(() => RCServerLib.LicenseExpiry);
                Assert.Throws<LicenseException>(() => new RCUserManager(new RCMemUserStore(), new RCMemLoginStore()));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
