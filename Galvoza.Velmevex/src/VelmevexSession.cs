/*
 * Runs one control connection and one media connection to a Velmevex recorder, in live or playback
 * mode, and keeps the per-camera sources that share them. Construction opens the control link,
 * exchanges CONNECT to get a control key, opens the media link with that key, logs in, reads the
 * recorder's time zone and arms a keep-alive timer; any failure disposes the session and rethrows.
 * Requests are synchronous: SendControlMessage registers a single pending handler and waits, and
 * OnTransportMessage builds a typed reply from the request's type and completes it. GetSource
 * creates sources keyed by camera number, StartSource and GotoPos start live or playback video for
 * every key as a bit mask, and SendMediaPacket routes media to the matching source. Removing the
 * last source stops the stream and disposes the session, which queues its removal from the access
 * layer.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;


namespace Galvoza.Velmevex
{
   public class VelmevexSession : ITransportUser, IDisposable
   {
      //---------------------------------------------------------------------
      // Public Members
      //---------------------------------------------------------------------
      // constructor
      public VelmevexSession(
         string               strSourceID,
         NetNode              remoteControlAddress,
         DateTime             startTime,
         DateTime             endTime,
         VelmevexAccess       drAccess,
         string               strUserName,
         string               strPassword,
         double               fps,
         bool                 fThrottle
         )
      {
         // Conn Params
         m_sessionType        = VelmevexSessionType.PLAYBACK;
         m_remoteControlEndPoint   = remoteControlAddress;
         m_drAccess        = drAccess;
         // The start time doubles as the first goto position, so the first playback start plays
         // from the start of the range.
         m_dtStartTime     = m_dtGotoTime = startTime;
         m_dtEndTime       = endTime;
         m_strUserName     = strUserName;
         m_strPassword     = strPassword;
         m_nFps            = fps;
         m_fThrottle       = fThrottle;
         m_strName         = strSourceID;
         if(m_remoteControlEndPoint.Port == 0)
                m_remoteControlEndPoint.Port = DEF_COM_PORT;
         
         // Connecting happens inside the constructor; if it fails, the session is already disposed
         // when the exception reaches the caller.
         SetupDeviceComms();
      }
      /// <summary>
      /// Live sessions leave start, end, goto and wait times at DateTime.MinValue, fps at zero and
      /// throttling off.
      /// </summary>
      public VelmevexSession(
         string            strSourceID,
         NetNode           remoteControlAddress,
         VelmevexAccess    drAccess,
         string            strUserName,
         string            strPassword
         )
      {
         // Conn Params
         m_sessionType     = VelmevexSessionType.LIVE;
         m_remoteControlEndPoint = remoteControlAddress;
         m_drAccess        = drAccess;
         m_strUserName     = strUserName;
         m_strPassword     = strPassword;
         m_strName         = strSourceID;
         if(m_remoteControlEndPoint.Port == 0)
                m_remoteControlEndPoint.Port = DEF_COM_PORT;
         SetupDeviceComms();
      }
      public object SyncRoot
      {
         get{return m_syncRoot;}
      }
      public VelmevexSessionType SessionType
      {
         get{return m_sessionType;}
      }
      public bool IsDisposed
      {
         get {return m_fIsDisposed;}
      }
      /// <summary>
      /// Set to the goto time once a playback start is accepted, and to MinValue when the start
      /// request gets no reply of the expected kind.
      /// </summary>
      public DateTime WaitForTime
      {
         get {return m_dtWaitForTime;}
      }
      public ILDirection PlayDirection 
      {
         get {return m_nDirection;}
      }
      //---------------------------------------------------------------------
      // Private Members
      //---------------------------------------------------------------------
      private void SetupDeviceComms()
      {
         // CONTROL CONNECTION
         TcpConn tcpConn = null;
         // Any earlier timer, media stream and transport are disposed first, because
         // OnKeepAliveTimeout calls this method again to rebuild the connection after a failed
         // ping.
         try
         {
            if(m_timerKeepAlive != null)
               m_timerKeepAlive.Dispose();
            if(m_mediaStream != null)
            {
               m_mediaStream.Dispose();
               m_mediaStream = null;
            }
            if(m_msgTransport != null)
            {
               m_msgTransport.Dispose();
               m_msgTransport = null;
            }
            // The timer is created stopped and only armed after the time-zone step, so no ping is
            // sent while the handshake is still in progress.
            m_timerKeepAlive = new Timer(OnKeepAliveTimeout, m_strName, Timeout.Infinite, Timeout.Infinite);
            // construct connection
            tcpConn = new TcpConn(m_strName+"_CONTROL");
            // The transport reports back to this session, so replies to every request below arrive
            // through OnTransportMessage; it is enabled only after the TCP connect succeeds.
            m_msgTransport = new MessageTransport(tcpConn, this);

            tcpConn.Connect(m_remoteControlEndPoint);
            m_msgTransport.IsEnabled = true;
         }
         catch(Exception ex)
         {
            // A failed connect disposes the whole session, sources included, and queues its
            // removal from the access layer; on the keep-alive reconnect path this ends the
            // session rather than leaving it to retry.
            Dispose(true);
            throw ex;
         }	
         MsgRspHandler msgRspHandler = new MsgRspHandler();
         // connect 
         ILMessage msgConnect = new ILConnectionRequest();
         m_sessionState = VelmevexSessionState.NEGOTIATING_CONNECTION;

         try
         {
            // A false result means no reply arrived within the default wait; it is turned into an
            // exception so the catch below disposes the session.
            if(!SendControlMessage(msgConnect, msgRspHandler))
               throw new Exception("Failed to send "+msgConnect.MessageType);
            // Check reply
            ILResponse msgReply = msgRspHandler.ResponseMessage as ILResponse;
            if (msgReply == null)
               throw new Exception("Velmevex CONNECT did not send a response");
            if (msgReply.ErrorCode != ILMsgError.NOERROR)
               throw new Exception("Velmevex CONNECT failed : "+msgReply.ErrorCode.ToString());
            // These casts hold because OnTransportMessage builds an ILConnectionRequestReply for a
            // CONNECT request whenever the reply carries no error, and error replies were rejected
            // just above. The product version read here is later stamped into every message by
            // CreateMessage and checked by StartSource.
            m_nControlKey     = ((msgReply as ILConnectionRequestReply).ConnectionKey);
            m_nProductVersion = ((msgReply as ILConnectionRequestReply).ProductVersion);
            m_nPtotocolVersion = ((msgReply as ILConnectionRequestReply).ProtocolVersion);

            // Setup media stream tcp connection
            IpConn tcpMediaConn = null;
            msgRspHandler.Dispose();
            msgRspHandler = new MsgRspHandler();

            // The media connection goes to the same address and port as the control connection.
            tcpMediaConn = new TcpConn(null, m_strName+"_MEDIA", m_remoteControlEndPoint, 10);
                tcpMediaConn.RxMtuCount = 15;
            // The media link identifies itself with a CONNECT carrying the control key; it is
            // serialised and written straight to the media TCP connection, outside the message
            // transport, so no reply is awaited for it.
            msgConnect = new ILConnectionRequest(m_nControlKey);
            byte[] bytConnect = msgConnect.Serialise(true);
            (tcpMediaConn as TcpConn).Send(bytConnect, 0, bytConnect.Length);
            m_mediaStream = new DigimasterMediaStream(tcpMediaConn, true, this);
            
            // login
            ILLoginRequest msgLogin = new ILLoginRequest(m_strUserName, m_strPassword);
            // Login uses the fresh handler made for the media step, since the raw media CONNECT
            // never registered one.
            if(!SendControlMessage(msgLogin, msgRspHandler))
               throw new Exception("Failed to send "+msgLogin.MessageType);
            // Check reply
            msgReply = msgRspHandler.ResponseMessage as ILResponse;
            if (msgReply == null)
               throw new Exception("Velmevex LOGIN did not send a response");
            if (msgReply.ErrorCode != ILMsgError.NOERROR)
            {
               // The failure is logged here as well as thrown; the catch below then disposes the
               // session.
               LOG.ERROR(new Exception("Velmevex LOGIN failed : "+msgReply.ErrorCode.ToString()));
               throw new Exception("Login Failed : "+msgReply.ErrorCode.ToString());
            }

            msgRspHandler.Dispose();
            msgRspHandler = new MsgRspHandler();
            // Set Time
            ILGetTimezoneRequest msgGetTimezone = new ILGetTimezoneRequest();
            if(!SendControlMessage(msgGetTimezone,msgRspHandler))
               throw new Exception("Failed to send "+msgGetTimezone.MessageType);
            // Check reply
            ILGetTimezoneRequestReply msgGetTimezoneReply = msgRspHandler.ResponseMessage as ILGetTimezoneRequestReply;
            if (msgGetTimezoneReply == null)
               throw new Exception("Velmevex Get Time Zone did not send a response");
            // A time-zone error reply does not stop the connect: the offset keeps its earlier
            // value, which is zero on a first connect, so recorder and PC times are then treated
            // as equal.
            if (msgGetTimezoneReply.ErrorCode == ILMsgError.NOERROR)
               SetTimezoneOffset(msgGetTimezoneReply.Timezone, msgGetTimezoneReply.DST);

            // From here a ping is due every KEEPALIVE_TIMEOUT milliseconds, but each incoming
            // message pushes the timer back, so pings only go out when the control link has been
            // quiet.
            m_timerKeepAlive.Change(KEEPALIVE_TIMEOUT, KEEPALIVE_TIMEOUT);

            m_sessionState = VelmevexSessionState.OPENING_MEDIA_STREAM;
         }
         catch(Exception ex)
         {
            Dispose(true);
            throw ex;
         }
         finally
         {
            // cleanup request
            msgRspHandler.Dispose();
         }
      }

      private void QueryRecordings()
      {
         MsgRspHandler msgRspHandler = new MsgRspHandler();
         byte nMask = 16; //0x10 = scheduled Motion
         UInt16 nDays = 30;
         DateTime dtTest;
         // Starting nDays-1 days before today's local date gives a range of 30 days that ends with
         // today; on the 30th of a month it starts on the 1st.
         dtTest = DateTime.Now.Date.Subtract(TimeSpan.FromDays(nDays-1));
         ILGetTimeLineHTR16Request multReq = new ILGetTimeLineHTR16Request(dtTest, ILTimelineResolution.SPLIT_DAY, nDays, nMask, true, 0xFF);
         if(!SendControlMessage(multReq, msgRspHandler))
            throw new Exception("Failed to send "+multReq.MessageType);
         // Check reply
         ILGetTimeLineRequestReply mult = msgRspHandler.ResponseMessage as  ILGetTimeLineRequestReply;
         if (mult == null)
            throw new Exception("Velmevex Get TimeLine did not send a response");
         if (mult.ErrorCode == ILMsgError.NOERROR)
         {
            for(int i=0;i< mult.Count; i++)
            {
               int nType = mult.TimelineElements[i].RecordType;
            }
         }
      }
      private bool SendControlMessage(ILMessage ctrlMsg, MsgRspHandler rspHandler)
      {
         return SendControlMessage(ctrlMsg, rspHandler, 0);
      }
      /// <summary>
      /// Only one handler is tracked at a time in m_PendingRequest, so waiting requests must not
      /// overlap; a null handler sends without waiting and leaves any pending handler in place.
      /// </summary>
      private bool SendControlMessage(ILMessage ctrlMsg, MsgRspHandler rspHandler, int nTimeout)
      {
         if(rspHandler != null)
         {
            // The handler is registered before sending so a quick reply cannot arrive before
            // OnTransportMessage can find it, and it carries the request so the reply's type can
            // be chosen from it.
            rspHandler.RequestMessage = ctrlMsg;
            m_PendingRequest = rspHandler;
         }
         
         try
         {
            m_msgTransport.SendMessage(ctrlMsg, true);
         }
         catch(Exception ex)
         {
            // On a send failure the handler is unregistered so a later reply is not matched to it;
            // the exception goes on to the caller.
            m_PendingRequest = null;
            throw ex;
         }
         if(rspHandler != null)
         {
            try
            {
               // If timeout argument == 0 use the default
               if(((nTimeout == 0) && (!MsgRspHandler.WaitForResponse(rspHandler, false))) || ((nTimeout > 0) && (!MsgRspHandler.WaitForResponse(rspHandler, false, nTimeout))))
               {
                  LOG.WARN("Velmevex Session timed out waiting for msg response: "+ctrlMsg.MessageType.ToString());
                  // Unregistering on timeout means a late reply finds nothing pending and is
                  // dropped.
                  m_PendingRequest = null;
                  return false;
               }
            }
            catch(Exception){ return false;}
         }
         return true;
      }
      
      /// <summary>
      /// Teardown runs in a fixed order: sources first, then timer, media stream and transport,
      /// then any pending handler, and last the access-layer removal, queued on the thread pool so
      /// it runs outside this lock.
      /// </summary>
      private void Dispose(bool fDisposing)
      {
         lock(SyncRoot)
         {
            if (!IsDisposed)
            {
               if (fDisposing)
               {
                  // copy dictionary into temp
                  VelmevexBaseSource[] temp = new VelmevexBaseSource[m_dictSources.Count];
                  // A copy is walked because disposing a source can call back into RemoveSource,
                  // which removes entries from m_dictSources while the loop runs.
                  m_dictSources.Values.CopyTo(temp, 0);
                  foreach(VelmevexBaseSource src in temp)
                     src.Dispose();
                  // Do this before disposing msgtransport so a ping isn't sent
                  if(m_timerKeepAlive != null)
                  {
                     try
                     {
                        m_timerKeepAlive.Dispose();
                     }
                     finally
                     {
                        m_timerKeepAlive = null;
                     }
                  }
                  if(m_mediaStream != null)
                  {
                     try
                     {
                        m_mediaStream.Dispose();
                     }
                     finally
                     {
                        m_mediaStream = null;
                     }
                  }
                  if(m_msgTransport != null)
                  {
                     try
                     {
                        m_msgTransport.Dispose();
                     }
                     finally
                     {
                        m_msgTransport = null;
                     }
                  }
                  // A handler still registered is dropped, so any reply that might still arrive
                  // finds nothing pending.
                  if(m_PendingRequest != null)
                  {
                     m_PendingRequest.Dispose();
                     m_PendingRequest = null;
                  }

                  ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSession), this);
               }
               // The flag is set even when fDisposing is false, so any later call does nothing.
               m_fIsDisposed = true;//object has been disposed
            }
         }
      }

      private void RemoveAccessLayerSession(object objState)
      {
         // The access layer is told which session to drop by the recorder's address and this
         // session's type.
         m_drAccess.RemoveSession(m_remoteControlEndPoint.Address.ToString(), m_sessionType);
      }
      
      private bool StartVideoStream()
      {
         lock(SyncRoot)
         {
            MsgRspHandler      msgRspHandler  = new MsgRspHandler();
            // The state moves to STREAMING before any request is sent, and stays there even if the
            // start fails.
            m_sessionState = VelmevexSessionState.STREAMING;
            try
            {
               // Start video
               UInt32 nMask = 0;
               // Each camera key sets its own bit: keys 0 and 2 give 1 | 4 = 5. Keys are
               // zero-based, matching the key under which GetSource stored each source.
               foreach(int nSource in m_dictSources.Keys)
               {
                  nMask |= NumToBitMask(nSource);
               }

               if(m_sessionType == VelmevexSessionType.LIVE)
               {
                  // In live mode one start request covers all cameras; only a send failure or a
                  // reply not arriving in time makes this return false.
                  ILStartLiveRequest msgStartVidReq = new ILStartLiveRequest(nMask, 0, true);
                  if(!SendControlMessage(msgStartVidReq, msgRspHandler))
                     return false;
               }
               else
               {
                  // Playback first stops any replay already running, then starts again from the
                  // goto position, which falls back to the start time if no position was set.
                  if(!SendControlMessage(new ILStopPlayRequest(), msgRspHandler))
                     return false;
                  msgRspHandler.Dispose();
                  bool fStarted = false;
                  if(DateTimeUtil.IsMinDateTime(m_dtGotoTime))
                     m_dtGotoTime = m_dtStartTime;
                  do
                  {
                     msgRspHandler = new MsgRspHandler();
                     // Start replay stream
                     DateTime dt = DateTimeUtil.IsMaxDateTime(m_dtEndTime)?DateTime.Now:m_dtEndTime;
                     ILStartPlayRequest msgStartPlayReq;
                     // Forward play runs from the goto time to the end; reverse play runs from the
                     // range start up to the goto time. Times are converted to recorder time
                     // first.
                     if(m_nDirection == ILDirection.FORWARD)
                        msgStartPlayReq = new ILStartPlayRequest(PCTimeToDVRTime(m_dtGotoTime), PCTimeToDVRTime(dt), m_nDirection, 1, nMask, 65535, true);
                     else
                        msgStartPlayReq = new ILStartPlayRequest(PCTimeToDVRTime(m_dtStartTime), PCTimeToDVRTime(m_dtGotoTime), m_nDirection, 1, nMask, 65535, true);
                     if(!SendControlMessage(msgStartPlayReq, msgRspHandler))
                        return false;
                     ILResponse msgReply = msgRspHandler.ResponseMessage as ILResponse;
                     if(msgReply == null)
                     {
                        m_dtWaitForTime = DateTime.MinValue;
                        return false;
                     }
                     if(msgReply.ErrorCode != ILMsgError.NOERROR)
                     {
                        LOG.ERROR(new Exception("Velmevex StartVideoStream failed ("+SessionType.ToString()+") :"+msgReply.ErrorCode.ToString()));
                        // A BUSY reply is retried every 200 ms with no limit, while SyncRoot stays
                        // held; any other error ends the attempt with false.
                        if(msgReply.ErrorCode == ILMsgError.BUSY)
                        {
                           Thread.Sleep(200);
                           continue;
                        }
                        else
                           return false;
                     }
                     // Success marks media as valid again, so SendMediaPacket resumes routing
                     // packets to the sources.
                     m_dtWaitForTime = m_dtGotoTime;
                     m_fValid        = true;
                     fStarted = true;
                  } while(!fStarted);
               }
            }
            catch
            {
               return false;
            }
            finally
            {
               msgRspHandler.Dispose();
            }
            return true;
         }
      }

      private uint NumToBitMask(int n)
      {
         // C# uses only the low five bits of an int shift count, so key 32 maps to bit 0 just like
         // key 0.
         return (uint)(1 << n);
      }

      private void StopVideoStream()
      {
         lock(SyncRoot)
         {
            // Stop video
            MsgRspHandler msgRspHandler = new MsgRspHandler();
            try
            {
               // A live stop uses the default wait and a playback stop waits up to 10 seconds; a
               // thrown error is only logged.
               if(m_sessionType == VelmevexSessionType.LIVE)
                  SendControlMessage(new ILStopLiveRequest(), msgRspHandler);
               else
                  SendControlMessage(new ILStopPlayRequest(), msgRspHandler,10000);
            }
            catch
            {
               LOG.ERROR(" Velmevex Session, failed to Stop Video Stream nicely");
            }
            finally
            {
               msgRspHandler.Dispose();
            }
         }
      }
      
      private void DisconnectClient()
      {
         try
         {
         }
         finally
         {
            // Disposing the session here also disposes any remaining sources and queues the
            // access-layer removal.
            Dispose();
         }
      }

      private void SetTimezoneOffset(ILTimeZone nTZ, bool fDST)
      {
         // The offset is the zone's table value in hours plus one hour during daylight saving: a
         // zone worth 1 with DST on gives 2 hours.
         m_tsTimeZoneOffset = TimeSpan.FromHours(ILTimezoneOffsets.Offset(nTZ) + (fDST?1:0));
      }
      private void ResetAllQueues()
      {
         // Detach everything from all ports here
         // This should stop us sending lots of old media out
         foreach(VelmevexBaseSource src in m_dictSources.Values)
         {
            // Only record sources keep a queue to clear; live sources are left as they are.
            if(src is VelmevexRecordSource)
            {
               (src as VelmevexRecordSource).ClearQueue();
            }
         }
      }

      // keeps control connection alive
      private void OnKeepAliveTimeout(object state)
      {
         try
         {
            // The ping has no handler, so the timer thread does not wait for its reply; only a
            // send that throws leads to a full reconnect.
            SendControlMessage(new ILGetCurrentTimeRequest(), null);
         }
         catch
         {
            try
            {
               // Reconnect errors are swallowed here, but by then SetupDeviceComms has already
               // disposed the session.
               SetupDeviceComms();
            }
            catch(Exception) {}
         }
      }
      
      public DateTime DVRTimeToPCTime(DateTime dtDVR)
      {
         // Recorder time plus the offset gives PC time: with a 2-hour offset, 10:00 on the
         // recorder becomes 12:00.
         return dtDVR.Add(m_tsTimeZoneOffset);
      }
      public DateTime PCTimeToDVRTime(DateTime dtPC)
      {
         // MinValue and MaxValue pass through unchanged because they mark an open range start or
         // end, and shifting them could leave the DateTime range.
         if(DateTimeUtil.IsMaxDateTime(dtPC) || DateTimeUtil.IsMinDateTime(dtPC))
            return dtPC;
         return dtPC.Subtract(m_tsTimeZoneOffset);
      }
      //---------------------------------------------------------------------
      // ITransportUser Implementation
      //---------------------------------------------------------------------
      public virtual void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
      {
      }
      public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
      {
         ILMessage Msg = msg as ILMessage;
         MsgRspHandler msgRspHandler = null;
         if(m_timerKeepAlive != null)
            m_timerKeepAlive.Change(KEEPALIVE_TIMEOUT, KEEPALIVE_TIMEOUT);
         if (ILMessage.IsResponse(Msg) == true)
         {
            // A reply with nothing pending, for instance one arriving after a timeout, is ignored.
            if (m_PendingRequest == null)
               return;
            msgRspHandler = m_PendingRequest; // get reference to handler
            // The handler is unregistered before completion so the woken caller can register its
            // next request straight away.
            m_PendingRequest = null; // clear pending request

            // create typed message for response we are waiting on
            if (Msg.MessageError != ILMsgError.NOERROR || msgRspHandler.RequestMessage == null)
            {
               // Error replies, and replies whose handler holds no request, become a bare
               // ILResponse carrying only the error code, which is why callers check ErrorCode
               // before casting to a typed reply.
               msgRspHandler.ResponseMessage = new ILResponse();
               (msgRspHandler.ResponseMessage as ILResponse).ErrorCode = Msg.MessageError;
            }
            else
            {
               // The reply type is chosen from the request's type, not the reply's, and parsed
               // from the transport's current content offset and size.
               ILMsgType nReqMsgType = (msgRspHandler.RequestMessage as ILMessage).MessageType;

               switch (nReqMsgType)
               {
                  case ILMsgType.CONNECT:
                     msgRspHandler.ResponseMessage = new ILConnectionRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;
                  case ILMsgType.LOGIN:
                     msgRspHandler.ResponseMessage = new ILLoginRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;                      
                  case ILMsgType.GETTIMEZONE:
                     msgRspHandler.ResponseMessage = new ILGetTimezoneRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;
                  case ILMsgType.GETCURRENTTIME:
                     msgRspHandler.ResponseMessage = new ILGetCurrentTimeRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;                        
                  case ILMsgType.GETTIMELINE_HTR16:
                     msgRspHandler.ResponseMessage = new ILGetTimeLineRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;
                  case ILMsgType.GETALARMSTATUS:
                     msgRspHandler.ResponseMessage = new ILGetAlarmStatusRequestReply(Msg.Content.GetBuffer(), m_msgTransport.ContentOffset, m_msgTransport.ContentSize);
                     break;
                  default:
                     // Other request types get a bare ILResponse, so their callers can read only
                     // the error code.
                     msgRspHandler.ResponseMessage = new ILResponse();
                     break;
               }
            }

            // signal completion
            if (msgRspHandler != null)
               msgRspHandler.Complete();
         }
         else // request
         {
            ILMsgType msgType = Msg.MessageType;
            // Device events are ignored while no sources exist; every other request from the
            // recorder is answered with a simple response sent without waiting.
            if(msgType == ILMsgType.SENDEVENT && (m_dictSources.Count == 0))
            {
               return;
            }
            this.SendControlMessage(new ILSimpleResponse(), null, 0);
         }
      }
      public IMessage CreateMessage()
      {
         // Until the CONNECT reply has been read, messages carry the default product version.
         return new ILMessage(m_nProductVersion);
      }

      public void SendMediaPacket(int nCamNo, MediaPacket mPacket, DateTime streamTime)
      {
         // Playback stream times are converted from recorder time to PC time; live times pass
         // through unchanged.
         DateTime dtAbsTime = (m_sessionType == VelmevexSessionType.PLAYBACK) ? this.DVRTimeToPCTime(streamTime) : streamTime;
         // Media is dropped while m_fValid is false, that is between a GotoPos and the next
         // successful playback start.
         if(!m_fValid)
            return;
         VelmevexBaseSource src;
         bool fFound;
         // The lookup is done under the dictionary lock, and the source is fed after that lock is
         // released.
         lock(m_dictSources)
            fFound = m_dictSources.TryGetValue(nCamNo, out src);
         if(fFound)
            src.SendMediaPacket(mPacket, dtAbsTime);
      }

      public void SendPTZMessage(byte nChannel, ILPTZCommand nPTZCommand, byte nParam1, byte nParam2)
      {
         lock(SyncRoot)
         {
            try
            {
               // The PTZ command is sent without a handler, so its reply is not awaited and a send
               // error is only logged.
               SendControlMessage(new ILPTZRequest(nChannel, nPTZCommand, nParam1, nParam2), null);
            }
            catch
            {
               LOG.ERROR(" Velmevex Session, failed to Send PTZ command");
            }
         }
      }
      //---------------------------------------------------------------------
      //  Ask Source Table
      //---------------------------------------------------------------------
      public bool StartSource(string name)
      {
         // Call this when a client connects
         // Probably need to start playback at current point
         int n;
         // This lock is on the session object itself, not SyncRoot; StartVideoStream takes
         // SyncRoot as well.
         lock(this)
         {
            // A name that is not a number parses as 0, so it refers to camera key 0.
            int.TryParse(name, out n);
            if(!m_dictSources.ContainsKey(n))
               return false;
            // For these product versions the running stream is stopped before restarting; other
            // versions are restarted directly.
            if((m_nProductVersion == ILProductVersion.DIGEYE_M5) ||
               (m_nProductVersion == ILProductVersion.DIGEYE_M5_1) ||
               (m_nProductVersion == ILProductVersion.DIGEYE_M5_2) ||
               (m_nProductVersion == ILProductVersion.DIGEYE_M7) ||
               (m_nProductVersion == ILProductVersion.DIGEYE_M7_1))
                StopVideoStream();
            ResetAllQueues();
            return StartVideoStream();
         }
      }

      public VelmevexBaseSource GetSource(string strTarget, int nCamNo)
      {
         lock(m_dictSources)
         {
            // A source is reused only while it is present and neither disposed nor disposing;
            // otherwise a new one replaces the entry under the same key.
            if(!m_dictSources.ContainsKey(nCamNo) || m_dictSources[nCamNo].IsDisposed || m_dictSources[nCamNo].IsDisposing)
            {
               if(m_sessionType == VelmevexSessionType.LIVE)
                  m_dictSources[nCamNo] =  new VelmevexLiveVideoSource(strTarget, nCamNo, m_remoteControlEndPoint, m_drAccess, this, m_strUserName, m_strPassword);
               else
               {
                  // Playback sources get the session's time range, frame rate and throttle
                  // setting.
                  m_dictSources[nCamNo] =  new VelmevexRecordSource(strTarget, nCamNo, m_remoteControlEndPoint, m_drAccess, this, m_dtStartTime, m_dtEndTime, m_nFps, m_strUserName, m_strPassword, m_fThrottle);
                  m_dictSources[nCamNo].RxTimeout = Timeout.Infinite;
               }
            }
            return m_dictSources[nCamNo];
         }
      }
      public void RemoveSource(int nCamNo)
      {
         lock(m_dictSources)
         {
            // Unknown keys are ignored; while other sources remain the session stays up, and
            // removing the last one stops the stream and disposes the session outside the
            // dictionary lock.
            if(!m_dictSources.ContainsKey(nCamNo))
               return;
            m_dictSources.Remove(nCamNo);
            if(m_dictSources.Keys.Count > 0)
               return;
         }
         StopVideoStream();
         DisconnectClient();
      }
      //---------------------------------------------------------------------
      // control methods
      //---------------------------------------------------------------------
      public void GotoPos(DateTime dtAbsPosUTC, ILDirection nDirection)
      {
         // The direction is stored before the seek so StartVideoStream picks the play range from
         // it.
         m_nDirection = nDirection;
         GotoPos(dtAbsPosUTC);
      }
      public void GotoPos(DateTime dtAbsPosUTC)
      {
         lock(SyncRoot)
         {
            // Media stops being routed at once, and queues are cleared before and after the
            // restart so packets queued around it are discarded. If the start fails, m_fValid
            // stays false and media stays blocked until a later start succeeds.
            m_dtGotoTime     = dtAbsPosUTC;
            m_fValid         = false;
            ResetAllQueues();
            StartVideoStream();
            ResetAllQueues();
         }
      }
      public void Dispose()
      {
         Dispose(true);
      }
      //---------------------------------------------------------------------
      // constant data
      //---------------------------------------------------------------------
      private static readonly int DEF_COM_PORT = 6100;
      private static readonly int KEEPALIVE_TIMEOUT = 60000;//60sec
      
      //---------------------------------------------------------------------
      // protected data
      //---------------------------------------------------------------------
      protected MessageTransport          m_msgTransport;                        // client session message transport
      /// <summary>
      /// Holds the single request waiting for a reply; set by SendControlMessage and cleared by
      /// OnTransportMessage, on timeout, on send failure or on dispose.
      /// </summary>
      protected MsgRspHandler             m_PendingRequest;                      // handler for responses
      protected NetNode                   m_remoteControlEndPoint;
      protected DigimasterMediaStream      m_mediaStream;
      /// <summary>
      /// Keyed by zero-based camera number; GetSource, RemoveSource and SendMediaPacket lock on the
      /// dictionary itself.
      /// </summary>
      protected Dictionary<int, VelmevexBaseSource>   m_dictSources = new System.Collections.Generic.Dictionary<int, VelmevexBaseSource>();

      // Device settings
      protected VelmevexSessionType       m_sessionType;
      protected VelmevexSessionState      m_sessionState;
      protected string                    m_strUserName;
      protected string                    m_strPassword;
      protected DateTime                  m_dtStartTime;
      protected DateTime                  m_dtEndTime;
      private DateTime                    m_dtWaitForTime = DateTime.MinValue;
      /// <summary>
      /// MinValue means no position has been set, in which case playback starts at the start time.
      /// </summary>
      private DateTime                    m_dtGotoTime = DateTime.MinValue;
      protected double                    m_nFps;
      protected bool                      m_fThrottle;
      private ILDirection                  m_nDirection;
      /// <summary>
      /// Zero until the recorder's time zone has been read.
      /// </summary>
      private TimeSpan                    m_tsTimeZoneOffset;
      protected uint                      m_nControlKey;
      protected ILProductVersion          m_nProductVersion;
      protected UInt16                    m_nPtotocolVersion;
      protected VelmevexAccess            m_drAccess;
      protected string                    m_strName;
      /// <summary>
      /// Gate for SendMediaPacket; starts true, is cleared by GotoPos and is set again by a
      /// successful playback start.
      /// </summary>
      bool m_fValid = true;

      /// <summary>
      /// Lock taken by Dispose, StartVideoStream, StopVideoStream, SendPTZMessage and GotoPos.
      /// </summary>
      private object m_syncRoot = new object();
      private bool                        m_fIsDisposed;
      private Timer                       m_timerKeepAlive;
   }
}
