/*
 * Models two SDP description lines as ISessionDescriptor objects, Origin for "o=" and BandWidth
 * for "b=". Each Encode fills a format string from SessionDescription.DescriptionTypes and writes
 * it to a TextMsgBuffer ending in CRLF. Each Decode reads the same fields back, starting from the
 * '=' sign of the line.
 */
using System;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Origin session descriptor, SDP "o=" line
	/// </summary>
	public class Origin : ISessionDescriptor
	{
		private string	 m_strUserName;
		private ulong	 m_nSessionID;
		private ulong	 m_nSessionVersion;
		private string	 m_strOriginAddr;

		/// <summary>
		/// The session ID is the current NTP timestamp. The version is the timestamp read again
		/// after AddNtp adds a random amount. Masking TimeHigh to 31 bits gives Convert.ToInt32 a
		/// non-negative value in Int32 range for the seed.
		/// </summary>
		public Origin()
		{
			NtpTime	tm = new NtpTime();
			Random rand = new Random(Convert.ToInt32(tm.TimeHigh & 0x7FFFFFFF));
			m_strUserName = "-";
			m_nSessionID = (ulong)tm.TimeStamp;
			tm.AddNtp(rand.Next());
			m_nSessionVersion = (ulong)tm.TimeStamp;
			m_strOriginAddr = System.Net.Dns.GetHostName();
		}

		public string UserName
		{
			get {return m_strUserName;}
			set {m_strUserName = value;}
		}

		public ulong SessionID
		{
			get {return m_nSessionID;}
			set {m_nSessionID = value;}
		}

		public ulong SessionVersion
		{
			get {return m_nSessionVersion;}
			set {m_nSessionVersion = value;}
		}

		public string OriginAddress
		{
			get{return m_strOriginAddr;}
			set{m_strOriginAddr = value;}
		}

		#region I Sesion Descriptor Implementation
		public void Encode(Galvoza.Core.Utilities.TextMsgBuffer Buf)
		{
			// Placeholders {0} to {3} of the SD_ORIGIN string receive user name, session ID,
			// version and address in that order.
			string TempBuf = string.Format(SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ORIGIN] as string, 
				m_strUserName, m_nSessionID, m_nSessionVersion, m_strOriginAddr);
			Buf.WriteText(TempBuf, Galvoza.Core.Utilities.TMBEOL.CRLF);
		}

		public void Decode(Galvoza.Core.Utilities.TextMsgBuffer ReadBuf)
		{
			string Value = null;

            // Without an '=' in the buffer nothing is parsed and ArgumentException is thrown.
            if (!ReadBuf.AdvanceTo('=', 0)) { throw new System.ArgumentException("Origin::Encode - Failed to parse origin"); }

			ReadBuf.ReadToken(" ", ref m_strUserName, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS);
			ReadBuf.ReadToken(" ", ref Value, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS);
			// A session ID or version that is not a base-10 number is stored as 0 instead of
			// failing the line.
			try
			{
				m_nSessionID = Convert.ToUInt64(Value, 10);
			}
			catch
			{
				m_nSessionID = 0;
			}
			ReadBuf.ReadToken(" ", ref Value, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS);
			try
			{
				m_nSessionVersion = Convert.ToUInt64(Value, 10);
			}
			catch
			{
				m_nSessionVersion = 0;
			}
			// The literal "IN IP4" token must come before the address, which is read up to the
			// CRLF.
			ReadBuf.AdvancePastToken("IN IP4", 0, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS | Galvoza.Core.Utilities.TMBFLAGS.IGNOREEMPTY);
			ReadBuf.ReadToken("\r\n", ref m_strOriginAddr, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS);
		}
		#endregion
	}

	/// <summary>
	/// Bandwidth information for media, SDP "b=" line.
	/// </summary>
	public class BandWidth : ISessionDescriptor
	{
		private SessionAttributeType m_nBandwidthModifier;
		private uint					m_nKbits = 0;
		private string				m_strUserBand = null;

		public SessionAttributeType BandWidthModifier
		{
			get {return m_nBandwidthModifier;}
			set {m_nBandwidthModifier = value;}
		}

		public uint BitRate
		{
			get {return m_nKbits;}
			set {m_nKbits = value;}
		}

		public string UserBand
		{
			get {return m_strUserBand;}
			set {m_strUserBand = value;}
		}

		public void Encode(Galvoza.Core.Utilities.TextMsgBuffer Buf)
		{
			string TempBuf = null;
			switch(m_nBandwidthModifier)
			{
				case SessionAttributeType.SAT_BANDWIDTH_CT:	// Conference
				case SessionAttributeType.SAT_BANDWIDTH_AS:	// Application
					// Only CT and AS are turned back into modifier text through mapper table 1.
					// Any other value needs UserBand, which Decode sets for an unmapped modifier.
					TempBuf = SessionDescription.Mapper.ValueToString(1,(ushort)m_nBandwidthModifier);
					break;
				default:
					if(m_strUserBand != null){TempBuf = m_strUserBand;}
					else {throw new System.ArgumentException("BandWidth::Encode - No Bandwidth modifier specified");}
					break;
			}

			string str = string.Format(SessionDescription.DescriptionTypes[SessionDescriptionType.SD_BANDWIDTH] as string, TempBuf, m_nKbits);
			Buf.WriteText(str, Galvoza.Core.Utilities.TMBEOL.CRLF);
		}

		public void Decode(Galvoza.Core.Utilities.TextMsgBuffer ReadBuf)
		{
			string Value = null;

            if (!ReadBuf.AdvanceTo('=', 0)) { throw new System.ArgumentException("Origin::Encode - Failed to parse origin"); }

			ReadBuf.ReadToken(":", ref Value, Galvoza.Core.Utilities.TMBFLAGS.NONE);

			// The text before ':' is mapped through the same table 1 that Encode uses. A result of
			// 0 keeps the raw text in UserBand, so Encode's default branch can write it back.
			m_nBandwidthModifier = (SessionAttributeType)(ushort)SessionDescription.Mapper.StringToValue(1,Value);

			if(m_nBandwidthModifier == 0){m_strUserBand = Value;}

			ReadBuf.ReadToken("\r\n", ref Value, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS);
			// A non-numeric bit rate is not replaced with 0, unlike in Origin. Convert.ToUInt32
			// throws, and the exception leaves Decode.
			m_nKbits = Convert.ToUInt32(Value, 10);
		}
	}
}
