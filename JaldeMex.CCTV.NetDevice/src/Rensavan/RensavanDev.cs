/*
 * Drives a networked DVR over a TCP control connection that carries both request/reply pairs and
 * asynchronous status messages. SendControlMessage files a response handler under the expected
 * reply type in m_PendingRequests and blocks, and OnTransportMessage, called by the transport,
 * finds that handler by the reply's type, attaches the parsed reply and completes it. Asynchronous
 * status messages become alarm objects that are checked for range and registered interest before
 * device events are raised. The constructor opens the connection and registers for events before
 * the keepalive check starts, and reconnection repeats those same two steps.
 */
using System;
using System.Collections;
using System.Net;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Rensavan {
	internal class RensavanDev : RCNetDeviceBase, ITransportUser {
        /// <summary>
        /// Snapshot of one input's change taken from an alarm, motion or video-loss report: when it
        /// was received, which input it concerns, and whether that input is now signalled.
        /// </summary>
        private sealed class ADAlarm {
            private DateTime m_timestamp;
            private int m_inputID;
            private bool m_fSignaled;

            public ADAlarm(DateTime timestamp, int input, bool fSignaled)
            {
                m_timestamp = timestamp;
                m_inputID = input;
                m_fSignaled = fSignaled;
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

            public bool IsAssociatedWithInput
            {
                get { return m_inputID >= 0; }
            }
        }

        /// <summary>
        /// Control port appended when the configured address has no port.
        /// </summary>
        public const int COM_PORT = 1024;

		public const string DevSubType = "PelviVel.Devices.SubType.DVR";

		private RensavanLiveSvc m_liveSvc;
		private RensavanLibrary m_library;
        private RensavanTrigSvc m_trigSvc;
		private MessageTransport m_msgTransport;
		private NetNode m_remoteEndPoint;
		private NetNode m_localEndPoint;
        private int m_vidInputs;
        private int m_trigInputs;
        /// <summary>
        /// Maps an expected reply message type to the handler waiting for it. It is synchronized
        /// because sending threads add entries while OnTransportMessage reads and removes them, and
        /// only one request per reply type can be pending at a time.
        /// </summary>
        private Hashtable m_PendingRequests = Hashtable.Synchronized(new Hashtable());

        public RensavanDev(RCDevice device, int nVideoInputs, int nTriggerInput, int nOutputs)
            : base(device) {
                
            m_vidInputs = nVideoInputs;
            m_trigInputs = nTriggerInput;

			// Each service is sized from the counts passed in by the concrete model class.
			m_liveSvc = new RensavanLiveSvc(m_vidInputs);
            m_trigSvc = new RensavanTrigSvc((uint)m_trigInputs);
			m_library = new RensavanLibrary();

			RegisterService(m_liveSvc);
			RegisterService(m_library);
            RegisterService(m_trigSvc);

            RCParam conf = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/", NetworkAddress));
            SetParam(conf);

			// The bool results of these two steps are not used here; DoDeviceReconnect runs the
			// same pair and returns their combined result.
			CreateDeviceControlConnection();
			RegisterForEvents();

			// Don't start until EVERYTHING is ready!
			StartKeepaliveCheck();
		}


		/// <summary>
		/// Tears down any previous transport, swallowing errors from its disposal, then builds a
		/// new TCP connection and transport with this object as the message sink.
		/// </summary>
		private bool CreateDeviceControlConnection() {
			try {
                // close the existing connection if we have one 
                if (m_msgTransport != null) {
                    try {
                        m_msgTransport.Dispose();
                    }catch {}
                }

                TcpConn tcpConn = new TcpConn(null, DeviceTypeID, null);
                m_msgTransport = new MessageTransport(tcpConn, this);

                string netAddress = NetworkAddress;
                // For example, dvr1 becomes dvr1:1024, while dvr1:5000 is used as given.
                if (!netAddress.Contains(":"))
                    netAddress += ":" + COM_PORT;

                m_remoteEndPoint = new NetNode(netAddress);
                LOG.INFO(true, "Creating control connection for device {0} with address {1}",
                    DeviceFriendlyName, m_remoteEndPoint);
                tcpConn.Connect(m_remoteEndPoint);
                m_localEndPoint = new NetNode((IPEndPoint)tcpConn.LocalAddr);
                // The transport is enabled only after the connection is up and the local endpoint
                // is recorded. The connection request is sent last because its reply comes back
                // through this transport.
                m_msgTransport.IsEnabled = true;

                return RequestConnection();
            } catch
            {
                // Any failure, including a refused connect or an exception from the request,
                // reports false.
                return false;
            }
		}


		/// <summary>
		/// Asks the device for a normal alarm-reporting connection and succeeds only if a reply
		/// arrives and its result is ACCEPTED; the handler is disposed whatever the outcome.
		/// </summary>
		private bool RequestConnection() {
            using (SyncRoot.Enter())
            {
                MsgRspHandler rspHandler = new MsgRspHandler();
                KTConnectionRequest connRequest = new KTConnectionRequest();

                connRequest.ConnectionType = KTConnectionType.NORMAL_TYPE_ALARM_REPORTING_PRIORITY;

                try
                {
                    // send the request, then block waiting for a reply
                    if (!SendControlMessage(connRequest, rspHandler, KTMsgType.CONNECTION_REQUEST_REPLY))
                        return false;

                    // retrieve the response...
                    KTConnectionRequestReply connReply = rspHandler.ResponseMessage as KTConnectionRequestReply;

                    // strange things happened...
                    if (connReply == null)
                        return false;

                    // not accepted...
                    if (connReply.ConnectionResult != KTConnectionResult.ACCEPTED)
                        return false;
                }
                finally { rspHandler.Dispose(); }
            }
            return true;
		}


		/// <summary>
		/// Registers the handler before sending so that a fast reply can still find it. If the send
		/// fails, the entry is removed and the exception is rethrown; if the wait fails, the entry
		/// is removed and the method returns false. Otherwise OnTransportMessage removes the entry
		/// when the reply arrives.
		/// </summary>
		private bool SendControlMessage(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID) {
			// reply will get dumped in here
			rspHandler.RequestMessage = ctrlMsg;

			// Hashtable.Add throws if a handler is already waiting on the same reply type, so a
			// second concurrent request of that type fails before anything is sent.
			m_PendingRequests.Add(ctrlMsgID, rspHandler);

			try
			{
				// send the message... sit and wait for the response
                m_msgTransport.SendMessage(ctrlMsg, true);
			}
			catch (Exception e)
			{
				m_PendingRequests.Remove(ctrlMsgID);
				throw e;
			}

			if (!MsgRspHandler.WaitForResponse(rspHandler, false))
			{
				m_PendingRequests.Remove(ctrlMsgID);
				return false;
			}

			return true;
		}

        #region Event Handling

        
        /// <summary>
        /// Turns a video-loss change into VideoLost when the input is signalled and VideoRestored
        /// when it clears. Inputs outside the live service's range are logged and dropped, and so
        /// are events that nobody registered for on that endpoint.
        /// </summary>
        private void RaiseVideoAlarm(ADAlarm alarm)
        {
            if (alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count)
            {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}",
                    alarm.InputID, m_liveSvc.Count - 1);
                return;
            }

            string eventID = alarm.IsSignaled ?
                "PelviVel.Devices.Event.VideoLost" :
                "PelviVel.Devices.Event.VideoRestored";

            // We need to know if anyone has registered interest 
            // in this event against the specific endpoint.
            if (!m_liveSvc.CanRaiseEvent(alarm.InputID, eventID))
            {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}",
                    eventID, alarm.InputID);
                return;
            }

            // The event is raised against the endpoint's own device ID rather than the recorder's.
            string deviceID = m_liveSvc.GetDeviceID(alarm.InputID);
            RCEvent ev = new RCEvent(eventID, DeviceFriendlyName, "UnknownLocation", "UnknownUsername",
                deviceID);
            RaiseEvent(ev);
        }


        /// <summary>
        /// Applies the same checks as RaiseVideoAlarm; a signalled input maps to MotionDetection
        /// and a cleared one to MotionStopped.
        /// </summary>
        private void RaiseMDAlarm(ADAlarm alarm)
        {
            if (alarm.InputID < 0 || alarm.InputID >= m_liveSvc.Count)
            {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}",
                    alarm.InputID, m_liveSvc.Count - 1);
                return;
            }

            string eventID = alarm.IsSignaled ?
                "PelviVel.Devices.Event.MotionDetection" :
                "PelviVel.Devices.Event.MotionStopped";

            // We need to know if anyone has registered interest 
            // in this event against the specific endpoint.
            if (!m_liveSvc.CanRaiseEvent(alarm.InputID, eventID))
            {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}",
                    eventID, alarm.InputID);
                return;
            }

            string deviceID = m_liveSvc.GetDeviceID(alarm.InputID);
            RCEvent ev = new RCEvent(eventID, DeviceFriendlyName, "UnknownLocation", "UnknownUsername",
                deviceID);
            RaiseEvent(ev);
        }

        /// <summary>
        /// The range is checked against the trigger service's count rather than the live service's.
        /// Both signalled and cleared changes raise the same TriggerAlarm event, so the event
        /// itself does not carry the new state.
        /// </summary>
        private void RaiseTriggerAlarm(ADAlarm alarm)
        {
            if (alarm.InputID < 0 || alarm.InputID >= m_trigSvc.Count)
            {
                LOG.WARN(true, "Event from alarm '{0}' outside our range 0-{1}",
                    alarm.InputID, m_trigSvc.Count - 1);
                return;
            }

            string eventID = "PelviVel.Devices.Event.TriggerAlarm";

            // We need to know if anyone has registered interest 
            // in this event against the specific endpoint.
            if (!m_trigSvc.CanRaiseEvent(alarm.InputID, eventID))
            {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}",
                    eventID, alarm.InputID);
                return;
            }

            string deviceID = m_trigSvc.GetDeviceID(alarm.InputID);
            RCEvent ev = new RCEvent(eventID, DeviceFriendlyName, "UnknownLocation", "UnknownUsername",
                deviceID);
            RaiseEvent(ev);
        }

        #endregion


        /// <summary>
        /// Asks the device to push alarm, motion, video-loss and recording-status messages
        /// asynchronously. An exception, a failed wait or a reply of the wrong type gives false.
        /// </summary>
        private bool RegisterForEvents() {
			MsgRspHandler rspHandler = new MsgRspHandler();
			KTSetAsyncMessageMask asyncMsgMask = new KTSetAsyncMessageMask();
			asyncMsgMask.EnableAlarm = true;
			asyncMsgMask.EnableMotion = true;
			asyncMsgMask.EnableVideoLoss = true;
			asyncMsgMask.RecordStatus = true;
			
			try { 
				if (!SendControlMessage(asyncMsgMask, rspHandler, KTMsgType.SET_ASYNC_MESSAGE_MASK_REPLY)) return false;

				// retrieve the response...
				KTSetAsyncMessageReply asyncSetReply = rspHandler.ResponseMessage as KTSetAsyncMessageReply;
				if (asyncSetReply == null) return false;
			} catch {
				return false;
			} finally {
				rspHandler.Dispose();
			}

			return true;
		}

		#region ITransportUser Implementation
		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport) { }

		/// <summary>
		/// Called by the transport for each received message. Replies go to the waiting request,
		/// ASYNC_VSR messages are fanned out into per-input events, and other messages are ignored.
		/// </summary>
		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg) {

            // we're expecting KTMessages
            KTMessage ktMsg = msg as KTMessage;
            MsgRspHandler rspHandler = null;

            // Response/request pair(s) should not use the Asynchronous event
            // thread. Send back a response to our awaiting thread...
            if (KTMessage.IsResponse(ktMsg))
            {
                // Replies are matched by message type alone, so a reply with no waiting handler,
                // for instance after SendControlMessage gave up and removed the entry, is dropped.
                rspHandler = m_PendingRequests[ktMsg.MessageType] as MsgRspHandler;
                if (rspHandler == null) return;
                // remove it so another request can use this message type
                m_PendingRequests.Remove(ktMsg.MessageType);

                // Three of the replies are parsed from the received content using the transport's
                // current content offset and size, while the keepalive and async-mask replies
                // carry no parsed data. Complete runs in finally, so the waiting thread is
                // released even if parsing throws.
                try
                {
                    switch (ktMsg.MessageType)
                    {
                        case KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY:
                            KTBladeMiniHeaderBlockDataReply mhbDataReply = new KTBladeMiniHeaderBlockDataReply(
                                ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            rspHandler.ResponseMessage = mhbDataReply;
                            break;
                        case KTMsgType.MULTI_VOLUME_INFO_REPLY:
                            KTMultiVolumeInformationReply multiVolReply = new KTMultiVolumeInformationReply(
                                ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            rspHandler.ResponseMessage = multiVolReply;
                            break;
                        case KTMsgType.SET_ASYNC_MESSAGE_MASK_REPLY:
                            KTSetAsyncMessageReply asyncMaskReply = new KTSetAsyncMessageReply();
                            rspHandler.ResponseMessage = asyncMaskReply;
                            break;
                        case KTMsgType.KEEPALIVE_REPLY:
                            KTKeepaliveReply keepaliveReply = new KTKeepaliveReply();
                            rspHandler.ResponseMessage = keepaliveReply;
                            break;
                        case KTMsgType.CONNECTION_REQUEST_REPLY:
                            KTConnectionRequestReply connReply = new KTConnectionRequestReply(
                                ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                            rspHandler.ResponseMessage = connReply;
                            break;
                    } // switch
                }
                finally
                {
                    // be sure to release the response handler...
                    rspHandler.Complete();
                }
            } // if IsResponse
            else if (ktMsg.MessageType == KTMsgType.ASYNC_VSR_MESSAGE)
            {
                // One VSR message can carry alarm, motion and video-loss sections together, so
                // each section is checked on its own.
                KTAsyncVSRMessage vsrAsync = new KTAsyncVSRMessage(
                    ktMsg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);

                #region It's an alarm notify message
                if (vsrAsync.HasAlarmData)
                {
                    AlarmInfo alarm = vsrAsync.AlarmData;
                    // Only pins whose state changed in this message raise an event. The loop runs
                    // over the configured trigger input count, and RaiseTriggerAlarm rejects any
                    // pin beyond its service's range.
                    for (int nPin = 0; nPin < m_trigInputs; nPin++)
                    {
                        if (alarm.HasAlarmInputStateUpdated(nPin))
                        {
                            // The timestamp is the time of receipt in UTC, not a time reported by
                            // the device.
                            ADAlarm alarmEvent = new ADAlarm(DateTime.UtcNow, nPin, alarm.GetAlarmInputState(nPin));
                            RaiseTriggerAlarm(alarmEvent);
                        }
                    }
                }
                #endregion

                #region It's a motion notify message
                if (vsrAsync.HasMotionData)
                {
                    MotionInfo motion = vsrAsync.MotionData;
                    // Motion and video loss loop over the video input count in the same way.
                    for (int nInput = 0; nInput < m_vidInputs; nInput++)
                    {
                        if (motion.HasMotionStateUpdated(nInput))
                        {
                            ADAlarm alarmEvent = new ADAlarm(DateTime.UtcNow, nInput, motion.GetMotionState(nInput));
                            RaiseMDAlarm(alarmEvent);
                        }
                    }
                }
                #endregion

                #region It's also a video loss notify message
                if (vsrAsync.HasVideoLossData)
                {
                    VideoLoss vidLoss = vsrAsync.VidLossData;
                    for (int nInput = 0; nInput < m_vidInputs; nInput++)
                    {
                        if (vidLoss.HasVidLossStateUpdated(nInput))
                        {
                            ADAlarm alarmEvent = new ADAlarm(DateTime.UtcNow, nInput, vidLoss.GetVidLossState(nInput));
                            RaiseVideoAlarm(alarmEvent);
                        }
                    }
                }
                #endregion
            }
		} // OnTransportMessage

		public IMessage CreateMessage() { return new KTMessage(); }
		#endregion

		/// <summary>
		/// Event registration runs only if the new connection was accepted, because &amp;&amp;
		/// short-circuits.
		/// </summary>
		protected internal override bool DoDeviceReconnect() {
			return CreateDeviceControlConnection() && RegisterForEvents();
		}


		/// <summary>
		/// Liveness is a keepalive round trip: the result is true only when a keepalive reply comes
		/// back, and any exception or failed wait counts as dead.
		/// </summary>
		protected internal override bool IsDeviceAlive {
			get {
				MsgRspHandler rspHandler = new MsgRspHandler();
				KTKeepalive keepalive = new KTKeepalive();

				try {
					// send the request, then block waiting for a reply
					if (!SendControlMessage(keepalive, rspHandler, KTMsgType.KEEPALIVE_REPLY)) return false;

					// retrieve the response...
					KTKeepaliveReply keepaliveReply = rspHandler.ResponseMessage as KTKeepaliveReply;
					if (keepaliveReply == null) return false;
				} catch {
					return false;
				} finally {
					rspHandler.Dispose();
				}

				return true;
			}
		} // IsDeviceAlive


		/// <summary>
		/// Requests the mini headers of one disk volume and copies them into a new array.
		/// Exceptions from sending are not caught here and reach the caller; false means no reply
		/// arrived or the reply had the wrong type.
		/// </summary>
		internal bool QueryDiskVolumeMiniHeaders(int nDiskVolume, out KTBladeMiniHeader[] aMiniHeaders) {
			aMiniHeaders = null;

			KTMultiVolumeMiniHeaderRequest mhbRequest = new KTMultiVolumeMiniHeaderRequest();
			// Because of the cast to byte, only volume numbers 0 to 255 reach the device
			// unchanged.
			mhbRequest.DiskVolume = (byte)nDiskVolume;
			MsgRspHandler rspHandler = new MsgRspHandler();

			try {
				// send the request, then block waiting for a reply
				if (!SendControlMessage(mhbRequest, rspHandler, KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY)) return false;

				// retrieve the response...
				KTBladeMiniHeaderBlockDataReply mhbReply = rspHandler.ResponseMessage as KTBladeMiniHeaderBlockDataReply;
				if (mhbReply == null) return false;

				// A reply without any mini headers is still a success; only copy them when present
				if( mhbReply.VolumeMiniHeaders != null )
					aMiniHeaders = mhbReply.VolumeMiniHeaders.ToArray();
			} finally {
				rspHandler.Dispose();
			}

			return true; 
		} // QueryDiskVolumeMiniHeaders


		/// <summary>
		/// Uses the same exchange for the list of recording volumes, copied into a new array on
		/// success; exceptions from sending likewise reach the caller.
		/// </summary>
		internal bool QueryDiskVolumeInformation(out RecordVolumeInformation[] aRecVols) {
			aRecVols = null;

			MsgRspHandler rspHandler = new MsgRspHandler();
			KTMultiVolumeInfoRequest multiVolRequest = new KTMultiVolumeInfoRequest();

			try {
				// send the request, then block waiting for a reply
				if (!SendControlMessage(multiVolRequest, rspHandler, KTMsgType.MULTI_VOLUME_INFO_REPLY)) return false;

				// retrieve the response...
				KTMultiVolumeInformationReply multiVolReply = rspHandler.ResponseMessage as KTMultiVolumeInformationReply;
				if (multiVolReply == null) return false;

				// convert the multivolume reply info into an array of record volumes...
				aRecVols = multiVolReply.DiskVolumes.ToArray();
			} finally {
				rspHandler.Dispose();
			}

			return true;
		} 


        /// <summary>
        /// Resolves the live service's endpoint ID at index to its registered device object.
        /// </summary>
        internal RCDevice GetLiveEndpoint(int index)
        {
            string deviceID = m_liveSvc.GetDeviceID(index);
            return RCNetDeviceBase.GetRCDevice(deviceID);
        }

        /// <summary>
        /// Input 2 gives /rensavan/{address}/udp/video/source/mpeg4/2/{ticks}/{playID}, with ticks
        /// taken from the start time converted to local time.
        /// </summary>
        internal string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc)
        {
            return string.Format("/rensavan/{0}/udp/video/source/mpeg4/{1}/{2}/{3}",
                NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
        }

        internal int VidInputCount
        {
            get { return m_vidInputs; }
        }
	} // class

}
