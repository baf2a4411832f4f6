/*
 * Runs one HTTP client connection over a message transport, sending GET or POST requests and
 * matching the next response message to the single outstanding request. The constructor opens a
 * TCP connection and wraps it in a MessageTransport that calls back into OnTransportMessage and
 * OnTransportEvent. GetResponse sends a request and waits for the reply. On a 401 challenge it
 * parses realm, nonce and opaque, reconnects and resends once with Basic or Digest credentials,
 * then keeps cookies from Set-Cookie for later requests. Responses with no pending request go to
 * the supplied event handler, as do transport events once the session has left the authenticating
 * state.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Galvoza.Core.Logging;
using Galvoza.Core.DataConn;
using Galvoza.Core;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Messaging
{
    #region HttpClientSession class
    /// <summary>
    /// Client session class for HTTP messages and optional media content receive after the message.
    /// </summary>
    public class HttpClientSession : ITransportUser, IDisposable
    {
        #region member variables
        protected const int HTTP_PORT = 80;
        /// <summary>
        /// Milliseconds that GetResponse waits for each reply, through WaitForServerResponse.
        /// </summary>
        protected const int RESPONSE_TIMEOUT = 10000;
        /// <summary>
        /// Server name placed in status replies built by SendStatusResponse; the User-Agent header
        /// of requests is built separately in SendRequest.
        /// </summary>
        protected readonly string CLIENT_NAME = "Galvoza HTTP Client (" + AssemblyVersion.Version.ToString() + ")";

        private MessageTransport m_msgTransport;
        /// <summary>
        /// The single request awaiting a reply. SendRequest sets it before sending, and
        /// OnTransportMessage or a timeout in WaitForServerResponse clears it, so at most one
        /// response can be matched at a time.
        /// </summary>
        private WebMsgResponse m_pendingRequest;
        private object m_objSync = new object();
        private string m_strUserName, m_strPassword;
        /// <summary>
        /// Cookie name=value pairs sent in the Cookie header of every request; the list is created
        /// lazily and replaced as a whole by GetResponse when a reply carries a non-empty
        /// Set-Cookie.
        /// </summary>
        private List<string> m_cookies;

        private NetNode m_endpoint;
        private IPEndPoint m_localEndPoint;
        private IPEndPoint m_remoteEndPoint;

        /// <summary>
        /// Starts as AUTHENTICATING when both credentials were given and becomes CONNECTED after
        /// GetResponse gets an OK reply; OnTransportEvent uses it to hold back events while
        /// authenticating.
        /// </summary>
        private HttpSessionState m_sessionState;

        private OnHttpEvent m_evHandler;
        /// <summary>
        /// Set once by InternalDispose, after which further dispose calls do nothing.
        /// </summary>
        private bool m_fDisposing;
        /// <summary>
        /// Cached Authorization header value: a Basic value is computed once and reused, while a
        /// Digest value is rebuilt for every request.
        /// </summary>
        private string m_strAuthorization;
        private bool m_digest;

        /// <summary>
        /// Challenge parameters parsed from the server's WWW-Authenticate header after a 401 reply,
        /// used when building Digest credentials.
        /// </summary>
        private string m_realm;
        private string m_nonce;
        private string m_opaque;
        private bool m_fKeepalive;
        #endregion
        #region member variable access
        /// <summary>
        /// Credential cookies
        /// </summary>
        public string[] Cookies
        {
            get
            {
                if (m_cookies == null)
                {
                    m_cookies = new List<string>();
                }
                // Returns a copy, so changing the array does not change the stored cookies.
                return m_cookies.ToArray();
            }
            set
            {
                if (m_cookies == null)
                {
                    m_cookies = new List<string>();
                }
                m_cookies.Clear();
                // Each entry must split into exactly two parts on '='. For example "sid=abc" is
                // kept, while "flag" and "a=b=c" are dropped, as are expires, domain and path
                // attributes, matched without regard to case.
                foreach (string cookie in value)
                {
                    string[] split = cookie.Trim().Split(new char[] { '=' });
                    if (split.Length == 2)
                    {
                        string lower = split[0].ToLower();
                        switch (lower)
                        {
                            case "expires":
                                break;
                            case "domain":
                                break;
                            case "path":
                                break;
                            default:
                                m_cookies.Add(cookie.Trim());
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Message transport for HTTP transactions
        /// </summary>
        public MessageTransport HTTPTransport
        {
            get { return m_msgTransport; }
        }
        /// <summary>
        /// Client ip address
        /// </summary>
        public System.Net.IPAddress LocalInteface
        {
            // Both address properties are valid only after ConnectToServer has recorded the
            // connected endpoints.
            get { return m_localEndPoint.Address; }
        }
        /// <summary>
        /// Server ip address
        /// </summary>
        public System.Net.IPAddress RemoteInterface
        {
            get { return m_remoteEndPoint.Address; }
        }
        /// <summary>
        /// Lock on instance variables of the object
        /// </summary>
        public object SyncRoot
        {
            get { return m_objSync; }
        }
        #endregion
        #region constructor & destructor
        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set and no managed objects are
        /// touched.
        /// </summary>
        ~HttpClientSession()
        {
            InternalDispose(false);
        }
        /// <summary>
        /// Constructor - connects to specified web server.
        /// </summary>
        /// <param name="endPoint">Web server IP address/port</param>
        /// <param name="onEvHandler">HTTP event handler (for inbound media/HTTP transactions and client connect events)</param>
        public HttpClientSession(NetNode endPoint, OnHttpEvent onEvHandler, bool fKeepalive, string strUsername, string strPassword)
        {
            m_strUserName = strUsername;
            m_strPassword = strPassword;
            m_endpoint = endPoint;
            m_evHandler = onEvHandler;
            m_fKeepalive = fKeepalive;
            // Connects before the state is chosen. A failed connection disposes the session and
            // throws InvalidOperationException out of the constructor.
            ConnectToServer();
            if (strUsername != null && strPassword != null)
            {
                m_sessionState = HttpSessionState.AUTHENTICATING;
            }
            else
            {
                m_sessionState = HttpSessionState.CONNECTED;
            }
        }
        #endregion

        public void Dispose()
        {
            // The finalizer is suppressed because the explicit path below already releases the
            // transport and the pending response.
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
        /// <summary>
        /// Called by IDispose - tidys up all internal resources and the server connection.
        /// </summary>
        /// <param name="fDisposing">Indicates whether the this function was called from the IDisposable object or the destructor</param>
        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                // Errors from disposing the transport or the pending response are swallowed, so
                // the flag is always set and repeat calls do nothing.
                if (!m_fDisposing)
                {
                    if (fDisposing)
                    {
                        if (m_msgTransport != null)
                        {
                            try
                            {
                                m_msgTransport.Dispose();
                            }
                            catch { }
                            m_msgTransport = null;
                        }
                        if (m_pendingRequest != null)
                        {
                            try
                            {
                                m_pendingRequest.Dispose();
                            }
                            catch { }
                            m_pendingRequest = null;
                        }
                    }
                    m_fDisposing = true;
                }
            }
        }
        #region private 
        /// <summary>
        /// Constructs TCP connection to web server and the message transport on top of it.
        /// </summary>
        private void ConnectToServer()
        {
            try
            {
                TcpConn tcpIP = new TcpConn(null, m_endpoint.ToString(), null, 50, false);
                tcpIP.LingerOn = true;
                tcpIP.LingerTime = 2;
                // The transport is created with this session as its user before the socket
                // connects, and is enabled only after the local and remote endpoints have been
                // recorded.
                m_msgTransport = new MessageTransport(tcpIP, this, m_fKeepalive);
                tcpIP.Connect(m_endpoint);
                m_localEndPoint = (IPEndPoint)tcpIP.LocalAddr;
                m_remoteEndPoint = (IPEndPoint)tcpIP.RemoteAddr;
                m_msgTransport.IsEnabled = true;
            }
            catch (Exception)
            {
                // Any failure while connecting or enabling disposes the whole session, which also
                // turns later Dispose calls into no-ops, before the connection failure is
                // reported.
                Dispose();
                throw new InvalidOperationException("HttpClientSession Construction - Cannot connect to remote server!");
            }
        }
        /// <summary>
        /// Builds and sends a status response message instead of a reply - used for all error transactions.
        /// </summary>
        private void SendStatusResponse(WebMessage ReqMsg, int Status)
        {
            WebMessage statusMsg = null;
            // Builds a reply to ReqMsg that carries the given status and CLIENT_NAME, and sends it
            // without content.
            statusMsg = new WebMessage(ReqMsg, (uint)Status, CLIENT_NAME);
            SendMessage(statusMsg,false);
        }
        #endregion

        #region ITransportUser implementation

        public IMessage CreateMessage()
        {
            // Gives the transport an empty WebMessage to parse each incoming message into.
            return new WebMessage();
        }

        public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
        {
            // Only responses are handled and requests from the server are ignored. A response goes
            // to the pending request if there is one, and otherwise is reported to the event
            // handler as TE_MSG_DELIVERED.
            WebMessage wMessage = msg as WebMessage;
            if (wMessage.IsResponse)
            {
                if (m_pendingRequest != null)
                {
                    WebMsgResponse response;
                    response = m_pendingRequest;
                    if (response == null)
                    {
                        SendStatusResponse(wMessage, (int)WebStatusCodes.WSC_NotFound);
                    }
                    else
                    {
                        // The pending slot is cleared before completing, so the waiter sees this
                        // response and a later response is not matched to the same request.
                        m_pendingRequest = null;
                        response.WebResponse = wMessage;
                        response.Complete();
                    }
                }
                else if (m_evHandler != null)
                {
                    m_evHandler(msgTransport, TransportEvent.TE_MSG_DELIVERED, wMessage);
                }
            }
        }
        public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
        {
            // While AUTHENTICATING, transport events are dropped; only CONNECTED and IDLE sessions
            // pass them on, with no message attached.
            switch (m_sessionState)
            {
                case HttpSessionState.AUTHENTICATING:
                    break;
                case HttpSessionState.CONNECTED:
                case HttpSessionState.IDLE:
                    if (m_evHandler != null)
                    {
                        m_evHandler(msgTransport, evTransport, null);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region public SendRequest Methods
        /// <summary>
        /// The send-only overloads do not register a pending request. Unless another request is
        /// pending, their replies reach the event handler through OnTransportMessage.
        /// </summary>
        public void SendRequest(string strURI)
        {
            SendRequest(strURI, false, null, null, -1);
        }
        public void SendRequest(string uri, List<WebHeaderField> fields)
        {
            SendRequest(uri, false, fields, null, -1);
        }
        public void PostRequest(string uri, byte[] data)
        {
            SendRequest(uri, false, null, data, -1);
        }
        /// <summary>
        /// A positive length overrides the declared content size, but the whole data array is still
        /// written.
        /// </summary>
        public void PostRequest(string uri, List<WebHeaderField> fields, byte[] data, int length)
        {
            SendRequest(uri, false, fields, data, length);
        }
        public void PostData(byte[] data)
        {
            // Writes raw bytes straight to the transport, with no HTTP headers.
            m_msgTransport.SendData(data, 0, (uint)data.Length);
        }
        public WebMsgResponse GetResponse(string strURI)
        {
            return GetResponse(strURI, null, null);
        }
        public WebMsgResponse GetResponse(string strURI, List<WebHeaderField> fields)
        {
            return GetResponse(strURI, fields, null);
        }
        public WebMsgResponse GetResponsePost(string strURI, List<WebHeaderField> fields, byte[] data)
        {
            return GetResponse(strURI, fields, data);
        }
        /// <summary>
        /// Holds the lock for the whole send, retry and cookie sequence, so only one caller at a
        /// time can run it. It waits without disposing, so a reply that is not OK can still be
        /// inspected.
        /// </summary>
        private WebMsgResponse GetResponse(string strURI, List<WebHeaderField> fields, byte[] data)
        {
            WebMsgResponse ret;
            lock (SyncRoot)
            {
                ret = SendRequest(strURI, true, fields, data, -1);
                if (ret != null)
                {
                    if (!WaitForServerResponse(ret, false))
                    {
                        // A reply arrived but was not OK. Only a 401 is retried; any other status
                        // is returned to the caller unchanged.
                        if (ret.WebResponse != null)
                        {
                            if (ret.WebResponse.StatusCode == (int)WebStatusCodes.WSC_Unauthorized)
                            {
                                string strServAuth = (string)ret.WebResponse[(uint)WebHeaderIndex.HI_WWWAuthenticate];
                                // Without both username and password the challenge cannot be
                                // answered, and InvalidProgramException is thrown.
                                if (m_strUserName != null && m_strPassword != null)
                                {
                                    // Parses the challenge and refreshes the Authorization value
                                    // before the retry.
                                    GenerateAuthorisation(ret.WebRequest.MethodName, strServAuth, strURI);
                                    ret.Dispose();
                                    // The old transport is disposed and a new TCP connection is
                                    // opened, so the retry goes out on a fresh connection; a
                                    // failed reconnect throws from ConnectToServer.
                                    if (m_msgTransport != null)
                                    {
                                        m_msgTransport.Dispose();
                                        ConnectToServer();
                                    }
                                    // Only a single retry is made: if this reply times out or is
                                    // not OK, the response is disposed and null is returned.
                                    ret = SendRequest(strURI, true, fields, data, -1);
                                    if (!WaitForServerResponse(ret, false))
                                    {
                                        ret.Dispose();
                                        ret = null;
                                    }
                                    else
                                    {
                                        m_sessionState = HttpSessionState.CONNECTED;
                                    }
                                }
                                else
                                {
                                    throw new InvalidProgramException("Authentication Required!");
                                }
                            }
                        }
                        else if (ret != null)
                        {
                            // No reply arrived before the timeout, so the response is disposed and
                            // null is returned.
                            ret.Dispose();
                            ret = null;
                        }
                    }
                    else
                    {
                        m_sessionState = HttpSessionState.CONNECTED;
                    }
                    if (ret != null)
                    {
                        // do cookies
                        string cookie = (string)ret.WebResponse[(uint)WebHeaderIndex.HI_SetCookie];
                        // A non-empty Set-Cookie replaces all stored cookies. For example
                        // "sid=abc; Path=/; x=1" splits on ';' into three parts, path is dropped,
                        // and m_cookies becomes ["sid=abc", "x=1"].
                        if (!string.IsNullOrEmpty(cookie))
                        {
                            m_cookies = new List<string>();
                            string[] splits = cookie.Split(new char[] { ';' });
                            foreach (string split in splits)
                            {
                                string[] innerSplit = split.Trim().Split(new char[] { '=' });
                                if (innerSplit.Length == 2)
                                {
                                    string lower = innerSplit[0].ToLower();
                                    switch (lower)
                                    {
                                        case "expires":
                                            break;
                                        case "domain":
                                            break;
                                        case "path":
                                            break;
                                        default:
                                            m_cookies.Add(split.Trim());
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        private WebMsgResponse SendRequest(string strURI, bool fWaitForRsp, List<WebHeaderField> fields, byte[] data, int dataLength)
        {
            // Every request carries the accept-media and keep-alive options.
            uint dwOptions = (uint)WebMsgOptions.WMO_AcceptMedia | (uint)WebOptions.WO_KeepAlive;
            lock (SyncRoot)
            {
                // A request with data becomes a POST and one without becomes a GET; the remote
                // address of the connection supplies the host part.
                WebMessage req = new WebMessage(data == null ? (uint)WebMsgServiceType.WSERV_GET : (uint)WebMsgServiceType.WSERV_POST, 0, m_msgTransport.ProtocolConnection.RemoteAddr.ToString(), strURI, WebMsgUrlType.HTTP.ToString(), dwOptions);
                req.AddHeaderField((uint)WebHeaderIndex.HI_Host, m_msgTransport.ProtocolConnection.RemoteAddr.ToString());
                req.AddHeaderField((uint)WebHeaderIndex.HI_UserAgent, "CS HTTP Client (" + AssemblyVersion.Version.ToString() + ")");
                // When credentials exist, every request carries an Authorization header: Basic is
                // computed once, even before any challenge, and Digest is rebuilt each time from
                // the stored challenge.
                if (m_strUserName != null && m_strPassword != null)
                {
                    GenerateAuthorisation(req.MethodName, strURI);
                    req.AddHeaderField((uint)WebHeaderIndex.HI_Authorization, m_strAuthorization);
                }
                if (m_cookies != null && m_cookies.Count > 0)
                {
                    // The leading space marks that no cookie has been added yet. For example
                    // ["a=1", "b=2"] becomes " a=1; b=2".
                    string cookies = " ";
                    foreach (string cookie in m_cookies.ToArray())
                    {
                        if (cookies != " ")
                        {
                            cookies += "; ";
                        }
                        cookies += cookie;
                    }
                    req.AddHeaderField((uint)WebHeaderIndex.HI_Cookie, cookies);
                }
                if (fields != null)
                {
                    foreach (WebHeaderField field in fields)
                    {
                        req.AddHeaderField(field.Index, field.Value);
                    }
                }

                if (data != null)
                {
                    // Only PostRequest with an explicit length passes a positive dataLength; the
                    // other overloads pass -1, so the array length is used.
                    if (dataLength > 0)
                    {
                        req.ContentSize = (uint)dataLength;
                    }
                    else
                    {
                        req.ContentSize = (uint)data.Length;
                    }
                    req.Content.Write(data, 0, data.Length);
                }

                WebMsgResponse response = null;
                // The pending request is registered before sending, so a fast reply can already
                // find it in OnTransportMessage.
                if (fWaitForRsp)
                {
                    response = new WebMsgResponse();
                    response.WebRequest = req;
                    m_pendingRequest = response;
                }
                // Content is sent with the message only when there is a body.
                if (data == null)
                {
                    SendMessage(req, false);
                }
                else
                {
                    SendMessage(req, true);
                }
                return response;
            }
        }
        private void SendMessage(IMessage msg, bool fContent)
        {
            m_msgTransport.SendMessage(msg, fContent);
        }
        private bool WaitForServerResponse(WebMsgResponse msgResp)
        {
            return WaitForServerResponse(msgResp, true);
        }
        private bool WaitForServerResponse(WebMsgResponse msgResp, bool fDispose)
        {
            return WaitForServerResponse(msgResp, fDispose, RESPONSE_TIMEOUT);
        }
        private bool WaitForServerResponse(WebMsgResponse msgResp, bool fDispose, int nTimeout)
        {
            bool fSuccess = false;
            // On timeout the pending slot is cleared, so a late reply goes to the event handler
            // instead of to this request.
            if (msgResp.WaitForResponse(nTimeout) == false)
            {
                if (msgResp.WebRequest != null)
                    m_pendingRequest = null;
            }
            else
            {
                // Only an OK status counts as success; any other reply returns false but stays in
                // WebResponse for the caller.
                if (msgResp.WebResponse != null)
                    fSuccess = msgResp.WebResponse.StatusCode == (int)WebStatusCodes.WSC_OK;
            }
            if (fDispose)
            {
                msgResp.Dispose();
            }
            return fSuccess;
        }
        private void GenerateAuthorisation(string method, string strURI)
        {
            // Basic credentials do not depend on the request, so they are built only once; Digest
            // credentials depend on method, URI and nonce, so they are rebuilt on every call.
            if (m_strAuthorization == null || m_digest == true)
            {
                m_strAuthorization = WebMessage.GenerateAuthorisation(m_digest == false ? WebAuthentication.AUTH_BASIC : WebAuthentication.AUTH_DIGEST, method, m_realm, strURI, m_nonce, m_opaque, m_strUserName, m_strPassword);
            }
        }
        private void GenerateAuthorisation(string strMethod, string strServAuth, string strURI)
        {
            // Realm, nonce and opaque are read from the WWW-Authenticate value. Any mention of
            // Digest switches the session to Digest for all later requests, because m_digest is
            // never reset.
            m_realm = WebMessage.ExtractParamValue(strServAuth, "realm", true);
            m_nonce = WebMessage.ExtractParamValue(strServAuth, "nonce", true);
            m_opaque = WebMessage.ExtractParamValue(strServAuth, "opaque", true);
            if (strServAuth.IndexOf("Digest") >= 0)
                m_digest = true;
            GenerateAuthorisation(strMethod, strURI);
        }
        #endregion
    }
    #endregion
}
