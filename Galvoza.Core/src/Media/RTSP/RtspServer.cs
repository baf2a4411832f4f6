using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;

using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// RtspServer supports the creation of a server that can listen for
	/// incoming connections on a given endpoint. This server is protocol- 
	/// and security-agnostic.
	/// </summary>
	public class RtspServer : MsgNode, IDisposable, IEnumerable
	{
		#region constructors and destructor
		/// <summary>
		/// Constructor. This constructor sets up the internal connection
		/// listener that can be used to receive notifications when new
		/// connections arrive. In addition the backlog of connections that
		/// will be allowed to queue up should be specified. If set to zero, the
		/// default of 50 will be used.
		/// </summary>
		/// <param name="strServerName">a name for this server</param>
		/// <param name="endPoint">the local NetNode to listen on</param>
		/// <param name="nBackLog">the number of connections to allow to queue up</param>
		public RtspServer(string strServerName, IPEndPoint endPoint, uint nBackLog) 		
		{
			//Construct a connection listen on the provide address
			m_connListener = new TcpConnListener (
				new NetNode(endPoint), 
				strServerName);
			
			//Save the port
			m_port = endPoint.Port;
			
			//If the user has specified a backlog size, use it instead of the default
			if (nBackLog != 0)
				DEFAULT_BACKLOG = (int)nBackLog;
			
			//create the delegate to handle new connections
			m_connHander = new TcpConnHandler(OnConnectionRequest);
		}
		#endregion

		#region public properties
		/// <summary>
		/// provide a way to synchronise access to the server by external
		/// classes (particularly the connection handler elements).
		/// </summary>
		/// <value>Gets a reference to the server object</value>		
		public object SyncRoot
		{
			// The server itself is the lock object, so outside code that locks the server is
			// serialised with the session table operations below.
			get
			{
				return this;
			}
		}
		
		/// <summary>
		/// Retrieves the session at the specified location. This function will
		/// synchronise access to the session table.
		/// </summary>
		public object this [int nIndex]
		{
			get
			{
				lock (SyncRoot)
				{
					// Valid indexes run from 0 to Count - 1.
					if ((nIndex >= 0) && (nIndex < m_clientTable.Count))
						return m_clientTable [nIndex];
					return m_clientTable [m_clientTable.Count];
				}//END lock
			}//END get
		}//END this[int]
		
		/// <summary>
		/// Retrieves the session with the associated session ID. This function
		/// will synchronise access to the session table.
		/// </summary>
		public object this [object objSessionID]
		{
			get
		 	{
				lock (SyncRoot)
				{
					// Session lookup is keyed by the SessionID that AddSession stored.
					return m_clientTable[objSessionID];
				}//END lock
			}//END get
		}//END this[object]
		
		/// <summary>
		/// Returns the connection port
		/// </summary>
		public int Port
		{
			get { return m_port; }
		}

		/// <summary>
		/// Returns the name of the connection listener
		/// </summary>
		public string ServerName
		{
			get
			{
				if (m_connListener == null)
					return null;
				return m_connListener.ListenerName;
			}
		}
		#endregion

		#region public functions
		/// <summary>
		/// Adds the specified session to the server's internal hashlist. This
		/// function will synchronise access to the session table.
		/// </summary>
		/// <param name="objSession">the session to add</param>
		public void AddSession(ISession objSession)
		{
			lock (SyncRoot)
			{
				// Keyed by SessionID. A second session with the same ID goes to Hashlist.Add,
				// whose handling of duplicates decides the outcome.
				m_clientTable.Add(objSession.SessionID, objSession);
			}//END lock
		}//END AddSession

		/// <summary>
		/// Remove the session associated with the provided session ID. This
		/// function synchronises access to the session table.
		/// </summary>
		/// <param name="SessionID">the session ID of the session that should
		/// be removed from the server's session table</param>
		public void RemoveSession(object SessionID)
		{
			lock (SyncRoot)
			{
				m_clientTable.Remove(SessionID);
			}//END lock
		}//END RemoveSession

		#endregion

		#region Dispose
		/// <summary>
		/// Runs under the server lock, so sessions cannot be added or removed while the table is
		/// being emptied.
		/// </summary>
		protected override void InternalDispose (bool fDisposing)
		{
			lock (SyncRoot)
			{
				if (!m_fIsDisposed)
				{
					try
					{
						if (fDisposing)
						{
							//dispose of the connection listener so that no new
							//connections will be possible
							if (m_connListener != null)
							{
								((IDisposable)m_connListener).Dispose();
								// The listener is closed first so no new sessions arrive while the
								// existing ones are disposed.
								m_connListener = null;
							}//END if m_connListener

							//We have nothing to cleanup with the connection
							//handler, so drop the reference to it
							m_connHander = null;							
						
							//clean up all the elements in the client table
							for (int i = 0; i < m_clientTable.Count; i++)
							{
								// Entries that are not RtspServerSession are dropped by Clear
								// without being disposed.
								RtspServerSession objSession 
									= m_clientTable[i] as RtspServerSession;
							
								if (objSession != null)
									((IDisposable)objSession).Dispose();					
							}//END for
						
							//clean up the table itself
							m_clientTable.Clear();					
							// After disposal the table is null, so any later indexer, AddSession
							// or enumeration call on this server will fail.
							m_clientTable = null;
						}
					}
					finally
					{	
						// Base cleanup always runs, even if disposing a listener or session
						// throws.
						base.InternalDispose (fDisposing);
					}
				}//END fdisposed
			}//END lock
		}//END InternalDispose
		#endregion

		#region Message queue code
		protected override void OnMessage(BaseNodeMessage msg)
		{
			// Set only by the teardown and stop cases.
			RtspServerSession objSess = null;
		
			if (msg is StartNodeMessage)
			{
				//Start the server so that it starts acccepting new connections
				StartServer();
			}
			else if (msg is StopNodeMessage)
			{
				//Stop the server as a whole - this should disconnect all current
				//sessions too, but there is no ACk as the room will be closing down
				StopServer();
			}
		
			//ON OTHER MESSAGE - check the type and cast
			else if (msg is RtspNodeMsg)
			{
				//cast to the appropriate message
				RtspNodeMsg cast = msg as RtspNodeMsg;
				
				//switch according to the event
				switch(cast.Event)
				{
					// Teardown removes the session from the table before disposing it. Exceptions
					// from Dispose are swallowed so message handling continues.
					case SessionEvent.SE_TEARDOWN:
						objSess = this [cast.SessionID] as RtspServerSession;
                        if (objSess != null)
                        {
                            RemoveSession(cast.SessionID);
                            try
                            {
                                objSess.Dispose();
                            }
                            catch
                            {
                            }
                        }
					break;
					
					// On stop, the session is disposed only if removing it throws. A successful
					// removal leaves the session undisposed.
					case SessionEvent.SE_STOP:
						objSess = this [cast.SessionID] as RtspServerSession;
						if (objSess != null)
						{
							try
							{
								RemoveSession(objSess.SessionID);
							}
							catch
							{
								//session has been removed or not yet added.
								try
								{
									objSess.Dispose();
								}
								catch{}
							}
						}
					break;
				
					case SessionEvent.SE_CREATE:
					break;
				
					case SessionEvent.SE_START:
					break;
				}//END switch
					
				// Every RtspNodeMsg is disposed after handling, whatever its event.
				if (cast != null)
					cast.Dispose();
			}//END RtspNodeMsg
		}//END OnMessage

		/// <summary>
		/// Does nothing after disposal, because the listener reference is null by then.
		/// </summary>
		private void StartServer()
		{
			//ask the server to start receiving connections
			if (m_connListener != null)
				m_connListener.StartListening(m_connHander, DEFAULT_BACKLOG);
		}//END StartServer

		private void StopServer()
		{
			
		}
		#endregion
	
		#region TcpConnHandler implementation
		/// <summary>
		/// delegate function designed to handle and setup the incoming connection.
		/// This method should be sure to wrap itself in a lock, in case somehow
		/// the server hasn't been properly locked to the current thread.
		/// </summary>
		/// <param name="netConn">the new connection</param>
		public void OnConnectionRequest (TcpConn netConn)
		{
			//Create a session in the table
			RtspServerSession objSession =
				new RtspServerSession (netConn, this);

			// Runs on a thread-pool thread; AddSession takes the server lock itself.
			AddSession (objSession);
		}//END OnConnectionRequest
		#endregion
		
		#region private connection members
		private TcpConnListener m_connListener = null;
		private TcpConnHandler m_connHander = null;
		#endregion

		#region IEnumerable implementation
		/// <summary>
		/// Return the enumeration interface that iterates over this class
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// The enumerator reads the live table, so the table must not change while it is in
			// use.
			return new ServerConnectionEnumerator(this);
		}//END GetEnumerator
		#endregion

		#region Private members
		int m_port;

		/// <summary>
		/// Readonly, but the constructor may still overwrite it with a non-zero backlog; zero keeps
		/// 50.
		/// </summary>
		private readonly int DEFAULT_BACKLOG = 50;
		private Hashlist m_clientTable = new Hashlist();

		/// <summary>
		/// Internal IEnumerator object used to iterate over this class 
		/// </summary>
		private class ServerConnectionEnumerator : IEnumerator
		{
			private RtspServer m_netServ;
			private int m_nIndex;
			
			public ServerConnectionEnumerator(RtspServer netServer)
			{
				m_netServ = netServer;
				// Starts before the first element; MoveNext must be called before Current.
				m_nIndex = -1;
			}
	
			/// <summary>
			/// Count is read on every call, so adding or removing sessions during enumeration
			/// shifts which entries are visited.
			/// </summary>
			public bool MoveNext ()
			{
				m_nIndex ++;
				
				if (m_nIndex >= m_netServ.m_clientTable.Count)
					return false;
				
				return true;
			}//END MoveNext

			public void Reset ()
			{
				m_nIndex = -1;
			}//END Reset
			
			public object Current
			{
				get
				{
					return m_netServ.m_clientTable [m_nIndex];
				}//END get
			}//END Current
		}//END IEnumerator implementation
		#endregion
	}//END class
}//END namespace
