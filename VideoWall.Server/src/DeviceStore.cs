using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VideoWall.Server
{
	public sealed class DeviceStore
	{
		private string m_path;
		private Dictionary<string,MPDDevice> m_devices;

		private static FileStream OpenRead(string path)
		{
			return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}
		
		private static FileStream OpenWrite(string path)
		{
			// FileMode.Create truncates an existing file, and FileShare.None keeps readers out
			// while the new list is written.
			return File.Open(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
		}

		public DeviceStore(string filepath)
		{
			m_path = filepath;
			m_devices = new Dictionary<string,MPDDevice>();
			if (File.Exists(m_path))
			{
				XmlSerializer s = new XmlSerializer(typeof(MPDDevice[]));
				using (FileStream fs = DeviceStore.OpenRead(filepath))
				{
					using (System.Xml.XmlTextReader xr = new System.Xml.XmlTextReader(fs))
					{
						MPDDevice[] devices = (MPDDevice[])s.Deserialize(xr);
						if (devices != null)
						{
							foreach(MPDDevice d in devices)
							{
								// Dictionary.Add throws on a repeated DeviceID, so a file holding
								// two entries with one ID makes the constructor fail.
								m_devices.Add(d.DeviceID, d);
							}
						}
					}
				}
			}
		}

		private void Save()
		{
			XmlSerializer s = new XmlSerializer(typeof(MPDDevice[]));
			using (FileStream fs = DeviceStore.OpenWrite(m_path))
			{
				using (System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(fs, Encoding.UTF8))
				{
					MPDDevice[] devices;
					lock(m_devices)
					{
						devices = new MPDDevice[m_devices.Count];
						m_devices.Values.CopyTo(devices, 0);
						s.Serialize(xw, devices);
					}
				}
			}
		}

		internal MPDDevice GetDevice(string deviceID)
		{
			MPDDevice dev;
			lock(m_devices)
			{
				try
				{
					dev = m_devices[deviceID];
				}
				catch
				{
					// A missing ID, and a null ID, both surface to callers as ArgumentException.
					throw new ArgumentException("No such device");
				}
			}
			return dev;
		}
		
		internal void Add(MPDDevice dev)
		{
			if (!dev.IsValid)
			{
				throw new ArgumentException("Not a valid device");
			}
			lock(m_devices)
			{
				foreach(MPDDevice d in m_devices.Values)
				{
					// IsSame can reject a device that has a new DeviceID; a repeated DeviceID
					// still makes the Add below throw.
					if (dev.IsSame(d))
					{
						throw new InvalidOperationException("This device already exists");
					}
				}
				m_devices.Add(dev.DeviceID, dev);
				// Saving inside the lock keeps the file in step with the dictionary. Save takes
				// the same lock again, which Monitor allows.
				this.Save();
			}
		}

		internal MPDDevice[] Devices
		{
			get
			{
				MPDDevice[] devices;
				lock(m_devices)
				{
					// Callers get a copy and can enumerate it without holding the lock.
					devices = new MPDDevice[m_devices.Count];
					m_devices.Values.CopyTo(devices, 0);
				}
				return devices;
			}
		}

		public void Remove(string devID)
		{
			lock(m_devices)
			{
				// Removing an unknown ID changes nothing but still rewrites the file.
				m_devices.Remove(devID);
				Save();
			}
		}

		public bool HasDevice(string devID)
		{
			bool has;
			lock(m_devices)
			{
				has = m_devices.ContainsKey(devID);
			}
			return has;
		}
	}
}
