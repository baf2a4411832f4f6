/*
 * Implements an abstract media source that drives a remote blade recorder over a control session
 * and receives its video on a separate TCP or UDP connection. StartStreaming calls StartStream,
 * which calls OpenVideoStream to build the media connection, wrap it in a TALRELINMediaStream, and
 * ask the recorder to send the camera's stream to that connection's local address and port. The
 * stream ID in the reply is kept for later control messages. Incoming packets enter through
 * SendMediaPacket, are stamped with their stream time, and pass through the overridable OnMedia to
 * sinks. A reference count tied to sink attach and detach disposes the source when it drops to
 * zero or below.
 */
using System;
using System.Threading;
using System.Net;

using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using TALRELINAcquire.PTMessaging;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Summary description for BladeBaseSource.
	/// </summary>
	public abstract class BladeBaseSource : BaseMedSrc, IRefCounter
	{
		#region member data
		/// <summary>
		/// Replaces the control port on the remote endpoint; the recorder's TCP media port is
		/// paired with the same remote address in OpenVideoStream.
		/// </summary>
		static protected readonly int DEF_COM_PORT = 1024;
		static protected readonly int DEF_MEDTCP_PORT = 5858;

		private int m_refCount;
		private bool m_fStarted = false;
		private ISourceTable m_srcTable;
		protected NetNode	m_remoteControlEndPoint;
		protected NetNode	m_localMediaEndPoint;
		protected ConnectionProtocol m_mediaProtocol;
		protected TALRELINMediaStream m_mdiaStream;
		protected BladeSessionState m_sessionState;
		protected byte m_nCameraNumber;
		protected ushort m_nStreamID;
		protected string	m_strID;
		protected RensavanSession m_session;

		#endregion

		#region base source implementation

		public BladeBaseSource(string strSourceID, string strID, int nCameraNumber, NetNode remoteControlAddress, NetNode mediaDestination, ConnectionProtocol mediaProtocol, ISourceTable srcTable, RensavanSession session, MediaDescription mediaDesc)
			: base(strSourceID, mediaDesc)
		{
			// Blade doesn't have intiation/readiness mechanism
			this.InitTimeout = -1;
			this.CleanUp = false;
			m_remoteControlEndPoint	= remoteControlAddress;
			m_localMediaEndPoint = mediaDestination;
			m_nCameraNumber = (byte)nCameraNumber;
			m_mediaProtocol = mediaProtocol;
			m_srcTable = srcTable;
			m_strID = strID;
			m_session = session;
            // The caller's control port is always replaced here, so only the address of
            // remoteControlAddress is used.
            m_remoteControlEndPoint.Port = DEF_COM_PORT;	
		}


		protected override bool IsStarted
		{
			get { return m_fStarted; }
		}

		protected override void StartStreaming()
		{
			// Makes start idempotent once StartStream has set m_fStarted; a failed start throws
			// rather than returning false.
			if (IsStarted)
				return;

			if (!StartStream())
				throw (new InvalidOperationException(String.Format("BladeVideoSource - cannot be started {0}", this.SourceName)));
		}

		protected abstract bool LiveSource {get;}

		protected virtual bool OpenVideoStream()
		{
			IpConn networkConn = null;
			string strName = this.SourceName;
			ushort usPort = 0;

			// A stream left from an earlier open is disposed before a new connection is built.
			if (m_mdiaStream != null)
			{
				m_mdiaStream.Dispose();
				m_mdiaStream = null;
			}

			// in local testing cases, used this.sourceName for both end
			switch (m_mediaProtocol)
			{
				case ConnectionProtocol.TCP:
					networkConn = new TcpConn(m_localMediaEndPoint, strName, null);
					try
					{
						((TcpConn)networkConn).Connect(new NetNode(m_remoteControlEndPoint.Address, DEF_MEDTCP_PORT));
					}
					catch
					{
						// On a failed connect the new connection is disposed and the exception
						// rethrown; this happens outside the try below, so the caller sees the
						// exception instead of false.
						IDisposable connDisposable = networkConn;
						if (connDisposable != null)
							connDisposable.Dispose();
						throw;
					}
					break;
				case ConnectionProtocol.UDP:
					networkConn = new UdpConn(m_localMediaEndPoint, strName);
					break;
			}
		
			// The recorder is told to send to the address and port that the connection actually
			// bound locally.
			usPort = (ushort)((IPEndPoint)networkConn.LocalAddr).Port;
			byte[] bAddr = ((IPEndPoint)networkConn.LocalAddr).Address.GetAddressBytes();

			// pass the tcp connection along with whether it's server or not
			m_mdiaStream = new TALRELINMediaStream(networkConn, true, this, (this is BladeLiveVideoSource));

			MsgRspHandler OpenStreamResult = new MsgRspHandler();
		
			// request the open stream
			KTOpenVideoStream kTOpenVideoStream = new KTOpenVideoStream();

			kTOpenVideoStream.CameraNumber = m_nCameraNumber;				
			kTOpenVideoStream.DestinationAddress = bAddr;
			kTOpenVideoStream.DestinationPort = usPort;
			kTOpenVideoStream.StreamType = GetStreamType();
			kTOpenVideoStream.NATSetting = (m_mediaProtocol == ConnectionProtocol.TCP) ? 0 : 1;
		
			try
			{
				// The reply is read from the handler after the send. A refused send, a reply of
				// another type, a non-SUCCESS status or any exception all give false, and the
				// handler is disposed in every case.
				if (!m_session.SendControlMessage(kTOpenVideoStream, OpenStreamResult, (int)PayloadType.TYPE_KT_OPEN_STREAM))
					return false;

				KTOpenVideoStreamReply rsp = OpenStreamResult.ResponseMessage as KTOpenVideoStreamReply;
				if (rsp == null)
					return false;	

				if (rsp.OpenStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;

				// This ID names the stream in every later control message, such as the STOP in
				// StopStream and the subclasses' play commands.
				m_nStreamID = rsp.StreamID;
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				OpenStreamResult.Dispose();
			}
		}

		protected virtual bool StartStream()
		{
			// open the stream, by calling ours and the sub-class
			if (!OpenVideoStream())
				return false;

			// Set only after a successful open, so after a failure IsStarted stays false and
			// StartStreaming will try again.
			m_fStarted = true;
			return true;
		}

		/// <summary>
		/// Sends STOP for m_nStreamID and reports success only on a SUCCESS reply; it leaves
		/// m_fStarted unchanged.
		/// </summary>
		protected virtual bool StopStream()
		{
			MsgRspHandler cmdReply = new MsgRspHandler();
			
			// stop the video stream.
			KTVideoStreamControl kTStreamControl = new KTVideoStreamControl();

			kTStreamControl.VideoControlCommand	= KTVideoControlCommand.STOP;
			kTStreamControl.StreamID			= m_nStreamID;
			kTStreamControl.CommandData			= 0;			// 0 for stop
			kTStreamControl.StartTime			= null;

			try
			{
				if (!m_session.SendControlMessage(kTStreamControl, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_CONTROL))
					return false;

				KTVideoStreamControlReply rsp = cmdReply.ResponseMessage as KTVideoStreamControlReply;
				if (rsp == null)
					return false;	

				if (rsp.ControlStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				cmdReply.Dispose();
			}
			return true;
		}

		#endregion

		#region disposing

		protected override void Dispose(bool fDisposing)
		{
			// Under SyncRoot and the IsDisposed check, teardown runs once. Errors from stopping or
			// disposing the stream are swallowed so the remaining cleanup continues, and
			// base.Dispose runs in the finally block.
			lock (this.SyncRoot)
			{
				try
				{
					if (!this.IsDisposed)
					{
						if (fDisposing)
						{
							// shutdown the protocol - if not already done
							try
							{
								this.StopStream();
							}
							catch {}

							if (m_mdiaStream != null)
							{
								try
								{
									m_mdiaStream.Dispose();
								}
								catch {}
								m_mdiaStream = null;
							}

							// remove from the accesslayer - blocking call - must be on another thread
							ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);

							// remove from tracking object
							m_session.RemoveSource(m_strID);
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
		}

		private void RemoveAccessLayerSrc(object objState)
		{				
			// Runs on a pool thread queued by Dispose, so it may run after disposal has finished;
			// it uses only SourceName and m_srcTable.
			m_srcTable.RemoveSource(this.SourceName);
		}

		#endregion

		#region overloaded ref count for dispose once control

		public void Addref()
		{
			Interlocked.Increment(ref m_refCount);
		}

		public void Release()
		{
			// Disposes when the count reaches zero or below, so a Release with no earlier Addref
			// disposes at once. Each sink attach adds one reference and each detach removes one.
			if (Interlocked.Decrement(ref m_refCount) <= 0)
				this.Dispose();
		}

		protected override void OnSinkAttach()
		{
			Addref();
			base.OnSinkAttach();
		}

		protected override void OnSinkDetach()
		{
			Release();
			base.OnSinkDetach();
		}

		#endregion

		// subs who want to do something and not route directly can override
		protected virtual void OnMedia(MediaPacket mPacket)
		{
			this.SendMediaToSinks(mPacket);
		}

		public void SendMediaPacket(MediaPacket mPacket, DateTime streamTime)
		{
			// The stream time is stored under "absDateTime" before OnMedia runs, so overrides can
			// read it from the packet.
			mPacket.MediaParameters["absDateTime"] = streamTime;
			OnMedia(mPacket);
		}

		/// <summary>
		/// Chooses the stream type sent in the open request; subclasses decide it from the media
		/// protocol and whether they are live or playback.
		/// </summary>
		protected abstract KTStreamType GetStreamType();
	}
}
