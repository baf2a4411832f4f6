/*
 * Holds the address, TTL and address count of an SDP connection line, and converts them to and
 * from text through a TextMsgBuffer. Encode adds the TTL and count suffixes only for a multicast
 * connection with a nonzero TTL. Decode reads the text after '=' and the IN IP4 token, splits the
 * address on '/', and sets the multicast flag from the address itself.
 */
using System;
using System.Net.Sockets;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Summary description for Connection.
	/// </summary>
	public class Connection: ISessionDescriptor
	{
		string	m_strConnectionAddress;
		uint	m_nTTL;
		uint	m_nAddrNbr;
		bool	m_fMulticast;

		public Connection()
		{
			// TTL and address count start at 0, so Encode writes only the bare address until a TTL
			// is set.
			m_strConnectionAddress="0.0.0.0"; // Default
			m_fMulticast=false;
		}

		public string Address
		{
			get { return m_strConnectionAddress;}
			set { m_strConnectionAddress=value;}
		}

		public uint TTL
		{
			get { return m_nTTL;}
			set { m_nTTL=value;}
		}

		public uint AddressNumber
		{
			get { return m_nAddrNbr;}
			set { m_nAddrNbr=value;}
		}

		public bool IsMulticast
		{
			get { return m_fMulticast; }
			set { m_fMulticast=value; }
		}

		public void Encode(TextMsgBuffer Buf)
		{
			// Calculate whether the string is multicast..
			string strConnAddr=null;
			if(m_fMulticast && m_nTTL !=0)
			{
				strConnAddr=string.Format("{0}/{1}",m_strConnectionAddress,m_nTTL);
				if(m_nAddrNbr !=0)
					strConnAddr=string.Format("{0}/{1}",strConnAddr,m_nAddrNbr);
			}
			else
				strConnAddr=m_strConnectionAddress;

			// Format the string	
			string strLine=string.Format((string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_CONNECTION],strConnAddr);
			Buf.WriteText(strLine, TMBEOL.CRLF);
		}

		public void Decode(TextMsgBuffer ReadBuf)
		{
			string strConnAddr=null;

			// parse the connection
			if(ReadBuf.AdvanceTo('=',0)==false)
				throw new ArgumentException("Connection::Decode - Failed to parse connect string");
			// Advance past the IN IP4
			ReadBuf.AdvancePastToken("IN IP4",0,TMBFLAGS.IGNOREWS|TMBFLAGS.IGNOREEMPTY);
			
			// Get the connection string
			ReadBuf.ReadToken("\r\n",ref strConnAddr,TMBFLAGS.IGNOREWS);
			string[] strings=strConnAddr.Split(new char[] {'/'});
			// The parts are address, then TTL, then address count, so more than two slashes are
			// rejected.
			if(strings.Length<1 || strings.Length>3)
				throw new ArgumentException("Connection::Decode - Invalid Connection Address in SDP!");
			// Expect certain formats..
			try
			{
				m_fMulticast=Galvoza.Core.Utilities.NetNode.IsMulticastAddress(strings[0]);
				m_strConnectionAddress=strings[0];
				// Without a TTL part, the TTL becomes 127. Without a third part, m_nAddrNbr is not
				// touched and keeps any earlier value.
				if(strings.Length >= 2)
					m_nTTL = Convert.ToUInt32(strings[1],10);
				else	
					m_nTTL=127;

				if(strings.Length==3)
					m_nAddrNbr=Convert.ToUInt32(strings[2],10);
			}
			catch(Exception e)
			{
				// Non-numeric or out-of-range TTL and count values end up here and are rethrown
				// with the original exception as the inner one.
				throw new ArgumentException("Connection::Decode - Invalid Connection Address component in SDP!",e);
			}
		}
	}
}
