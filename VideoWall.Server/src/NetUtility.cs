namespace VideoWall.Server
{
	using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Diagnostics;
    using System.Management;
    using Microsoft.Win32;

    /// <summary>
	/// Contains utility methods for querying and updating the 
	/// network configuration.
	/// </summary>
	internal static class NetUtility
	{
		//
        // private constants
		//
		private const string NET_KEY = 
        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards";
		/// <summary>
		/// The adapter's service name is appended to this path to reach its TCP/IP settings.
		/// </summary>
		private const string SVC_KEY =
        @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\";
        
		//
        // public methods
		//
        
		/// <summary>
		/// Obtains network configuration information for the current device.
		/// </summary>
		/// <param name="ipAddr">Assigned IP Address.</param>
		/// <param name="subnet">Assigned Subnet Mask.</param>
		/// <param name="gateway">Assigned Gateway.</param>
		/// <param name="dnsServer">Assigned DNS Server.</param>
		/// <param name="isDhcp">DHCP is on(true) or off(false) </param>
		/// <exception cref="ApplicationException">Thrown if network interface cannot be queried</exception>
		public static void GetIPConfig(out string ipAddr, out string subnet, 
                        out string gateway, out string dnsServer, out bool isDhcp)
		{
            // Only the adapter whose address equals this value is reported. Every other card is
            // skipped.
            String ip = LocalIpV4Addr();         // must match this IpAddr

			RegistryKey rkNet = Registry.LocalMachine.OpenSubKey(NET_KEY);
			if (rkNet == null)
			{
				throw new ApplicationException("Failed to query networking subsystem");
			}

			// this retrieves all the interface names on
			// the system. even if they are disconnected
			// so we can't assume these are valid
			string[] sKeyNames = rkNet.GetSubKeyNames();
			// An empty card list throws here, before the key is closed.
			if (sKeyNames.Length < 1)
			{
				throw new ApplicationException("Failed to find primary network interface");
			}
			rkNet.Close();

			// now we need to read in the subkeys
			string svc = null;
            // Cards are tried in registry order, and the first whose address matches wins.
            foreach (string sKeyName in sKeyNames)
            {
                // open adapter's "card" registry key
                string cardKey = NET_KEY + "\\" + sKeyName;
                RegistryKey rkCard = Registry.LocalMachine.OpenSubKey(cardKey);
                if (rkCard != null)
                {
                    // read adapter's service name ...
                    svc = (string)rkCard.GetValue("ServiceName");
                    svc = SVC_KEY + svc;

                    rkCard.Close();

                    // open registry key for adapter's service
                    RegistryKey rkService = Registry.LocalMachine.OpenSubKey(svc);
                    if (rkService != null)
                    {
                        // detrmine if adapter is DHCP-enabled,
                        // which determines how we read assignment-info
                        object o = rkService.GetValue("EnableDHCP");
                        // A missing EnableDHCP value counts as static.
                        bool dhcpEnabled = ((o != null) && Convert.ToBoolean(o));

                        try
                        {
                            if (dhcpEnabled)
                            {
                                // get IP address info ...
                                string dhcpIP = (string)rkService.GetValue("DhcpIPAddress");
                                // A DHCP adapter holding a different lease address is skipped.
                                if (dhcpIP == ip)
                                {
                                    isDhcp = true;
                                    ipAddr = dhcpIP;
                                    subnet = (string)rkService.GetValue("DhcpSubnetMask");
                                    string[] gws = (string[])rkService.GetValue("DhcpDefaultGateway");
                                    if ((gws != null) && (gws.Length > 0))
                                    {
                                        gateway = gws[0];
                                    }
                                    else
                                    {
                                        gateway = string.Empty;
                                    }
                                    string nameServer = (string)rkService.GetValue("DhcpNameServer");
                                    int k = nameServer.IndexOf(' ');
                                    if (k > 0)
                                    {
                                        dnsServer = nameServer.Substring(0, k);
                                    }
                                    else
                                    {
                                        dnsServer = nameServer;
                                    }
                                    return;
                                }
                                // Leaving the try block runs the finally, so the service key is
                                // closed before the next card is tried.
                                continue;
                            }
                            else
                            {
                                // get IP address info ...
                                string[] ipAddrs = (string[])rkService.GetValue("IPAddress");
                                string[] subnetMasks = (string[])rkService.GetValue("SubnetMask");
                                string[] gws = (string[])rkService.GetValue("DefaultGateway");
                                // Adapters with no configured address or mask are skipped.
                                if ((ipAddrs == null) || (ipAddrs.Length < 1) ||
                                    (subnetMasks == null) || (subnetMasks.Length < 1))
                                {
                                    continue;
                                }
                                // Only the first static address is compared, so an adapter whose
                                // matching address is listed second is not found.
                                if (ipAddrs[0] != ip)
                                {
                                    continue;
                                }

                                ipAddr = ipAddrs[0];
                                subnet = subnetMasks[0];

                                if ((gws == null) || (gws.Length < 1))
                                {
                                    gateway = string.Empty;
                                }
                                else
                                {
                                    gateway = gws[0];
                                }

                                // get name server info ...
                                isDhcp = false;
                                string nameServer = (string)rkService.GetValue("NameServer");
                                int k = nameServer.IndexOfAny(new char[] { ' ', ',' });
                                if (k > 0)
                                {
                                    dnsServer = nameServer.Substring(0, k);
                                }
                                else
                                {
                                    dnsServer = nameServer;
                                }
                            }
                        }
                        finally
                        {
                            rkService.Close();
                        }
                        return;
                    }
                }
            }
            // Reached only when no card's address matches the local address.
            throw new ApplicationException("Unable to find correct network interface");
		}

		/// <summary>
		/// Determines IP address of the "current" network interface.
		/// </summary>
		/// <returns>IP Address</returns>
		private static string LocalIpV4Addr()
		{
			string hostName = Dns.GetHostName();
			IPAddress[] arIpAddrs = Dns.GetHostAddresses(hostName);

			foreach (IPAddress ipAddr in arIpAddrs)
			{
				// The first IPv4 address in the host lookup's order decides which adapter counts
				// as current.
				if (ipAddr.AddressFamily == AddressFamily.InterNetwork)
				{
					return ipAddr.ToString();
				}
			}
			return "127.0.0.1"; // not found, so return localhost
		}

        /// <summary>
        /// Gets the MAC address of the network adapter
        /// </summary>
        /// <returns></returns>
        public static string GetMACAddress()
        {
            ManagementClass managementClass = null;
            ManagementObjectCollection instances = null;
            try
            {
                managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                instances = managementClass.GetInstances();
                foreach (ManagementObject obj in instances)
                {
                    // The first IP-enabled adapter in WMI enumeration order is used.
                    if ((bool)obj["IPEnabled"])
                    {
                        string result = obj["MacAddress"].ToString();
                        // Example: "00:1A:2B:3C:4D:5E" becomes "00-1A-2B-3C-4D-5E".
                        result = result.Replace(":", "-");
                        return result;
                    }
                }
            }
            finally
            {
                // Also runs on the early return, so both WMI objects are always released.
                if (instances != null)
                    instances.Dispose();
                if (managementClass != null)
                    managementClass.Dispose();
            }
            // Null means no adapter is IP-enabled.
            return null;
        }

		/// <summary>
		/// Run a command line utility with given arguments
		/// </summary>
		/// <param name="name">Name of utility</param>
		/// <param name="args">Command arguements</param>
		/// <param name="timeout">Time to wait for completion (in ms)</param>
        /// <exception cref="Exception">Thrown with any other errors encountered</exception>
		private static void RunProc(string name, string args, int timeout)
        {
            Process proc = new Process();
            
            proc.StartInfo.FileName = name;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

            // With UseShellExecute off, a tool that cannot be found makes Start throw, and that
            // exception reaches the caller unchanged.
            proc.Start();

            // start up timeout thread
            using (Timer timer = new Timer(
            delegate(object state)
            {
                // Runs on a pool thread after timeout ms. Disposing the timer once the process
                // exits cancels a kill that has not fired yet.
                proc.Kill();
            },
            null, timeout, Timeout.Infinite))
            {
                // wait for netsh command to finish execution ...
                proc.WaitForExit();
            }
            // Output is read only on failure. Any exit code above zero reports the text of both
            // streams in the exception.
            if (proc.ExitCode > 0)
            {
                throw new Exception(proc.StandardError.ReadToEnd() + proc.StandardOutput.ReadToEnd());
            }
            // A process ended by the timer's Kill has exit code -1 and lands here.
            if (proc.ExitCode < 0)
            {
                throw new Exception("Failed to run command");
            }
        }

		/// <summary>Turns DHCP-mode ON</summary>
        /// <exception cref="ApplicationException">Thrown if operation fails</exception>
        public static void SwitchOnDHCP()
		{
            // run the DHCP ON command line
			RunProc("netsh", "interface ip set address local dhcp", 30000);
            // Runs only if the address step succeeded, because a failure throws out of the method
            // first.
            RunProc("netsh", "interface ip set dns local dhcp", 30000);
		}

		/// <summary>
		/// Ensures a non-empty value is a plain IP address before it is
		/// passed on a command line.
		/// </summary>
		/// <param name="value">Value to check</param>
        /// <exception cref="ApplicationException">Thrown if the value is not an IP address</exception>
		private static void CheckAddress(string value)
		{
			// Null or empty passes, and the caller then decides whether to leave that value out.
			if (!string.IsNullOrEmpty(value))
			{
				IPAddress parsed;
				// Anything that does not parse as an address is refused before it is placed on the
				// netsh command line.
				if (!IPAddress.TryParse(value, out parsed))
				{
					throw new ApplicationException("Invalid address: " + value);
				}
			}
		}

		/// <summary>
		/// Set IP configuration for current device. Setting these values
		/// also reconfigures the device such that it will have these
		/// settings after every subsequent reboot.
		/// </summary>
		/// <param name="ipAddress">IP address to set</param>
		/// <param name="subnetMask">Subnet mask to set</param>
		/// <param name="gws">Gateway to set</param>
		/// <param name="dns">DNS server to set</param>
        /// <exception cref="ApplicationException">Thrown if operation fails</exception>
        public static void SetIPConfig(string ipAddress, 
            string subnetMask, string gws, string dns)
        {
            // All four values are checked before any netsh call runs, so one bad value changes
            // nothing.
            CheckAddress(ipAddress);
            CheckAddress(subnetMask);
            CheckAddress(gws);
            CheckAddress(dns);

            // generate the command line args ...
            string args;
            if ((gws != null) && (gws != string.Empty))
            {
                args = string.Format(
                "interface ip set address local static {0} {1} {2} 1", 
                ipAddress, subnetMask, gws);
            }
            else
            {
                args = string.Format(
                    "interface ip set address local static {0} {1}",
                    ipAddress, subnetMask);
            }

            // run the command line
            RunProc("netsh", args, 30000);

            // An empty DNS value runs no command, so the current DNS setting stays unchanged.
            if ((dns != null) && (dns != string.Empty))
            {
                // generate the command line args ...
                args = string.Format("interface ip set dns local static {0}", dns);

                // run the command line
                RunProc("netsh", args, 30000);
            }
		}

		/// <summary>Restart the machine</summary>
		public static void Reboot()
		{
			// run the exec
			RunProc("xpepm.exe", "-Restart", 30000);
		}
	}
}
