using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{
	/// <summary>
	/// TcpConnListener represents a TCP server. It listens on
	/// a <see cref="Socket" /> object and accepts incoming connections by wrapping
	/// them in <see cref="TcpConn" /> objects.
	/// <para>
	/// TcpConnListener is a utility component. It exists to make implementation of
	/// servers more convenient.
	/// </para>
	/// </summary>
	public class TcpConnListener : BaseDisposable
	{
		private Socket m_socket;
		private TcpConnHandler m_handler;
		private string m_name;
		private int m_connCount;
		private int m_queueLen;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="localAddr">address we wish to listen on</param>
		/// <param name="name">friendly name for the listener</param>
		public TcpConnListener (NetNode localAddr, string name)
		{
			//Make sure we have a local endpoint
			if (localAddr == null)
				throw new ArgumentNullException ("localAddr");
			
			//remember the name so we can report errors
			m_name = name;
			
			//create a new socket to listen on
			m_socket = new Socket (AddressFamily.InterNetwork, 
				SocketType.Stream, 
				ProtocolType.Tcp);
			
			//set the LingerOption so that the
			//close takes place immediately
			m_socket.SetSocketOption (
				SocketOptionLevel.Socket, 
				SocketOptionName.Linger,
				new LingerOption (false, 0));
			
			//Bind to the local address
			m_socket.Bind (localAddr);
		}//END TcpConnListener
		
		/// <summary>
		/// This function is passed to the threadpool to handle the call to
		/// the user-specified TcpConnHandler function
		/// </summary>
		private void AsyncCallHandler (object state)
		{
			// Called on a thread-pool thread. Exceptions from the handler are logged here and
			// never reach the thread pool.
			TcpConn netConn = state as TcpConn;
			
			try
			{
				m_handler(netConn);
			}
			catch (Exception ex)
			{
				//log the exception
				LOG.WARN_EX ("Listener {0} caught exception in conn handler: {1}",
					m_name, ex);
			}
		}//END AsyncCallHandler
		
		/// <summary>
		/// Waits to accept a connection from a remote endpoint 
		/// </summary>
		private void BeginAccept()
		{
			// Only one accept is outstanding at a time; the next one is posted from
			// OnSocketAccepted.
			m_socket.BeginAccept (new AsyncCallback(OnSocketAccepted), null);
		}//END BeginAccept
		
		/// <summary>
		/// Completes the accepting of a socket called within BeginAccept
		/// </summary>
		private void OnSocketAccepted (IAsyncResult asyncRes)
		{
			// Dispose closes the socket, which completes the pending accept. m_socket is null by
			// then, so this returns without re-arming.
			try
			{
				//If we've got a null socket here, just return as we've been closed
				if (m_socket == null)
					return;


				//Accept the incoming connection
				Socket conn = m_socket.EndAccept (asyncRes);

				//Build a friendly name which includes the connection counter
				string strName = string.Format ("{0}[{1}]", m_name, Interlocked.Increment (ref m_connCount));

				// BeginAccept in finally re-arms accepting even if building the TcpConn or
				// queueing it fails.
				try
				{
					//Create the connection
					TcpConn netConn = new TcpConn (strName, conn);

					//Call the handler throug ha special threadpool dispatch wrapper and
					//pass the new connection object
					ThreadPool.QueueUserWorkItem (
						new WaitCallback(AsyncCallHandler), netConn);
				}
				catch (Exception ex)
				{
					LOG.WARN_EX ("Listener {0} caught exception creating new conn: {1}",
						m_name, ex);
				}
				finally
				{
					//Start accepting again
					BeginAccept();
				}
			}
			catch (Exception ex)
			{
				// Any failure in EndAccept or BeginAccept disposes the whole listener, and
				// accepting stops for good.
				LOG.ERROR("Listener {0} failed", ex);
				BaseDispose(); /* Cannot internal dispose */				
			}//END catch
		}//END OnSocketAccepted
		
		public EndPoint LocalAddr
		{
			get
			{
				// CheckDisposed runs inside the lock, so m_socket cannot be nulled between the
				// check and the read.
				using (TimedLock l = TimedLock.Lock (this.SyncRoot))
				{
					CheckDisposed();
					return m_socket.LocalEndPoint;
				}
			}//END get
		}//END LocalAddr
		
		public int QueueLength
		{
			get
			{
				return m_queueLen;
			}
		}//END QueueLength

		public bool IsListening
		{
			get
			{
				using (TimedLock l = TimedLock.Lock (this.SyncRoot))
				{
					// Listening means the listener is not disposed and a handler has been set.
					return !IsDisposed && 
						m_handler != null;
				}
			}//END get
		}//END IsListening

		public string ListenerName
		{
			get
			{
				return m_name;
			}
		}
		
		/// <summary>
		/// Starts listening for new connections on the local address
		/// that was specified in the constructor. When a new connection
		/// has been accepted the specified callback will be called.
		/// </summary>
		public void StartListening(TcpConnHandler handler, int queueLength)
		{
			//Make sure we have a valid connection handler
			if (handler == null)
				throw new ArgumentNullException ("handler");
		
			// The check and the Listen call are under one lock, so two concurrent calls cannot
			// both start accepting.
			using (TimedLock l = TimedLock.Lock (this.SyncRoot))
			{
				if (IsListening)
				{
					LOG.ERROR_EX("Listener {0} already listening", ListenerName);
					throw new InvalidOperationException ("Already listening");
				}//END if
				// The backlog is passed straight to Socket.Listen.
				m_socket.Listen (queueLength);
				m_handler = handler;
				m_queueLen = queueLength;
				BeginAccept();				
			}//END lock
		}//END StartListening

		/// <summary>
		/// Closing the socket ends the pending accept. Nulling the handler makes IsListening report
		/// false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{	
			if (disposing && m_socket != null)
			{
				//Turn off the listener!
				m_socket.Close();
				m_socket = null;
				m_handler = null;
			}
		}//END Dispose

		#region IDisposable Members

		public void Dispose()
		{
			BaseDispose();
		}

		#endregion
	}//END class
}//END namespace
