#define CS_LOGGING_SDK
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using System.Diagnostics;
#if CS_LOGGING_SDK
using Galvoza.Core.Logging;
#endif

namespace Galvoza.Core.DataConn 
 {
	public class SockConn : BaseConn
	{
		public const int DEFAULT_MTU_SIZE               = 2048;
		public const int DEFAULT_RX_MTU_COUNT           = 320;
		public const int DEFAULT_RX_BUFFER              = 655360;

		# region Class Utilities

		#region Instance Members

		private         Socket              m_socket        = null;
		private         EndPoint            m_filter        = null;
		private			bool				m_syncRxIo		= false;
		private			Thread				m_syncThread	= null;
		#endregion

		#region Class Utility

		protected static bool SocketIsReadable(Socket socket)
		{
			if (socket == null)
			{
				return false;
			}

			ArrayList list = new ArrayList();
			list.Add(socket);

			try
			{
				Socket.Select(list, null, null, 10);
			}
			catch(Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.WARN_SDK("Exception caught on socket select: {0}", e);
				#endif
				return false;
			}

			return list.Contains(socket);
		}

		protected static bool SocketIsWritebale(Socket socket)
		{
			if (socket == null)
			{
				return false;
			}

			// SendBufferSize blocks until ready in some subtle circumstances
			// eg local ports when there is no local listener

			ArrayList list = new ArrayList();
			list.Add(socket);

			try
			{
				Socket.Select(null, list, null, 10);
			}
			catch(Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.WARN_SDK("Exception caught on socket select: {0}", e);
				#endif
				return false;
			}

			return list.Contains(socket);
		}

		protected static bool SocketIsInError(Socket socket)
		{
			if (socket == null)
			{
				return false;
			}

			ArrayList list = new ArrayList();
			list.Add(socket);

			try
			{
				Socket.Select(null, null, list, 10);
			}
			catch(Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.WARN_SDK("Exception caught on socket select: {0}", e);
				#endif
				return false;
			}

			return list.Contains(socket);		
		}

		#endregion

		#endregion        
		#region Sock IO classes

		
		public static bool IsFixedRxBuffer
		{
			get { return false; }
		}
		#region Constructors

		public SockConn(Socket sock, bool ownsSocket, string connName)
			:this(sock, ownsSocket, connName, DEFAULT_RX_BUFFER, DEFAULT_MTU_SIZE, DEFAULT_RX_MTU_COUNT)
		{
		}

		private bool m_ownsSocket = true;
		private int m_mtuSize = 1;
		private int m_rxMtuCount = 1;
		public SockConn(Socket sock, bool ownsSocket, string connName, int txBuffer, int mtuSize, int rxMtuCount)
			: base(connName)
		{

			if (sock == null)
			{
				throw new ArgumentNullException();
			}
			m_socket = sock;
			m_ownsSocket = ownsSocket;
			TxBufferLength = txBuffer;
            MtuSize = mtuSize;
            RxMtuCount = rxMtuCount;
		}

		protected SockConn(string connName) : base(connName)
		{
		}

		protected SockConn(string connName, int queueSize) : base(connName, queueSize)
		{
		}

		protected SockConn(string connName, bool fFlush, int queueSize) : base(connName, fFlush, queueSize)
		{
		}
		#endregion


		private void BeginAsyncSocketRx()
		{
			if (m_socket == null) 
			{
				#if CS_LOGGING_SDK
				LOG.WARN("Socket has been disposed");
				#endif
				OnConnectionLost();
				return;
			}

			EndPoint tmpRemoteEP = new IPEndPoint(IPAddress.Any, 0);
			byte[] buf = new byte[m_mtuSize];

			try
			{
				m_socket.BeginReceiveFrom(buf, 0, buf.Length, SocketFlags.None, ref tmpRemoteEP, new AsyncCallback(OnSocketData), buf );
			}
			catch (Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.ERROR("Failed to receive from socket", e);
				#endif
				OnConnectionLost();
				throw;
			}
		}

		private void HandleSocketData(byte[] buffer, int count, EndPoint ep)
		{
			// Check the filter before handling the data
			if (m_filter != null && !m_filter.Equals(ep))
			{
				#if CS_LOGGING_SDK
				LOG.WARN_EX("Dropping data from invalid endpoint: {0}", ep);
				#endif
				return;
			}

			if (count > 0)
			{
				QueueData(buffer, count, ep);
			}
			else
			{
				throw new Exception("Zero byte count read");
			}
		}

		private void OnSocketData (IAsyncResult ar)
		{
			int count = 0;
			EndPoint sender = new Galvoza.Core.Utilities.NetNode();

			// Check that the socket is actually valid before dealing with the data
			if (m_socket == null || IsDisposed || IsDisposing) 
			{
				return;
			}

			try
			{
				count = m_socket.EndReceiveFrom(ar, ref sender);

				if (count == 0)
				{
					// Zero sized UDP packets are actually valid!
					AddQueueEndMarker(m_fFlush);
					FlushPendingData();
					OnConnectionLost();
					return;
				}

				HandleSocketData((byte[])ar.AsyncState, count, sender);
				
			}
			catch (Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.WARN_SDK("Connection {0} Failed to receive data: {1}", ConnectionName, e);
				#endif

				// Notify subclass. Allow it to choose to replace the socket etc and resume
				bool fContinue = false;

				try
				{
					fContinue = OnReceiveException(e);
				}
				catch (Exception e2)
				{
					#if CS_LOGGING_SDK
					LOG.WARN_SDK("Failed to inform subclass of receive exception: {0}", e2);
					#endif
				}

				if (!fContinue)
				{
					#if CS_LOGGING_SDK
					LOG.WARN_EX("Connection {0} not restarting receive", ConnectionName);
					#endif
					OnConnectionLost();
					return;
				}
				#if CS_LOGGING_SDK
				LOG.INFO_SDK("Connection {0} will continue after exception", ConnectionName);
				#endif
			}
			
			// And go again
			try
			{
				BeginAsyncSocketRx();
			}
			catch (Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.ERROR("Failed to restart socket receive", e);
				#endif
			}
		}
		
		private void SyncSocketRxProc()
		{
			#if DEBUG
			Debug.WriteLine("Started Sync Sock Rx");
			#endif
			try 
			{

				while (true)
				{
					EndPoint sender = new Galvoza.Core.Utilities.NetNode();
					byte[] buf = new byte[m_mtuSize];

					try
					{
						int count = m_socket.ReceiveFrom(buf, 0, m_mtuSize, SocketFlags.None, ref sender);
						if (count == 0)
						{
							OnConnectionLost();
							return;
						}
						HandleSocketData(buf, count, sender);
					}
					catch (Exception e)
					{
						#if CS_LOGGING_SDK
						LOG.WARN("Failed to receive data", e);
						#endif
						OnConnectionLost();
						return;
					}
				}
			}
			catch (Exception e)
			{
				#if CS_LOGGING_SDK
				LOG.WARN("Exception in SyncSocketRxProc", e);
				#endif
			}
			#if DEBUG
			finally 
			{
				Debug.WriteLine("Sync Socket RX has finished");
			}
			#endif

		}

		protected virtual bool OnReceiveException(Exception ex)
		{
			// Base implementation can never resume receive because there is no
			// way to outwith the derived class to replace the socket
			// Derived classes can return true for this.
			return false;			
		}
		protected Socket Socket
		{
			get 
			{
				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					return m_socket;
				}
			}
            
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}

				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();

					if (m_socket != null)
					{
						#if CS_LOGGING_SDK
						LOG.ERROR_EX("Socket has already been set for connection {0}", ConnectionName);
						#endif
						throw new InvalidOperationException("Socket has already been set");
					}

					m_socket = value;
				}
			}
		}

		protected override void SubStartReceive ()
		{
			if  (m_socket == null)
			{
				throw new InvalidOperationException("Cannot start as no socket has been set");
			}

			if (m_syncRxIo)
			{
				m_syncThread = new Thread(new ThreadStart(SyncSocketRxProc));
				m_syncThread.Name = "rx:" + ConnectionName;
				m_syncThread.Start();
			}
			else
			{
				BeginAsyncSocketRx();
			}


			base.SubStartReceive ();
		}

		protected virtual void CleanUpSocket()
		{
			// The base class does nothing here as it is bandwidth unaware and does not
			// know how to do this cleanly.  Classes like TcpConn can do something useful here
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_ownsSocket && m_socket != null)
				{
					try
					{
						CleanUpSocket();
					}
					catch (Exception e)
					{
						#if CS_LOGGING_SDK
						LOG.WARN("Socket cleanup exception", e);
						#endif
					}

					try 
					{
						m_socket.Shutdown(SocketShutdown.Both);
					}
					catch (Exception e)
					{
						#if CS_LOGGING_SDK
						LOG.WARN("Failed to shutdown socket", e);
						#endif
					}

					try
					{
						m_socket.Close();
					}
					catch (Exception e)
					{
						#if CS_LOGGING_SDK
						LOG.WARN("Failed to close socket", e);
						#endif
					}

					try
					{
						if (m_syncThread != null && !m_syncThread.Join(500))
						{
							m_syncThread.Abort();
							m_syncThread = null;
						}
					}
					catch (Exception e)
					{					
						#if CS_LOGGING_SDK
						LOG.WARN("Failed to abort synchronous receive thread", e);
						#endif
					}
				}
				m_socket = null;
			}
			else
			{
				// Emergency cleanup.  Because this is used from the finalizer we do not security check 
				// on LingerState etc.  It will eventually get to the system finalizer for Socket otherwise.
				try
				{
					if (m_socket != null)
					{
						m_socket.Close();
						m_socket = null;
					}
				}
				catch (Exception e)
				{
					#if CS_LOGGING_SDK
					LOG.ERROR("Exception in SockConn Finalizer", e);
					#endif
				}
			}

			base.Dispose (disposing);
		}

		protected void SendDataTo(byte[] buffer, int offset, int count, EndPoint dest)
		{
			if (IsDisposing || IsDisposed)
			{
				return;
			}

			if (dest == null)
			{
				if (!m_socket.Connected)
				{
					#if CS_LOGGING_SDK
					LOG.ERROR_EX("Must supply a destination for non-connected sockets");
					#endif
					throw new ArgumentNullException("Must supply a destination for non-connected sockets");
				}
				else
				{
					dest = new Galvoza.Core.Utilities.NetNode();
				}
			}

			int txCount = 0;

			while (txCount < count)
			{
				IAsyncResult ar = null;
				try
				{
					ar =  m_socket.BeginSendTo(buffer, offset + txCount, count - txCount, SocketFlags.None, dest, null, null);
				}
				catch (Exception)
				{
					OnConnectionLost();
					throw;
				}
				try
				{
					txCount += m_socket.EndSendTo(ar);
				}
				catch (Exception e)
				{
					#if CS_LOGGING_SDK
					LOG.ERROR_EX("Connection {0} failed to end send: {1}", ConnectionName, e);
					#endif
					OnConnectionLost();
					throw;
				}
			}
		}

		public virtual Type RemoteObjectType
		{
			get
			{
				return typeof(EndPoint);
			}
		}

		public bool IsReadable
		{
			get
			{
				return SocketIsReadable(m_socket);
			}
		}

		public bool IsWriteable
		{
			get
			{
				return SocketIsWritebale(m_socket);
			}
		}

		public bool SyncRx
		{
			get
			{
				return m_syncRxIo;
			}
			set
			{
				if (value == m_syncRxIo)
				{
					return;
				}

				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();

					if (IsReceiving)
					{
						throw new InvalidOperationException("Cannot change receive type once receiving");
					}
					m_syncRxIo = value;
				}
			}
		}

		public override int TxBufferLength
		{
			get
			{
				return (int)Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);				
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
			}
		}

		public int SocketReceiveTimeout
		{
			get
			{
				return (int) Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout);
			}
			set
			{
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, value);
			}
		}

		#region Buffer Lengths

		public int MtuSize
		{
			get { return m_mtuSize; }
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("value"); 
				}
				lock (SyncRoot)
				{
					CheckDisposed();

					if (IsReceiving)
					{
						throw new InvalidOperationException("Cannot change MTU size once receiving");
					}

					if (IsFixedRxBuffer)
					{
						// Forget the MTU count, because it is now implied by the buffersize
						// and MTU size
						int fixedBufferSize = (int)Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
						if (value > fixedBufferSize)
						{
							throw new ArgumentOutOfRangeException("value");
						}
						m_mtuSize = value;
						m_rxMtuCount = fixedBufferSize / m_mtuSize;
					}
					else
					{
						Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value * this.RxMtuCount);
						m_mtuSize = value;
					}
				}
			}
		}

		public int RxMtuCount
		{
			get { return m_rxMtuCount; }
			set
			{
				if (IsFixedRxBuffer)
				{
					throw new InvalidOperationException("Fixed size receive buffer");
				}

				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				lock (SyncRoot)
				{
					CheckDisposed();

					if (IsReceiving)
					{
						throw new InvalidOperationException("Cannot change MTU size once receiving");
					}
					else
					{
                        Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, MtuSize * value);
						m_rxMtuCount = value;
					}
				}
			}
		}

		public sealed override int RxBufferLength
		{
			get { return m_mtuSize * m_rxMtuCount; }
		}

		#endregion

		#region Socket Methods

		public override bool CanSend
		{
			get
			{
				return !IsDisposed && m_socket != null && m_socket.LocalEndPoint != null;
			}
		}

		public override void Send(byte[] buffer, int offset, int count)
		{
			CheckDisposed();
			SendDataTo(buffer, offset, count, null);
		}

		public virtual void SendTo(byte[] buffer, int offset, int count, EndPoint dest)
		{
			CheckDisposed();
			SendDataTo(buffer, offset, count, dest);
		}
		public void SendTo(byte[] buffer, EndPoint dest)
		{
			SendTo(buffer, 0, buffer.Length, dest);
		}
		#endregion
		public EndPoint RxFilter
		{
			get
			{
				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					return m_filter;
				}
			}
			set
			{
				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					m_filter = value;
				}
			}
		}

		public EndPoint LocalAddr
		{
			get
			{
				using (TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					return (m_socket != null) ? m_socket.LocalEndPoint : null;
				}
			}
		}

		public virtual EndPoint RemoteAddr
		{
			get
			{
				using(TimedLock.Lock(SyncRoot))
				{
					CheckDisposed();
					try
					{
						return (m_socket != null) ? m_socket.RemoteEndPoint : null;
					}
					catch (SocketException)
					{
						return null;
					}
				}
			}
		}

		#endregion
	}
}
