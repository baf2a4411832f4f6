/*
 * Base class that carries binary messages over one TCP connection, either opened by
 * CreateConnection or taken over by AdoptConnection. Received bytes are appended to a PeekStream,
 * and a MessageFilter is built over that stream with this object as its handler; subclasses
 * implement OnMessage. SendMessage can block for a reply by parking a MsgRspHandler in
 * m_pendingMessages under the message ID. CleanUp closes the connection, filter and stream and
 * disposes pending handlers, and Dispose runs it at most once.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Galvoza.NetMedEx.Utility;

using Galvoza.Core.DataConn;
using System.Collections.Generic;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// Base class for managing binary message interaction over a TCP connection
    /// </summary>
    public abstract class BinaryTcpConnection : IDisposable, IMessageHandler
    {
        #region member variables

        private SafeLock m_lock = new SafeLock();
        private MessageFilter m_filter;
        private TcpConn m_conn;
        /// <summary>
        /// Keyed by the message ID string and guarded by SyncRoot. This class only adds and removes
        /// entries; it never sets a response itself.
        /// </summary>
        protected Dictionary<string, MsgRspHandler> m_pendingMessages = new Dictionary<string, MsgRspHandler>();
        /// <summary>
        /// Created once with the object. CleanUp closes and nulls it, and nothing here recreates
        /// it, so after cleanup a later connect would build its filter over a null stream.
        /// </summary>
        protected PeekStream m_stream = new PeekStream();
        private IBinaryMessageInfo m_msgInfo;
        private event EventHandler m_connLostEvent = null;
        private IPEndPoint m_endPoint = null;
        protected bool m_fDisposed = false;
        protected IMessageHandler m_cmdHandler;

        #endregion

        #region constructors/destructors

        public BinaryTcpConnection(IMessageHandler msgHandler, IBinaryMessageInfo msgInfo)
        {
            m_cmdHandler = msgHandler;
            m_msgInfo = msgInfo;
        }

        /// <summary>
        /// The finalizer passes false, so it only sets the disposed flag. The connection and stream
        /// are released only through Dispose.
        /// </summary>
        ~BinaryTcpConnection()
        {
            this.InternalDispose(false);
        }

        #endregion

        #region operations

        /// <summary>
        /// Called when a connection has been made
        /// </summary>
        protected virtual void CompleteConnection(IPEndPoint ep)
        {


        }

        /// <summary>
        /// Create a connection to an end point
        /// </summary>
        protected virtual void CreateConnection(IPEndPoint ep)
        {
            try
            {
                m_conn = new TcpConn("BTC : " + ep.ToString());
                m_conn.Connect(new NetNode(ep));

                m_endPoint = ep;
                // setup callbacks for handling incoming connections
                m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
                // Receiving starts before the filter exists. Bytes that arrive in between are kept
                // in m_stream, which has existed since construction.
                m_conn.StartReceive(new RxDataHandler(this.OnDataRx));

                m_filter = new MessageFilter(m_stream, this, m_msgInfo, m_endPoint);

                // Runs last, once the connection, endpoint, handlers and filter are all in place.
                // AdoptConnection does not call it.
                this.CompleteConnection(ep);
            }
            catch (Exception e)
            {
                try
                {
                    this.CleanUp();
                }
                finally
                {
                    // Thrown from finally so the wrapped connect error is raised even if CleanUp
                    // throws, in which case it replaces CleanUp's exception.
                    throw new Exception("Unable to create a connection to " + ep.ToString(), e);
                }
            }
        }

        /// <summary>
        /// Adopt an existing connection from a listening socket
        /// </summary>
        /// <param name="conn">TcpConnection</param>
        /// <param name="startReceiving">Start receiving data on the connection?</param>
        protected virtual void AdoptConnection(TcpConn conn, bool startReceiving)
        {
            try
            {
                m_conn = conn;
                // The endpoint comes from the adopted connection's remote address, not from a
                // caller.
                m_endPoint = conn.RemoteIPAddr;

                // assign event
                m_conn.ConnectionLost += new EventHandler(this.OnConnectionLost);

                // start receiving or continue receiving
                if (!m_conn.IsReceiving)
                {
                    // When startReceiving is false on a connection that is not yet receiving, no
                    // bytes reach m_stream until StartReceiving is called.
                    if (startReceiving)
                    {
                        m_conn.StartReceive(new RxDataHandler(this.OnDataRx));
                    }
                }

                // create the message filter
                m_filter = new MessageFilter(m_stream, this, m_msgInfo, m_endPoint);
            }
            catch (Exception e)
            {
                try
                {
                    this.CleanUp();
                }
                finally
                {
                    throw new Exception("Unable to adopt connection for " + conn.RemoteIPAddr, e);
                }
            }
        }

        /// <summary>
        /// clean up routine to call when closing the connection
        /// </summary>
        protected virtual void CleanUp()
        {
            using (SyncRoot.Enter())
            {
                if (m_conn != null)
                {
                    Logging.LOG.INFO_SDK("Disposing of TCP connection :" + m_conn.ConnectionName);

                    // Each try/finally nulls its field even if closing throws, but that exception
                    // still leaves CleanUp and skips the steps after it.
                    try
                    {
                        this.m_conn.Close();
                    }
                    finally
                    {
                        this.m_conn = null;
                    }
                }

                if (m_filter != null)
                {
                    try
                    {
                        this.m_filter.Dispose();
                    }
                    finally
                    {
                        this.m_filter = null;
                    }
                }

                if (m_stream != null)
                {
                    try
                    {
                        this.m_stream.Close();
                    }
                    finally
                    {
                        this.m_stream = null;
                    }
                }

                foreach (MsgRspHandler handler in m_pendingMessages.Values)
                {
                    try
                    {
                        // Exceptions from each handler's Dispose are ignored, so one failing
                        // handler does not stop the rest from being disposed.
                        handler.Dispose();
                    }
                    catch
                    {
                    }
                }

                m_pendingMessages.Clear();
            }
        }

        /// <summary>
        /// send a message over the network
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage(BinaryMessage msg, bool fWaitForResponse)
        {
            // make sure we've commited the message
            msg.CommitMessage();

            if (fWaitForResponse == true)
            {
                // add a pending message response
                MsgRspHandler handler = new MsgRspHandler();
                handler.RequestMessage = msg;

                using (SyncRoot.Enter())
                {
                    // The handler is registered before Send, so a fast reply cannot arrive before
                    // its entry exists. Dictionary.Add throws if a message with the same ID is
                    // already pending, before anything is sent.
                    m_pendingMessages.Add(msg.GetMessageID().ToString(), handler);
                }

                try
                {
                    Send(msg);

                    if (MsgRspHandler.WaitForResponse(handler, false) == false)
                    {
                        throw new TimeoutException(String.Format("Failed to get a message response form {0}!", m_conn.ConnectionName));
                    }

                    // The as cast leaves MessageResponse null if the stored response is not a
                    // BinaryMessage.
                    msg.MessageResponse = handler.ResponseMessage as BinaryMessage;
                }
                finally
                {
                    // remove handler
                    using (SyncRoot.Enter())
                    {
                        // This finally block removes the entry and disposes the handler whether
                        // the send succeeded, timed out or threw.
                        m_pendingMessages.Remove(msg.GetMessageID().ToString());
                    }

                    handler.Dispose();
                }
            }
            else
            {
                Send(msg);
            }
        }

        public virtual void Send(BinaryMessage msg)
        {
            byte[] cmd = msg.Serialise();
            // Needs a live connection; after CleanUp m_conn is null.
            m_conn.Send(cmd);
        }

        public virtual void StartReceiving()
        {
            // Does nothing without a connection or when it is already receiving, so calling it
            // repeatedly has no further effect.
            if ((m_conn != null) && (m_conn.IsReceiving == false))
            {
                m_conn.StartReceive(new RxDataHandler(this.OnDataRx));
            }
        }

        #endregion

        #region accessors

        public event EventHandler ConnectionLost
        {
            add
            {
                using (SyncRoot.Enter())
                {
                    m_connLostEvent += value;
                }
            }

            remove
            {
                using (SyncRoot.Enter())
                {
                    m_connLostEvent -= value;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    // The lock stops CleanUp from nulling m_conn between the two checks.
                    return ((m_conn != null) && (m_conn.IsConnected));
                }
            }
        }

        public bool IsDisposed
        {
            get
            {
                // Read without taking SyncRoot.
                return m_fDisposed;
            }
        }

        public IPEndPoint ConnectionEndPoint
        {
            get
            {
                return m_endPoint;
            }
        }

        public TcpConn TCPConnection
        {
            get
            {
                return m_conn;
            }
        }

        public SafeLock SyncRoot
        {
            get
            {
                return m_lock;
            }
        }

        #endregion
        #region IMessageHandler Members

        public abstract void OnMessage(BinaryMessage msg);

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // InternalDispose swallows CleanUp's exceptions and sets the flag, so any later call
            // does nothing.
            GC.SuppressFinalize(this);
            this.InternalDispose(true);
        }

        #endregion
        #region Internal methods

        protected void InternalDispose(bool disposing)
        {
            using (SyncRoot.Enter())
            {
                if (m_fDisposed == false)
                {
                    if (disposing == true)
                    {
                        try
                        {
                            this.CleanUp();
                        }
                        catch
                        {
                        }
                    }

                    // Set even when CleanUp failed, so disposal is never retried.
                    m_fDisposed = true;
                }
            }
        }

        #endregion
        #region Event handlers

        private void OnDataRx(byte[] buffer, int count, DateTime utcTimestamp)
        {
            // Bytes are dropped once CleanUp has nulled the stream. Data is taken from offset 0 of
            // buffer, and the timestamp is ignored.
            if (m_stream != null)
            {
                m_stream.Write(buffer, 0, count);
            }
        }

        public virtual void OnError(IPEndPoint endPoint)
        {
        }

        private void OnConnectionLost(object sender, EventArgs e)
        {
            if (m_connLostEvent != null)
            {
                // Raised with this object as the sender rather than the underlying TcpConn.
                m_connLostEvent(this, e);
            }
        }

        #endregion
    }
}
