using System;
using System.Net;
using System.Collections.Generic;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{
    /// <summary>
    /// Shares one UdpConn per local address among all listeners and routes each packet to the
    /// handlers registered for its exact local and remote address pair.
    /// </summary>
    public class UDPListener
    {
        private NetNode m_locAddr;
        private NetNode m_remoteAddr;
        private RxDataHandler m_callback;

        public UDPListener(NetNode locAddr, NetNode remAddr, RxDataHandler callback)
        {
            m_locAddr = locAddr;
            m_remoteAddr = remAddr;
            m_callback = callback;

            KeyValuePair<NetNode, NetNode> connPair = new KeyValuePair<NetNode, NetNode>(locAddr, remAddr);


            // Registration and the socket use count change together under one static lock so Close
            // cannot tear down a socket that a new listener is joining.
            lock (sm_syncRoot)
            {
                List<RxDataHandler> callbacks = null;
                if (sm_callbacks.ContainsKey(connPair))
                {
                    callbacks = sm_callbacks[connPair];
                    lock (callbacks)
                    {
                        callbacks.Add(callback);
                    }//eof lock
                }//eof m
                else
                {
                    sm_callbacks.Add(connPair, new List<RxDataHandler>(){callback});
                }//eof m else

                // Only the first listener on a local address opens the socket; later ones just
                // raise the use count.
                if (!sm_connections.ContainsKey(locAddr))
                {
                    try
                    {
                        sm_connections.Add(locAddr, new UdpConn(locAddr, string.Format("UDP Listener for {0}:{1}", locAddr.Address, locAddr.Port)));
                        sm_connectionUsers.Add(locAddr, 1);
                        // The receive callback is bound to this first listener, so every packet on
                        // the shared socket is tagged with this instance's local address.
                        sm_connections[locAddr].StartReceive(new RxDataHandler2(OnDataReceived));

                    }//eof try
                    catch (Exception ex)
                    {
                        LOG.ERROR_SDK("Error creating UDP listener for {0}", locAddr);
                        throw new Exception(string.Format("Error creating UDP listener for {0}", locAddr), ex);
                    }//eof m

                }//end if
                else
                {
                    // Each constructor call adds one user; each Close removes one, and the socket
                    // closes when the count reaches zero.
                    sm_connectionUsers[locAddr] = sm_connectionUsers[locAddr] + 1;
                }//eof m else
            }//eof lock
        }//eof m

        public void Send(byte[] data, int offset, int size)
        {
            try
            {
                UdpConn conn = null;
                lock (sm_syncRoot)
                {
                    if (sm_connections.ContainsKey(m_locAddr))
                    {
                        conn = sm_connections[m_locAddr];
                    }//eof m
                }//eof lock

                // With no remote address the connection's default destination is used; otherwise
                // the datagram goes to the stored remote address.
                if (m_remoteAddr == null)
                {
                    conn.Send(data, offset, size);
                }//eof m
                else
                {
                    conn.SendTo(data, offset, size, m_remoteAddr);
                }//eof m else
            }//eof try
            catch
            {
                LOG.ERROR_SDK("Failed to send UDP data for {0}", m_locAddr);
            }//eof m
        }//eof m

        public void Send(byte[] data)
        {
            try
            {
                UdpConn conn = null;
                lock (sm_syncRoot)
                {
                    if (sm_connections.ContainsKey(m_locAddr))
                    {
                        conn = sm_connections[m_locAddr];
                    }//eof m
                }//eof lock

                if (m_remoteAddr == null)
                {
                    conn.Send(data);
                }//eof m
                else
                {
                    conn.SendTo(data, m_remoteAddr);
                }//eof m else
            }//eof try
            catch
            {
                LOG.ERROR_SDK("Failed to send UDP data for {0}", m_locAddr);
            }//eof m
        }//eof m

        /// <summary>
        /// Close removes this listener's handler from the callback table and releases its use of
        /// the shared socket.
        /// </summary>
        public void Close()
        {
            lock (sm_syncRoot)
            {
                KeyValuePair<NetNode, NetNode> connPair = new KeyValuePair<NetNode, NetNode>(m_locAddr, m_remoteAddr);
                if (sm_callbacks.ContainsKey(connPair))
                {
                    List<RxDataHandler> callbacks = sm_callbacks[connPair];
                    lock (callbacks)
                    {
                        callbacks.Remove(m_callback);
                        if (callbacks.Count == 0)
                        {
                            sm_callbacks.Remove(connPair);
                        }//eof m
                    }//eof lock
                }//eof m

                if (sm_connectionUsers.ContainsKey(m_locAddr))
                {
                    sm_connectionUsers[m_locAddr] = sm_connectionUsers[m_locAddr] - 1;
                    if (sm_connectionUsers[m_locAddr] <= 0)
                    {
                        sm_connections[m_locAddr].Close();
                        sm_connections.Remove(m_locAddr);
                        sm_connectionUsers.Remove(m_locAddr);
                    }//eof m
                }//eof m
            }//eof lock
        }//eof m

        private void OnDataReceived(byte[] buffer, int count, DateTime utcTimestamp, object remote)
        {
            // Packets whose sender is not an EndPoint are dropped.
            if (remote is EndPoint)
            {
                DataReceived(buffer, count, utcTimestamp, m_locAddr, new NetNode(remote as EndPoint));
            }//eof m 

        }//eof m

        private static void DataReceived(byte[] buffer, int count, DateTime utcTimestamp, NetNode local, NetNode remote)
        {
            // Lookup needs an exact match of both local and remote address; a packet from any
            // other sender finds no list and is ignored.
            KeyValuePair<NetNode, NetNode> connPair = new KeyValuePair<NetNode, NetNode>(local, remote);

            List<RxDataHandler> callbacks = null;
            lock (sm_syncRoot)
            {
                if (sm_callbacks.ContainsKey(connPair))
                {
                    callbacks = sm_callbacks[connPair];
                }//eof m
            }//eof lock

            if (callbacks == null)
            {
                return;
            }//eof m

            // Handlers run on a copy taken while their list is locked, which keeps a concurrent
            // registration from changing the list during the loop; one handler's exception is
            // logged and the rest still run.
            List<RxDataHandler> snapshot = null;
            lock (callbacks)
            {
                snapshot = new List<RxDataHandler>(callbacks);
            }//eof lock

            {
                foreach (RxDataHandler callback in snapshot)
                {
                    try
                    {
                        callback(buffer, count, utcTimestamp);
                    }//eof try
                    catch
                    {
                        LOG.ERROR_SDK("Error sending data from {0} to handler.", remote.Address);
                    }//eof m
                }//eof foreach
            }//eof lock
        }//eof m

        private static object sm_syncRoot = new object();
        private static Dictionary<NetNode, UdpConn> sm_connections = new Dictionary<NetNode, UdpConn>();
        private static Dictionary<NetNode, int> sm_connectionUsers = new Dictionary<NetNode, int>();
        private static Dictionary<KeyValuePair<NetNode, NetNode>, List<RxDataHandler>> sm_callbacks = new Dictionary<KeyValuePair<NetNode, NetNode>, List<RxDataHandler>>();
    }//eof class UDPListener
}//eof ns
