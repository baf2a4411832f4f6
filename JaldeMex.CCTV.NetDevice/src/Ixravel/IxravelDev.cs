using System;
using System.Collections;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	/// <summary>
	/// Base for Ixravel recorders: one control connection per device, requests matched to replies
	/// by message type, and trigger events raised from async VSR messages.
	/// </summary>
	internal abstract class IxravelDev : RCNetDeviceBase, ITransportUser
	{
		public const string DevSubType	= ("PelviVel.Devices.SubType.DVR");

		public const int COM_PORT			= 0x400;

		#region Members
		MessageTransport		m_msgTransport;

		NetNode					m_remoteEndPoint;
		NetNode					m_localEndPoint;

		/// <summary>
		/// Keyed by message type, so only one request of each type can be pending; a second Add
		/// with the same key throws until the first is removed.
		/// </summary>
		Hashtable					m_pendingRequests	= Hashtable.Synchronized(new Hashtable());

		protected IxravelLiveSvc		m_liveSvc;
		protected IxravelLibrary		m_library;
		protected IxravelTrigSvc		m_trigSvc;

		protected int					m_vidInputs;
		protected int					m_trigInputs;
		#endregion
		
		#region Construction
		/// <summary>
		/// Constructs a Ixravel Device
		/// </summary>
		/// <param name="device"></param>
		public IxravelDev(RCDevice device) : base(device)
		{
			// Setup Ixravel library
			m_library		= new IxravelLibrary();
			// Runs before the derived constructor body, so m_liveSvc, m_trigSvc and the input
			// counts are still unset while the connection is first made and the keepalive starts.
			RegisterService(m_library);

			// Create the device instance
			CreateDeviceControlConnection();

			// Start the keepalive poll check
			StartKeepaliveCheck();
		}
		#endregion

		#region Device Connection
		/// <summary>
		/// Creates the Control Connection for the Device
		/// </summary>
		/// <returns></returns>
		private bool CreateDeviceControlConnection()
		{
			// Any failure, including a bad address or a refused connect, is reported as false, so
			// reconnect can simply be retried later.
			try
			{
				// Clean up old message transport
				if(m_msgTransport != null)
					try
					{
						m_msgTransport.Dispose();
					} catch (Exception){ }

				// Add extra bytes to connection socket for DevID and DevType id pre-sent prefix
				TcpConn dataConn	= new TcpConn(null, DeviceTypeID, null);
				dataConn.NoDelay	= true;

				// Wrap the TcpConn in a MessageTransport buffer
				m_msgTransport = new MessageTransport(dataConn, this);

				// Create remote node identifier
				string s = NetworkAddress;
				if(!s.Contains(":"))
					s += ":" + COM_PORT;

				m_remoteEndPoint		= new NetNode(s);
				LOG.INFO(true, "Creating control connection for device {0} with address {1}",
					DeviceFriendlyName, m_remoteEndPoint);

				// Attempt to connect
				dataConn.Connect(m_remoteEndPoint);

				// Get the local IPEndPoint used for the connection
				m_localEndPoint = new NetNode((System.Net.IPEndPoint)dataConn.LocalAddr);

				// Enable the transport
				m_msgTransport.IsEnabled = true;

				// Request connection, then ask for the async alarm messages
				return RequestConnection() && RegisterForEvents();
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Requests connection from a Ixravel Unit
		/// </summary>
		/// <returns>True if connection was sucessfull</returns>
		bool	RequestConnection()
		{
			// Holds SyncRoot for the whole handshake; SendControlMessage enters it again, so it
			// must be re-entrant.
			using(SyncRoot.Enter())
			{
				MsgRspHandler				rspHandler = new MsgRspHandler();
				KTConnectionRequest		ctrlMsg = new KTConnectionRequest();

				// Set request type
				ctrlMsg.ConnectionType = KTConnectionType.NORMAL_TYPE_HIGH_PRIORITY;

				try
				{
					// Send request
					if(!SendControlMessage(ctrlMsg, rspHandler, KTMsgType.CONNECTION_REQUEST_REPLY))
						return false;

					// Ensure message type received
					KTConnectionRequestReply ctrlRspMsg = rspHandler.ResponseMessage as KTConnectionRequestReply;
					if(ctrlRspMsg == null)
						return false;

					// Ensure respnse message is success/accept
					if(ctrlRspMsg.ConnectionResult != KTConnectionResult.ACCEPTED)
						return false;
				}
				finally
				{
					// The handler is disposed whether the send succeeded, failed or threw.
					rspHandler.Dispose();
				}

				return true;
			}
		}
		#endregion

		#region Control Message Send/Receive
		/// <summary>
		/// Called to Send a control message and waits for the return control/response message (if any)
		/// </summary>
		/// <param name="ctrlMsg">To send</param>
		/// <param name="rspHandler">For response/query</param>
		/// <param name="ctrlMsgID">To look for in received events.</param>
		/// <returns></returns>
		bool	SendControlMessage(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID)
		{
			// Set the original request for the response
			rspHandler.RequestMessage = ctrlMsg;

			// The lock is held while waiting for the reply, so control requests go out and are
			// answered one at a time.
			using(SyncRoot.Enter())
			{
				// Store that this control message is pending for response
				m_pendingRequests.Add((int)ctrlMsgID, rspHandler);

				try
				{
					// Send message
					m_msgTransport.SendMessage(ctrlMsg, true);
				}
				catch(Exception e)
				{
					// Removes the pending entry before rethrowing, so a later request of the same
					// type can still Add it.
					m_pendingRequests.Remove((int)ctrlMsgID);

					// Rethrow
					throw e;
				}

				
				// Wait for response
				if(!MsgRspHandler.WaitForResponse(rspHandler, false))
				{
					// Clear out the pending control msg
					m_pendingRequests.Remove((int)ctrlMsgID);

					return false;
				}
			}

			return true;
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Raise a MD Alarm
		/// </summary>
		/// <param name="alarm"></param>
		void	RaiseMDAlarm(BBAlarm alarm)
		{
			// If invalid input...
			if(alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count)
			{
				LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}", alarm.InputID, m_liveSvc.Count - 1);
				return;
			}

			// Determine event type
			string ev = RCEvent.MotionDetection;

			// See if we can raise it for the input
			if(!m_liveSvc.CanRaiseEvent(alarm.InputID, ev))
			{
				LOG.INFO(true, "Ignoring alarm {0} for input {1}", ev, alarm.InputID);
				return;
			}

			// Raise it
			string devID	= m_liveSvc.GetDeviceID(alarm.InputID);
			RCEvent evt		= new RCEvent(ev, DeviceFriendlyName, RCEvent.UnknownLocation, RCEvent.UnknownUsername, devID);
			RaiseEvent(evt);
		}
		/// <summary>
		/// Raise a trigger alarm
		/// </summary>
		/// <param name="alarm"></param>
		void	RaiseTriggerAlarm(BBAlarm alarm)
		{
			// If invalid input...
			if(alarm.InputID < 0 || alarm.InputID >= m_trigSvc.Count)
			{
				LOG.WARN(true, "Event from alarm '{0}' outside our range 0-{1}", alarm.InputID, m_trigSvc.Count - 1);
				return;
			}

			// Determine event type
			string ev = RCEvent.TriggerAlarm;

			// See if we can raise it for the input
			if(!m_trigSvc.CanRaiseEvent(alarm.InputID, ev))
			{
				LOG.INFO(true, "Ignoring alarm {0} for input {1}", ev, alarm.InputID);
				return;
			}

			// Raise it
			string devID	= m_trigSvc.GetDeviceID(alarm.InputID);
			RCEvent evt		= new RCEvent(ev, DeviceFriendlyName, RCEvent.UnknownLocation, RCEvent.UnknownUsername, devID);
			RaiseEvent(evt);
		}
		/// <summary>
		/// Called to register intrest in the async events.
		/// </summary>
		/// <returns>Success</returns>
		bool	RegisterForEvents()
		{
			// Flag our intrests
			MsgRspHandler			rspHandler	= new MsgRspHandler();
			KTSetAsyncMessageMask	ctrlMsg		= new KTSetAsyncMessageMask();

			// Asks the device to send alarm, motion, video-loss and record-status messages
			// asynchronously.
			ctrlMsg.EnableAlarm			= true;
			ctrlMsg.EnableMotion		= true;
			ctrlMsg.EnableVideoLoss		= true;
			ctrlMsg.RecordStatus		= true;

			try
			{
				if(!SendControlMessage(ctrlMsg, rspHandler, KTMsgType.SET_ASYNC_MESSAGE_MASK_REPLY))
					return false;

				// Ensure message type received
				KTSetAsyncMessageReply ctrlRspMsg = rspHandler.ResponseMessage as KTSetAsyncMessageReply;
				if(ctrlRspMsg == null)
					return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				rspHandler.Dispose();
			}

			return true;
		}
		#endregion

		#region ITransportUser implementation
		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
		}
		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			KTMessage ktmsg = msg as KTMessage;

			// Check for control response messages (only general msgs not media)
			if(KTMessage.IsResponse(ktmsg))
			{
				// Remove the pending messagehandler
				MsgRspHandler msgRsp = m_pendingRequests[(int)ktmsg.MessageType] as MsgRspHandler;
				if(msgRsp == null)
					return;
				m_pendingRequests.Remove((int)ktmsg.MessageType);

				// Parse the control msg payload
				switch(ktmsg.MessageType)
				{
					// Each reply is parsed from the transport's current content offset and size,
					// so this must run before the transport reads the next message.
					case KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY:
						KTMiniHeaderBlockDataReply mh = new KTMiniHeaderBlockDataReply(ktmsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
						msgRsp.ResponseMessage = mh;
						break;
					case KTMsgType.CAMERA_TITLE_REPLY:
						KTCameraTitleRequestReply ct = new KTCameraTitleRequestReply(ktmsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
						msgRsp.ResponseMessage = ct;
						break;
					case KTMsgType.CONNECTION_REQUEST_REPLY:
						KTConnectionRequestReply cr = new KTConnectionRequestReply(ktmsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
						msgRsp.ResponseMessage = cr;
						break;
					case KTMsgType.MULTI_VOLUME_INFO_REPLY:
						KTMultiVolumeInformationReply mi = new KTMultiVolumeInformationReply(ktmsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
						msgRsp.ResponseMessage = mi;
						break;
					case KTMsgType.SET_ASYNC_MESSAGE_MASK_REPLY:
						KTSetAsyncMessageReply am = new KTSetAsyncMessageReply();
						msgRsp.ResponseMessage = am;
						break;
				}

				// Complete the message send/reply
				msgRsp.Complete();
				return;
			}

			// Video Source Recording Event (incl motion alarms, trigger ins)
			if(ktmsg.MessageType == KTMsgType.ASYNC_VSR_MESSAGE)
			{
				KTAsyncVSRMessage vsr = new KTAsyncVSRMessage(ktmsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
				if(vsr.AlarmData != null)
				{
					AlarmInfo alarmInfo = vsr.AlarmData;

					// Check for alarm Ins (Triggers)
					for(int i = 0;i < m_trigInputs;i++)
					{
						// Did this input alarm state change?
						if(alarmInfo.HasAlarmInputStateUpdated(i))
						{
							// Create our alarm event
							BBAlarm alarm = new BBAlarm(DateTime.UtcNow, i, alarmInfo.GetAlarmInputState(i));

							// Raise an event
							RaiseTriggerAlarm(alarm);
						}
					}
				}
				if(vsr.MotionData != null)
				{
					MotionInfo motionInfo = vsr.MotionData;

					// Check for motion on the video inputs
					for(int i = 0;i < m_vidInputs;i++)
					{
						// Did this input motion state change?
						if(motionInfo.HasMotionStateUpdated(i))
							RaiseMDAlarm(new BBAlarm(DateTime.UtcNow, i, motionInfo.GetMotionState(i)));
					}
				}
			}
		}
		public IMessage CreateMessage()
		{
			return new KTMessage();
		}
		#endregion

		#region Abstract Methods (overrides) from RCNetDeviceBase
		protected internal override bool DoDeviceReconnect()
		{
			return CreateDeviceControlConnection();
		}
		protected internal override bool IsDeviceAlive
		{
			get 
			{
				// Assume control connection is our keepalive check..
				MsgRspHandler			rspHandler	= new MsgRspHandler();
				KTCameraTitleRequest	ctrlMsg		= new KTCameraTitleRequest();

				try
				{
					if(!SendControlMessage(ctrlMsg, rspHandler, KTMsgType.CAMERA_TITLE_REPLY))
						return false;

					// Ensure message type received
					KTCameraTitleRequestReply ctrlRspMsg = rspHandler.ResponseMessage as KTCameraTitleRequestReply;
					if(ctrlRspMsg == null)
						return false;
				}
				catch
				{
					return false;
				}
				finally
				{
					rspHandler.Dispose();
				}

				return true;
			}
		}
		#endregion
		#region Additional Control Querying
		/// <summary>
		/// Queries the miniheaders used by our device on the given volume set
		/// </summary>
		/// <param name="nDiskVolume"></param>
		/// <param name="aMiniHeaders"></param>
		/// <returns></returns>
		internal bool	QueryDiskVolumeMiniHeaders(int nDiskVolume, out KTMiniHeader [] aMiniHeaders)
		{
			aMiniHeaders = null;

			KTMultiVolumeMiniHeaderRequest	ctrlMsg = new KTMultiVolumeMiniHeaderRequest();
			// Truncated to a byte, so volume numbers above 255 wrap.
			ctrlMsg.DiskVolume = (byte)nDiskVolume;

			// Send request
			MsgRspHandler					rspHandler = new MsgRspHandler();
			try
			{
				if(!SendControlMessage(ctrlMsg, rspHandler, KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY))
					return false;

				// Ensure message type received
				KTMiniHeaderBlockDataReply ctrlRspMsg = rspHandler.ResponseMessage as KTMiniHeaderBlockDataReply;
				if(ctrlRspMsg == null)
					return false;

				// Extract miniheaders
				if(ctrlRspMsg.VolumeMiniHeaders != null)
					aMiniHeaders = ctrlRspMsg.VolumeMiniHeaders.ToArray();
			}
			finally
			{
				rspHandler.Dispose();
			}

			return true;
		}
		/// <summary>
		/// Queries volume information for each disk volume
		/// </summary>
		/// <param name="aRecVols"></param>
		/// <returns></returns>
		internal bool	QueryDiskVolumeInformation(out RecordVolumeInformation [] aRecVols)
		{
			aRecVols = null;

			// Send request
			MsgRspHandler					rspHandler = new MsgRspHandler();
			KTMultiVolumeInfoRequest		ctrlMsg = new KTMultiVolumeInfoRequest();
			try
			{
				if(!SendControlMessage(ctrlMsg, rspHandler, KTMsgType.MULTI_VOLUME_INFO_REPLY))
					return false;

				// Ensure message type received
				KTMultiVolumeInformationReply ctrlRspMsg = rspHandler.ResponseMessage as KTMultiVolumeInformationReply;
				if(ctrlRspMsg == null)
					return false;

				// Return results
				aRecVols = ctrlRspMsg.DiskVolumes.ToArray();
			}
			finally
			{
				rspHandler.Dispose();
			}

			return true;
		}
		#endregion
		#region Other Functions
		/// <summary>
		/// Returns an RCDevice representing an Encoder associated with a certain index
		/// </summary>
		internal RCDevice GetLiveEndpoint(int index)
		{
			string id = m_liveSvc.GetDeviceID(index);
			return RCNetDeviceBase.GetRCDevice(id);
		}
		/// <summary>
		/// Returns the number of video inputs of the device
		/// </summary>
		internal int VidInputCount
		{
			get { return m_vidInputs; }
		}
		/// <summary>
		/// Returns playback target for the given encoder, PlayID and start time
		/// </summary>
		/// <param name="index"></param>
		/// <param name="playID"></param>
		/// <param name="startTimeUtc"></param>
		/// <returns></returns>
		internal abstract string	GetPlaybackTarget(int index, string playID, DateTime startTimeUtc);

		/// <summary>
		/// Returns target for live playback from a DVR
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		internal abstract string GetDeviceTarget(int index);
		#endregion

		#region Alarm
		/// <summary>
		/// An alarm state change reported by the device for one input
		/// </summary>
		sealed class BBAlarm
		{
			DateTime	m_timestamp;
			int			m_inputID;
			bool		m_fSignaled;

			public BBAlarm(DateTime timestamp, int input, bool fSignaled)
			{
				m_timestamp		= timestamp;
				m_inputID		= input;
				m_fSignaled		= fSignaled;
			}

			public DateTime Timestamp
			{
				get { return m_timestamp; }
			}

			public int InputID
			{
				get { return m_inputID; }
			}

			public bool IsSignaled
			{
				get { return m_fSignaled; }
			}

			/// <summary>
			/// Negative input IDs mark an alarm not tied to any input.
			/// </summary>
			public bool IsAssociatedWithInput
			{
				get { return m_inputID >= 0; }
			}
		}
		#endregion
	}
}
