using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DraviVexSuite.Tests.JaldeMexActivate
{
	public class NativeLibTests
	{
		const string Sep = "*************";

		static string MachineID(params string[][] sections)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string[] section in sections)
			{
				foreach (string line in section) sb.Append(line).Append('\n');
				sb.Append(Sep).Append('\n');
			}
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
		}

		[Fact]
		public void MachineIDIsReadThroughTheEmbeddedLibrary()
		{
			Type native = ActivateTestUtil.Internal("Native.NativeLib");
			Assert.True((bool)native.GetProperty("HaveNativeLib").GetValue(null));
			bool hypervisor = File.ReadAllLines("/proc/cpuinfo").Any(l => l.StartsWith("flags") && l.Split(' ').Contains("hypervisor"));
			Assert.Equal(hypervisor, (bool)native.GetProperty("IsRunningInVM").GetValue(null));

			string id = (string)ActivateTestUtil.Call("Utility", "GetMachineID", Type.EmptyTypes);
			string[] lines = Encoding.UTF8.GetString(Convert.FromBase64String(id)).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			Assert.Equal(4, lines.Count(l => l == Sep));
			int hw = Array.IndexOf(lines, Sep);
			Assert.True(Array.IndexOf(lines, Sep, hw + 1) - hw - 1 >= 4);
		}

		[Fact]
		public void ForeignMachineIDIsRefused()
		{
			string[] hw = { "h1", "h2", "h3", "h4" };
			string foreign = MachineID(new[] { "001122334455" }, hw, new[] { "disk-x" }, new[] { "proc-x" });
			Assert.Throws<ArgumentException>(() => ActivateTestUtil.Call("Utility", "CheckMachineID", new[] { typeof(string) }, foreign));
		}
	}
}
