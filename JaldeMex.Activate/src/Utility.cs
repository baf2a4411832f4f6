using System;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Security.Cryptography;
using System.ComponentModel.Design;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;
using System.Security;  
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using JaldeMex.Activate.Native;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Provides operations for general utilities and implemented algorithms.
	/// </summary>
	internal sealed class Utility
	{
		// Separates MachineID sections
		const string MachineIDSeparator = "*************";

		#region MachineID Operations
		/// <summary>
		/// Returns the number identical strings between two subsets
		/// </summary>
		static int CompareArrays(string[] localArr, string[] licenseArr)
		{
			if(localArr == null || licenseArr == null)
			{
				throw new ArgumentException("Invalid device string array");
			}

			int cnt = 0;

			for(int i = 0; i < localArr.Length; i++)
			{
				for(int j = 0; j < licenseArr.Length; j++)
				{
					if(localArr[i] == licenseArr[j])
					{
						cnt++;
						break;
					}
				}
			}

			return cnt;
		}
	
		/// <summary>
		/// Check if the current machine matches the target string
		/// </summary>
		public static bool CheckMachineID(string fromLic)
		{
			string curLine;
			ArrayList strList = new ArrayList();
			StringReader reader = new StringReader(FromUTFBase64String(fromLic));
			
			// Read the next section
			while((curLine = reader.ReadLine()) != null &&
					curLine != MachineIDSeparator)
			{
				strList.Add(curLine);
			}
			string[] macLic = (string[])strList.ToArray(typeof(string));
			strList.Clear();

			// Read the next section
			while((curLine = reader.ReadLine()) != null &&
					curLine != MachineIDSeparator)
			{
				strList.Add(curLine);
			}
			string[] hwLic = (string[])strList.ToArray(typeof(string));
			strList.Clear();

			// Read the next section
			while((curLine = reader.ReadLine()) != null &&
					curLine != MachineIDSeparator)
			{
				strList.Add(curLine);
			}
			string[] diskLic = (string[])strList.ToArray(typeof(string));
			strList.Clear();

			// Read the next section
			while((curLine = reader.ReadLine()) != null &&
					curLine != MachineIDSeparator)
			{
				strList.Add(curLine);
			}
			string[] procLic = (string[])strList.ToArray(typeof(string));

			string[] macStrs = NativeLib.GetMacStrings();
			string[] ipStrs = NativeLib.GetHWStrings();
			string[] diskStrs = NativeLib.GetDiskStrings();
			string[] procStrs = NativeLib.GetProcStrings();

			int macSame = CompareArrays(macStrs, macLic);
			int ipSame = CompareArrays(ipStrs, hwLic);
			int diskSame = CompareArrays(diskStrs, diskLic);
			int procSame = CompareArrays(procStrs, procLic);

			if(macLic.Length - macStrs.Length > 4)
			{
				LOG.DEBUG("Machine has more than 4 fewer matching network adapters");
				LOG.ERROR("Failed to match local machine with licensed machine");
				throw new ArgumentException("Failed to match local machine with licensed machine");
			}
			if(diskLic.Length - diskStrs.Length > 4)
			{
				LOG.INFO("Machine has more than 4 fewer matching hard disk drives");
				LOG.ERROR("Failed to match local machine with licensed machine");
				throw new ArgumentException("Failed to match local machine with licensed machine");
			}
			if(hwLic.Length - ipStrs.Length > 5)
			{
				LOG.INFO("Machine has more than 5 fewer matching hardware devices");
				LOG.ERROR("Failed to match local machine with licensed machine");
				throw new ArgumentException("Failed to match local machine with licensed machine");
			}

			if((macSame == 0 && diskSame == 0) ||
				(macSame == 0 && procSame == 0) ||
				(diskSame == 0 && procSame == 0))
			{
				LOG.INFO("Too much hardware has changed");
				LOG.ERROR("Failed to match local machine with licensed machine");
				throw new ArgumentException("Failed to check machine ID");
			}
			if(ipSame < (hwLic.Length / 2d))
			{
				LOG.INFO("More than half the hardware devices have changed");
				LOG.ERROR("Failed to match local machine with licensed machine");
				throw new ArgumentException("Failed to check machine ID");
			}

			return true;
		}

		/// <summary>
		/// Return a hash of the local machine
		/// </summary>
		public static string GetMachineIDHash()
		{
			string[] macStrs = NativeLib.GetMacStrings();
			if(macStrs == null || macStrs.Length < 1)
			{
				macStrs = NativeLib.GetDiskStrings();
			}
			string[] procStrs = NativeLib.GetProcStrings();

			StringBuilder sb = new StringBuilder();
			foreach(string tmp in macStrs)
			{
				sb.Append(tmp);
			}
			foreach(string tmp in procStrs)
			{
				sb.Append(tmp);
			}

			return GetStringHash(sb.ToString());
		}

		public static string GetStringHash(string value)
		{
			CheckNotNullOrEmtpy(value);

			SHA1Managed cryp = new SHA1Managed();
			return Convert.ToBase64String(cryp.ComputeHash(Encoding.UTF8.GetBytes(value)));
		}

		/// <summary>
		/// Returns a string of the current machine's identifiers
		/// The output string can be used for generating a license
		/// </summary>
		public static string GetMachineID()
		{
			string[] macStrs = NativeLib.GetMacStrings();
			string[] ipStrs = NativeLib.GetHWStrings();
			string[] diskStrs = NativeLib.GetDiskStrings();
			string[] procStrs = NativeLib.GetProcStrings();
			if((macStrs == null || macStrs.Length < 1) &&
				(diskStrs == null || diskStrs.Length < 1))
			{
				throw new InvalidOperationException("Machine has no local network adapters or hard disk drives");
			}
			if(ipStrs == null || ipStrs.Length < 4)
			{
				throw new InvalidOperationException("Machine has less than 4 PCI devices");
			}
			if(procStrs == null || procStrs.Length < 1)
			{
				throw new InvalidOperationException("Machine has no processors");
			}

			StringWriter strWriter = new StringWriter();

			// mac addresses
			for(int i = 0; i < macStrs.Length; i++)
			{
				strWriter.WriteLine(macStrs[i]);
			}
			strWriter.WriteLine(MachineIDSeparator);

			// hardware ids
			for(int i = 0; i < ipStrs.Length; i++)
			{
				strWriter.WriteLine(ipStrs[i]);
			}
			strWriter.WriteLine(MachineIDSeparator);

			// disk ids
			for(int i = 0; i < diskStrs.Length; i++)
			{
				strWriter.WriteLine(diskStrs[i]);
			}
			strWriter.WriteLine(MachineIDSeparator);

			// proc ids
			for(int i = 0; i < procStrs.Length; i++)
			{
				strWriter.WriteLine(procStrs[i]);
			}
			strWriter.WriteLine(MachineIDSeparator);

			return ToUTFBase64String(strWriter.ToString());
		}
		#endregion

		#region Strong Name
		/// <summary>
		/// Returns a base 64 string of the assembly name SHA1 hash
		/// </summary>
		public static string GetAssemblyName(Assembly entry)
		{
			GetStrongName(entry);
			string sn = Convert.ToBase64String(new Hash(entry).SHA1);
			LOG.DEBUG("StrongName = '{0}'", sn);

			return sn;
		}

		/// <summary>
		/// Returns a base 64 string of the raw strong name certificate.
		/// </summary>
		public static string GetStrongName(Assembly entry)
		{
			byte[] publicKey = entry.GetName().GetPublicKey();
			if(publicKey == null || publicKey.Length == 0)
			{
				LOG.ERROR("Assembly is not strong named");
				throw new ArgumentException("Assembly is not strong named");
			}

			string sn = Convert.ToBase64String(publicKey);
			LOG.DEBUG("StrongName Cert = '{0}'", sn);

			return sn;
		}

		/// <summary>
		/// Returns a base 64 string of the public key certificate.
		/// </summary>
		public static string GetCertificate(Assembly entry)
		{
			// Is the assembly signed?
			X509Certificate cert = X509Certificate.CreateFromSignedFile(entry.Location);
			if(cert == null)
			{
				throw new ArgumentException("Assembly has not been code signed");
			}

			string cr = cert.GetPublicKeyString();
			if(cr == null)
			{
				throw new ArgumentException("Assembly has not been code signed");
			}

			LOG.DEBUG("Certificate = '{0}'", cr);

			return cr;
		}
		#endregion

		public static void CompareMachineIDs(string id1, string id2, out string compareText)
		{
			string curLine;
			List<string> machineID = new List<string>();
			List<string[]> strList = new List<string[]>();

			// Hardware data
			List<string[]> hwData= new List<string[]>();
			// Disk data
			List<string[]> diskData = new List<string[]>();
			// Processor data
			List<string[]> procData = new List<string[]>();

			// read in all the data
			foreach(string id in new string[]{id1, id2})
			{
				StringReader reader = new StringReader(FromUTFBase64String(id));

				// Read the next section
				while((curLine = reader.ReadLine()) != null &&
						curLine != MachineIDSeparator)
				{
					machineID.Add(curLine);
				}
				strList.Add(machineID.ToArray());
				machineID.Clear();
				
				// Read the next section
				while((curLine = reader.ReadLine()) != null &&
						curLine != MachineIDSeparator)
				{
					machineID.Add(curLine);
				}
				hwData.Add(machineID.ToArray());
				machineID.Clear();

				// Read the next section
				while((curLine = reader.ReadLine()) != null &&
						curLine != MachineIDSeparator)
				{
					machineID.Add(curLine);
				}
				diskData.Add(machineID.ToArray());
				machineID.Clear();

				// Read the next section
				while((curLine = reader.ReadLine()) != null &&
						curLine != MachineIDSeparator)
				{
					machineID.Add(curLine);
				}
				procData.Add(machineID.ToArray());
				machineID.Clear();
			}
			string cmpText = "";
			cmpText += "\nMAC Addresses:\n";
			for(int i = 0; i < strList.Count; i++)
			{
				cmpText += string.Format("License{0}:", i);
				foreach(string line in strList[i])
				{
					cmpText += " " + line;
				}
				cmpText += "\n";
			}
			cmpText += "\nHardware IDs:\n";
			for(int i = 0; i < hwData.Count; i++)
			{
				cmpText += string.Format("License{0}:", i);
				foreach(string line in hwData[i])
				{
					cmpText += " " + line;
				}
				cmpText += "\n";
			}
			cmpText += "\nDisk IDs:\n";
			for(int i = 0; i < diskData.Count; i++)
			{
				cmpText += string.Format("License{0}:", i);
				foreach(string line in diskData[i])
				{
					cmpText += " " + line;
				}
				cmpText += "\n";
			}
			cmpText += "\nProc IDs:\n";
			for(int i = 0; i < procData.Count; i++)
			{
				cmpText += string.Format("License{0}:", i);
				foreach(string line in procData[i])
				{
					cmpText += " " + line;
				}
				cmpText += "\n";
			}

			compareText = cmpText;
		}

		#region Common Argument Checks
		public static void CheckNotNull(Object arg)
		{
			if(arg == null)
			{
				throw new ArgumentNullException();
			}
		}

		public static void CheckNotNullOrEmtpy(string arg)
		{
			if(arg == null || arg == String.Empty)
			{
				throw new ArgumentException();
			}
		}

		#endregion

		#region Encrypt/Decrypt

		public static string Encrypt(string pass, string input)
		{
			return Encrypt(pass, input, false);
		}

		public static string Encrypt(string pass, string input, bool code)
		{
			// SHA1 hash the input password
			HashAlgorithm ha = new SHA1Managed();
			byte[] digest = ha.ComputeHash(Encoding.UTF8.GetBytes(pass));

			// Create the key - Rijndael 128
			byte[] rgbKey = new byte[16];
			Buffer.BlockCopy(digest, 0, rgbKey, 0, 16);

			// Create the algorithm
			RijndaelManaged rm = new RijndaelManaged();
			rm.Key = rgbKey;
			rm.IV = rgbKey;

			// Encrypt the input
			MemoryStream mWrite = new MemoryStream();
			ICryptoTransform wTrans = rm.CreateEncryptor(rm.Key, rm.IV);
			CryptoStream csWrite = new CryptoStream(mWrite, wTrans, CryptoStreamMode.Write);
			StreamWriter sw = new StreamWriter(csWrite);
			sw.Write(input);
			sw.Close();
			csWrite.Close();
			mWrite.Close();

			// return the results as a base64 encoded string
			return ToSplitBase64String(mWrite.ToArray(), code);
		}

		public static string Decrypt(string pass, string input)
		{
			// SHA1 hash the input password
			HashAlgorithm ha = new SHA1Managed();
			byte[] digest = ha.ComputeHash(Encoding.UTF8.GetBytes(pass));

			// Create the key - Rijndael 128
			byte[] rgbKey = new byte[16];
			Buffer.BlockCopy(digest, 0, rgbKey, 0, 16);

			// Create the algorithm
			RijndaelManaged rm = new RijndaelManaged();
			rm.Key = rgbKey;
			rm.IV = rgbKey;

			// Decrypt the input
			MemoryStream mRead = new MemoryStream(Convert.FromBase64String(input));
			ICryptoTransform rTrans = rm.CreateDecryptor(rm.Key, rm.IV);
			CryptoStream csRead = new CryptoStream(mRead, rTrans, CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(csRead);

			// Decrypt
			return sr.ReadToEnd();
		}

		#endregion

		#region Key Encrypt/Decrypt
		public static string Encrypt(RSA key, string input)
		{
			RSACryptoServiceProvider privKey = key as RSACryptoServiceProvider;

			// Create the algorithm
			RijndaelManaged alg = new RijndaelManaged();
			alg.GenerateKey();
			alg.GenerateIV();

			// Encrypt the key/iv
			string encKey = Convert.ToBase64String(privKey.Encrypt(alg.Key, false));
			string encIV = Convert.ToBase64String(privKey.Encrypt(alg.IV, false));

			// Encrypt the input
			MemoryStream mWrite = new MemoryStream();
			ICryptoTransform wTrans = alg.CreateEncryptor(alg.Key, alg.IV);
			CryptoStream csWrite = new CryptoStream(mWrite, wTrans, CryptoStreamMode.Write);
			StreamWriter sw = new StreamWriter(csWrite);
			sw.Write(input);
			sw.Close();
			csWrite.Close();
			mWrite.Close();
			
			// return the results as a base64 encoded string
			// The key and input are base64 encoded separately
			// to allow for a four line file to be dumped with
			// the license for easier handling and parsing
			StringWriter strwriter = new StringWriter();
			strwriter.WriteLine(encKey);
			strwriter.WriteLine(encIV);
			strwriter.WriteLine(Convert.ToBase64String(mWrite.ToArray()));
			strwriter.Close();

			return Convert.ToBase64String(Encoding.UTF8.GetBytes(strwriter.ToString()));
		}

		public static string Decrypt(RSA key, string input)
		{
			RSACryptoServiceProvider privKey = key as RSACryptoServiceProvider;

			// Create the algorithm
			RijndaelManaged alg = new RijndaelManaged();

			// Read in the key and input
			string tmp = Encoding.UTF8.GetString(Convert.FromBase64String(input));
			StringReader strreader = new StringReader(tmp);
			alg.Key = privKey.Decrypt(Convert.FromBase64String(strreader.ReadLine()), false);
			alg.IV = privKey.Decrypt(Convert.FromBase64String(strreader.ReadLine()), false);
			
			// Decrypt the input
			MemoryStream mRead = new MemoryStream(Convert.FromBase64String(strreader.ReadLine()));
			ICryptoTransform rTrans = alg.CreateDecryptor(alg.Key, alg.IV);
			CryptoStream csRead = new CryptoStream(mRead, rTrans, CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(csRead);

			// Decrypt
			return sr.ReadToEnd();
		}
		#endregion

		#region String Formatting

		internal static string FromUTFBase64String(string value)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(value));
		}

		/// <summary>
		/// Converts a byte array to a split base 64 string
		/// </summary>
		internal static string ToSplitBase64String(byte[] value, bool code)
		{
			StringBuilder sb = new StringBuilder();

			string full = Convert.ToBase64String(value);
			for(int i = 0; i < full.Length; i += 50)
			{
				if(code)
				{
					sb.Append("\t\t\"");
				}
				
				int cLen = Math.Min(50, (full.Length - i));
				sb.Append(full.Substring(i, cLen));

				if(code)
				{
					sb.Append("\"");

					if(cLen == 50 && i + cLen != full.Length)
					{
						sb.Append(" +");
					}
				}
				
				sb.Append(Environment.NewLine);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Converts a string to a UTF8 encoded base 64 string
		/// </summary>
		internal static string ToUTFBase64String(string value)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
		}
		#endregion

		#region DateTime Min & Max
		//RAD-47
		//In .NET 1.1 converting local DateTime.Min and MaxValue to universal
		//was leaving the computed time zone offset and was causing a value
		//overflow error.  Here we explicitly account for the time zone
		//when min and max values are set.  These min and max values will
		//be valid for any time zone (2 year offset is used).
		//
		//In .NET 2.0 DateTimeKind.Unspecified values can be converted to
		//UTC yielding the original values DateTime.Min and MaxValue.
		static readonly DateTime sm_minDateTime = DateTime.MinValue.ToUniversalTime().AddYears(2);
		static readonly DateTime sm_maxDateTime = DateTime.MaxValue.ToUniversalTime().AddYears(-2);

		public static bool IsMinDateTime(DateTime value)
		{
			return value <= sm_minDateTime;
		}

		public static bool IsMaxDateTime(DateTime value)
		{
			return value >= sm_maxDateTime;
		}
		#endregion

		private Utility()  // Disallow instances to be created at all
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}
	}
}
