using System;
using System.IO;
using Galvoza.Core.Data;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// PersistentTable keeps a property table in an XML file and reads it back typed.
	/// </summary>
	public class PropertyTableTests
	{
		[Fact]
		public void PersistentTableSavesXmlAndReloadsTypedValues()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string path = Path.Combine(dir, "props.xml");
			try
			{
				PersistentTable table = new PersistentTable(path);
				table["Port"] = 8554;
				table["Name"] = "camera one";
				table["Enabled"] = true;
				table.GetScopedTable("rtsp")["Timeout"] = TimeSpan.FromSeconds(30);
				((IDisposable)table).Dispose();

				string xml = File.ReadAllText(path);
				Assert.Contains("<Property name=\"Port\" type=\"int32\" value=\"8554\" />", xml);

				PersistentTable reloaded = new PersistentTable(path);
				Assert.Equal(8554, reloaded["Port"]);
				Assert.Equal("camera one", reloaded["Name"]);
				Assert.Equal(true, reloaded["Enabled"]);
				Assert.Equal(TimeSpan.FromSeconds(30), reloaded.GetScopedTable("rtsp")["Timeout"]);
				Assert.Throws<InvalidOperationException>(() => reloaded["Port"] = "not a number");
				((IDisposable)reloaded).Dispose();
			}
			finally
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void MalformedFileIsLeftAsItWas()
		{
			string path = Path.GetTempFileName();
			string xml = "<PropertyTable><Property name=\"Port\" type=\"int32\" value=\"8554\" /><Property name=\"Name\" value=\"x\" /></PropertyTable>";
			File.WriteAllText(path, xml);
			try
			{
				Assert.ThrowsAny<Exception>(() => new PersistentTable(path));
				System.Threading.Thread.Sleep(2500);
				Assert.Equal(xml, File.ReadAllText(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ScopedTableClearsOnlyItsScope()
		{
			PropertyTable table = new PropertyTable();
			table["Port"] = 8554;
			IPropertyTable scoped = table.GetScopedTable("rtsp");
			scoped["Timeout"] = 30;
			scoped.Clear();
			Assert.Equal(0, scoped.Count);
			Assert.Equal(8554, table["Port"]);
		}
	}
}
