using System;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using System.Net;
using System.Runtime.CompilerServices;
using System.Collections;

namespace Galvoza.Taldazo
{
    /// <summary>
    /// Plugin component for handling PTZ commands
    /// </summary>
    internal class LGRPtzSink : BaseMedSink, ITransportUser
    {
        /// <summary>
        /// Create an instance of the Taldazo PTZ writing component
        /// </summary>
        /// <param name="strName">Name of this component</param>
        /// <param name="remoteAddress">IP and port of remote node to send PTZ commands to</param>
        internal LGRPtzSink(string strName, NetNode remoteAddress) : base(strName)
        {
            // PTZ commands go to COM_PORT (12000) on the remote node.
            m_remoteAddress = remoteAddress;
            m_remoteAddress.Port = COM_PORT;

            // This class has two different constructors to create message transport objects,
            // it is the responsibility of the transport user to marshal these objects between
            // threads

            TcpConn tcpConn = new TcpConn(null, strName, null);

            // This object is passed as the transport's user; incoming messages reach
            // OnTransportMessage through ITransportUser.
            m_msgTransport = new MessageTransport(tcpConn, this);

            tcpConn.Connect(m_remoteAddress);
            m_msgTransport.IsEnabled = true;
            // Only an owned transport gets pending-request tracking, a blocking wait after each
            // send, and disposal in Dispose.
            m_fOwner = true;
        }

        /// <summary>
        /// Create an instance of the Taldazo PTZ writing component sharing a message transport
        /// </summary>
        /// <param name="strName">Name of this component</param>
        /// <param name="lvTransport">Transport object to share</param>
        internal LGRPtzSink(string strName, MessageTransport lvTransport) : base(strName)
        {
            // m_fOwner stays false, so sends do not wait for a reply and no request is tracked.
            // Dispose leaves the shared transport to its owner. m_remoteAddress stays null here.
            m_msgTransport = lvTransport;
        }

        /// <summary>
        /// Wait for a response from the server
        /// </summary>
        /// <param name="msgResp">Object to wait on</param>
        /// <returns></returns>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp)
        {
            return WaitForServerResponse(msgResp, true);
        }

        /// <summary>
        /// Wait for a response from the server
        /// </summary>
        /// <param name="msgResp">Object to wait on</param>
        /// <returns></returns>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose)
        {
            return WaitForServerResponse(msgResp, fDispose, RESPONSE_TIMEOUT);
        }

        /// <summary>
        /// Wait for a response from the server
        /// </summary>
        /// <param name="msgResp">Object to wait on</param>
        /// <returns></returns>
        protected bool WaitForServerResponse(LGRMsgResponse msgResp, bool fDispose, int nTimeout)
        {
            // Returns true only when a response arrived within nTimeout milliseconds and carried a
            // message.
            bool fRes = false;

            if (!msgResp.WaitForResponse(nTimeout))
            {
                // On timeout the pending entry is removed, so a late response finds no entry in
                // OnTransportMessage and is disposed there.
                if (null != msgResp.MessageRequest)
                {
                    m_PendingRequests.Remove(msgResp.MessageRequest.CCCommand);
                }
            }
            else
            {
                if (null != msgResp.MessageResponse)
                    fRes = true;
            }

            // With fDispose false the caller keeps msgResp and must dispose it.
            if (fDispose)
                msgResp.Dispose();

            return fRes;
        }

        #region "ITransportUser Members"

        /// <summary>
        /// Enable multithreaded users to create message
        /// </summary>
        /// <returns></returns>
        public IMessage CreateMessage()
        {
            return new LGRMessage();
        }

        /// <summary>
        /// Handle transport events - required for ITransportUser
        /// </summary>
        /// <param name="msgTransport">Event source</param>
        /// <param name="evTransport">Event</param>
        public virtual void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
        {
        }

        /// <summary>
        /// Handle transport messages - required for ITransportUser
        /// </summary>
        /// <param name="msgTransport">Event source</param>
        /// <param name="msg">Event</param>
        public virtual void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {
            LGRMessage lgrMsg = msg as LGRMessage;
            LGRMsgResponse msgResp = null;

            try
            {
                LGRControlMessage ctrlMsg = lgrMsg.LGRMsg as LGRControlMessage;
                // Requests and responses are matched on CCCommand alone, the low 16 bits of the
                // command code. The entry is removed whether or not it matched. For a missing key
                // Hashtable returns null and Remove does nothing, so a second response with the
                // same command is disposed.
                if (null != ctrlMsg && IsResponse(ctrlMsg))
                {
                    // Is this a response for an outstanding request?
                    msgResp = m_PendingRequests[ctrlMsg.CCCommand] as LGRMsgResponse;
                    m_PendingRequests.Remove(ctrlMsg.CCCommand);
                    if (null == msgResp)
                        return;
                    // Match request and response, using the normal threading mechanism to resume
                    // the thread.
                    msgResp.MessageResponse = ctrlMsg;
                }
            }
            finally
            {
                // An unmatched message is disposed here. A matched one is not, because its control
                // message is now held by msgResp.MessageResponse for the waiting thread.
                if (null == msgResp)
                {
                    // No outstanding request for this response, so dispose of the message
                    if(null != lgrMsg)
                        lgrMsg.Dispose();
                }
                else
                    // Matched request and response - resume the waiting thread
                    msgResp.Complete();
            }
        }

        #endregion

        #region "Internal methods"

        /// <summary>
        /// Component dispose
        /// </summary>
        /// <param name="disposing">True if object is actually disposing</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the constructor that creates the transport sets m_fOwner, so a shared
                // transport survives this.
                if (m_fOwner && null != m_msgTransport)
                {
                    m_msgTransport.Dispose();
                    m_msgTransport = null;
                }
                if (null != m_PendingRequests)
                {
                    LGRMsgResponse resp;
                    foreach (DictionaryEntry e in m_PendingRequests)
                    {
                        resp = (LGRMsgResponse)e.Value;
                        resp.Dispose();
                    }
                    m_PendingRequests.Clear();
                    m_PendingRequests = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Just to make code easier to read
        /// </summary>
        /// <param name="ctrlMsg">Message to check</param>
        /// <returns>True is this is a message response</returns>
        protected bool IsResponse(LGRControlMessage ctrlMsg)
        {
            // A top byte of 0x01 marks a response. CCType keeps the byte in place, so 0x01000123
            // gives 0x01000000, not 1.
            return (ctrlMsg.CCType == 0x01000000);
        }

        /// <summary>
        /// Handle source register events
        /// </summary>
        protected override void OnSourceRegister()
        {
            base.OnSourceRegister();
        }

        /// <summary>
        /// Handle source unregister events
        /// </summary>
        protected override void OnSourceUnregister()
        {
            base.OnSourceUnregister();
        }

        /// <summary>
        /// Required abstract method provides write format compatibility testing
        /// </summary>
        /// <param name="desc">Media format to test for acceptance</param>
        /// <returns>True if write format is acceptable to sink</returns>
        protected override bool ImplCanHandle(MediaDescription desc)
        {
            // Only TaldazoPTZ media is accepted, which is why ImplSendMedia can assume the PTZ
            // payload layout.
            return (MediaMajorType.MMT_DATA == desc.MajorType);
        }

        /// <summary>
        /// Required abstract method to receive and handle media write control commands
        /// </summary>
        /// <param name="ctrl">Command type</param>
        /// <param name="data">Command data</param>
        protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
        {
        }

        /// <summary>
        /// Required abstract method to receive and handle media packets
        /// </summary>
        /// <param name="mPacket">Image packet</param>
        protected override void ImplSendMedia(MediaPacket mPacket)
        {
            LGRMsgResponse msgResp = null;
            if (!IsDisposed && null != m_msgTransport)
            {
                // We know this is an LGRSNK_PTZINFO message because that's all we return in the sink capabilities

                uint nCID, nCType, nCArg;
                LGRControlPTZ req = new LGRControlPTZ();

                // The payload holds three 32-bit values in host byte order: channel bits at +0,
                // command type at +4 and argument at +8. At least 12 bytes must follow
                // PayloadOffset or BitConverter throws.
                nCID = System.BitConverter.ToUInt32(mPacket.MediaData, (int)mPacket.PayloadOffset);
                nCType = System.BitConverter.ToUInt32(mPacket.MediaData, (int)mPacket.PayloadOffset + 4);
                nCArg = System.BitConverter.ToUInt32(mPacket.MediaData, (int)mPacket.PayloadOffset + 8);

                req.ChannelBits = nCID;
                req.CommandType = nCType;
                req.CommandArg = nCArg;

                // The request is registered before sending, so a response that arrives before
                // SendMessage returns still finds its entry. Hashtable.Add throws if a request
                // with the same CCCommand is already pending, so only one per command may be
                // outstanding.
                if (m_fOwner)
                {
                    msgResp = new LGRMsgResponse();

                    msgResp.MessageRequest = req;
                    m_PendingRequests.Add(req.CCCommand, msgResp);
                }
                
                // After a successful send on an owned transport the call blocks for up to
                // RESPONSE_TIMEOUT (5000 ms). The wait result is not passed to the caller.
                try
                {
                    m_msgTransport.SendMessage(req, true);
                }
                catch (Exception e)
                {
                    // Removing the entry on failure frees the key for the next request with the
                    // same command.
                    if (m_fOwner)
                        m_PendingRequests.Remove(req.CCCommand);
                    throw e;
                }

                // If this was my own transport we need to wait for a response
                if (m_fOwner)
                    WaitForServerResponse(msgResp);
            }
        }

        #endregion

        #region "Private data"

        /// <summary>
        /// PTZ serer port
        /// </summary>
		protected const int					COM_PORT = 12000;

        /// <summary>
        /// 5 seconds response timeout
        /// </summary>
		protected const int					RESPONSE_TIMEOUT = 5000;		// 5 seconds

        /// <summary>
        /// Transport for sending PTZ requests
        /// </summary>
		private MessageTransport			m_msgTransport = null;

        /// <summary>
        /// Remote server address
        /// </summary>
        private NetNode                     m_remoteAddress = null;

        /// <summary>
        /// True if I own the transport object
        /// </summary>
		private bool						m_fOwner = false;

        /// <summary>
        /// Table of outstanding PTZ requests waiting to match a response
        /// </summary>
		private Hashtable					m_PendingRequests = Hashtable.Synchronized(new Hashtable());

        #endregion
	}
}
