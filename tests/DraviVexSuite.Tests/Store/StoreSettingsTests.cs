using System;
using System.Data.SqlClient;
using System.IO;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Store
{
    /// <summary>
    /// JaldeMex.CCTV.Server.Store's database settings file (written by JaldeMex.CCTV.Server.Store.Setup's setup, read by JaldeMex.CCTV.ZenviTix.DraviVex NvrService) and the
    /// connection string helpers JaldeMex.CCTV.Server.Store.Setup and JaldeMex.CCTV.ZenviTix.DraviVex build and read their strings with.
    /// </summary>
    public class StoreSettingsTests
    {
        private static string NewDir()
        {
            return Path.Combine(Path.GetTempPath(), "rcdb-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void DbSettings_SavedAndLoadedByFileName()
        {
            // JaldeMex.CCTV.Server.Store.Setup saves into an env folder that may not exist yet; JaldeMex.CCTV.ZenviTix.DraviVex reads the same file name back.
            string dir = Path.Combine(NewDir(), "env");
            string path = Path.Combine(dir, RCDbSettings.ConfigName);
            try
            {
                RCDbSettings settings = new RCDbSettings();
                settings.ConnectionString = "Data Source=db1;Provider=SQLOLEDB;Integrated Security=sspi;";
                settings.DatabaseName = "DraviVex";
                settings.Save(path);

                RCDbSettings read = RCDbSettings.FromFile(Path.Combine(dir, "RCDbSettings.xml"));
                Assert.Equal(settings.ConnectionString, read.ConnectionString);
                Assert.Equal("DraviVex", read.DatabaseName);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(dir), true);
            }
        }

        [Fact]
        public void DbSettings_UnreadableFileGivesDefaults()
        {
            string dir = NewDir();
            Directory.CreateDirectory(dir);
            try
            {
                RCDbSettings missing = RCDbSettings.FromFile(Path.Combine(dir, RCDbSettings.ConfigName));
                Assert.Null(missing.ConnectionString);
                Assert.Null(missing.DatabaseName);

                string bad = Path.Combine(dir, "bad.xml");
                File.WriteAllText(bad, "<RCDbSettings><ConnectionString>x");
                RCDbSettings broken = RCDbSettings.FromFile(bad);
                Assert.Null(broken.ConnectionString);
                Assert.Null(broken.DatabaseName);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ConnString_IntegratedSecurityStringBuiltReadAndMadeSqlClientReady()
        {
            // Built as JaldeMex.CCTV.Server.Store.Setup's DatabaseManagerSqlDmo builds it.
            string cnn = RCConnString.CreateToken(RCConnString.TokenDataSource, "srv\\SQLEXPRESS")
                + RCConnString.CreateToken(RCConnString.TokenProvider, "SQLOLEDB")
                + RCConnString.CreateToken(RCConnString.TokenIntegratedSec, "sspi")
                + RCConnString.CreateToken(RCConnString.TokenPersistSec, "false")
                + RCConnString.CreateToken(RCConnString.TokenDatabaseName, "DraviVex");
            Assert.Equal("Data Source=srv\\SQLEXPRESS;Provider=SQLOLEDB;Integrated Security=sspi;"
                + "Persist Security Info=false;Database=DraviVex;", cnn);

            // Read back as JaldeMex.CCTV.Server.Store.Setup's RCDbSetupForm reads it; names match in any case.
            Assert.Equal("DraviVex", RCConnString.ParseTokenValue(cnn, "Database"));
            Assert.Equal("srv\\SQLEXPRESS", RCConnString.ParseTokenValue(cnn, "data source"));
            Assert.Equal("sspi", RCConnString.ParseTokenValue(cnn, RCConnString.TokenIntegratedSec));

            // SqlClient refuses the OLE DB Provider token; without it the string parses.
            string sql = RCConnString.RemoveToken(cnn, RCConnString.TokenProvider);
            Assert.Null(RCConnString.ParseTokenValue(sql, RCConnString.TokenProvider));
            Assert.Throws<ArgumentException>(() => new SqlConnectionStringBuilder(cnn));
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(sql);
            Assert.True(b.IntegratedSecurity);
            Assert.Equal("srv\\SQLEXPRESS", b.DataSource);
            Assert.Equal("DraviVex", b.InitialCatalog);
        }

        [Fact]
        public void ConnString_UserPasswordStringAndMissingOrBadInput()
        {
            string cnn = "Data Source=srv;User ID=sa;Password=secret;Database=DraviVex";
            Assert.Equal("sa", RCConnString.ParseTokenValue(cnn, "User ID"));
            Assert.Equal("secret", RCConnString.ParseTokenValue(cnn, "Password"));
            Assert.Null(RCConnString.ParseTokenValue(cnn, RCConnString.TokenIntegratedSec));

            // Removing a token keeps the others in order, each closed by a separator.
            Assert.Equal("Data Source=srv;User ID=sa;Database=DraviVex;",
                RCConnString.RemoveToken(cnn, "password"));

            // A null string is logged and gives null, not an exception.
            Assert.Null(RCConnString.ParseTokenValue(null, RCConnString.TokenDataSource));
            Assert.Null(RCConnString.RemoveToken(null, RCConnString.TokenProvider));
        }
    }
}
