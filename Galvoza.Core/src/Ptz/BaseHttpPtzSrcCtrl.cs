using System;
using System.Net;
using System.Collections.Generic;

using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// BaseHttpPtzSrcCtrl provides a mechanism for operating PTZ control
	/// commands over HTTP. As it us a very open protocol, the command
	/// strings must be parsed in the derived class.
	/// </summary>
	public class BaseHttpPtzSrcCtrl : BasePtzSrcCtrl, IDisposable
	{
		#region SyncRoot
		internal SafeLock SyncRoot
		{
			get { return m_lock; }
		}
		#endregion

		#region Protected members ( derived access :( )
		/// <summary>
		/// HTTP Client session that manages the connection to the camera
		/// </summary>
		private HttpClientSession m_httpConn = null;

		/// <summary>
		/// Cookie Jar that holds cookies sent by device
		/// </summary>
		private string[] m_cookieJar = null;

		/// <summary>
		/// Flag used to indicate whether the HTTP connection has been
		/// lost at some point
		/// </summary>
		private bool m_connHasBeenLost = false;

		/// <summary>
		/// Address of the device
		/// </summary>
		private NetNode m_dest;
		#endregion

		#region Protected members (local)
		/// <summary>
		/// Whether we've been disposed or not
		/// </summary>
		private bool m_disposed = false;
		
		/// <summary>
		/// Username and password for device access
		/// </summary>
		private string m_username;
		private string m_password;

		/// <summary>
		/// Factory name for sending messages and channel paths
		/// </summary>
		private string m_name;

		/// <summary>
		/// Popuate the synchronization root from the SafeLock object
		/// </summary>
		private SafeLock m_lock = new SafeLock ();
		#endregion

		#region EventTarget
		/// <summary>
		/// Target path for the events sent about this device
		/// </summary>
		private string EventTarget
		{
			get
			{
				// Path has the form /name/device/ptz/sink/address and is used as the target of the
				// comms lost and restored events.
				return "/" + m_name + "/" +
					m_dest.ToString() + "/ptz/sink/" +
					this.Address.ToString ();
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// <param name="handler">handler to use for keyframe requests</param>
		/// </summary>
		/// <param name="device">IP address of the device</param>
		/// <param name="username">username to log in with</param>
		/// <param name="password">password to log in with</param>
		/// <param name="accessName">factory access name</param>
		public BaseHttpPtzSrcCtrl (KeyframeRequestHandler handler,
			NetNode device,
			string username,
			string password,
			string accessName) : base(handler)
		{
			m_dest = device;
			m_username = username;
			m_password = password;
			m_name = accessName;
			
			//Override the port ALWAYS!
			m_dest.Port = 80;
		}//END BaseHttpPtzSrcCtrl
		#endregion

		#region public members
		/// <summary>
		/// Sends a request by creating the connection if necessary and passing
		/// the request on to the HTTP connection.
		/// </summary>
		/// <param name="uri">the uri of the request</param>
		public void SendRequest(String uri)
		{
			// A fresh HTTP session is built for every request; only the cookies carry over from
			// the previous one.
			lock (SyncRoot)
			{
				CreateHTTPClient ();
				m_httpConn.SendRequest (uri);
			}
		}//END SendRequest
		
		/// <summary>
		/// Sends a request by creating the connection if necessary and passing
		/// the request on to the HTTP connection.
		/// </summary>
		/// <param name="uri">the uri of the request</param>
		/// <param name="fields">HTTP header fields </param>
		public void SendRequest(String uri, List<WebHeaderField> fields)
		{
			lock (SyncRoot)
			{
				CreateHTTPClient ();
				m_httpConn.SendRequest (uri, fields);
			}
		}//END SendRequest

		/// <summary>
		/// Sends a request and retrieves the response message by creating
		/// the connection if necessary and then passing the requests to
		/// the HTTP connection.
		/// </summary>
		/// <param name="uri">the uri in the request</param>
		/// <returns>the response to that request</returns>
		public WebMsgResponse GetResponse (String uri)
		{
			lock (SyncRoot)
			{
				CreateHTTPClient ();
				return m_httpConn.GetResponse (uri);
			}
		}//END GetRequest

		/// <summary>
		/// Sends a request and retrieves the response message by creating
		/// the connection if necessary and then passing the requests to
		/// the HTTP connection.
		/// </summary>
		/// <param name="uri">the uri in the request</param>
		/// <param name="fields">extra arameters to be included as header fields in the
		/// HTTP GET request</param>
		/// <returns>the response to that request</returns>
		public WebMsgResponse GetResponse (String uri, List<WebHeaderField> fields)
		{
			lock (SyncRoot)
			{
				CreateHTTPClient ();
				return m_httpConn.GetResponse (uri, fields);
			}
		}//END GetRequest
		#endregion

		#region conn mgmt
		private void CreateHTTPClient ()
		{
			lock (SyncRoot)
			{
				if (m_httpConn != null)
				{
					// Cookies are saved before the old session is disposed so the device login
					// state survives the reconnect.
					m_cookieJar = m_httpConn.Cookies;
                    m_httpConn.Dispose();
				}

				//Create a new HTTP conn for us
				m_httpConn = 
					new HttpClientSession (
						m_dest,
						new OnHttpEvent(OnConnectionEvent),
						false,
						m_username, m_password);
				
				//if we have cookies then copy them over
				if (m_cookieJar != null)
					m_httpConn.Cookies = m_cookieJar;
			}//END lock
		}//END CreateHTTPClient
		#endregion

		#region Conn event monitoring
		protected void OnConnectionEvent (MessageTransport msgTrans, 
			TransportEvent transEv,
			WebMessage httpMsg)
		{
			switch (transEv)
			{
				//THE MESSAGE HAS BEEN ACCEPTED -
				//Check to see if the connection has been reestablished
				case (TransportEvent.TE_MSG_DELIVERED):
					// The restored event is sent only after a loss has been reported, and at most
					// once per loss.
					if (m_connHasBeenLost)
					{
						LOG.INFO_SDK ("PTZ connection for {0} has been restored!", m_dest.ToString ());
						//Send an event that the device comms are restored
						try
						{
							AccRouter.GetInstance ().SendEvent ("devcommsrestored", EventTarget, this);
						}
						catch (Exception ex)
						{
							LOG.ERROR ("Unable to send comms restored event", ex);
						}
						finally
						{
							// The flag is reset in finally so a failed event send does not make
							// every later delivery retry it.
							m_connHasBeenLost = false;
						}//END finally
					}//END if comms lost failure
				break;//END case message delivered
			
				//THE NETWORK HAS FAILED
				case (TransportEvent.TE_NETWORK_ERROR):
					// Every network error raises a lost event, even when the link is already
					// marked lost.
					LOG.INFO_SDK ("PTZ connection for {0} has been lost!", m_dest.ToString ());
					//Send an event that the device comms are lost
					try
					{
						AccRouter.GetInstance ().SendEvent ("devcommslost", EventTarget, this);
					}
					catch (Exception ex)
					{
						LOG.ERROR ("Unable to send comms lost event", ex);
					}
					finally
					{
						m_connHasBeenLost = true;
					}//END finally
				break;//END case Network Error
			}//END switch
		}//END OnConnectionEvent
		#endregion

		#region Dispose
		#region IDisposable Members
		~BaseHttpPtzSrcCtrl ()
		{
			// From the finalizer only the disposed flag is set; the managed HTTP session is left
			// alone.
			InternalDispose (false);
		}//END destructor

		public void Dispose()
		{
			// Finalization is suppressed before cleanup, so the finalizer does not run even if
			// cleanup throws.
			GC.SuppressFinalize (this);
			InternalDispose (true);
		}//END Dispose

		protected virtual void InternalDispose (bool disposing)
		{
			using (SyncRoot.Enter ())
			{
				if (m_disposed == false)
				{
					if (disposing)
					{
						//Dispose of the connection 
						if (m_httpConn != null)
						{
							try
							{
								LOG.INFO_SDK (
									"Closing control connection to PTZ {0}", 
									m_dest.ToString());
								
								m_httpConn.Dispose();
							}
							finally
							{
								// The reference is cleared even if Dispose throws, so cleanup is
								// never attempted twice.
								m_httpConn = null;
							}
						}//END if conn to dispose
					}//END if disposing
					
					m_disposed = true;
				}//END if !m_bDisposed
			}//END lock()
		}//END InternalDispose
		#endregion
		#endregion
		
		#region BasePtzSrcCtrl Implementations
		protected override bool EnablePtzChannel()
		{
			return true;
		}//END EnablePtzChannel
		
		protected override bool DisablePtzChannel()
		{
			return false;
		}//END DisabledPtzChannel
		
		protected override void OnSendPtzData (object sender, byte[] buffer)
		{
			throw new System.NotSupportedException ("Serial PTZ not supported!");
		}//END OnSendPtzData

		protected override string [] FilterProtocols (string [] protocols)
		{
			// Whatever protocols are offered, only "direct" is kept.
			return new string[] {"direct"};
		}
		#endregion
	}//END class
}//END namespace
