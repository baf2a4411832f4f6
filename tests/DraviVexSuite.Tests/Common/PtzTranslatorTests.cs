using System;
using System.Collections.Generic;
using Galvoza.Core.Ptz;
using JaldeMex.CCTV.Utility;
using Xunit;

namespace DraviVexSuite.Tests.Common
{
	/// <summary>
	/// RCPtzTranslator: JaldeMex.CCTV.UIControls RCPtzUnit drives a display's IPTZControl through IRCPtzProvider.
	/// </summary>
	public class PtzTranslatorTests
	{
		private sealed class FakePtz : IPTZControl
		{
			public readonly List<string> Calls = new List<string>();
			public bool Enabled, EnableResult = true;
			public bool IsCapable { get { return true; } }
			public bool SetAddress(int address) { Calls.Add("addr " + address); return true; }
			public bool SetSerialPort(int port) { Calls.Add("port " + port); return true; }
			public bool SetProtocol(string type) { Calls.Add("proto " + type); return true; }
			public bool SetDirection(double pan, double tilt, double zoom) { Calls.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "dir {0} {1} {2}", pan, tilt, zoom)); return true; }
			public object Control(string control, object args)
			{
				Calls.Add(control + " " + args);
				if (control == "PTZ_EnablePTZ") { if (EnableResult) Enabled = (bool)args; return EnableResult; }
				if (control == "PTZ_GetPTZState") return Enabled;
				return "done";
			}
			public string[] ControlsSupported() { return new[] { "PTZ_PresetGoto" }; }
			public bool AreControlsSupported(params string[] controls) { return Array.TrueForAll(controls, c => c == "PTZ_PresetGoto"); }
			public string[] ProtocolsSupported() { return new string[0]; }
		}

		[Fact]
		public void Translator_MapsProviderCallsOntoTheControl()
		{
			FakePtz ptz = new FakePtz();
			IRCPtzProvider p = new RCPtzTranslator(ptz);

			Assert.False(p.IsConnected);
			p.SetProtocol("Pelco-D");
			p.SetAddress(3);
			p.Connect("ignored", null);
			Assert.True(p.IsConnected);
			Assert.True(p.AreControlsSupported("PTZ_PresetGoto"));
			Assert.False(p.AreControlsSupported("PTZ_PresetGoto", "PTZ_MenuOpen"));
			Assert.Equal("done", p.Control("PTZ_PresetGoto", 2));
			Assert.True(p.SetDirection(0.5, -0.5, 0));
			p.Disconnect();
			Assert.False(p.IsConnected);
			Assert.Equal(new[] { "PTZ_GetPTZState ", "proto Pelco-D", "addr 3", "PTZ_EnablePTZ True", "PTZ_GetPTZState ",
				"PTZ_PresetGoto 2", "dir 0.5 -0.5 0", "PTZ_EnablePTZ False", "PTZ_GetPTZState " }, ptz.Calls.ToArray());

			// A control that refuses to enable fails the connect.
			ptz.EnableResult = false;
			Assert.ThrowsAny<Exception>(() => p.Connect("ignored"));
			Assert.Throws<ArgumentException>(() => new RCPtzTranslator(null));
		}
	}
}
