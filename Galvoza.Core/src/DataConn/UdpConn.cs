/*
 * Wraps a UDP datagram socket as an IpConn that sends to a fixed remote address and joins the
 * group when that address is a multicast group. All constructor overloads end in the six-argument
 * one, which by default is non-exclusive, has a receive queue size of 50 and flushes on close.
 * That constructor settles the ports, creates the socket, sets address-sharing options, binds,
 * joins the group and sizes the buffers; the sharing options have to be set before Bind. The
 * multicast socket options are read and written under SyncRoot, and CleanUpSocket leaves the group
 * before the base cleanup runs.
 */
using System;
using Galvoza.Core.Logging;
using System.Net;
using System.Net.Sockets;
using Galvoza.Core.Utilities;


namespace Galvoza.Core.DataConn
{
	/// <summary>
	/// Summary description for UdpConn.
	/// </summary>
	public class UdpConn : IpConn
	{
		public UdpConn( string connName ) : this(null, connName, null)
		{
		}

		public UdpConn( NetNode locAddr, string connName ) : this(locAddr, connName, null)
		{
		}

		public UdpConn( string connName, NetNode remAddr ) : this(null, connName, remAddr)
		{
		}

		public UdpConn( NetNode locAddr, string connName, NetNode remAddr ) : this(locAddr, connName, remAddr, false)
		{
		}

		public UdpConn( NetNode locAddr, string connName, NetNode remAddr, bool exclusive ) : this( locAddr, connName, remAddr, exclusive, 50, true)
		{
		}

        public UdpConn(NetNode locAddr, string connName, NetNode remAddr, bool exclusive, int recvQSize, bool fFlushOnClose) : base(connName, fFlushOnClose, recvQSize)
		{
            if (locAddr == null) locAddr = new NetNode();   // default to any address
            SetDefRemotePort(remAddr);
            // This check runs after SetDefRemotePort, so a remote address whose port is still 0 is
            // rejected; a null remote address is allowed and makes IsMulticast false.
            if (remAddr != null && remAddr.Port== 0)
            {
                throw new ArgumentException("Must supply a port number for remote address");
            }
            m_remAddr = remAddr;

            // reflect remote port number to local port
            if (IsMulticast)
            {
                // The multicast port is mirrored onto the local endpoint: a remote port of 5000
                // with local port 0 binds locally to 5000, while local port 6000 throws.
                if (locAddr.Port == 0)
                {
                    locAddr.Port = m_remAddr.Port;
                }
                else if (locAddr.Port != m_remAddr.Port)
                {
                    LOG.ERROR_SDK("Local port must match multicast port");
                    throw new ArgumentException("Local port must match multicast port");
               }
			}
            SetDefLocalPort(locAddr);
			LOG.DEBUG_SDK("Connection {0} will expect data from: {1}", ConnectionName, m_remAddr);
			Socket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				// An exclusive socket forbids other binds to the same endpoint; otherwise
				// exclusivity is cleared and ReuseAddress is enabled so several sockets can share
				// the port.
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, exclusive ? 1 : 0);
                if (!exclusive) 
				{
					Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				}
			}
			catch ( Exception ex)
			{
				LOG.ERROR_SDK("Failed to set exclusivity for socket: {0}", ex.Message);
				throw;
			}
            if (IsMulticast)
            {
                LOG.DEBUG_SDK("Connection {0} will be multicast", ConnectionName);
                // A multicast socket that is not exclusive also gets ReuseAddress here, still
                // before Bind, so more than one listener can use the group port.
                if (!exclusive)
                {
                    LOG.DEBUG_SDK("Socket for connection {0} will allow address reuse", ConnectionName);
                    try
                    {
                        Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    }
                    catch (Exception ex)
                    {
                        LOG.ERROR_SDK("Failed to allow address reuse for socket: {0}", ex.Message);
                        throw;
                    }
				}
            }

            LOG.DEBUG_SDK("Connection {0} binding to {1}", ConnectionName, locAddr);
            try
            {
                Socket.Bind( locAddr);
            }
            catch (Exception ex)
            {
                LOG.ERROR_SDK("Failed to bind socket: {0}", ex.Message);
                throw;
            }
            if (IsMulticast)
            {
                LOG.DEBUG_SDK("Connection {0} joining multicast group {1}", ConnectionName, m_remAddr.Address.ToString());
                // The group is joined on the bound local interface address, and the option object
                // is kept so CleanUpSocket can drop the same membership.
                m_mco = new MulticastOption(m_remAddr.Address, locAddr.Address);
                try
                {
                    Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, m_mco);
                }
                catch (Exception ex)
                {
                    LOG.ERROR_SDK("Failed to add multicast membership: {0}", ex.Message);
                    throw;
                }
            }

            // The transmit buffer is 640 KiB (655360 bytes); the receive MTU count is set only
            // when the receive buffer is not fixed.
            TxBufferLength = 640 * 1024;
            MtuSize = DEFAULT_MTU_SIZE;
            if (!SockConn.IsFixedRxBuffer)
            {
                RxMtuCount = DEFAULT_RX_MTU_COUNT;
            }
		}

        /// <summary>
        /// Returns false once disposal has begun or the socket reports an error, and true only for
        /// an exception on a live, healthy socket.
        /// </summary>
        protected override bool OnReceiveException(Exception ex)
        {
            return !IsDisposed && !IsDisposing && !SockConn.SocketIsInError(Socket);
        }

        protected override void CleanUpSocket()
        {
            // Membership is dropped before the base cleanup runs, and m_mco is cleared so a
            // repeated call skips the drop.
            if (m_mco != null)
            {
                Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, m_mco);
                m_mco = null;
            }
            base.CleanUpSocket();
        }

        public override void Send( byte[] buffer, int offset, int count)
        {
            // Always sends to the remote address given at construction.
            base.SendTo(buffer, offset, count, RemoteAddr);
        }

        public override void SendTo( byte[] buffer, int offset, int count, NetNode dest)
        {
            // A destination port of 0 is rejected before anything is sent.
            if (dest.Port == 0)
            {
                throw new ArgumentException("Must specify a port for the destination address");
            }
            base.SendTo(buffer, offset, count, dest);
        }

        #region Propoerties
        #region public bool MulticastLoopback
        public bool MulticastLoopback
		{
			get
			{
				// A non-multicast connection reports false without querying the socket; the option
				// is read as an integer where 1 means loopback is on.
				using(TimedLock.Lock(SyncRoot))
				{
					if (!IsMulticast) return false;
					object opt = Socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback);
					return (int)opt == 1;
				}
			}

			set
			{
				using(TimedLock.Lock(SyncRoot))
				{
					if (!IsMulticast)
					{
						LOG.ERROR_SDK("Cannot set multicast loopback on non multicast connection");
						throw new InvalidOperationException("Cannot set loopback on non-multicast connection");
					}
					Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, value ? 1 : 0);
				}
			}
		}
        #endregion
        #region public int MulticastTTL
        public int MulticastTTL
		{
			get
			{
				using (TimedLock.Lock(SyncRoot))
				{
					// Returns -1 instead of a socket value for a non-multicast connection.
					if (!IsMulticast) return -1;
					object opt = Socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive);
                    return Convert.ToInt32(opt);
				}
			}
			set
			{
				using (TimedLock.Lock(SyncRoot))
				{
					if (!IsMulticast)
					{
						LOG.ERROR_SDK("Cannot set multicast loopback on non multicast connection");
						throw new InvalidOperationException("Cannot set loopback on non-multicast connection");
					}
					Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, value);
				}
			}
        }
		#endregion
        #region public IPAddress MulticastInterface
        public IPAddress MulticastInterface
		{
			get
			{
				using (TimedLock.Lock(SyncRoot))
				{
					if (!IsMulticast) return null;
					object opt = Socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface);
					// The option comes back as a signed int; casting through uint reinterprets it
					// as an unsigned 32-bit value so IPAddress(long) gets a non-negative number,
					// e.g. -1 becomes 4294967295. Zero means no interface was chosen and is
					// reported as null.
					long lint = unchecked((uint)Convert.ToInt32(opt));
					if (lint == 0)
						return null;
					return new IPAddress(lint);
				}
			}

			set
			{
				using (TimedLock.Lock(SyncRoot))
				{
					if (!IsMulticast)
					{
						LOG.ERROR_SDK("Cannot set multicast loopback on non multicast connection");
						throw new InvalidOperationException("Cannot set loopback on non-multicast connection");
					}
					// A null value passes a null byte array to the socket option; otherwise the
					// address bytes are used.
					Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, ((value == null) ? null : value.GetAddressBytes()));
				}
			}
        }
		#endregion

		public bool IsMulticast
		{
			get
			{
				bool ret;
				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					// Multicast is decided only by the remote address, so a connection without one
					// is never multicast; CheckDisposed runs first.
					ret = m_remAddr != null && m_remAddr.IsMulticast;
				}
				return ret;
			}
        }
        public override EndPoint RemoteAddr
        {
            get
            {
                EndPoint ret;
                using (TimedLock.Lock(SyncRoot))
                {
                    CheckDisposed();
                    // May be null when no remote address was supplied.
                    ret = m_remAddr;
                }
                return ret;
            }
        }

        #endregion
        
        #region  Private Members

        /// <summary>
        /// Remote destination and multicast group address, fixed after construction.
        /// </summary>
        NetNode m_remAddr;
        /// <summary>
        /// Non-null only while the socket holds a multicast group membership.
        /// </summary>
        MulticastOption m_mco = null;
        #endregion
    }
}
