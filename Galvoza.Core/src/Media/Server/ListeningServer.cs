/*
 * Accepts TCP connections on a local endpoint and turns each one into a session object supplied by
 * a derived class, keeping the sessions in a dictionary keyed by the remote address. The listener
 * is given a handler bound to the private one-argument OnConnectionRequest, which calls the
 * abstract factory and then stores its result. Dispose closes the listener and disposes every
 * stored session, once.
 */
using System;
using System.Collections.Generic;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.Server
{
    /// <summary>
    /// Base class for a TCP server that accepts incoming connections and keeps one session
    /// per remote endpoint.
    /// </summary>
    public abstract class ListeningServer<T> : IDisposable where T : IDisposable
    {
        #region Constants

        /// <summary>
        /// Queue length passed to StartListening; the constructor replaces it when nBackLog is
        /// non-zero, so 0 keeps 50.
        /// </summary>
        private readonly int DEFAULT_BACKLOG   = 50;      //  default value for queued connections  

        #endregion

        #region Private Data
        
        private TcpConnListener m_connListener;
        private TcpConnHandler  m_connHander;
        /// <summary>
        /// Dictionary.Add throws if an equal remote address is already present, so a session must
        /// be removed before another is added under the same key.
        /// </summary>
        private Dictionary<NetNode, T> m_serverSessions = new Dictionary<NetNode, T>(); //  Active concurrent serversessions
        
        private bool m_fStarted;

        private object m_objSync = new object();
        private bool m_fIsDisposed = false;

        #endregion

        public ListeningServer(string strServerName, NetNode localEnpoint, uint nBackLog)
        {
            m_connListener = new TcpConnListener(localEnpoint, strServerName);
            
            if (nBackLog != 0)
            {
                DEFAULT_BACKLOG = (int)nBackLog;
            }
            
            // The delegate type takes one argument, so this binds to the private overload and not
            // to the abstract factory.
            m_connHander = new TcpConnHandler(OnConnectionRequest);
        }

        public object SyncRoot {  get { return m_objSync; }  }

        protected abstract T OnConnectionRequest(TcpConn netConn, DateTime conTime);
        
        /// <summary>
        /// accept new incoming connections by activating the listener
        /// </summary>
        public void StartListeningServer()
        {
            lock (SyncRoot)
            {
                // The flag makes repeated calls do nothing, and after Dispose the listener is
                // null, so listening cannot start again.
                if ((m_fStarted == false) && (m_connListener != null))
                {
                    m_connListener.StartListening(m_connHander, DEFAULT_BACKLOG);
                    m_fStarted = true;
                }
            }
        }

        protected void AddSession(NetNode remoteAddr, T srvSession)
        {
            lock (m_serverSessions)
            {
                m_serverSessions.Add(remoteAddr, srvSession);
            }
        }

        protected void RemoveSession(NetNode remoteAddr)
        {
            lock (m_serverSessions)
            {
                m_serverSessions.Remove(remoteAddr);
            }
        }
        
        private void OnConnectionRequest(TcpConn netConn)
        {
            // The factory's result is stored even if it is null, and Dispose skips null sessions.
            T srvSession = OnConnectionRequest(netConn, DateTime.Now);
            
            AddSession(new NetNode(netConn.RemoteAddr), srvSession);
        }


        public string ServerName
        {
            get
            {
                if (m_connListener != null)
                {
                    return m_connListener.ListenerName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            InternalDispose(true);
        }

        protected void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fIsDisposed)
                {
                    try
                    {
                        // When fDisposing is false nothing is released, but the object is still
                        // marked as disposed.
                        if (fDisposing)
                        {
                            if (m_connListener != null)
                            {
                                m_connListener.Dispose();
                                m_connListener = null;
                            }

                            // SyncRoot is already held here, while AddSession and RemoveSession
                            // take only the session lock.
                            lock (m_serverSessions)
                            {
                                foreach (KeyValuePair<NetNode, T> backSet in m_serverSessions)
                                {
                                    IDisposable iSession = backSet.Value;

                                    if (iSession != null)
                                    {
                                        // Exceptions from one session are swallowed so the
                                        // remaining sessions are still disposed.
                                        try { iSession.Dispose(); }
                                        catch { }
                                    }
                                }
                    
                                m_serverSessions.Clear();
                                m_serverSessions = null;
                            }

                            m_connHander = null;
                        }
                    }
                    finally
                    {
                        // Set in finally so that a failure during disposal still prevents a second
                        // attempt.
                        m_fIsDisposed = true;
                    }
                }
            }
        }

        #endregion
    }
}
