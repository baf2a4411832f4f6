/*
 * Reads and changes this machine's IPv4 settings. GetIPConfig resolves the host's address through
 * DNS, then walks the network card entries in the registry, follows each card's ServiceName to its
 * TCP/IP interface key, and reports the first interface whose address matches, using either its
 * DHCP-assigned or its static values. SetIPConfig and SwitchOnDHCP go the other way: they build
 * netsh command lines and run them through RunProc. RunProc waits for each process up to a timeout
 * and turns a failing exit code into an exception, and Reboot uses it too.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace VideoWall.Web.Quorum
{
    internal static class NetUtility
    {
        /// <summary>
        /// Each subkey here is one network card, and its ServiceName value names the interface
        /// subkey to look up under SVC_KEY.
        /// </summary>
        private const string NET_KEY = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\NetworkCards";
        /// <summary>
        /// The trailing backslash lets a ServiceName be appended directly to form the full
        /// interface key path.
        /// </summary>
        private const string SVC_KEY = "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\";

        /// <summary>
        /// Reads the IP configuration of the network interface that carries the host's address.
        /// </summary>
        public static void GetIPConfig(out string ipAddr, out string subnet, out string gateway, out string dnsServer, out bool isDhcp)
        {
            // This address is what an interface is matched on; interfaces with any other address
            // are skipped.
            string hostAddress = GetIPAddress();

            RegistryKey cardsKey = Registry.LocalMachine.OpenSubKey(NET_KEY);
            if (cardsKey == null)
            {
                throw new ApplicationException("Failed to query networking subsystem");
            }

            string[] cardNames = cardsKey.GetSubKeyNames();
            if (cardNames.Length < 1)
            {
                throw new ApplicationException("Failed to find primary network interface");
            }
            cardsKey.Close();

            foreach (string cardName in cardNames)
            {
                RegistryKey cardKey = Registry.LocalMachine.OpenSubKey(NET_KEY + "\\" + cardName);
                if (cardKey == null)
                    continue;

                string serviceKeyName = SVC_KEY + (string)cardKey.GetValue("ServiceName");
                cardKey.Close();

                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyName);
                if (serviceKey == null)
                    continue;

                object dhcpValue = serviceKey.GetValue("EnableDHCP");
                // A missing EnableDHCP value counts as static, and Convert.ToBoolean makes any
                // nonzero DWORD true.
                bool dhcpEnabled = dhcpValue != null && Convert.ToBoolean(dhcpValue);

                try
                {
                    if (dhcpEnabled)
                    {
                        string dhcpAddress = (string)serviceKey.GetValue("DhcpIPAddress");
                        // A continue inside the try still runs the finally block, so the service
                        // key is closed on every path.
                        if (dhcpAddress != hostAddress)
                            continue;

                        isDhcp = true;
                        ipAddr = dhcpAddress;
                        subnet = (string)serviceKey.GetValue("DhcpSubnetMask");

                        // The gateway value holds several strings; only the first is reported, and
                        // an empty string is reported when there are none.
                        string[] dhcpGateways = (string[])serviceKey.GetValue("DhcpDefaultGateway");
                        if (dhcpGateways != null && dhcpGateways.Length > 0)
                            gateway = dhcpGateways[0];
                        else
                            gateway = "";

                        string dhcpNameServers = (string)serviceKey.GetValue("DhcpNameServer");
                        // Name servers are stored as one space-separated string and only the first
                        // is kept, so "a b" gives "a". With no space, IndexOf returns -1 and the
                        // whole string is used.
                        int dhcpSpace = dhcpNameServers.IndexOf(' ');
                        if (dhcpSpace > 0)
                            dnsServer = dhcpNameServers.Substring(0, dhcpSpace);
                        else
                            dnsServer = dhcpNameServers;
                        return;
                    }

                    // Static values are multi-string arrays. Only the first address and mask are
                    // compared, so an interface that holds the host address only as a secondary
                    // entry is not matched.
                    string[] addresses = (string[])serviceKey.GetValue("IPAddress");
                    string[] masks = (string[])serviceKey.GetValue("SubnetMask");
                    string[] gateways = (string[])serviceKey.GetValue("DefaultGateway");

                    if (addresses == null || addresses.Length < 1 || masks == null || masks.Length < 1)
                        continue;

                    if (addresses[0] != hostAddress)
                        continue;

                    ipAddr = addresses[0];
                    subnet = masks[0];
                    if (gateways == null || gateways.Length < 1)
                        gateway = string.Empty;
                    else
                        gateway = gateways[0];
                    isDhcp = false;

                    string nameServers = (string)serviceKey.GetValue("NameServer");
                    int space = nameServers.IndexOf(' ');
                    if (space > 0)
                        dnsServer = nameServers.Substring(0, space);
                    else
                        dnsServer = nameServers;
                    return;
                }
                finally
                {
                    serviceKey.Close();
                }
            }

            // This is reached only when no interface matched, which is why the out parameters are
            // left unassigned here.
            throw new ApplicationException("Unable to find correct network interface");
        }

        public static string GetIPAddress()
        {
            // The first IPv4 address is preferred, and the first address of any family is the
            // fallback.
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress address in host.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                    return address.ToString();
            }
            return host.AddressList[0].ToString();
        }

        private static void RunProc(string name, string args, int timeout)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = name;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            proc.Start();

            // kill the process if it runs past the timeout
            using (new Timer(state => proc.Kill(), null, timeout, Timeout.Infinite))
            {
                proc.WaitForExit();
            }

            // A positive exit code becomes an exception carrying the error text followed by the
            // output text; a negative code gets a generic message.
            if (proc.ExitCode > 0)
            {
                throw new Exception(proc.StandardError.ReadToEnd() + proc.StandardOutput.ReadToEnd());
            }
            if (proc.ExitCode < 0)
            {
                throw new Exception("Failed to run command");
            }
        }

        /// <summary>
        /// Null or empty input passes unchecked, so the gateway and DNS arguments may be left out.
        /// Callers ignore the return value.
        /// </summary>
        private static string CheckAddress(string value)
        {
            IPAddress parsed;
            if (!String.IsNullOrEmpty(value) && !IPAddress.TryParse(value, out parsed))
            {
                throw new ArgumentException("Invalid address: " + value);
            }
            return value;
        }

        public static void SwitchOnDHCP()
        {
            // The address is switched before DNS, and if the first command throws, the second is
            // never run.
            RunProc("netsh", "interface ip set address local dhcp", 30000);
            RunProc("netsh", "interface ip set dns local dhcp", 30000);
        }

        public static void SetIPConfig(string ipAddress, string subnetMask, string gws, string dns)
        {
            CheckAddress(ipAddress);
            CheckAddress(subnetMask);
            CheckAddress(gws);
            CheckAddress(dns);

            string args;
            if (gws != null && gws != string.Empty)
            {
                // The trailing 1 is passed to netsh as the gateway metric.
                args = string.Format("interface ip set address local static {0} {1} {2} 1", ipAddress, subnetMask, gws);
            }
            else
            {
                args = string.Format("interface ip set address local static {0} {1}", ipAddress, subnetMask);
            }
            RunProc("netsh", args, 30000);

            // DNS is changed only when a server is given; otherwise the current DNS setting stays
            // as it is.
            if (dns != null && dns != string.Empty)
            {
                args = string.Format("interface ip set dns local static {0}", dns);
                RunProc("netsh", args, 30000);
            }
        }

        public static void Reboot()
        {
            RunProc("xpepm.exe", "-Restart", 30000);
        }
    }
}
