using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Creates a driver through RCNetDevMgr.CreateDevice as the server does (a complex device whose
	/// ComplexType parameter names the driver's GUID) and collects the events it raises.
	/// </summary>
	internal sealed class DriverBed : IDisposable
	{
		public readonly IRCNetDevice Device;
		public readonly BlockingCollection<RCEvent> Events = new BlockingCollection<RCEvent>();
		private readonly List<RCEvent> m_seen = new List<RCEvent>();

		private DriverBed(IRCNetDevice device)
		{
			Device = device;
			Device.Event += (sender, args) => Events.Add(args.Event);
		}

		/// <summary>The complex device record for a driver GUID; aParams are name, value pairs.</summary>
		public static RCDevice Record(string strGuid, string strAddress, params object[] aParams)
		{
			RCDevice dev = new RCDevice("Test" + Guid.NewGuid().ToString("N"), RCDevConst.Types.ComplexDevice, null,
				"Site/Test Device", "Test Device", null, null);
			dev.Add(new RCParam("PelviVel.Devices.Param.ComplexType.String", strGuid));
			dev.Add(new RCParam("PelviVel.Devices.Param.ComplexFriendlyType.String", "Test.Product"));
			if (strAddress != null)
				dev.Add(new RCParam("PelviVel.Devices.Param.NetworkAddress.String", strAddress));
			for (int i = 0; i < aParams.Length; i += 2)
			{
				dev.Add(new RCParam((string)aParams[i], aParams[i + 1]));
			}
			return dev;
		}

		public static DriverBed Create(string strGuid, string strAddress, params object[] aParams)
		{
			return new DriverBed(RCNetDevMgr.Instance.CreateDevice(Record(strGuid, strAddress, aParams)));
		}

		/// <summary>The child devices (cameras, triggers, PTZ...) the driver reports.</summary>
		public List<RCDevice> Structure()
		{
			List<RCDevice> devs = new List<RCDevice>();
			Device.GetDeviceStructure(devs);
			return devs;
		}

		/// <summary>The child device of a type (RCDevConst.Types.*) at nIndex in the structure.</summary>
		public RCDevice Child(string strType, int nIndex = 0)
		{
			return Structure().FindAll(d => d.DeviceType == strType)[nIndex];
		}

		/// <summary>Lets a child (or the device itself) raise every event it can raise.</summary>
		public void RaiseAll(string strDeviceID)
		{
			Device.SetEventsToRaise(strDeviceID, Device.GetRaisableEvents(strDeviceID));
		}

		/// <summary>The first event of the type (from strDeviceID, if given) within nTimeoutMs; null if none.</summary>
		public RCEvent WaitFor(string strType, string strDeviceID = null, int nTimeoutMs = 20000)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
			while (true)
			{
				lock (m_seen)
				{
					RCEvent found = m_seen.Find(e => e.EventType == strType && (strDeviceID == null || e.ResourceID == strDeviceID));
					if (found != null)
						return found;
				}
				TimeSpan left = dtEnd - DateTime.Now;
				RCEvent evt;
				if (left <= TimeSpan.Zero || !Events.TryTake(out evt, left))
					return null;
				lock (m_seen)
					m_seen.Add(evt);
			}
		}

		/// <summary>How many events of the type came so far (after a WaitFor).</summary>
		public int Count(string strType)
		{
			RCEvent evt;
			while (Events.TryTake(out evt))
			{
				lock (m_seen)
					m_seen.Add(evt);
			}
			lock (m_seen)
				return m_seen.FindAll(e => e.EventType == strType).Count;
		}

		public void Dispose()
		{
			RCNetDevMgr.Instance.UnregisterDevice(Device.DeviceID);
		}
	}
}
