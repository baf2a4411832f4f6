// Stand-in for RANative, the class of the RapidActivate native fingerprint library (RapidActivate.Native.dll)
// that JaldeMex.Activate.Native.NativeLib extracts from its resources and calls by reflection. It reads this
// machine's identifiers from Linux (/sys, /proc, NetworkInterface); it supplies machine strings only and grants nothing.
using System;
using System.Collections;
using System.IO;
using System.Net.NetworkInformation;

namespace JaldeMex.Activate.Native
{
	/// <summary>
	/// Machine identifiers of this (Linux) machine.
	/// </summary>
	public static class RANative
	{
		/// <summary>True when the processor reports a hypervisor (the "hypervisor" cpu flag).</summary>
		public static bool GetIsRunningInVM()
		{
			foreach (string line in ReadLines("/proc/cpuinfo"))
			{
				if (line.StartsWith("flags") && Array.IndexOf(Value(line).Split(' '), "hypervisor") >= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>MAC addresses of the hardware network adapters (not loopback or virtual ones).</summary>
		public static ArrayList GetMacStrings()
		{
			ArrayList list = new ArrayList();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				string mac = ni.GetPhysicalAddress().ToString();
				if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
					mac.Trim('0') == string.Empty ||
					!Directory.Exists("/sys/class/net/" + ni.Name + "/device"))
				{
					continue;
				}
				list.Add(mac);
			}
			return list;
		}

		/// <summary>PCI devices: slot, vendor, device and subsystem ids.</summary>
		public static ArrayList GetHWStrings()
		{
			ArrayList list = new ArrayList();
			foreach (string dev in Directories("/sys/bus/pci/devices"))
			{
				list.Add(String.Format("{0} {1}:{2} {3}:{4}", Path.GetFileName(dev),
					ReadValue(dev, "vendor"), ReadValue(dev, "device"),
					ReadValue(dev, "subsystem_vendor"), ReadValue(dev, "subsystem_device")));
			}
			return list;
		}

		/// <summary>One string per physical processor: vendor and model.</summary>
		public static ArrayList GetProcStrings()
		{
			ArrayList list = new ArrayList();
			string physical = "", vendor = "", model = "";
			foreach (string line in ReadLines("/proc/cpuinfo"))
			{
				if (line.StartsWith("physical id")) physical = Value(line);
				else if (line.StartsWith("vendor_id")) vendor = Value(line);
				else if (line.StartsWith("model name")) model = Value(line);
				else if (line.Trim() == string.Empty && (vendor != "" || model != ""))
				{
					string proc = String.Format("{0} {1} {2}", physical, vendor, model).Trim();
					if (!list.Contains(proc)) list.Add(proc);
					physical = vendor = model = "";
				}
			}
			return list;
		}

		/// <summary>Disks (block devices backed by a device): vendor, model and serial.</summary>
		public static ArrayList GetDiskStrings()
		{
			ArrayList list = new ArrayList();
			foreach (string blk in Directories("/sys/block"))
			{
				string dev = Path.Combine(blk, "device");
				if (!Directory.Exists(dev)) continue;
				string serial = ReadValue(blk, "serial");
				if (serial == string.Empty) serial = ReadValue(dev, "serial");
				list.Add(String.Join(" ", new string[] { ReadValue(dev, "vendor"),
					ReadValue(dev, "model"), serial }).Replace("  ", " ").Trim());
			}
			return list;
		}

		static string[] Directories(string path)
		{
			if (!Directory.Exists(path)) return new string[0];
			string[] dirs = Directory.GetDirectories(path);
			Array.Sort(dirs, StringComparer.Ordinal);
			return dirs;
		}

		static string[] ReadLines(string path)
		{
			return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
		}

		static string ReadValue(string dir, string name)
		{
			string path = Path.Combine(dir, name);
			return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
		}

		static string Value(string line)
		{
			int i = line.IndexOf(':');
			return i < 0 ? string.Empty : line.Substring(i + 1).Trim();
		}
	}
}
