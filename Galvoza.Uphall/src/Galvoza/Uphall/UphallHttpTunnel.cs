/*
 * Keeps a two-channel HTTP tunnel to a device. A raw TcpConn sends a GET to recvUri and receives
 * the streamed reply, and an HttpClientSession posts to sendUri, with both channels tagged by the
 * same session-cookie header. Connect tears down any old channels, creates both and starts the
 * receive side. The send channel is opened when the first data arrives and a handler is
 * registered. Outgoing data is base64-encoded before posting, and requests on the TCP channel
 * carry a Basic or Digest Authorization header. The send session's connection events raise one
 * comms lost event and one restored event per outage.
 */
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Access;

using System;
using System.Text;
using System.Timers;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Uphall {
    public class UphallHttpTunnel : IDisposable {
        private SafeLock m_lock = new SafeLock();
        internal SafeLock SyncRoot { get { return m_lock; } }

        /// <summary>
        /// Adds the camera string to the device node's string form; a null camera throws when this
        /// is read.
        /// </summary>
        private string EventTarget { get { return "/uphall/" + m_device + "/ptz/sink/" + m_camera.ToString(); } }

        private NetNode m_device;
        private string m_username;
        private string m_password;

        private string m_camera;
        private string m_sendUri;
        private string m_recvUri;
        private bool m_connHasBeenLost;
        /// <summary>
        /// True from OpenConnection until the first received data that finds a handler registered.
        /// </summary>
        private bool m_openingConn;
        /// <summary>
        /// The first 22 of the 32 hex digits of a new GUID. The same value goes into both header
        /// lists so the two channels carry one cookie.
        /// </summary>
        private string m_sessCookie;

        private HttpClientSession m_sendSess;
        private TcpConn m_recvSess;

        private List<WebHeaderField> m_sendFields;
        private List<WebHeaderField> m_recvFields;

        private ReceivedDataDelegate m_dataReceived;
        /// <summary>
        /// Cached Authorization header: it is rebuilt on every request when digest is in use, and
        /// built once and reused for Basic.
        /// </summary>
        private string m_strAuthorization;

        private bool m_digest;
        private string m_realm;
        private string m_nonce;
        private string m_opaque;

        private bool m_disposed;

        /// <summary>
        /// The header lists are generated after m_sessCookie is set because both lists embed it.
        /// </summary>
        public UphallHttpTunnel(NetNode device, string username, string password, string camera, string sendUri, string recvUri) {
            m_device		= device;
            m_username		= username;
            m_password		= password;
            m_camera		= camera;
			m_sendUri		= sendUri;
			m_recvUri		= recvUri;
			m_sessCookie	= System.Guid.NewGuid().ToString("N").Substring(0, 22);
			m_connHasBeenLost = false;

			GenerateSendFields();
            GenerateRecvFields();
		}

        /// <summary>
        /// A null handler is ignored and the previous one is kept; there is room for one handler.
        /// </summary>
        public void RegisterDataHandler(ReceivedDataDelegate handler) {
            if(handler != null) {
                m_dataReceived = handler;
            }
        }

        /// <summary>
        /// Disconnect runs first so that repeated calls replace both channels. Opening the
        /// connection starts with the receive side.
        /// </summary>
        public void Connect() {
            Disconnect();

            m_sendSess = CreateHTTPClient();
            m_recvSess = CreateTcpClient();

            OpenConnection();
        }
        public void Disconnect() {
            if(m_sendSess != null) {
                try {
                    m_sendSess.Dispose();
                }finally {
                    m_sendSess = null;
                }
            }
            if(m_recvSess != null) {
                try {
                    m_recvSess.Close();
                }catch {
                    m_recvSess = null;
                }
            }
		}

		/// <summary>
		/// Base64 text is posted as ASCII, so {1,2,3} is sent as "AQID". Connect must have run
		/// first, or m_sendSess is null and this throws NullReferenceException.
		/// </summary>
		public void SendData(byte[] data) {
            string sData = System.Convert.ToBase64String(data);
            m_sendSess.PostData(Encoding.ASCII.GetBytes(sData));
        }

        /// <summary>
        /// Sends the close request on the TCP channel with the receive headers, then disposes both
        /// channels.
        /// </summary>
        public void ShutDownConnection() {
            SendRequest("/cgi-bin/operator/uartchannel.cgi?connect=close", m_recvFields, null);
            Dispose();
        }

        #region IDisposable Members

        ~UphallHttpTunnel() {
            InternalDispose(false);
        }

        public void Dispose() {
            System.GC.SuppressFinalize(this);
            InternalDispose(true);
        }
        /// <summary>
        /// m_disposed makes repeated calls no-ops, and each channel's field is cleared in finally
        /// even if closing it throws. Passing false from the finalizer sets only the flag.
        /// </summary>
        protected void InternalDispose(bool disposing) {
            using(SyncRoot.Enter()) {

                if(!m_disposed) {
                    if(disposing) {
                        if(m_sendSess != null) {
                            try {
                                LOG.INFO_SDK("Closing tunnel send connection for {0}", m_device);
                                m_sendSess.Dispose();
                            }finally {
                                m_sendSess = null;
                            }
                        }
                        if(m_recvSess != null) {
                            try {
                                LOG.INFO_SDK("Closing tunnel receive connection for {0}", m_device);
                                m_recvSess.Close();
                            }finally {
                                m_recvSess = null;
                            }
                        }
                    }
                    m_disposed = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// The first chunk that arrives with a handler registered opens the send channel before the
        /// chunk is handed on. With no handler, the data is dropped and the send channel is not
        /// opened.
        /// </summary>
        private void HandleData(byte[] data) {
            if(m_dataReceived != null) {
                if(m_openingConn == true) {
                    m_openingConn = false;
                    OpenSendConnection();
                }
                m_dataReceived(data);
            }
		}

		private void OpenConnection() {
			m_openingConn = true;
			OpenReceiveConnection();
		}

        /// <summary>
        /// The receive callback is registered before the request goes out. The port is forced to 80
        /// on the shared NetNode, and the null body makes this a GET.
        /// </summary>
        private void OpenReceiveConnection() {
            m_recvSess.StartReceive(new RxDataHandler(OnReceivedData));

            if(m_device.Port != 80) {
                m_device.Port = 80;
            }
            SendRequest(m_recvUri, m_recvFields, null);
        }

        /// <summary>
        /// Copies exactly length bytes into a new array, so the handler gets an array sized to the
        /// received data.
        /// </summary>
        private void OnReceivedData(byte[] data, int length, System.DateTime timestamp) {
            byte[] tmp = new byte[length];
            System.Array.Copy(data, tmp, length);

            HandleData(tmp);
        }

        /// <summary>
        /// Basic credentials are computed once, on the first call; digest credentials are
        /// recomputed on each request. Realm, nonce and opaque stay null unless the challenge
        /// overload has run.
        /// </summary>
        private void GenerateAuthorisation(string method, string strURI) {
            if(m_strAuthorization==null || m_digest==true) {
                m_strAuthorization = WebMessage.GenerateAuthorisation(m_digest ? WebAuthentication.AUTH_DIGEST : WebAuthentication.AUTH_BASIC, method, m_realm, strURI, m_nonce, m_opaque, m_username, m_password);
            }
        }
        /// <summary>
        /// Takes realm, nonce and opaque from a server challenge. Any challenge containing "Digest"
        /// switches to digest for all later requests.
        /// </summary>
        private void GenerateAuthorisation(string strMethod, string strServAuth, string strURI) {
            m_realm = WebMessage.ExtractParamValue(strServAuth, "realm", true);
            m_nonce = WebMessage.ExtractParamValue(strServAuth, "nonce", true);
            m_opaque = WebMessage.ExtractParamValue(strServAuth, "opaque", true);

            if(strServAuth.IndexOf("Digest") >= 0) {
                m_digest = true;
            }
            GenerateAuthorisation(strMethod, strURI);
        }

        /// <summary>
        /// Flags are 0x10000 | 0x1 = 0x10001. A null body gives a GET and a body gives a POST with
        /// ContentSize set. Authorization is added only when both the username and password are
        /// non-null. The message is written on the TCP channel, not the HTTP session.
        /// </summary>
        private void SendRequest(string strURI, List<WebHeaderField> fields, byte[] data) {
            using(SyncRoot.Enter()) {
                uint	uFlags		= 0x10000;

                uFlags |= 0x1;

                WebMessage msg		= new WebMessage((uint)(data==null ? MethodType.MT_GET : MethodType.MT_POST), 0, m_device.ToString(), strURI, WebMsgUrlType.HTTP.ToString(), uFlags);

                if(m_username!=null && m_password!=null) {
                    GenerateAuthorisation(msg.MethodName, strURI);
                    msg.AddHeaderField((uint)FieldType.FT_AUTHORIZATION, m_strAuthorization);
                }

                if(fields!=null) {
                    foreach(WebHeaderField field in fields) {
                        msg.AddHeaderField(field.Index, field.Value);
                    }
                }

                if(data != null) {
                    msg.ContentSize = (uint)data.Length;
                    msg.Content.Write(data, 0, data.Length);
                }

                if(data==null) {
                    m_recvSess.Send(msg.Serialise(false));
                } else {
                    m_recvSess.Send(msg.Serialise(true));
                }
            }
        }

        private void TestPayload() {
            byte[] msg  = new byte[7];
            msg[0]		= 255;
            msg[1]		= 1;
            msg[2]		= 0;
            msg[3]		= 0;
            msg[4]		= 32;
            msg[5]		= 32;
            msg[6]		= 65;			//checksum

            string sData = System.Convert.ToBase64String(msg);
            m_sendSess.PostData(Encoding.ASCII.GetBytes(sData));
        }


        private void OpenSendConnection() {
            // Opens the send channel by posting a fixed text body with the send header list.
            m_sendSess.PostRequest(m_sendUri, m_sendFields, Encoding.ASCII.GetBytes("Testing for proxy server..."), 0x7FFF);
        }

        private void GenerateSendFields() {
            WebHeaderField[] fields = new WebHeaderField[]{ new WebHeaderField(FieldType.FT_USER_AGENT, "TunnelClient"),
                                                            new WebHeaderField(FieldType.FT_XSESSIONCOOKIE, m_sessCookie),
                                                            new WebHeaderField(FieldType.FT_CONTENT_TYPE, "application/x-vvtk-tunnelled"),
                                                            new WebHeaderField(FieldType.FT_CACHE_CONTROL, "no-cache"),
                                                            new WebHeaderField(FieldType.FT_PRAGMA, "no-cache"),
                                                            new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive")};
            m_sendFields = new List<WebHeaderField>(fields);
        }
        /// <summary>
        /// Carries the same cookie, content type and cache headers as the send list, plus an
        /// If-Unmodified-Since header.
        /// </summary>
        private void GenerateRecvFields() {
            WebHeaderField[] fields = new WebHeaderField[]{ new WebHeaderField(FieldType.FT_IF_UNMODIFIED_SINCE, "sun, 9 Jan 1972 00:00:00 GMT"),
				                                            new WebHeaderField(FieldType.FT_XSESSIONCOOKIE, m_sessCookie),
				                                            new WebHeaderField(FieldType.FT_CONTENT_TYPE, "application/x-vvtk-tunnelled"),
				                                            new WebHeaderField(FieldType.FT_CACHE_CONTROL, "no-cache"),
				                                            new WebHeaderField(FieldType.FT_PRAGMA, "no-cache"),
				                                            new WebHeaderField(FieldType.FT_USER_AGENT, "TunnelClient"),
				                                            new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive")};
            m_recvFields = new List<WebHeaderField>(fields);
        }

        /// <summary>
        /// Only this session is given OnConnectionEvent, so lost and restored events reflect the
        /// send channel.
        /// </summary>
        private HttpClientSession CreateHTTPClient() {
            return new HttpClientSession(m_device, new OnHttpEvent(OnConnectionEvent), true, m_username, m_password);
        }
        private TcpConn CreateTcpClient() {
            return new TcpConn("uphall:"+m_device, m_device);
        }

        /// <summary>
        /// A network error sends devcommslost and sets the flag in finally, so the flag is set even
        /// if SendEvent throws. A delivered message sends devcommsrestored only while the flag is
        /// set, then clears it.
        /// </summary>
        private void OnConnectionEvent(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg) {
            switch(transEv) {
                case TransportEvent.TE_NETWORK_ERROR:
                    LOG.INFO_SDK("PTZ tunnel for {0} has been lost!", m_device);
                    try {
                        AccRouter.GetInstance().SendEvent("devcommslost", EventTarget, this);
                    } catch(Exception e) {
                        LOG.ERROR("Unable to send comms lost event", e);
                    } finally {
                        m_connHasBeenLost = true;
                    }
                    break;

                case TransportEvent.TE_MSG_DELIVERED:
                    if(m_connHasBeenLost == true) {
                        LOG.INFO_SDK("PTZ tunnel for {0} has been restored!", m_device);
                        try {
                            AccRouter.GetInstance().SendEvent("devcommsrestored", EventTarget, this);
                        } catch(Exception e) {
                            LOG.ERROR("Unable to send comms restored event", e);
                        } finally {
                            m_connHasBeenLost = false;
                        }
                    }
                    break;
            }
        }
    }
}
