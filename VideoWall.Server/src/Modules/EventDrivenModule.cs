using System;
using System.Diagnostics;
using System.Collections.Generic;
using Galvoza.Core.Data;
using Galvoza.NetMedEx.Utility;

namespace VideoWall.Server.Modules
{
	internal class EventDrivenModule : MarshalByRefObject, IMPDEventDrivenSupport, IMPDModule, IDisposable
	{
		private const string EVENT_ENABLED="EventEnabled";
		
		private readonly string NAME;
		
		private MPDSystem m_mpd;
		private SafeLock m_lock = new SafeLock();
		private Dictionary<string, EventDevice> m_devices = new Dictionary<string, EventDevice>();
		
		private IMPDSystem m_settings;
		private bool m_started;
		private DeviceStore m_deviceStore;
		
		public EventDrivenModule(MPDSystem mpd): base()
		{
			// Must be set before the settings lookup below, which is keyed by this name.
			NAME=((IMPDModule)this).Name;
			m_mpd = mpd;
			m_mpd.RegisterModuleType(typeof(IMPDEventDrivenSupport), this);
			m_settings = m_mpd;
			// Only a stored "run" starts the module here.
			if (m_settings.GetValue(NAME, "stop")=="run")
			{
				((IMPDModule)this).Start();
			}
		}
		
		public override object InitializeLifetimeService()
		{
			// A null lease keeps this remoted object alive for the life of the process.
			return null;
		} 
		
		private void LoadAndStartDeviceList()
		{
			try
			{
				m_deviceStore = m_mpd.GetDeviceStore();
				foreach(MPDDevice dev in m_deviceStore.Devices)
				{
					foreach(MPDParam p in dev.Params)
					{
						// Each EventEnabled parameter is handled separately. A second one on the
						// same device fails on the duplicate key and is only logged.
						if (p.Name==EVENT_ENABLED)
						{
							try
							{
								// A non-numeric value throws here and skips just this device.
								EventDevice ed  = new EventDevice(dev, Int32.Parse(p.Value), dev.Params);
								// The device is added before monitoring starts, so DisconnectAll
								// still stops and disposes it if StartMonitoring throws.
								m_devices.Add(dev.DeviceID, ed);
								ed.StartMonitoring();
							}
							catch
							{
								Trace.WriteLine("EventDrivenModule: cannot create and start EventDevice");
							}
						}
					}
				}
			}
			catch
			{
				Trace.WriteLine("EventDrivenModule: cannot obtain device settings");
			}
			
		}
		#region Disposeable Pattern
		protected bool m_fdisposed;

		private SafeLock SyncRoot
		{
			get
			{
				return m_lock;
			}
		}
		private void CleanUp()
		{
			DisconnectAll();
			if (m_mpd!=null)
				m_mpd.UnregisterModuleType(typeof(IMPDEventDrivenSupport));
		}
		
		private void DisconnectAll()
		{
			using(SyncRoot.Enter())
			{
				foreach(EventDevice e in m_devices.Values)
				{
					e.StopMonitoring();
					e.Dispose();
				}
				m_devices.Clear();
			}
		}

		~EventDrivenModule()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		protected void InternalDispose(bool disposing)
		{
			lock(this)
			{
				// Cleanup runs only on an explicit Dispose, never from the finalizer. The flag
				// makes repeated calls do nothing.
				if (disposing && !m_fdisposed)
				{
					m_fdisposed = true;
					CleanUp();
				}
			}
		}
		#endregion

		#region IMPDModule members
		string IMPDModule.Name
		{
			get
			{
				return "EventDrivenModule";
			}
		}

		string IMPDModule.Description
		{
			get
			{
				return "Command video to start and stop based on motion detect events";
			}
		}

		void IMPDModule.Start()
		{
			// The run state is saved even when already started, so it still holds on the next
			// construction.
			m_settings.SetValue(NAME, "run");
			if (m_started)
				return;
			m_started = true;
			m_settings.SetValue("AutomaticLayout", "true");
			LoadAndStartDeviceList();
		}

		void IMPDModule.Stop()
		{
			m_settings.SetValue(NAME, "stop");
			if (!m_started)
				return;
			m_settings.SetValue("AutomaticLayout", "false");
			DisconnectAll();
			// Cleared only after every device has been stopped.
			m_started = false;
		}

		bool IMPDModule.Started
		{
			get
			{
				return m_started;
			}
		}

		#endregion
	}
}
