/*
 * Sends and receives RTP over UDP. Each constructor creates the data connection, and two overloads
 * also an RTCP control connection, then sets the MTU, starts asynchronous receive only when the
 * RECV flag is set, subscribes to ConnectionLost and records the remote endpoint. With the UDPM
 * protocol the data connection is also given the remote node when it is created. SendMedia either
 * builds a new RTP packet from the header held in the base class and the payload, or sends the
 * packet's bytes unchanged.
 */
using System;
using System.Net;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
	/// Sender and Reciever for Unicast and Multicast RTP
	/// </summary>
	internal class UdpRTPMChan:BaseRTPMChan
	{
		/// <summary>
		/// Passed to the base class as the sink limit for every channel.
		/// </summary>
		protected static readonly int MAX_SINK_NUMBER = 64;
		/// <summary>
		/// Chooses the SendMedia path: true builds an RTP header in front of the payload, false
		/// sends the packet bytes as given.
		/// </summary>
		protected bool m_fBuildHeader;

		/// <summary>
		/// Create a channel with just a local end point
		/// </summary>
		/// <param name="localEndPoint"></param>
		public UdpRTPMChan(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string strIdentifier, RTPFlags rtpFlags, ConnectionProtocol netProtocol, bool fBuildRtpHeader)
			:base(strIdentifier, MAX_SINK_NUMBER, rtpFlags)
		{
			m_fBuildHeader = fBuildRtpHeader;
			// For protocols other than UDPM the data connection is bound to the local node only;
			// the destination comes from m_remoteEndPoint on each send.
			if (netProtocol != ConnectionProtocol.UDPM)
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn");
			else
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn", new NetNode(remoteEndPoint));
			
			// Receive End of Data Connection
			m_dataConn.MtuSize = 10*1024;
			
			// Without the RECV flag no receive is started, so the channel only sends.
			if ((rtpFlags & RTPFlags.RTP_FLAG_RECV) != 0)
				m_dataConn.StartReceive(m_rxDataHandler);   //Asynchronous Receive

			m_dataConn.ConnectionLost += new EventHandler(OnConnectionLost);

			m_remoteEndPoint = remoteEndPoint;
		}

		public UdpRTPMChan(IPEndPoint localEndPoint, IPEndPoint localRTCPEndPoint, IPEndPoint remoteEndPoint, IPEndPoint remoteRTCPEndPoint, string strIdentifier, RTPFlags rtpFlags, ConnectionProtocol netProtocol, bool fBuildRtpHeader)
			:base(strIdentifier, MAX_SINK_NUMBER, rtpFlags)
		{
			m_fBuildHeader = fBuildRtpHeader;	

			if (netProtocol != ConnectionProtocol.UDPM)
			{
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn");
				// The RTCP control connection always gets the remote RTCP node, whatever the
				// protocol.
				m_controlConn = new UdpConn(new NetNode(localRTCPEndPoint), "RtcpUdpConn", new NetNode(remoteRTCPEndPoint));
			}
			else
			{
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn", new NetNode(remoteEndPoint));
				m_controlConn = new UdpConn(new NetNode(localRTCPEndPoint), "RtcpUdpConn", new NetNode(remoteRTCPEndPoint));
			}
			
			// The fixed 10 * 1024 = 10240 byte MTU of the first two overloads.
			m_dataConn.MtuSize = 10*1024;
			if ((rtpFlags & RTPFlags.RTP_FLAG_RECV) != 0)
				m_dataConn.StartReceive(m_rxDataHandler);   //Asynchronous Receive
			m_dataConn.ConnectionLost += new EventHandler(OnConnectionLost);

			m_remoteEndPoint = remoteEndPoint;

		}

		/// <summary>
		/// Create a channel with just a local end point
		/// </summary>
		/// <param name="localEndPoint"></param>
		/// <param name="remoteEndPoint"></param>
		/// <param name="strIdentifier"></param>
		/// <param name="rtpFlags"></param>
		public UdpRTPMChan(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, string strIdentifier, RTPFlags rtpFlags, ConnectionProtocol netProtocol, bool fBuildRtpHeader, int nMTUSize)
			:base(strIdentifier, MAX_SINK_NUMBER, rtpFlags)
		{
			m_fBuildHeader = fBuildRtpHeader;
			// These overloads take the MTU from nMTUSize; zero or less leaves the connection's
			// default in place instead of 10240.
			if (netProtocol != ConnectionProtocol.UDPM)
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn");
			else
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn", new NetNode(remoteEndPoint));
			
			// Receive End of Data Connection
			if (nMTUSize > 0)
				m_dataConn.MtuSize = nMTUSize;
			
			if ((rtpFlags & RTPFlags.RTP_FLAG_RECV) != 0)
				m_dataConn.StartReceive(m_rxDataHandler);   //Asynchronous Receive

			m_dataConn.ConnectionLost += new EventHandler(OnConnectionLost);

			m_remoteEndPoint = remoteEndPoint;
		}

		public UdpRTPMChan(IPEndPoint localEndPoint, IPEndPoint localRTCPEndPoint, IPEndPoint remoteEndPoint, IPEndPoint remoteRTCPEndPoint, string strIdentifier, RTPFlags rtpFlags, ConnectionProtocol netProtocol, bool fBuildRtpHeader, int nMTUSize)
			:base(strIdentifier, MAX_SINK_NUMBER, rtpFlags)
		{
			m_fBuildHeader = fBuildRtpHeader;	

			if (netProtocol != ConnectionProtocol.UDPM)
			{
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn");
				m_controlConn = new UdpConn(new NetNode(localRTCPEndPoint), "RtcpUdpConn", new NetNode(remoteRTCPEndPoint));
			}
			else
			{
				m_dataConn = new UdpConn(new NetNode(localEndPoint), "RtpUdpConn", new NetNode(remoteEndPoint));
				m_controlConn = new UdpConn(new NetNode(localRTCPEndPoint), "RtcpUdpConn", new NetNode(remoteRTCPEndPoint));
			}

			// Receive End of Data Connection
			if (nMTUSize > 0)
				m_dataConn.MtuSize = nMTUSize;
			
			if ((rtpFlags & RTPFlags.RTP_FLAG_RECV) != 0)
			{
				// Needed to start the receive
				m_dataConn.StartReceive(m_rxDataHandler);   //Asynchronous Receive
			}

			m_dataConn.ConnectionLost += new EventHandler(OnConnectionLost);

			m_remoteEndPoint = remoteEndPoint;

			return;
		}

		/// <summary>
		/// Override Send (Media is coming from RTSP/RTP Source)
		/// </summary>
		/// <param name="mPacket"></param>
		/// <remarks>
		/// In this scenario, header has to be added.
		/// </remarks>
		public override void SendMedia(MediaPacket mPacket)
		{
			// Runs under SyncRoot and returns without sending once the channel is disposed.
			lock (SyncRoot)
			{
				if (m_isDisposed) return;

				if (m_fBuildHeader)
				{
					// base.SendMedia is called before m_rtpHeader is serialised into the outgoing
					// buffer.
					base.SendMedia(mPacket);
					// For example, a 12-byte header and a 1000-byte payload give a 1012-byte
					// buffer.
					int nSize = m_rtpHeader.MessageLength + (int)mPacket.PayLoadLength;
					byte[] outPacket = new byte[nSize];
					// The array returned by Serialise is the one used; the payload is copied in
					// right after the header, at MessageLength.
					outPacket = m_rtpHeader.Serialise(outPacket);
					try
					{
						ArrayHelper.Copy(mPacket.MediaData, mPacket.PayloadOffset, outPacket, m_rtpHeader.MessageLength, mPacket.PayLoadLength);

						SendMediaData(outPacket, 0, nSize, m_remoteEndPoint);
					}
					catch(Exception)
					{
						throw;
					}
				}
				else // Supposed to map directly to underlying sink.
				{
					// Sends MediaData from offset 0 for PacketLength bytes, so any header the
					// packet already holds goes out as it is.
					SendMediaData(mPacket.MediaData, 0, (int)mPacket.PacketLength, m_remoteEndPoint);
				}
			}
		}	

		/// <summary>
		/// The channel holds nothing of its own to free; base disposal runs only once, under the
		/// lock, while m_isDisposed is false.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				if (!m_isDisposed)
				{
					try
					{
					}
					finally
					{
						// Base class last
						base.Dispose(fDisposing);
					}
				}
			}
		}	
		
	}
}
