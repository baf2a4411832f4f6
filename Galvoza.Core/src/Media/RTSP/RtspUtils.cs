using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Galvoza.Core.DataConn;
using Galvoza.Core.Data;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Helpers shared by the RTSP client and server: transport header parsing, multicast address
	/// choice, UTC range times and MPEG start code search.
	/// </summary>
	public sealed class RtspUtils
	{
		/// <summary>
		/// UTC time as RFC 2326 writes it in a "clock" range: 19961108T142300.25Z
		/// </summary>
		private const string UTC_FORMAT = "yyyyMMdd'T'HHmmss.fff'Z'";
		private static readonly string[] sm_astrUtcFormats = {
			"yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss.f'Z'", "yyyyMMdd'T'HHmmss.ff'Z'",
			"yyyyMMdd'T'HHmmss.fff'Z'", "yyyyMMdd'T'HHmmss.ffff'Z'", "yyyyMMdd'T'HHmmss.fffff'Z'",
			"yyyyMMdd'T'HHmmss.ffffff'Z'", "yyyyMMdd'T'HHmmss.fffffff'Z'" };

		private static Random sm_random = new Random();

		private RtspUtils()
		{
		}

		/// <summary>
		/// Parses an RTSP Transport header (RFC 2326 12.39) into one MediaTransportParams per
		/// comma separated transport spec, in the order given. The text of each spec is kept in
		/// TransportString.
		/// </summary>
		public static ArrayList ParseTransportParams(string strTransport)
		{
			ArrayList arrParams = new ArrayList();

			if (strTransport == null)
			{
				return arrParams;
			}

			foreach (string strSpec in strTransport.Split(','))
			{
				string strTrimmed = strSpec.Trim();
				if (strTrimmed.Length == 0)
				{
					continue;
				}

				string[] astrParts = strTrimmed.Split(';');
				MediaTransportParams mtParams = new MediaTransportParams();
				mtParams.TransportString = strTrimmed;

				// transport-protocol/profile[/lower-transport]
				string[] astrProto = astrParts[0].Trim().ToUpper().Split('/');
				bool fTCP = false;
				switch (astrProto[0])
				{
					case "RTP":
						mtParams.TransportType = TransportProtocol.RTP;
						mtParams.Profile = ProfileType.PFL_RTP_AVP;
						fTCP = (astrProto.Length > 2) && (astrProto[2] == "TCP");
						mtParams.IsTCPSupported = fTCP;
						break;
					case "TCP":
						// A dedicated TCP connection per stream: "TCP;client_port=n"
						mtParams.NetworkProtocol = ConnectionProtocol.DEDICATED_TCP;
						mtParams.Multicast = false;
						break;
					default:
						continue;
				}

				bool fMulticast = true;
				for (int i = 1; i < astrParts.Length; i++)
				{
					string strParam = astrParts[i].Trim();
					string strValue = null;
					int nEq = strParam.IndexOf('=');
					if (nEq >= 0)
					{
						strValue = strParam.Substring(nEq + 1).Trim();
						strParam = strParam.Substring(0, nEq).Trim();
					}

					switch (strParam.ToLower())
					{
						case "unicast":
							fMulticast = false;
							break;
						case "multicast":
							fMulticast = true;
							break;
						case "destination":
							mtParams.DestinationAddress = strValue;
							break;
						case "source":
							mtParams.SourceAddress = strValue;
							break;
						case "interleaved":
							{
								PortPair pp = ParsePortPair(strValue);
								mtParams.DataChannelID = pp.StartPort;
								mtParams.ControlChannelID = (pp.EndPort != 0) ? pp.EndPort : pp.StartPort + 1;
							}
							break;
						case "append":
							mtParams.Append = true;
							break;
						case "ttl":
							mtParams.TimeToLive = Convert.ToUInt32(strValue);
							break;
						case "layers":
							mtParams.Layers = Convert.ToUInt16(strValue);
							break;
						case "port":
							mtParams.MulticastPorts = ParsePortPair(strValue);
							break;
						case "client_port":
							mtParams.ClientPorts = ParsePortPair(strValue);
							break;
						case "server_port":
							mtParams.ServerPorts = ParsePortPair(strValue);
							break;
						case "ssrc":
							mtParams.SSRC = Convert.ToUInt32(strValue, 16);
							break;
						case "mode":
							mtParams.RecordMode = (strValue != null) && (strValue.Trim('"').ToUpper() == "RECORD");
							break;
					}
				}

				if (mtParams.NetworkProtocol != ConnectionProtocol.DEDICATED_TCP)
				{
					mtParams.Multicast = fMulticast && !fTCP;
					if (fTCP)
						mtParams.NetworkProtocol = ConnectionProtocol.TCP;
					else if (mtParams.Multicast)
						mtParams.NetworkProtocol = ConnectionProtocol.UDPM;
					else
						mtParams.NetworkProtocol = ConnectionProtocol.UDP;
				}

				arrParams.Add(mtParams);
			}

			return arrParams;
		}

		/// <summary>
		/// "5000-5001" or "5000"; a single port leaves EndPort at 0.
		/// </summary>
		private static PortPair ParsePortPair(string strValue)
		{
			PortPair pp = new PortPair();
			int nDash = strValue.IndexOf('-');
			if (nDash > 0)
			{
				pp.StartPort = Convert.ToUInt32(strValue.Substring(0, nDash).Trim());
				pp.EndPort = Convert.ToUInt32(strValue.Substring(nDash + 1).Trim());
			}
			else
			{
				pp.StartPort = Convert.ToUInt32(strValue.Trim());
			}
			return pp;
		}

		/// <summary>
		/// A random address in the administratively scoped range 239.0.0.0/8, first octet in the
		/// most significant byte.
		/// </summary>
		public static uint GetRandomMcastAddress()
		{
			lock (sm_random)
			{
				return 0xEF000000 | (uint)sm_random.Next(1, 0xFFFFFF);
			}
		}

		public static string UTCDateToString(DateTime dtUtc)
		{
			return dtUtc.ToString(UTC_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime UTCDateFromDateString(string strDate)
		{
			return DateTime.ParseExact(strDate.Trim(), sm_astrUtcFormats, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		/// <summary>
		/// The options of a source created by target: every URL query value except the target.
		/// </summary>
		public static List<NamedValue> CreateSourceCreationParams(Dictionary<string, string> query)
		{
			List<NamedValue> options = new List<NamedValue>();
			foreach (KeyValuePair<string, string> kv in query)
			{
				if (kv.Key != "target")
				{
					options.Add(new NamedValue(kv.Key, kv.Value));
				}
			}
			return options;
		}

		/// <summary>
		/// Looks for the start code 00 00 01 xx (xx = the low byte of nStartCode) in
		/// abData[nOffset .. nOffset + nLength) and returns the index of the byte after it, or -1.
		/// </summary>
		public static int GetStartCode(byte[] abData, int nLength, int nOffset, uint nStartCode)
		{
			byte bCode = (byte)(nStartCode & 0xFF);
			int nEnd = Math.Min(nOffset + nLength, abData.Length);

			for (int i = nOffset; i + 4 < nEnd; i++)
			{
				if (abData[i] == 0 && abData[i + 1] == 0 && abData[i + 2] == 1 && abData[i + 3] == bCode)
				{
					return i + 4;
				}
			}
			return -1;
		}
	}
}
