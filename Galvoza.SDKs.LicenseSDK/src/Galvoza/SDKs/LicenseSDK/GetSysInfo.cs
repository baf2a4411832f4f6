/*
 * Collects machine and assembly identifiers as SysInfo entries of type LICENSE and appends them to
 * a list the caller supplies. LicenseMan's gathering calls the MAC, CPU, hardware-id, certificate
 * and strong-name collectors in turn on one shared list. On Unix the CPU and MAC collectors read
 * /proc/cpuinfo and NetworkInterface; elsewhere they query WMI classes. Byte values become
 * hyphenated hex through BitConverter.ToString. The certificate and key collectors absorb every
 * exception and inspect the file chosen by GetLicenseAssemblyFile.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Win32;


namespace Galvoza.SDKs.LicenseSDK
{
	/// <summary>
	/// This class gets the various unique ids of the system.
	/// </summary>
	internal class GetSysInfo
	{
		// Specific GUID key related to Windows
		internal static void GetUniqueId(Array list)
		{
			RegistryKey machinesoft = Registry.LocalMachine.OpenSubKey(@"SYSTEM\SOFTWARE", false);
		}
		
		internal static void GetHwId(ArrayList list)
		{
			string regkeyName		= @"SYSTEM\WPA";

			// Get sofware section.
			RegistryKey slicensing  = Registry.LocalMachine.OpenSubKey(regkeyName, false);

			// A missing key gives null, and then nothing is added.
			if (slicensing != null)
			{
				try
				{
					// It should contain more than 1 subkey
					foreach (string s in slicensing.GetSubKeyNames())
					{
						// we're searching the full subkey name in whack because there could be more than
						// 1 SigningHash in the future in some obscure circumstance
						if (s.IndexOf("SigningHash") == 0)
						{					
							RegistryKey regItem = slicensing.OpenSubKey(s); // Can't use FullName because its whacked and contains "HKLM:" prefix !?!?!?!?!!!
							try
							{
								// The value is cast as binary data, e.g. bytes 0x0A,0xFF become
								// "0A-FF"; the finally still disposes the subkey if this throws.
								byte[] b = (byte[])regItem.GetValue("SigningHashData");
								list.Add(new SysInfo("hwid", BitConverter.ToString(b), SysInfoType.LICENSE));
							}
							finally
							{
								if (regItem != null)
                                    regItem.Dispose();
							}
						} // SigningHash
					} // foreach				
				}
				finally
				{
					// Closing in finally releases the key even when a subkey read throws; the
					// exception still reaches the caller.
					slicensing.Close();
				}
			} // null
		}

		internal static void GetCpuId(ArrayList list)
		{
			string cpuID = string.Empty;
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// No WMI under Mono (NotImplementedException): one id from /proc/cpuinfo, if it has one
				foreach (string line in File.Exists("/proc/cpuinfo") ? File.ReadAllLines("/proc/cpuinfo") : new string[0])
				{
					// Only the first "model name" line counts: the text after its first colon is
					// trimmed, so "model name : X" gives "X". If no line matches, nothing is
					// added.
					if (line.StartsWith("model name"))
					{
						list.Add(new SysInfo("cpuid", line.Substring(line.IndexOf(':') + 1).Trim(), SysInfoType.LICENSE));
						break;
					}
				}
				return;
			}
			ManagementClass mc = new ManagementClass("Win32_Processor");
			ManagementObjectCollection moc = mc.GetInstances();
			
			foreach (ManagementObject mo in moc)
			{
				// One entry per processor instance, so machines with several processors add
				// several cpuid entries; empty ids are skipped.
				if((cpuID = mo.Properties["ProcessorId"].Value.ToString()) != string.Empty)
				{
					list.Add(new SysInfo("cpuid", cpuID, SysInfoType.LICENSE));
				}
			}
			moc.Dispose();
			mc.Dispose();
		}

		internal static void GetMacAddress(ArrayList list)
		{
			string adapterConf = string.Empty;
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// No WMI under Mono (NotImplementedException): the IP enabled adapters, MAC in WMI's form
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					// Only IPv4-capable interfaces count. Bytes format as "00-1A-2B-3C-4D-5E",
					// then the colons give "00:1A:2B:3C:4D:5E". An empty physical address gives ""
					// and is skipped.
					if (ni.Supports(NetworkInterfaceComponent.IPv4) && (adapterConf = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':')) != string.Empty)
						list.Add(new SysInfo("mac", adapterConf, SysInfoType.LICENSE));
				}
				return;
			}
			ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection moc = mc.GetInstances();

			foreach (ManagementObject mo in moc)
			{
				// Only IP-enabled adapter configurations are read.
				if((bool)mo["IPEnabled"])
				{
					if((adapterConf = mo["MacAddress"].ToString()) != string.Empty)
					{
						list.Add(new SysInfo("mac", adapterConf, SysInfoType.LICENSE));
					}
				}
			}
			moc.Dispose();
			mc.Dispose();
		}

		internal static void GetCertificate(ArrayList list)
		{
			try
			{
				string licenseSDKFile = GetLicenseAssemblyFile();
				string certString = string.Empty;
				// An unsigned file makes this throw; the empty catch then leaves the list
				// unchanged.
				X509Certificate cert = X509Certificate.CreateFromSignedFile(licenseSDKFile);

				if (cert == null)
					return;

				byte[] certBytes = cert.GetRawCertData();

				if (certBytes == null)
					return;

				certString = BitConverter.ToString(certBytes);
				list.Add(new SysInfo("cert", certString, SysInfoType.LICENSE));
			}
			catch {}
		}

		internal static void GetStrongNameKey(ArrayList list)
		{
			try
			{
				string licenseSDKFile = GetLicenseAssemblyFile();
				string publicKeyString = string.Empty;
				// The name and public key come from the file's metadata at the given path.
				AssemblyName an = AssemblyName.GetAssemblyName(licenseSDKFile);
				byte[] keyBytes = an.GetPublicKey();

				if (keyBytes == null)
					return;

				publicKeyString = BitConverter.ToString(keyBytes);
				list.Add(new SysInfo("key", publicKeyString, SysInfoType.LICENSE));
			}
			catch {}
		}

		private static string GetLicenseAssemblyFile()
		{
			string licenseSDKFile = string.Empty;

			// The entry assembly is used when there is one; otherwise the stack is searched.
			if (Assembly.GetEntryAssembly() != null)
			{
				licenseSDKFile = Assembly.GetEntryAssembly().Location;
			}
			else
			{
				// The search walks up to 50 frames for a method marked with LicenseInfoAttribute.
				// When none is found, the callers' catch blocks absorb the resulting failure and
				// nothing is added.
				for (int i = 0; i < 50; i++)
				{
					StackFrame sf = new StackFrame(i, true);						
					object[] custAttribs = sf.GetMethod().GetCustomAttributes(typeof(LicenseInfoAttribute), false);
					if (custAttribs != null && custAttribs.Length > 0)
					{							
						// The assembly file that declares the marked method's type becomes the one
						// inspected.
						licenseSDKFile = sf.GetMethod().DeclaringType.Assembly.Location;
						break;
					}
				}
			}

			return (licenseSDKFile);
		}
	}
}
