using System;
using System.Reflection;
using Galvoza.Core.Access;
using Xunit;

namespace DraviVexSuite.Tests.Linlithgow
{
	/// <summary>
	/// The Linlithgow layer (internal, created by name as the router creates layers): start
	/// accepts a source path but creates no source, so startstream finds none.
	/// </summary>
	public class LinlithgowTests
	{
		[Fact]
		public void StartAcceptsLocalTargetsButCreatesNoSource()
		{
			IAccess access = (IAccess)Activator.CreateInstance(Assembly.Load("Galvoza.Linlithgow").GetType("Galvoza.Linlithgow.LinlithgowAccess"));
			Assert.True(access.SendCommand(new AccCmd("start", "/192.0.2.7:554/127.0.0.1:5000/video/source/mjpeg/0")).Success);
			Assert.True(access.SendCommand(new AccCmd("start", "/192.0.2.7:554/video/source/mjpeg/0")).Success);

			// A destination hop must be this machine.
			AccResp resp = access.SendCommand(new AccCmd("start", "/127.0.0.1:554/192.0.2.8:5000/video/source/mjpeg/0"));
			Assert.False(resp.Success);
			Assert.Equal("Not a local address!", resp.Message);

			resp = access.SendCommand(new AccCmd("startstream", "/192.0.2.7:554/127.0.0.1:5000/video/source/0"));
			Assert.False(resp.Success);
			Assert.StartsWith("Cannot start source it does not exist", resp.Message);
			Assert.Null(access.GetMediaSource("/192.0.2.7:554/127.0.0.1:5000/video/source/mjpeg/0"));
		}
	}
}
