using System;
using System.Collections.Generic;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Creates drivers through RCNetDevMgr as JaldeMex.CCTV.Server RCDeviceManager does, and collects the events
	/// they raise. Dispose unregisters (and so disposes) the device.
	/// </summary>
	internal sealed class DeviceKit : IDisposable
	{
		private readonly List<RCEvent> m_events = new List<RCEvent>();
		public readonly IRCNetDevice Device;

		public DeviceKit(string strTypeID, string strAddress, params RCParam[] aParams)
		{
			RCDevice dev = new RCDevice(RCObject.GetNewID(), "PelviVel.Devices.Type.ComplexDevice", null,
				"Test/Unit", "Test unit", null, null);
			dev.SetParam("PelviVel.Devices.Param.ComplexType.String", strTypeID);
			dev.SetParam("PelviVel.Devices.Param.NetworkAddress.String", strAddress);
			// The dialog stores the type's friendly name; events carry it as their source.
			dev.SetParam("PelviVel.Devices.Param.ComplexFriendlyType.String", "Test type");
			foreach (RCParam p in aParams)
			{
				dev.Add(p);
			}
			Device = RCNetDevMgr.Instance.CreateDevice(dev);
			Device.Event += (sender, args) =>
			{
				lock (m_events)
				{
					m_events.Add(args.Event);
				}
			};
		}

		/// <summary>The ID of sub-device nIndex of the service registered as tService.</summary>
		public string ChildID(Type tService, int nIndex)
		{
			return ((IRCDeviceSource)Device.GetService(tService)).GetDeviceID(nIndex);
		}

		/// <summary>Lets sub-device nIndex of tService raise its events (all it can raise).</summary>
		public string Enable(Type tService, int nIndex)
		{
			string strID = ChildID(tService, nIndex);
			Device.SetEventsToRaise(strID, Device.GetRaisableEvents(strID));
			return strID;
		}

		/// <summary>The first event of that type for that resource, waiting up to nTimeoutMs; null if none.</summary>
		public RCEvent WaitFor(string strType, string strResourceID, int nTimeoutMs = 20000)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
			do
			{
				lock (m_events)
				{
					foreach (RCEvent ev in m_events)
					{
						if (ev.EventType.StartsWith(strType) && ev.ResourceID == strResourceID)
							return ev;
					}
				}
				Thread.Sleep(20);
			} while (DateTime.Now < dtEnd);
			return null;
		}

		public RCEvent[] Events
		{
			get { lock (m_events) { return m_events.ToArray(); } }
		}

		public void Dispose()
		{
			RCNetDevMgr.Instance.UnregisterDevice(Device.DeviceID);
		}

		public static int FreePort()
		{
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			l.Start();
			int nPort = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return nPort;
		}
	}
}
