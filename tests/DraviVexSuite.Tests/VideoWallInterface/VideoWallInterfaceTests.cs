using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using JaldeMex.CCTV.Layout;
using VideoWall;
using Xunit;

namespace DraviVexSuite.Tests.VideoWallInterface
{
	/// <summary>
	/// The video wall contracts that VideoWall.Server publishes and VideoWall.Web.Quorum reaches through ServerWrapper.
	/// </summary>
	public class VideoWallInterfaceTests
	{
		[Fact]
		public void Param_ParsesNameTypeValueLines()
		{
			MPDParam p = new MPDParam("  url = String : rtsp://cam/a=b:c ");
			Assert.Equal("url", p.Name);
			Assert.Equal("String", p.Type);
			Assert.Equal("rtsp://cam/a=b:c", p.Value);

			Assert.Throws<ArgumentException>(() => new MPDParam("url"));
			Assert.Throws<ArgumentException>(() => new MPDParam("url=rtsp"));
		}

		[Fact]
		public void Layout_RoundTripsThroughItsText()
		{
			MPDLayout matrix = new MPDLayout(new MPDLayout(3, 3).Serialise());
			Assert.Equal("Matrix:3x3", matrix.Name);
			Assert.Equal(9, matrix.Count);
			Assert.True(matrix.IsUniform);
			Assert.True(RCLayout.AreSame(RCLayouts.GetUniformLayout(3, 3), RCLayout.FromString(matrix.Serialise("raw"))));

			MPDLayout custom = new MPDLayout("Custom", RCLayouts.OnePlusFive.Serialise());
			custom.KeepAspect = true;
			MPDLayout back = new MPDLayout(custom.Serialised);
			Assert.Equal("Custom", back.Name);
			Assert.True(back.KeepAspect);
			Assert.False(back.IsUniform);
			Assert.Equal(RCLayouts.OnePlusFive.Size, back.Size);
			Assert.Equal(custom.Regions, back.Regions);
			Assert.Equal(custom.Serialise(), back.Serialise());
		}

		[Fact]
		public void Layout_RefusesRegionsThatDoNotFormALayout()
		{
			MPDLayout bad = new MPDLayout("Bad;False@0:0:2:2\n1:1:1:1");
			Assert.Throws<ArgumentException>(() => bad.Count);
		}

		private sealed class FakePlayer : MarshalByRefObject, IMPDPing
		{
			public string Name { get { return "Player"; } }
			public string Description { get { return "test player"; } }
			public void Start() { }
			public void Stop() { }
			public bool Started { get { return true; } }
			public void Ping() { }
			public MPDStatus GetStatus(bool capture)
			{
				return new MPDStatus("Wall", "test wall", new MPDLayout(2, 2),
					new MPDViewStatus[] { new MPDViewStatus(1, MPDViewState.Connected, Device, capture ? new byte[] { 1, 2, 3 } : null) });
			}
		}

		private static readonly MPDDevice Device = new MPDDevice("Hall", "hall camera", "dev-1", "rtsp://cam/1", "user",
			new MPDParam[] { new MPDParam("username=string:live"), new MPDParam("password", "", "string") });

		private sealed class FakeSystem : MarshalByRefObject, IMPDSystem
		{
			private FakePlayer m_player = new FakePlayer();
			public IMPDModule[] GetModules() { return new IMPDModule[] { m_player }; }
			public IMPDModule GetModule(Type type) { return type == typeof(IMPDPing) ? m_player : null; }
			public string GetValue(string name, string defValue) { return name == "currentLayout" ? new MPDLayout(2, 2).Serialise() : defValue; }
			public string SetValue(string name, string value) { return value; }
			public void DeleteValue(string name) { }
			public void SaveChanges() { }
		}

		/// <summary>Publishes a FakeSystem from its own AppDomain, as VideoWall.Server does for VideoWall.Web.Quorum's AppDomain.</summary>
		private sealed class Publisher : MarshalByRefObject
		{
			public void Publish()
			{
				// ServerWrapper names a fixed local port and object URI (the one VideoWall.Server publishes under).
				Hashtable props = new Hashtable();
				props["port"] = 30213;
				props["bindTo"] = "127.0.0.1";
				ChannelServices.RegisterChannel(new TcpChannel(props, null, null), false);
				RemotingServices.Marshal(new FakeSystem(), "mpdservice", typeof(IMPDSystem));
			}
		}

		[Fact]
		public void ServerWrapper_ReachesThePublishedSystemAndStatusCrossesTheWire()
		{
			AppDomain server = AppDomain.CreateDomain("wall-server", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				Publisher publisher = (Publisher)server.CreateInstanceAndUnwrap(typeof(Publisher).Assembly.FullName, typeof(Publisher).FullName);
				publisher.Publish();

				IMPDSystem remote = ServerWrapper.Instance;
				Assert.Equal(4, new MPDLayout(remote.GetValue("currentLayout", null)).Count);
				Assert.Equal("x", remote.GetValue("other", "x"));

				IMPDPing player = remote.GetModule(typeof(IMPDPing)) as IMPDPing;
				Assert.NotNull(player);
				Assert.Null(remote.GetModule(typeof(IMPDCoViSupport)));
				MPDStatus status = player.GetStatus(true);

				Assert.Equal("Wall", status.Name);
				Assert.Equal(4, status.CurrentLayout.Count);
				MPDViewStatus view = Assert.Single(status.ActiveViewStatus);
				Assert.Equal(MPDViewState.Connected, view.State);
				Assert.Equal(new byte[] { 1, 2, 3 }, view.Snapshot);
				Assert.Equal("dev-1", view.CurrentDevice.DeviceID);
				Assert.True(view.CurrentDevice.IsSame(Device));
				Assert.Equal("live", view.CurrentDevice.Params[0].Value);
			}
			finally
			{
				AppDomain.Unload(server);
			}
		}
	}
}
