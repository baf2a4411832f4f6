/*
 * Manages one TCP control session to a remote unit and caches the media sources that use it.
 * Connect opens the connection through a MessageTransport and then runs a connection-request
 * handshake, so it must come before any control message is sent. SendControlMessage and
 * OnTransportMessage share a single pending response handler: the sender registers it and waits,
 * and the receive path decodes the reply and completes it. Messages that are not responses go to
 * OnMessageHandler subscribers. Dispose closes the transport, disposes the cached sources and
 * clears the table.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;


namespace Galvoza.Rensavan
{
	/// <summary>
	/// Encapsulates an NetMedEx session
	/// </summary>
	public class RensavanSession : ITransportUser, ISessionControl, IDisposable
	{
		/// <summary>
		/// Replaces a port of 0 on the remote control endpoint given to the constructor.
		/// </summary>
		private const int DEF_COM_PORT = 1024;	// default communication port

		private string m_strSessionName;
		private MessageTransport m_msgTransport;

		private OnMessage m_onMessage;

		/// <summary>
		/// The one outstanding request awaiting a reply, so at most one request with a response
		/// handler is tracked at a time.
		/// </summary>
		private MsgRspHandler m_msgPending;

		private NetNode m_remoteControlEndPoint;
		private NetNode m_localEndPoint;

		private bool m_fIsDisposed = false;

		/// <summary>
		/// Unit ID taken from the accepted connection reply in CreateControlConnection.
		/// </summary>
		private KTUnitID m_nUnitType;

		/// <summary>
		/// Makes no connection, because Connect does that. A remote endpoint with port 0 is given
		/// DEF_COM_PORT, so it becomes 1024.
		/// </summary>
		internal RensavanSession( NetNode remoteControlAddress, string strControlName )
		{
			m_remoteControlEndPoint = remoteControlAddress;
			if( m_remoteControlEndPoint.Port == 0 )
			{
				m_remoteControlEndPoint.Port = DEF_COM_PORT;
			}

			m_strSessionName = strControlName;
		}

		/// <summary>
		/// Returns false when the key is absent or its cached source is disposed, which makes the
		/// Get*Source callers build a replacement. Callers already hold the table lock, and Monitor
		/// locks are re-entrant, so the nested lock does not block.
		/// </summary>
		private bool IsSourcePresentAndValid( string key )
		{
			lock( m_tblSources )
			{
				if( m_tblSources.ContainsKey( key ) == false || m_tblSources[key].IsDisposed || m_tblSources[key].IsDisposed )
				{
					return false;
				}
			}

			return true;
		}

		private object m_objSyncRoot = new Object();

		private object SyncRoot { get { return m_objSyncRoot; } }

		/// <summary>
		/// Throws ObjectDisposedException once InternalDispose has set the flag.
		/// </summary>
		private void CheckDisposed()
		{
			lock( SyncRoot )
			{
				if( m_fIsDisposed )
				{
					throw new ObjectDisposedException( null );
				}
			}
		}

		public string ControlName { get { return m_strSessionName; } }

		/// <summary>
		/// Subscriptions are changed under a lock on the session. Handlers receive only
		/// non-response messages, from OnTransportMessage.
		/// </summary>
		public event OnMessage OnMessageHandler
		{
			add
			{
				lock( this )
				{
					m_onMessage += value;	
				}
			}
			remove
			{
				lock( this )
				{
					m_onMessage -= value;
				}
			}
		}

		internal bool SendControlMessage( IMessage ctrlMsg )
		{
			return SendControlMessage( ctrlMsg, null, 0 );
		}


		/// <summary>
		/// Writes bytes straight to the underlying connection, bypassing message framing and the
		/// pending-response tracking. A failure is logged and returned as false instead of being
		/// thrown.
		/// </summary>
		public bool SendRawMessage( byte[] abData, int nOffset, int nCount )
		{
			lock( SyncRoot )
			{
				bool isok = false;
				try
				{
                    m_msgTransport.ProtocolConnection.Send(abData,nOffset,nCount);

					isok = true;
				}catch (Exception ex)
				{
					LOG.WARN(String.Format("Failed to send raw rensavan message:{0}", ex.Message));
					isok =false;
				}

				return isok;
			}
		}

		/// <summary>
		/// Holding SyncRoot for the whole send and wait serialises control requests, so the single
		/// m_msgPending slot is never overwritten by a concurrent caller. Without a handler, the
		/// method returns true as soon as the send completes.
		/// </summary>
		public bool SendControlMessage(IMessage ctrlMsg, MsgRspHandler rspHandler, int nCtrlMsgID)
		{
			lock( SyncRoot )
			{
				// The handler is registered before sending so that a reply arriving on the
				// transport's receive path can find it.
				if( rspHandler != null )
				{
					rspHandler.RequestMessage = ctrlMsg;
					m_msgPending = rspHandler;
				}
				try
				{
					m_msgTransport.SendMessage(ctrlMsg, true);
				}
				catch( Exception ex )
				{
					// A failed send leaves no stale pending handler behind, and the exception
					// still propagates to the caller.
					m_msgPending = null;
					throw ex;
				}

				// When the wait reports no reply, the handler is dropped so that a late reply
				// finds nothing pending and is discarded.
				if( rspHandler != null && MsgRspHandler.WaitForResponse( rspHandler, false ) == false )
				{
					m_msgPending = null;
					return false;
				}
			}
			return true;
		}

		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
		}

		/// <summary>
		/// A response is matched to the single pending handler. The reply class is chosen by the
		/// type of the original request, not of the response. Each reply is parsed from the message
		/// buffer using the transport's ContentOffset and ContentSize.
		/// </summary>
		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			KTMessage ktMsg = msg as KTMessage;
			MsgRspHandler rspHandler = null;

			if( KTMessage.IsResponse(ktMsg) )
			{
				// A response that arrives with no pending request is ignored.
				if( m_msgPending == null )
				{
					return;
				}
				rspHandler = m_msgPending;
				// The slot is cleared before decoding, so a second response cannot complete the
				// same handler twice.
				m_msgPending = null;

				try
				{
					if( rspHandler.RequestMessage == null )
					{
						return;
					}

					switch( (rspHandler.RequestMessage as KTMessage).MessageType )
					{
						case KTMsgType.CONNECTION_REQUEST:
							KTConnectionRequestReply sMsgConnectionRequestReply = new KTConnectionRequestReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgConnectionRequestReply;

							break;

						case KTMsgType.KEEPALIVE_MESSAGE:
							rspHandler.ResponseMessage = ktMsg;
							break;

						case KTMsgType.OPEN_A_VIDEO_STREAM:
							KTOpenVideoStreamReply sMsgOpenVideoStreamReply = new KTOpenVideoStreamReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgOpenVideoStreamReply;

							break;

						case KTMsgType.CAMERA_TITLE_REQUEST:
							KTCameraTitleRequestReply sMsgCameraTitleRequestReply = new KTCameraTitleRequestReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgCameraTitleRequestReply;

							break;

						case KTMsgType.MULTI_VOLUME_INFO_REQ:
							KTMultiVolumeInformationReply sMsgMultiVolumeInformationReply = new KTMultiVolumeInformationReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgMultiVolumeInformationReply;

							break;

						case KTMsgType.MULTI_VOLUME_MINIHEADER_REQ:
							KTBladeMiniHeaderBlockDataReply sMsgBladeMiniHeaderBlockDataReply = new KTBladeMiniHeaderBlockDataReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgBladeMiniHeaderBlockDataReply;

							break;

						case KTMsgType.VIDEO_STREAM_CONTROL:
							KTVideoStreamControlReply sMsgVideoStreamControlReply = new KTVideoStreamControlReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgVideoStreamControlReply;

							break;

						case KTMsgType.STREAM_SOURCE_SELECT:
							KTVideoStreamSelectReply sMsgVideoStreamSelectReply = new KTVideoStreamSelectReply(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgVideoStreamSelectReply;

							break;

						// The replies for this case and the next are built empty, without reading
						// the received content.
						case KTMsgType.KMT_PRIVATE_SETALERT:
							KTKeepaliveReply sMsgSetKeepaliveReply = new KTKeepaliveReply();
							rspHandler.ResponseMessage = sMsgSetKeepaliveReply;

							break;

						case KTMsgType.KMT_PRIVATE_SETASYNCMESSAGE:
							KTSetAsyncMessageReply sMsgSetAsyncMessageReply = new KTSetAsyncMessageReply();
							rspHandler.ResponseMessage = sMsgSetAsyncMessageReply;

							break;

						case KTMsgType.SEND_BLOCK_REQUEST:
							KTRawDataBlock sMsgRawDataBlock = new KTRawDataBlock(ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
							rspHandler.ResponseMessage = sMsgRawDataBlock;



							break;


						// Other request types complete the handler without a ResponseMessage being
						// assigned here.
						default:
							break;
					}
				}
				finally
				{
					// Complete runs in a finally block, so a waiting sender is released even if
					// parsing a reply throws.
					rspHandler.Complete();
				}
			}
			else
			{
				// Non-response messages are delivered to subscribers and then disposed. Exceptions
				// thrown by handlers are swallowed, and a handler must not keep the message after
				// it returns.
				try
				{
					switch( ktMsg.MessageType )
					{
						case KTMsgType.KMT_PRIVATE_TIMEOUT:
							break;

						default:
							break;
					}
				}
				finally
				{
					try
					{
						if( m_onMessage != null )
							m_onMessage( ktMsg );
					}
					catch
					{
					}

					ktMsg.Dispose();
				}
			}
		}

		public IMessage CreateMessage()
		{
			return new KTMessage();
		}

		/// <summary>
		/// Copies the sources under the lock and disposes them outside it, so no source's Dispose
		/// runs while the table is locked. A source that throws does not stop the others from being
		/// disposed. The table itself is left unchanged here.
		/// </summary>
		private void CloseSources()
		{
			BaseMedSrc[] srcs = null;
			lock( m_tblSources )
			{
				srcs = new BaseMedSrc[m_tblSources.Values.Count];
				m_tblSources.Values.CopyTo(srcs, 0);
			}

			for( int i = 0; i < srcs.Length; ++i )
			{
				try
				{
					srcs[i].Dispose();
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Throws if the session is already connected. Returns false when the handshake gets no
		/// reply, gets a reply of the wrong type, or the result is not ACCEPTED.
		/// </summary>
		public bool Connect()
		{
			lock( SyncRoot )
			{
				this.CreateDeviceConnection();

				return this.CreateControlConnection();
			}
		}

		/// <summary>
		/// Only removes the entry from the table; the source is not disposed.
		/// </summary>
		public void RemoveSource( string strSrcID )
		{
			lock( m_tblSources )
			{
				if( false == m_tblSources.ContainsKey(strSrcID) )
				{
					return;
				}

				if( 0 == m_tblSources.Count )
				{
					return;
				}

				m_tblSources.Remove(strSrcID);
			}
		}

		/// <summary>
		/// Cached by camera number, which int.Parse also converts, so a non-numeric value throws
		/// FormatException. When a valid source already exists it is returned unchanged, and the
		/// other arguments are ignored.
		/// </summary>
		public BaseMedSrc GetLiveSource( string strTarget, ISourceTable srcTable, NetNode remoteAddr, NetNode loclAddr, ConnectionProtocol connProtcol, string strCamNo )
		{
			lock( m_tblSources )
			{
				if( this.IsSourcePresentAndValid(strCamNo) == false )
				{
					m_tblSources[strCamNo] = new BladeLiveVideoSource( strTarget, strCamNo, int.Parse (strCamNo), remoteAddr, loclAddr, connProtcol, srcTable, this );
				}
				return m_tblSources[strCamNo];
			}
		}

		/// <summary>
		/// Keyed by expID in the same table as the camera keys, so an equal key returns whatever
		/// source is already stored under it.
		/// </summary>
		public BaseMedSrc GetPtzSource( string target, ISourceTable srcTable, string expID )
		{
			lock( m_tblSources )
			{
				if( this.IsSourcePresentAndValid(expID) == false )
				{
					m_tblSources[expID] = new RensavanPtzSrc( target, expID, this, srcTable);
				}

				return m_tblSources[expID];
			}
		}

		/// <summary>
		/// The key is the camera number plus "/record": "3" becomes "3/record", so it sits
		/// alongside the live source "3". The boolean argument is true only when the end time is
		/// DateTime.MaxValue.
		/// </summary>
		public BaseMedSrc GetRecordSource( string strTarget, ISourceTable srcTable, NetNode remoteAddr, NetNode loclAddr, ConnectionProtocol connProtcol, string strCamNo, DateTime dtStartTime, DateTime dtEndTime )
		{
			lock( m_tblSources )
			{
				if( this.IsSourcePresentAndValid(strCamNo+"/record") == false )
				{
					m_tblSources[strCamNo+"/record"] = new BladeRecordSource( strTarget, strCamNo+"/record", int.Parse (strCamNo), remoteAddr, loclAddr, connProtcol, srcTable, dtStartTime, dtEndTime, dtEndTime==DateTime.MaxValue?true:false, this );
				}
				return m_tblSources[strCamNo+"/record"];
			}
		}

		/// <summary>
		/// Keyed by strExpID; an existing valid source is returned regardless of the time range or
		/// input number passed.
		/// </summary>
		public BaseMedSrc GetExportSource( string strTarget, ISourceTable srcTable, string strExpID, int nInputNumber, DateTime dtStartTime, DateTime dtEndTime )
		{
			lock( m_tblSources )
			{
				if( this.IsSourcePresentAndValid(strExpID) == false )
				{
					m_tblSources[strExpID] = new BladeExportSource( strTarget, strExpID, this, dtStartTime, dtEndTime, nInputNumber, srcTable);
				}

				return m_tblSources[strExpID];
			}
		}

		/// <summary>
		/// Performs the connection handshake. The unit ID is stored only when the reply is a
		/// KTConnectionRequestReply with an ACCEPTED result.
		/// </summary>
		private bool CreateControlConnection()
		{
			using( MsgRspHandler rspHandler = new MsgRspHandler() )
			{
				KTConnectionRequest cControlConnReqMsg = new KTConnectionRequest();
				cControlConnReqMsg.ConnectionType = KTConnectionType.NORMAL_TYPE_MEDIUM_PRIORITY;
				if( SendControlMessage(cControlConnReqMsg, rspHandler, (int)KTMsgType.CONNECTION_REQUEST_REPLY) == false )
				{
					return false;
				}

				KTConnectionRequestReply cControlConnResMsg = rspHandler.ResponseMessage as KTConnectionRequestReply;
				if( cControlConnResMsg == null )
				{
					return false;
				}

				if( cControlConnResMsg.ConnectionResult != KTConnectionResult.ACCEPTED )
				{
					return false;
				}

				m_nUnitType = cControlConnResMsg.UnitID;
			}
			
			return true;
		}

		/// <summary>
		/// A non-null transport means the session is already connected. The transport is enabled
		/// only after the TCP connect succeeds. On any failure the whole session is disposed and
		/// the exception rethrown, so the session cannot be reused after a failed connect.
		/// </summary>
		private void CreateDeviceConnection()
		{
			if( m_msgTransport != null )
			{
				throw new InvalidOperationException("Session is already connected!");
			}

			try
			{
				TcpConn ctrlConn = new TcpConn(m_strSessionName);
				ctrlConn.NoDelay = true; // don't use Nagle's algorithm

				m_msgTransport = new MessageTransport(ctrlConn, this);
				m_msgTransport.TransportUser = this;
				ctrlConn.Connect(m_remoteControlEndPoint);
				m_localEndPoint = new NetNode ( (IPEndPoint)ctrlConn.LocalAddr );

				m_msgTransport.IsEnabled = true;
			}
			catch( Exception ex )
			{
				this.Dispose();
				throw ex;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Passes false so that only the disposed flag is set and the transport and sources are not
		/// touched from the finalizer.
		/// </summary>
		~RensavanSession()
		{
			this.InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize( this );
			this.InternalDispose(true);
		}

		/// <summary>
		/// Guarded by the flag under SyncRoot, so repeated calls do nothing. Managed cleanup
		/// disposes the transport first, then the sources, then clears the table and the pending
		/// handler.
		/// </summary>
		protected void InternalDispose(bool fDisposing)
		{
			lock( SyncRoot )
			{
				if( m_fIsDisposed == false )
				{
					if( fDisposing == true )
					{
						if( m_msgTransport != null )
						{
							m_msgTransport.Dispose();
							m_msgTransport = null;
						}

						this.CloseSources();

						m_tblSources.Clear();

						m_msgPending = null;
					}

					m_fIsDisposed = true;
				}
			}
		}

		#endregion 

		/// <summary>
		/// Shared by all Get*Source methods and also used as its own lock object. Keys are camera
		/// numbers, camera number plus "/record", or export and PTZ IDs.
		/// </summary>
		private Dictionary<string, BaseMedSrc> m_tblSources = new Dictionary<string, BaseMedSrc>();
	}
}
