/*
 * Extracts a helper assembly embedded as a manifest resource into a folder under the user's temp
 * path, loads it, and calls parameterless static methods on one of its types through reflection to
 * report VM detection and lists of network, hardware, processor and disk strings. All loading
 * happens once in the static constructor, under a machine-wide named mutex, so processes don't
 * clean up and extract into the shared folder at the same time. Any failure there is only logged
 * and leaves sm_type null, so HaveNativeLib is false and every member that goes through RANative
 * throws InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Threading;
using System.Security.Principal;

using JaldeMex.Activate;

namespace JaldeMex.Activate.Native
{
	/// <summary>
	/// Wrapper class for calling the RapidActivate native library.
	/// The library is extracted from an embedded resource into a
	/// temporary folder and its methods are invoked through reflection.
	/// </summary>
	sealed class NativeLib
	{
		#region Loading Native Lib

		/// <summary>
		/// The Global\ prefix places the mutex in the machine-wide namespace, so processes in other
		/// sessions wait on the same lock.
		/// </summary>
		const string DLL_LOCK_NAME		= "Global\\RapidActivateLock";
		const string NativeLibDll		= "RapidActivate.Native.dll";
		/// <summary>
		/// Simple name of the type searched for in the loaded assembly; it is qualified with this
		/// class's namespace before comparing.
		/// </summary>
		const string NativeLibName		= "RANative";
		
		/// <summary>
		/// Names of parameterless static methods on that type, looked up by reflection at each
		/// call.
		/// </summary>
		const string IsRunningInVMName	= "GetIsRunningInVM";
		const string GetMacAddressesName	= "GetMacStrings";
		const string GetHarwareName			= "GetHWStrings";
		const string GetProcStringsName		= "GetProcStrings";
		const string GetDiskStringsName		= "GetDiskStrings";

		/// <summary>
		/// Subfolder of Path.GetTempPath() holding extracted copies; it is emptied before each new
		/// copy is written.
		/// </summary>
		const string TempLibFolder = "__ra_lib_nat.tmp";
		const int BufLen = 4096;
		
		/// <summary>
		/// Null until the static constructor finds the type; stays null on any load failure.
		/// </summary>
		static Type sm_type;

		//RAD-35: Use a static Mutex object as Security attributes are deprecated in 2.0.
		static Mutex sm_Lock;

		static NativeLib()
		{
			try
			{
				//RAD-35: Use a static Mutex object as Security attributes are deprecated in 2.0.
				MutexSecurity securitySettings = new MutexSecurity();
				// Grants full control to the world SID so processes running under other accounts
				// can open and wait on the same named mutex.
				MutexAccessRule rule = new MutexAccessRule(
					new SecurityIdentifier(WellKnownSidType.WorldSid, null),
					MutexRights.FullControl, AccessControlType.Allow);
				securitySettings.AddAccessRule(rule);
				bool createdNew;
				sm_Lock = new Mutex(false, DLL_LOCK_NAME, out createdNew, securitySettings);

				Assembly me = Assembly.GetExecutingAssembly();
				string nameSpace = typeof(NativeLib).Namespace;
				// For example, this yields "JaldeMex.Activate.Native.RapidActivate.Native.dll".
				string resource = String.Format("{0}.{1}", nameSpace, NativeLibDll);
				Assembly nativeAsm = null;
				sm_Lock.WaitOne();

				try
				{
					// Cleanup failure is not fatal: on first run the folder does not exist,
					// Directory.GetFiles throws, and the extraction still goes ahead.
					DeleteExisting();
				}
				catch(Exception ex)
				{
					LOG.WARN("Failed to clean up old libraries: {0}", ex.Message);
				}

				// If the resource is missing this is null, and the first Read in LoadNativeAsm
				// throws into the outer catch.
				Stream res = me.GetManifestResourceStream(resource);
				try
				{
					nativeAsm = LoadNativeAsm(res);
				}
				finally
				{
					if(res != null)
					{
						res.Dispose();
					}
				}

				// Released only after the copy is written and loaded, so another process's cleanup
				// cannot delete the file mid-write.
				sm_Lock.ReleaseMutex();

				string interfaceName = String.Format("{0}.{1}", nameSpace, NativeLibName);
				foreach(Type t in nativeAsm.GetTypes())
				{
					if(t.FullName == interfaceName)
					{
						sm_type = t;
						break;
					}
				}
				if(sm_type == null)
				{
					throw new ApplicationException("Couldn't find the native library type");
				}
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to load native library:\n{0}", ex.ToString());
			}
		}

		/// <summary>
		/// Each call writes to a fresh GUID-based file name, so a copy still held open by another
		/// process is never overwritten.
		/// </summary>
		static Assembly LoadNativeAsm(Stream input)
		{
			// Make sure the temp folder is there
			string tmpDir = Path.Combine(Path.GetTempPath(), TempLibFolder);
			if(!Directory.Exists(tmpDir))
			{
				Directory.CreateDirectory(tmpDir);
			}

			// Generate a name for the unmanaged dll
			tmpDir = Path.Combine(tmpDir, "lib" + Guid.NewGuid().ToString("N") + ".nat");

			// Copy the library out to the temp file
			using(FileStream fs = File.OpenWrite(tmpDir))
			{
				byte[] buf = new byte[BufLen];
				int read = 0;

				while((read = input.Read(buf, 0, BufLen)) > 0)
				{
					fs.Write(buf, 0, read);
				}
			}

			// Load the assembly
			Assembly tmpAsm = Assembly.LoadFrom(tmpDir);

			// Validate the assembly: its public key must match this assembly's
			Assembly.GetExecutingAssembly().GetName();
			// The loaded assembly is accepted only if its public key matches this assembly's byte
			// for byte; the lengths are checked first so the loop cannot index past either array.
			byte[] executingAssemblysPublicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
			byte[] tmpPublicKey = tmpAsm.GetName().GetPublicKey();
			if(executingAssemblysPublicKey.Length != tmpPublicKey.Length)
			{
				throw new ArgumentException("Invalid native library");
			}
			for(int i = 0; i < tmpPublicKey.Length; i++)
			{
				if(tmpPublicKey[i] != executingAssemblysPublicKey[i])
				{
					throw new ArgumentException("Invalid native library");
				}
			}
			return tmpAsm;
		}

		/// <summary>
		/// Per-file delete errors are logged and skipped; a missing folder throws to the caller.
		/// </summary>
		static void DeleteExisting()
		{
			string tmpDir = Path.Combine(Path.GetTempPath(), TempLibFolder);
			string[] files = Directory.GetFiles(tmpDir);
			for(int i = 0; i < files.Length; i++)
			{
				try
				{
					File.Delete(files[i]);
				}
				catch(Exception ex)
				{
					LOG.ERROR("Failed to delete file '{0}': {1}", files[i], ex.Message);
				}
			}
		}

		/// <summary>
		/// Central guard: every reflective call goes through here and fails fast when loading
		/// failed.
		/// </summary>
		static Type RANative
		{
			get
			{
				if(!HaveNativeLib)
				{
					throw new InvalidOperationException("No native library support");
				}
				return sm_type;
			}
		}

		#endregion

		#region Properties and Methods
		public static bool HaveNativeLib
		{
			get
			{
				return sm_type != null;
			}
		}

		public static bool IsRunningInVM
		{
			get
			{
				// An empty Type array selects the parameterless overload; the null target is used
				// because the method is static.
				MethodInfo isRunning = RANative.GetMethod(IsRunningInVMName, new Type[0]);
				return (bool)isRunning.Invoke(null, null);
			}
		}

		/// <summary>Gets a string of mac addresses</summary>
		public static string[] GetMacStrings()
		{
			ArrayList list;
			string[] macStrs;
			try
			{
				MethodInfo getAdapters = RANative.GetMethod(GetMacAddressesName, new Type[0]);
				// If the result is not an ArrayList, 'as' gives null and list.Count throws; that
				// and any non-string element in ToArray are logged and rethrown as
				// InvalidOperationException.
				list = getAdapters.Invoke(null, null) as ArrayList;
				LOG.INFO("Found {0} network adapters", list.Count);
				macStrs = (string[])list.ToArray(typeof(string));
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to get mac address string: {0}", ex.Message);
				throw new InvalidOperationException("Failed to get mac address");
			}

			return macStrs;
		}

		/// <summary>Gets a string of hardware device ids</summary>
		public static string[] GetHWStrings()
		{
			// Same pattern as GetMacStrings: any reflection, cast or conversion failure becomes
			// InvalidOperationException.
			ArrayList list;
			string[] hwStrs;
			try
			{
				MethodInfo getAdapters = RANative.GetMethod(GetHarwareName, new Type[0]);
				list = getAdapters.Invoke(null, null) as ArrayList;
				LOG.INFO("Found {0} hardware devices", list.Count);
				hwStrs = (string[])list.ToArray(typeof(string));
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to get hardware string: {0}", ex.Message);
				throw new InvalidOperationException("Failed to get hardware string");
			}

			return hwStrs;
		}

		/// <summary>Gets a string of processor keys</summary>
		public static string[] GetProcStrings()
		{
			ArrayList list;
			string[] hwStrs;
			try
			{
				MethodInfo getAdapters = RANative.GetMethod(GetProcStringsName, new Type[0]);
				list = getAdapters.Invoke(null, null) as ArrayList;
				LOG.INFO("Found {0} processors", list.Count);
				hwStrs = (string[])list.ToArray(typeof(string));
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to get processor string: {0}", ex.Message);
				throw new InvalidOperationException("Failed to get processor string");
			}

			return hwStrs;
		}

		/// <summary>Gets a string of disk vendors and serial NOs.</summary>
		public static string[] GetDiskStrings()
		{
			ArrayList list;
			string[] diskStrs;
			try
			{
				MethodInfo getAdapters = RANative.GetMethod(GetDiskStringsName, new Type[0]);
				list = getAdapters.Invoke(null, null) as ArrayList;
				LOG.INFO("Found {0} hard disk drives", list.Count);
				diskStrs = (string[])list.ToArray(typeof(string));
			}
			catch(Exception ex)
			{
				LOG.ERROR("Failed to get disk string: {0}", ex.Message);
				throw new InvalidOperationException("Failed to get disk string");
			}

			return diskStrs;
		}

		#endregion

		/// <summary>
		/// Throws so the class is used only through its static members.
		/// </summary>
		private NativeLib()
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}
	}
}
