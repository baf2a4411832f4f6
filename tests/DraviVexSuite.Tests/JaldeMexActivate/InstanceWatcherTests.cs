using System;
using System.Threading;
using Xunit;

namespace DraviVexSuite.Tests.JaldeMexActivate
{
	public class InstanceWatcherTests
	{
		static bool Claim(string product, string license)
		{
			return (bool)ActivateTestUtil.Call("InstanceWatcher", "ClaimInstance",
				new Type[] { typeof(string), typeof(string) }, product, license);
		}

		[Fact]
		public void ClaimsHoldForTheProcess()
		{
			string product = "P" + Guid.NewGuid().ToString("N");
			Assert.True(Claim(product, null));
			Assert.True(Claim(product, null));
			Assert.True(Claim(product, "LIC-1"));
			Assert.True(Claim(product, "LIC-1"));
		}

		[Fact]
		public void MachineClaimHeldElsewhereBlocksLicenceClaims()
		{
			// the machine claim is a mutex held by the claiming thread; another holder can't claim the product
			string product = "P" + Guid.NewGuid().ToString("N");
			bool claimed = false;
			using (ManualResetEvent held = new ManualResetEvent(false))
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				Thread owner = new Thread(() => { claimed = Claim(product, null); held.Set(); done.WaitOne(5000); });
				owner.Start();
				Assert.True(held.WaitOne(5000));
				Assert.True(claimed);

				Assert.False(Claim(product, "LIC-1"));
				Assert.True(Claim("Q" + product, "LIC-1"));

				done.Set();
				owner.Join(5000);
			}
		}
	}
}
