/*
 * Wraps an IPv4 TCP socket as an IpConn: outbound connections bind a local address and then
 * connect, while the internal constructor adopts a socket that is already connected. Connecting
 * follows the Begin/End pattern, with m_pending holding the in-flight IAsyncResult under SyncRoot
 * so that IsConnecting and IsConnected reflect it. Connect pairs the two calls synchronously. The
 * linger, keepalive and other option properties read and write the socket directly, so they need a
 * live Socket.
 */
using System;
using System.Net.Sockets;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.DataConn
{
	public class TcpConn : IpConn
	{
		/// <summary>
		/// Set by BeginConnect and cleared by EndConnect once the socket call completes or fails;
		/// while it is non-null, IsConnected reports false.
		/// </summary>
		private IAsyncResult m_pending;

		/// <summary>
		/// The shorter constructors default to a null local address, a receive queue size of 50 and
		/// flush-on-close true.
		/// </summary>
		public TcpConn(string connName)
			: this(null, connName, null, 50, true )
		{
		}

		public TcpConn(string connName, NetNode remAddr)
			: this(null, connName, remAddr, 50, true )
		{
		}

		public TcpConn(NetNode locAddr, string connName, NetNode remAddr)
			: this( locAddr, connName, remAddr, 50, true )
		{
		}

		public TcpConn(NetNode locAddr, string connName, NetNode remAddr, int recvQSize)
			: this( locAddr, connName, remAddr, recvQSize, true )
		{
		}

		public TcpConn(NetNode locAddr, string connName, NetNode remAddr, int recvQSize, bool fFlushOnClose)
			: base(connName, fFlushOnClose, recvQSize)
		{
			// A null locAddr means that the local IP:Port is 0.0.0.0:0, so the
			// source IP is determined by the interface selected by the
			// network stack.
			if (locAddr == null)
				locAddr = new NetNode();
			
			SetDefLocalPort(locAddr);

			Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
					ProtocolType.Tcp);
			Socket.Bind(locAddr);

			// 655360 bytes is 640 KiB.
			TxBufferLength = 655360;

			MtuSize = DEFAULT_MTU_SIZE;
			if ( ! IsFixedRxBuffer )
				RxMtuCount = DEFAULT_RX_MTU_COUNT;

			// The socket is already bound here, so when remAddr is given the constructor itself
			// blocks in Connect and can throw, and a failed connect has already disposed the
			// connection.
			if (remAddr != null)
				Connect(remAddr);
		}

		/// <summary>
		/// Adopts a socket that is already connected, so it is not bound or connected again and
		/// SubStartReceive can run at once.
		/// </summary>
		internal TcpConn(string connName, Socket accepted)
			: base(connName)
		{
			if (accepted == null)
				throw new ArgumentNullException();
			
			if (!accepted.Connected)
				throw new ArgumentException("Not a connected socket");

			Socket = accepted;
			TxBufferLength = 655360;

			MtuSize = DEFAULT_MTU_SIZE;
			if ( ! IsFixedRxBuffer )
				RxMtuCount = DEFAULT_RX_MTU_COUNT;
		}

		protected override void SubStartReceive()
		{
			// Receiving needs an established connection, which rules out a connect that is still
			// pending.
			if ( ! IsConnected )
				throw new InvalidOperationException("Socket is not connected");

			base.SubStartReceive();
		}

		protected LingerOption LingerState
		{
			get
			{
				return Socket.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.Linger) as LingerOption;
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, value);
			}
		}

		public bool LingerOn
		{
			get
			{
				return LingerState.Enabled;
			}
			set
			{
				// The LingerOption is read and rebuilt as a whole so that setting one field keeps
				// the current value of the other, e.g. enabling linger keeps the existing timeout.
				LingerOption lingerState = LingerState;
				LingerState = new LingerOption(value, lingerState.LingerTime);
			}
		}

		public int LingerTime
		{
			get
			{
				return LingerState.LingerTime;
			}
			set
			{
				LingerOption lingerState = LingerState;
				LingerState = new LingerOption(lingerState.Enabled, value);
			}
		}

		public bool NoDelay
		{
			get
			{
				int val = (int) Socket.GetSocketOption(SocketOptionLevel.Tcp,
					SocketOptionName.Debug);
				return (val == 1);
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug,
					value ? 1 : 0);
			}
		}

		public bool Expedited
		{
			get
			{
				int val = (int) Socket.GetSocketOption(SocketOptionLevel.Tcp, 
					SocketOptionName.AcceptConnection);
				return (val == 1);
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.AcceptConnection,
					value ? 1 : 0);
			}
		}

		public bool TcpKeepalive
		{
			get
			{
				int val = (int) Socket.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.KeepAlive);
				return (val == 1);
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive,
					value ? 1 : 0);
			}
		}

		public bool IsConnected
		{
			get
			{
				bool val;
				using (TimedLock.Lock(SyncRoot))
				{
					// Reports false after disposal and while a connect is pending, even if the
					// socket already says it is connected.
					val = !IsDisposed && !IsConnecting && Socket.Connected;
				}
				return val;
			}
		}

		public bool IsConnecting
		{
			get
			{
				bool val;
				using (TimedLock.Lock(SyncRoot))
				{
					val = m_pending != null;
				}
				return val;
			}
		}

		public IAsyncResult BeginConnect(
			NetNode remAddr, AsyncCallback callback, Object asyncState)
		{
			IAsyncResult retVal;
			using (TimedLock.Lock(SyncRoot))
			{
				if (IsConnected)
					throw new InvalidOperationException("Socket is already connected");
				if (IsConnecting)
					throw new InvalidOperationException("Socket already connecting");

				// A zero port is rejected only after SetDefRemotePort has had the chance to fill
				// in a default.
				SetDefRemotePort(remAddr);
				if (remAddr.Port == 0)
					throw new ArgumentException("Must supply a port for the remote address");

				// Storing the result here makes any later BeginConnect fail with "already
				// connecting" until EndConnect runs.
				m_pending = Socket.BeginConnect(remAddr, callback, asyncState);
				retVal = m_pending;
			}
			return retVal;
		}

		public void Connect(NetNode remAddr)
		{
			// With no callback, EndConnect blocks until the connect finishes, so this is a
			// synchronous connect.
			EndConnect(BeginConnect(remAddr, null, null));
		}

		public void EndConnect(IAsyncResult asyncRes)
		{
			if (asyncRes == null)
				throw new ArgumentNullException("asyncRes");

			using (TimedLock.Lock(SyncRoot))
			{
				// Only the result returned by this connection's own BeginConnect is accepted.
				if (!Object.ReferenceEquals(asyncRes, m_pending))
					throw new ArgumentException("Not the correct async result object");

				// A disposed connection logs a warning and returns without finishing the connect.
				if (IsDisposed)
				{
					Logging.LOG.WARN_EX("Connection {0} has been disposed", ConnectionName);
					return;
				}

				try
				{
					Socket.EndConnect(m_pending);
					m_pending = null;
				}
				catch (Exception ex)
				{
					// The pending result is cleared before disposal so the connection no longer
					// reports connecting, and the exception then reaches the caller.
					m_pending = null;
					Logging.LOG.ERROR("Failed to complete connect request", ex);
					BaseDispose();					
					throw;
				}
			}
		}
	}
}
