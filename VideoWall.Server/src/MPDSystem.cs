/*
 * Holds the server's shared state: settings and device stores loaded from XML files in a config
 * directory, plus a Type-keyed module registry. The directory lives in a static field, so the last
 * constructed instance sets it for the whole process. A timer flushes settings changes until
 * Dispose stops it, and registry access locks SyncRoot.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;


namespace VideoWall.Server
{
	
	
	//*****************************************************
	//* Program Main Object
	//*

	public class MPDSystem : MarshalByRefEx, IMPDSystem
	{
		private System.Threading.Timer m_saveTimer;
		private SettingsStore m_settings;
		private DeviceStore m_devices;

		private static string sm_configDirectory;

		public static string ConfigDirectory
		{
			get {return sm_configDirectory;}
		}

		private Dictionary<Type,IMPDModule> m_modules = new Dictionary<Type,IMPDModule>();

		public MPDSystem(string configdir)
		{
			sm_configDirectory = configdir;
			// A null or empty path falls back to the working directory, which is created if
			// missing so both stores can write there.
			if(sm_configDirectory==null || sm_configDirectory==string.Empty)
			{
				sm_configDirectory = Environment.CurrentDirectory;
			}
			if(!System.IO.Directory.Exists(sm_configDirectory))
			{
				System.IO.Directory.CreateDirectory(sm_configDirectory);
			}
			m_settings = new SettingsStore(System.IO.Path.Combine(sm_configDirectory , "Settings.xml"));
			m_devices = new DeviceStore(System.IO.Path.Combine(sm_configDirectory , "Devices.xml"));

			// First tick after 500 ms, then every 500 ms; only the settings store is saved by it.
			m_saveTimer = new Timer(new TimerCallback(OnSaveTimer) , null , 500 , 500);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				m_saveTimer.Dispose();
				m_saveTimer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returning null gives this remoting object an unlimited lease, so it stays alive while
		/// clients hold proxies.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void RegisterModuleType(Type type , IMPDModule module)
		{
			if(module!=null)
			{
				using(this.SyncRoot.Enter())
				{
					// A null module is ignored; a type already registered makes Add throw.
					m_modules.Add(type , module);
				}
			}
		}

		public void UnregisterModuleType(Type type)
		{
			using(this.SyncRoot.Enter())
			{
				if(type!=null && m_modules.ContainsKey(type))
				{
					m_modules.Remove(type);
				}
			}
		}

		public IMPDModule SubstituteModuleType(Type type , IMPDModule module)
		{
			using(this.SyncRoot.Enter())
			{
				IMPDModule previousModule = null;
				// Only an existing entry is replaced; otherwise nothing changes and null is
				// returned.
				if(module!=null && type!=null && m_modules.ContainsKey(type))
				{
					System.Object temp = m_modules[type];
					previousModule = temp as IMPDModule;
					m_modules.Remove(type);
					m_modules.Add(type , module);
				}
				return previousModule;
			}
		}

		public SettingsStore GetSettingsStore()
		{
			return m_settings;
		}

		public DeviceStore GetDeviceStore()
		{
			return m_devices;
		}

		private void OnSaveTimer(object state)
		{
			try
			{
				// Errors are swallowed so the timer thread never throws; the next tick tries
				// again.
				m_settings.SaveChanges();
			}
			catch (Exception)
			{
			}
		}

		#region IMPDSystem

		IMPDModule[] IMPDSystem.GetModules()
		{
			using(this.SyncRoot.Enter())
			{
				// Copied under the lock, so callers get a snapshot unaffected by later
				// registration.
				IMPDModule[] ary = new IMPDModule[m_modules.Values.Count];
				m_modules.Values.CopyTo(ary , 0);
				return ary;
			}
		}
		
		IMPDModule IMPDSystem.GetModule(Type type)
		{
			using(this.SyncRoot.Enter())
			{
				try
				{
					if(m_modules.ContainsKey(type))
					{
						System.Object temp = m_modules[type];
						return temp as IMPDModule;
					}
				}
				catch (Exception)
				{
				}
				// Reached for an unregistered type, and for a null type, whose
				// ArgumentNullException from ContainsKey is caught above.
				throw new ArgumentException("The requested module type is not available");
			}
		}

		string IMPDSystem.GetValue(string name, string defValue)
		{
			return m_settings.GetValue(name , defValue);
		}

		string IMPDSystem.SetValue(string name, string value)
		{
			return m_settings.SetValue(name , value);
		}

		void IMPDSystem.DeleteValue(string name)
		{
			m_settings.DeleteValue(name);
		}

		void IMPDSystem.SaveChanges()
		{
			m_settings.SaveChanges();
		}

		#endregion
	}
}
