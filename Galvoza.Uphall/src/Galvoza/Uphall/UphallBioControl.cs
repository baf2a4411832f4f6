/*
 * Switches a network device's digital outputs over HTTP and reads them back. Media packets reach
 * the nested BioSink, which passes their payload to SendBioData to build a setdo request, while
 * GetState reads one output with a getdo request. The constructor first asks the device for its
 * model name and sets m_oldFirmware, which picks between two URL schemes for every later request.
 * Each request is made under m_lock on a newly created HttpClientSession that takes over the
 * previous session's cookies. Sink source registrations keep a reference count whose release to
 * zero disposes the control, and the session's connection events raise one lost event and one
 * restored event per outage.
 */
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;

using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Uphall {
    public class UphallBioControl : IDisposable, IMessageHandler {
        /// <summary>
        /// One lock is shared by the request helpers, the reference count and disposal, so a
        /// request and a session swap or disposal cannot interleave.
        /// </summary>
        private SafeLock m_lock = new SafeLock();
        internal SafeLock SyncRoot { get { return m_lock; } }

        /// <summary>
        /// Built from m_dest's string form, giving "/uphall/&lt;node&gt;/bio/sink/0", with sink
        /// index fixed at 0.
        /// </summary>
        private string EventTarget { get { return "/uphall/" + m_dest + "/bio/sink/0"; } }

        private BioSink m_sink;
        private HttpClientSession m_httpConn;
        /// <summary>
        /// Holds the cookies of the last disposed session so each newly created session starts with
        /// them.
        /// </summary>
        private string[] m_cookieJar;

        /// <summary>
        /// Set on a network error and cleared by the next delivered message, so the restored event
        /// fires once per outage and not on every delivery.
        /// </summary>
        private bool m_connHasBeenLost;

        private NetNode m_dest;

        private bool m_disposed;
        /// <summary>
        /// Counts sources registered on the sink; the constructor does not add a reference.
        /// </summary>
        private int m_refCount;

        private string m_username;
        private string m_password;

        private string m_modelName;
        /// <summary>
        /// Set to true when the model name starts with one of two prefixes; otherwise it stays
        /// false and the newer URL scheme is used.
        /// </summary>
        private bool m_oldFirmware;

        public UphallBioControl(NetNode device, String sinkName, string username, string password) {
            m_dest			= device;
			m_password		= password;
			m_username		= username;
			m_sink			= new BioSink(sinkName, this);

            // Sets the port on the NetNode object the caller passed in, before any request is
            // made.
            m_dest.Port = 80;

            // Makes HTTP requests while the object is being built; if both probes fail,
            // m_modelName stays null and the newer scheme is used.
            SetModelName();
            if(!string.IsNullOrEmpty(m_modelName)) {
                if(m_modelName.StartsWith("ZN-PT304") || m_modelName.StartsWith("ZN-YH305")) {
                    m_oldFirmware = true;
                }
                if(m_modelName.StartsWith("VS7100")) {
                    m_oldFirmware	= false;
                }
            }
		}

        /// <summary>
        /// On old firmware num is ignored and the reply's character after the last '=' must be "H".
        /// On newer firmware it must be "1", so a body of "do2=1" returns true. A null response or
        /// any content type other than plain text or HTML returns false.
        /// </summary>
        public bool GetState(int num) {

            /* Sample from older firmware
             * http://192.168.0.17/cgi-bin/getdo.cgi?do1=H
             * http://192.168.0.17/cgi-bin/setdo.cgi?do=L
             */
            StringBuilder uri = new StringBuilder("/cgi-bin");
            if(m_oldFirmware) {
                uri.Append("/getdo.cgi");
            }else {
                // For num = 2 this gives "/cgi-bin/dido/getdo.cgi?do2".
                uri.Append("/dido/getdo.cgi?do");//num
                uri.Append(num);
            }

            WebMsgResponse rsp;

            if(m_oldFirmware) {
                string sUri1 = uri.ToString();
                List<WebHeaderField> fields1 = new List<WebHeaderField>();
                // Old-firmware requests carry an explicit Host header set to the device address.
                fields1.Add(new WebHeaderField(FieldType.FT_HOST, m_dest.Address.ToString()));
                rsp = GetResponse(sUri1, fields1);
            }else {
                rsp = GetResponse(uri.ToString());
            }

            if(rsp!=null) {
                if(rsp.WebResponse.ContentType=="text/plain" ||
                   rsp.WebResponse.ContentType=="text/html") {
                    // If the body has no '=', LastIndexOf gives -1 and the first character is
                    // compared. If '=' is the last character, Substring throws
                    // ArgumentOutOfRangeException.
                    string strData = System.Text.Encoding.ASCII.GetString(rsp.WebResponse.Content.ToArray());
                    if(m_oldFirmware) {
                        return (strData.Substring(strData.LastIndexOf("=") + 1, 1) == "H");
                    }else {
                        return (strData.Substring(strData.LastIndexOf("=") + 1, 1) == "1");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every send disposes the current session and opens a new one. Holding the lock keeps
        /// another thread from disposing a session while this one uses it.
        /// </summary>
        private void SendRequest(string uri) {
            using(SyncRoot.Enter()) {
                CreateHTTPClient();
                m_httpConn.SendRequest(uri);
            }
        }

        private void SendRequest(string uri, List<WebHeaderField> fields) {
            using(SyncRoot.Enter()) {
                CreateHTTPClient();
                m_httpConn.SendRequest(uri, fields);
            }
        }

        /// <summary>
        /// Returns whatever the new session yields; callers treat null as a failed request.
        /// </summary>
        private WebMsgResponse GetResponse(string uri) {
            using(SyncRoot.Enter()) {
                CreateHTTPClient();
                return m_httpConn.GetResponse(uri);
            }
        }
        private WebMsgResponse GetResponse(string uri, List<WebHeaderField> fields) {
            using(SyncRoot.Enter()) {
                CreateHTTPClient();
                return m_httpConn.GetResponse(uri, fields);
            }
        }

        /// <summary>
        /// Saves the old session's cookies before disposing it and puts them on the replacement,
        /// which reports its transport events to OnConnectionEvent.
        /// </summary>
        private void CreateHTTPClient() {
            using(SyncRoot.Enter()) {
                if(m_httpConn != null) {
                    m_cookieJar = m_httpConn.Cookies;
                    m_httpConn.Dispose();
                }
                m_httpConn = new HttpClientSession(m_dest, new OnHttpEvent(OnConnectionEvent), false, m_username, m_password);
                if(m_cookieJar != null) {
                    m_httpConn.Cookies = m_cookieJar;
                }
            }
        }

        /// <summary>
        /// Tries system_modelname with a Host header, then system_info_modelname without one. A
        /// reply of "system_modelname='ZN-PT304'" splits on '=' and the second piece is trimmed of
        /// spaces and single quotes, giving ZN-PT304. A reply without '=' is kept whole, and an
        /// empty result leaves m_modelName unchanged.
        /// </summary>
        private void SetModelName() {
            string strModelName;

            strModelName = GetModel("/cgi-bin/admin/getparam.cgi?system_modelname", m_dest.Address.ToString());
            if (string.IsNullOrEmpty(strModelName)) {
                strModelName = GetModel("/cgi-bin/admin/getparam.cgi?system_info_modelname");
            }

            if (!string.IsNullOrEmpty(strModelName)) {
                string[] strTmp = strModelName.Split("=".ToCharArray());
                if (strTmp.Length >= 2) {
                    strModelName = strTmp[1].Trim(" '".ToCharArray());
                }
            }
            if(!string.IsNullOrEmpty(strModelName)) {
                m_modelName = strModelName;
            }
        }

        /// <summary>
        /// Returns the body only when it is non-empty plain text; null signals the caller to fall
        /// back or give up.
        /// </summary>
        private string GetModel(string uri) {
            WebMsgResponse rsp = GetResponse(uri);
            if(rsp != null) {
                if(rsp.WebResponse.ContentType == "text/plain" && rsp.WebResponse.ContentSize > 0) {
                    return Encoding.ASCII.GetString(rsp.WebResponse.Content.ToArray());
                }
            }
            return null;
        }

        private string GetModel(string uri, string address) {
            string sUri = uri;
            WebMsgResponse rsp;
            List<WebHeaderField> fields = new List<WebHeaderField>();
            fields.Add(new WebHeaderField(FieldType.FT_HOST, address));
            rsp = GetResponse(sUri, fields);
            if(rsp != null) {
                if(rsp.WebResponse.ContentType == "text/plain" && rsp.WebResponse.ContentSize > 0) {
                    return Encoding.ASCII.GetString(rsp.WebResponse.Content.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Payload byte 0 is the output number and byte 1 the state, where 1 means on and any other
        /// value off. With the newer scheme {2,1} becomes "/cgi-bin/dido/setdo.cgi?do2=1". With old
        /// firmware it becomes "/cgi-bin/setdo.cgi?do=H" and byte 0 is not used. A payload shorter
        /// than two bytes throws IndexOutOfRangeException.
        /// </summary>
        private void SendBioData(byte[] data) {
            /* Sample
            http://192.168.0.17/cgi-bin/setdo.cgi?do=H
            http://192.168.0.17/cgi-bin/setdo.cgi?do=L
            */
            int iPort = data[0];
            bool bState = (data[1] == 1 ? true : false);

            StringBuilder uri = new StringBuilder("/cgi-bin");
            if(m_oldFirmware) {
                uri.Append("/setdo.cgi?do=");
                uri.Append(bState ? "H" : "L");

                string sUri = uri.ToString();
                List<WebHeaderField> fields = new List<WebHeaderField>();
                fields.Add(new WebHeaderField(FieldType.FT_HOST, m_dest.Address.ToString()));

                SendRequest(sUri, fields);
            }else {
                uri.Append("/dido/setdo.cgi?do");
                uri.Append(iPort);
                uri.Append("=");
                uri.Append(bState ? "1" : "0");

                SendRequest(uri.ToString());
            }
        }

        private void AddRef() {
            using(SyncRoot.Enter()) {
                m_refCount++;
            }
        }
        /// <summary>
        /// When the last registered source leaves, the count reaches 0 and the control disposes
        /// itself while still holding the lock.
        /// </summary>
        private void ReleaseRef() {
            using(SyncRoot.Enter()) {
                m_refCount--;
                if(m_refCount==0) {
                    Dispose();
                }
            }
        }


        #region IDisposable Members

        /// <summary>
        /// Passes false, so the HTTP session is not touched during finalization; only the disposed
        /// flag is set.
        /// </summary>
        ~UphallBioControl() {
            InternalDispose(false);
        }

        public void Dispose() {
            System.GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// m_disposed makes repeated calls no-ops. The finally block clears m_httpConn even if the
        /// session's Dispose throws.
        /// </summary>
        private void InternalDispose(bool disposing) {
            using(SyncRoot.Enter()) {

                if(!m_disposed) {
                    if(disposing) {
                        if(m_httpConn != null) {
                            try {
                                LOG.INFO_SDK("Closing control connection to PTZ {0}", m_dest);
                                m_httpConn.Dispose();
                            }finally {
                                m_httpConn = null;
                            }
                        }
                    }

                    m_disposed = true;
                }
            }
        }

        #endregion

        #region IMessageHandler Members

        public void OnError(IPEndPoint endPoint) {
        }

        public void OnMessage(BinaryMessage bin) {
        }

        #endregion

        #region Public Methods / Properties

        internal IMediaSink Sink {
            get { return m_sink; }
        }

		#endregion

        /// <summary>
        /// A network error logs, sends devcommslost and sets the lost flag in finally, so the flag
        /// is set even if SendEvent throws. A delivered message sends devcommsrestored and clears
        /// the flag only while it is set. All other events are ignored.
        /// </summary>
        protected void OnConnectionEvent(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg) {
            switch(transEv) {
                case TransportEvent.TE_NETWORK_ERROR:
                    LOG.INFO_SDK("Output connection for {0} has been lost!", m_dest);
                    try {
                        AccRouter.GetInstance().SendEvent("devcommslost", EventTarget, this);
                    } catch(Exception e) {
                        LOG.ERROR("Unable to send comms lost event", e);
                    } finally {
                        m_connHasBeenLost = true;
                    }
                    break;

                case TransportEvent.TE_MSG_DELIVERED:
                    if(m_connHasBeenLost==true) {
                        LOG.INFO_SDK("Output connection for {0} has been restored!", m_dest);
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

        /// <summary>
        /// Adapts the control to the media framework. It accepts data media, forwards a copy of
        /// each packet's payload to SendBioData, and ties source registration to the control's
        /// reference count.
        /// </summary>
        private sealed class BioSink : BaseMedSink {
            private UphallBioControl m_control;

            public BioSink(string name, UphallBioControl control) : base(name) {
                if(control==null) {
                    throw new ArgumentNullException();
                }
                m_control = control;
            }

            #region Implemented Members

            protected override bool ImplCanHandle(MediaDescription desc) {
                return (desc.MajorType==MediaMajorType.MMT_DATA);
            }

            protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) {
            }

            protected override void ImplSendMedia(MediaPacket mPacket) {
                m_control.SendBioData(mPacket.PayLoadDataCopy);
            }

            /// <summary>
            /// The reference is added before base registration runs, and on unregistration it is
            /// released after the base work, so any disposal comes last.
            /// </summary>
            protected override void OnSourceRegister() {
                m_control.AddRef();
                base.OnSourceRegister();
            }
            protected override void OnSourceUnregister() {
                base.OnSourceUnregister();
                m_control.ReleaseRef();
            }

            #endregion
        }
    }
}
