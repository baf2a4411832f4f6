using System;
using System.IO;
using System.Net;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// Sys (bit fields and byte order of Galvoza.Core, Galvoza.SDKs.NMClientSDK, JaldeMex.CCTV.NetDevice packets), ParamCheck (argument checks in most parts) and
	/// LogController.GetLogger.
	/// </summary>
	public class SysParamCheckTests
	{
		[Fact]
		public void Sys_BitFields_CountFromLsb()
		{
			byte b = 0xC5;	// 1100 0101
			Assert.Equal((byte)3, Sys.GetValue(6, 2, b));
			Assert.Equal((byte)5, Sys.GetValue(0, 3, b));
			Assert.True(Sys.GetBoolValue(2, b));
			Assert.False(Sys.GetBoolValue(3, b));

			Sys.SetValue(3, 2, 3, ref b);
			Assert.Equal((byte)0xDD, b);
			Sys.SetValue(6, 2, 0, ref b);	// other bits untouched
			Assert.Equal((byte)0x1D, b);

			ushort w = 0;
			Sys.SetValue(13, 3, 7, ref w);
			Sys.SetValue(0, 12, 0xFFFF, ref w);	// value wider than the field is cut to it
			Assert.Equal((ushort)0xEFFF, w);
			uint u = 0;
			Sys.SetValue(24, 8, 0xABu, ref u);
			Sys.SetValue(0, 24, 0x123456u, ref u);
			Assert.Equal(0xAB123456u, u);
			Assert.Equal(0xABu, Sys.GetValue(24, 8, u));
			Assert.True(Sys.GetBoolValue(31, unchecked((int)0x80000000)));
		}

		[Fact]
		public void Sys_ByteOrder_NetworkIsBigEndian()
		{
			byte[] data = { 0, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0, 0x11 };
			ushort s; uint i; long l; int n;
			Sys.NetBytesToHost(data, 1, out s);
			Sys.NetBytesToHost(data, 1, out i);
			Sys.NetBytesToHost(data, 1, out l);
			Sys.NetBytesToHost(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, 0, out n);
			Assert.Equal((ushort)0x1234, s);
			Assert.Equal(0x12345678u, i);
			Assert.Equal(0x123456789ABCDEF0L, l);
			Assert.Equal(-2, n);
			Assert.Equal(new byte[] { 0x12, 0x34 }, Sys.HostToNetBytes((ushort)0x1234));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0x12, 0x34, 0x56, 0x78 }, Sys.HostToNetBytes(0x12345678UL));

			byte[] src = { 1, 2, 3, 4 };
			Assert.Equal(new byte[] { 3, 2 }, Sys.GetReverseBytes(src, 1, 2));
			Assert.Equal(new byte[] { 4, 3, 2, 1 }, Sys.GetReverseBytes(src));
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, src);	// a copy
			Sys.ReverseBytes(src);
			Assert.Equal(new byte[] { 4, 3, 2, 1 }, src);	// in place
			Assert.True(Sys.GetDiskSpace(Path.GetTempPath()) > 0);
		}

		private interface IService { }
		private sealed class Service : IService { }

		[Fact]
		public void ParamCheck_RejectsBadInput()
		{
			Assert.Throws<ArgumentNullException>(() => ParamCheck.NotNull(null));
			Assert.Throws<ArgumentNullException>(() => ParamCheck.NotNull(IntPtr.Zero));
			Assert.Throws<ArgumentNullException>(() => ParamCheck.NotNullOrEmpty((string)null));
			Assert.Throws<ArgumentException>(() => ParamCheck.NotNullOrEmpty(""));
			Assert.Throws<ArgumentException>(() => ParamCheck.NotNullOrEmpty(new string[0]));
			Assert.Throws<ArgumentException>(() => ParamCheck.NotNegative(-1));
			Assert.Throws<ArgumentException>(() => ParamCheck.NotNegative(TimeSpan.FromSeconds(-1)));

			// Two arguments: 0 <= v < max; three: min <= v <= max.
			ParamCheck.WithinRange(3, 4);
			Assert.Throws<ArgumentException>(() => ParamCheck.WithinRange(4, 4));
			ParamCheck.WithinRange(1, 23, 23);
			Assert.Throws<ArgumentException>(() => ParamCheck.WithinRange(1, 0, 23));
			Assert.Throws<ArgumentException>(() => ParamCheck.WithinRange(0L, 24L, 23L));

			ParamCheck.GreaterThan(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2));
			Assert.Throws<ArgumentException>(() => ParamCheck.GreaterThan(0, 0));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsValidRange(DateTime.UtcNow, DateTime.UtcNow.AddHours(-1)));
			Assert.Throws<ArgumentException>(() => ParamCheck.True(false));
			Assert.Throws<ArgumentException>(() => ParamCheck.False(true));

			ParamCheck.AreEqual(128, 128);	// numbers compare by value
			Assert.Throws<ArgumentException>(() => ParamCheck.AreEqual("a", "b"));
			Assert.Throws<ArgumentException>(() => ParamCheck.AreSame(new object(), new object()));

			// A Type argument is checked as assignable, any other value as an instance.
			ParamCheck.IsInstanceOf(typeof(Service), typeof(IService));
			ParamCheck.IsInstanceOf(new Service(), typeof(IService));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsInstanceOf(typeof(string), typeof(IService)));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsInstanceOf("text", typeof(IService)));
			ParamCheck.IsInterface(typeof(IService));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsInterface(typeof(Service)));

			ParamCheck.IsMulticast("239.255.1.2");
			ParamCheck.IsMulticast(new IPEndPoint(IPAddress.Parse("224.0.0.1"), 5000));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsMulticast("192.168.1.2"));
			Assert.Throws<ArgumentException>(() => ParamCheck.IsMulticast("not-an-address"));
		}

		[Fact]
		public void ParamCheck_FileSystem()
		{
			string root = Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"));
			string dir = Path.Combine(root, "rec");
			ParamCheck.CanCreateWritableDirectory(dir);
			Assert.True(Directory.Exists(dir));
			Assert.Empty(Directory.GetFiles(dir));
			ParamCheck.DirectoryExists(dir);
			Assert.Throws<ArgumentException>(() => ParamCheck.FileExists(Path.Combine(dir, "none")));
			// A path below a file cannot be a directory.
			string file = Path.Combine(root, "file");
			File.WriteAllText(file, "x");
			ParamCheck.FileExists(file);
			Assert.Throws<ArgumentException>(() => ParamCheck.CanCreateWritableDirectory(Path.Combine(file, "sub")));
			Directory.Delete(root, true);
		}

		[Fact]
		public void LogController_GetLogger_OneLoggerPerAlphanumericName()
		{
			ILogger a = LogController.GetLogger("NetMedExTest1");
			Assert.Same(a, LogController.GetLogger("NetMedExTest1"));
			a.INFO("", "plain {0}", 1);
			a.WARN("Sub Category", "with category {0}", 2);
			Assert.Throws<ArgumentException>(() => LogController.GetLogger("1abc"));
			Assert.Throws<ArgumentException>(() => LogController.GetLogger("a.b"));
		}
	}
}
