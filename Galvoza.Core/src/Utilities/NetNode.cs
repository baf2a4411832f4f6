/*
 * Extends IPEndPoint with parsing of address strings and with IsLocal and IsMulticast flags that
 * Initialise computes from the address and port. A static copy of this machine's DNS host entry,
 * guarded by sm_stateLock, is filled by the static constructor and refreshed by every Initialise.
 * HostName, LocalAddress, LocalAddressList, Aliases and the IsLocal test read that copy under the
 * lock. LocalIpV4Addr does not use it; instead it asks WMI for the IPv4 addresses of enabled
 * adapters. The node serialises to XML as an ipAddress and port pair.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Xml.Schema;
using System.Xml.Serialization;

using Galvoza.Core.Logging;

namespace Galvoza.Core.Utilities
{
using System.Management;
using System.Text.RegularExpressions;
using System.Collections.Generic;

	/// <summary>Simple class to combine an IP address and a port</summary>
	public class NetNode : IPEndPoint, IXmlSerializable
	{
		private static IPHostEntry sm_hostEntry;
		private static object sm_stateLock;
		private bool m_isMulticast;
		private bool m_isLocal;

		static NetNode ()
		{
			sm_stateLock = new object();
			UpdateState();
		}

		private static void UpdateState ()
		{
			IPHostEntry hostEntry = Dns.GetHostEntry (Dns.GetHostName());
			lock (sm_stateLock)
			{
				if (sm_hostEntry == null || ! sm_hostEntry.Equals(hostEntry))
				{
					sm_hostEntry = hostEntry;
				}
			}
		}

		public static IPAddress[] LocalIpV4Addr
		{
			get
			{
				try
				{
			    // WMI lists adapters with IP enabled; each one's IPAddress property holds its
			    // addresses as strings.
			    ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
					ManagementObjectCollection queryCollection = query.Get();

					List<IPAddress> ipAddrList = new List<IPAddress>();
					foreach (ManagementObject mo in queryCollection)
					{
						foreach (string strIp in (string[])mo["IPAddress"])
						{
							System.Net.IPAddress oIp;
							// Only parsable IPv4 addresses are kept; IPv6 entries are dropped.
							if (System.Net.IPAddress.TryParse(strIp,out oIp) &&
								oIp.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
								)
							{
								ipAddrList.Add(oIp);
							}

						}
					}
					return ipAddrList.ToArray();

				}
				catch (Exception ex)
				{
					LOG.ERROR_EX("Program.LocalIpV4Addr",
						"Exception while using WMI to retrieve addresses", ex.ToString());
				}
				// Any exception from the WMI query leaves a single loopback address as the result.
				return new IPAddress[] {IPAddress.Parse("127.0.0.1")};
			}
		}

		private static IPAddress GetIPv4LocalAddress (IPAddress[] aAddr)
		{
			// Returns the first IPv4 address in list order; a list with none throws.
			for (int i = 0; i < aAddr.Length; i++)
			{
				if (aAddr[i].AddressFamily == AddressFamily.InterNetwork)
				{
					return aAddr[i];
				}
			}
			throw new InvalidOperationException ("IPv4 address does not exist in address list");
		}

		public static NetNode ParseAddressString (string address)
		{
			NetNode newNet = new NetNode();
			if (address == null)
			{
				throw new ArgumentNullException();
			}
			address = address.Trim();

			
			Regex checkIP = new Regex("(?<First>2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.(?<Second>2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.(?<Third>2[0-4]\\d|25[0-5]|[01]?\\d\\d?)\\.(?<Fourth>2[0-4]\\d|25[0-5]|[01]?\\d\\d?)");
			Match m = checkIP.Match(address);
			bool bIsIP = m.Success;
			 
			int offset = address.IndexOf (':');
			if (offset > 0)
			{
				// Split the string in two bits
				string part = address.Substring(0, offset);
				newNet.Port = int.Parse (address.Substring (offset + 1));
				// Try and parse the bit before the colon as an IP address
				// otherwise try and turn it into an IP address
				try
				{
					newNet.Address = IPAddress.Parse (part);
				}
				catch (Exception)
				{
					if (bIsIP)
					{
						newNet.Address = IPAddress.Parse (part);
					}
					else
					{
						// A name such as "server:80" is resolved by DNS and its first IPv4 address
						// taken.
						newNet.Address = GetIPv4LocalAddress (Dns.GetHostAddresses(part));
					}
				}
			}
			else
			{
				// It's got no colon, so either it's just an IP address,
				// or it's just a port
				try
				{
					offset = address.IndexOf (".");
					if (offset < 0)
					{
						// just a port
						newNet.Port = int.Parse (address);
					}
					else if (bIsIP)
					{
						newNet.Address = IPAddress.Parse (address);
					}
					else
					{
						newNet.Address = GetIPv4LocalAddress(Dns.GetHostAddresses(address));
					}
				}
				catch (Exception)
				{
					if (bIsIP)
					{
						newNet.Address = IPAddress.Parse (address);
					}
					else
					{
						newNet.Address = GetIPv4LocalAddress(Dns.GetHostAddresses(address));
					}

				}
			}
			// newNet skips Initialise, so its IsLocal and IsMulticast stay false; the
			// NetNode(string) constructor passes it to NetNode(IPEndPoint), which computes them.
			return (newNet);
		}

		public static bool IsMulticastAddress (string addrAndPort)
		{
			NetNode newNode = ParseAddressString (addrAndPort);
			return IsMulticastAddress (newNode.Address);
		}

		public static bool IsMulticastAddress (IPAddress addr)
		{
			// Raw value test...
			byte [] v4Bytes = addr.GetAddressBytes();

      // First byte from 224 -> 239 is multicast
      return v4Bytes[0] >= 224 && v4Bytes[0] <= 239;
    }

		public static string HostName
		{
			get {
				string result;

				lock (sm_stateLock)
				{
					result = sm_hostEntry.HostName;
				}

				return result;
			}
		}

		public static IPAddress LocalAddress
		{
			get {
				IPAddress result;

				lock (sm_stateLock)
				{
					result = GetIPv4LocalAddress(sm_hostEntry.AddressList);
				}
				return result;
			}
		}

		public static IPAddress[] LocalAddressList
		{
			get {
				IPAddress[] resultArray;

				lock (sm_stateLock)
				{
					// A clone is returned so callers cannot change the cached array.
					resultArray = (IPAddress[])sm_hostEntry.AddressList.Clone();
				}

				return resultArray;
			}
		}

		public static string[] Aliases
		{
			get {
				string[] resultArray;

				lock (sm_stateLock)
				{
					resultArray = (string[])sm_hostEntry.Aliases.Clone();
				}

				return resultArray;
			}
		}

		public NetNode (EndPoint ep) : base (0L, 0)
		{
			if (! (ep is IPEndPoint)) 
			{
				throw new ArgumentException ("Cannot convert to IPEndPoint", "ep");
			}
			IPEndPoint asIpEndpoint = ep as IPEndPoint;
			Initialise (asIpEndpoint.Address, asIpEndpoint.Port);
		}

		public NetNode (IPEndPoint ep) : base (0L, 0)
		{
			Initialise (ep.Address, ep.Port);
		}

		public NetNode () : base (0L, 0)
		{
		}

		public NetNode (UInt64 addr, int port) : base (0L, 0)
		{
			Initialise (new IPAddress ((long)addr), port);
		}

		public NetNode (UInt64 addr) : this (addr, 0)
		{
		}

		public NetNode (string addrAndPort) :
			this (ParseAddressString(addrAndPort))
		{
		}

		public NetNode (string addr, UInt16 port) : base (0L, 0)
		{
			Initialise (IPAddress.Parse (addr), port);
		}

		public NetNode (string addr, int port) : base (0L, 0)
		{
			Initialise (IPAddress.Parse (addr), port);
		}
			
		public NetNode (IPAddress addr, UInt16 port) : base (0L, 0)
		{
			Initialise (addr, port);
		}

		public NetNode (IPAddress addr, int port) : base (0L, 0)
		{
			Initialise (addr, port);
		}

		public NetNode (int port) : base (0L, 0)
		{
			Initialise (IPAddress.Any, port);
		}

		private void Initialise (IPAddress addr, int port)
		{
			// Refreshing the cache on every construction keeps the IsLocal test below in step with
			// the host's current addresses.
			UpdateState();

			Address = addr;
			Port = port;

			// Determine multicast status, anything else must have a destination port
			m_isMulticast = IsMulticastAddress (addr);
			// A multicast address with port 0 is refused; other addresses may keep port 0.
			if (m_isMulticast && port == 0)
			{
				throw new ArgumentException ("Must specify a port for a multicast address");
			}

			// Determine whether it's a local address
			m_isLocal = Address.Equals (IPAddress.Loopback) || 
						Address.Equals (IPAddress.Any)
					;
			if (! m_isLocal)
			{
				IPAddress[] localAddr = LocalAddressList;
				for (int i = 0; i < localAddr.Length; i++)
				{
					if (Address.Equals (localAddr[i]))
					{
						m_isLocal = true;
					}
				}
			}
		}

		public bool IsLocal
		{
			get {
				return m_isLocal;
			}
		}

		public bool IsMulticast
		{
			get {
				return m_isMulticast;
			}
		}

		public UInt32 AddressAsUInt32 (bool network)
		{
			// Get the address
			byte[] addr = Address.GetAddressBytes();
			// Change it over if we must
			if (BitConverter.IsLittleEndian)
			{
				if (network == true)
				{
					Array.Reverse (addr);
				}
			}
			// As a uInt32
			return BitConverter.ToUInt32 (addr, 0);
		}

		/// <summary>
		/// On a little-endian host network true swaps the port bytes: 8080 (0x1F90) becomes 0x901F
		/// = 36895.
		/// </summary>
		public UInt16 PortAsUInt16 (bool network)
		{
			if (BitConverter.IsLittleEndian)
			{
				if (network == true)
				{
					byte[] portBytes = BitConverter.GetBytes ((UInt16)Port);
					Array.Reverse (portBytes);
					return BitConverter.ToUInt16 (portBytes, 0);
				}
			}
			return (UInt16)Port;
		}

		#region Serialization

		public void WriteXml(System.Xml.XmlWriter xw)
		{
			// Writes a NetNode element holding ipAddress and port text elements; ReadXml expects
			// this same layout.
			xw.WriteStartElement("NetNode");

			xw.WriteStartElement("ipAddress");
			xw.WriteString(this.Address.ToString());
			xw.WriteEndElement();

			xw.WriteStartElement("port");
			xw.WriteString(this.Port.ToString());
			xw.WriteEndElement();

			xw.WriteEndElement();			
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// This reads Address and Port and then runs Initialise, so IsLocal and IsMulticast
		/// are recomputed.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader xr)
		{
			// The first start element is the wrapper XmlSerializer writes around the object, which
			// WriteXml does not write itself; the NetNode element follows.
			xr.ReadStartElement();
			xr.ReadStartElement("NetNode");

			xr.ReadStartElement("ipAddress");
			this.Address = IPAddress.Parse(xr.ReadString());
			xr.ReadEndElement();

			xr.ReadStartElement("port");
			this.Port = Int32.Parse(xr.ReadString());
			xr.ReadEndElement();

			xr.ReadEndElement();			
			xr.ReadEndElement();
			Initialise(this.Address, this.Port);
		}
		#endregion Serialization

		public override string ToString()
		{
			return string.Format("{0}:{1}", this.Address.ToString(), this.Port.ToString());
		}
	}
}
