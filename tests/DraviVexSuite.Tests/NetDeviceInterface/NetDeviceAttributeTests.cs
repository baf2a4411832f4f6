using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDeviceInterface
{
	/// <summary>
	/// The [RCNetDevice] attribute that marks driver classes (read by JaldeMex.CCTV.NetDevice RCNetDevMgr and RCNetDeviceBase).
	/// </summary>
	public class NetDeviceAttributeTests
	{
		[RCNetDevice(RCDevConst.Types.Camera)]
		private sealed class PlainDriver
		{
		}

		[Fact]
		public void Attribute_WithoutSubType_FallsBackToTheUnknownSubTypeOfTheKeyRoot()
		{
			RCNetDeviceAttribute attr = (RCNetDeviceAttribute)typeof(PlainDriver).GetCustomAttributes(typeof(RCNetDeviceAttribute), false)[0];

			Assert.Equal(RCDevConst.Types.Camera, attr.DeviceType);
			Assert.Equal(RCDevConst.SubTypes.Unknown, attr.SubType);
		}

		[Fact]
		public void Attribute_RefusesEmptyTypeOrExplicitSubType()
		{
			Assert.Throws<ArgumentException>(() => new RCNetDeviceAttribute(""));
			Assert.Throws<ArgumentException>(() => new RCNetDeviceAttribute(null, RCDevConst.SubTypes.Camera));
			Assert.Throws<ArgumentException>(() => new RCNetDeviceAttribute(RCDevConst.Types.Camera, null));
		}
	}
}
