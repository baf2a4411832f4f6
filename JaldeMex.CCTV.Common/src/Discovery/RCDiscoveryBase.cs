/*
 * Runs service discovery over a single UDP multicast connection: one instance both announces local
 * services and finds remote ones. Received datagrams are sorted by message type in OnDataReceived.
 * Requests make every registered service of the asked-for type answer with a response. Responses
 * go to the handlers registered for that service type, and commands go to the first matching
 * registered service. The service list, the handler table and every send through the connection
 * are guarded by SyncRoot. Callbacks into services and handlers, and replies to requests, are
 * passed by method name to OneWayInvoke rather than called inline.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;

using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
    /// <summary>
    /// The connection is created and starts receiving in the constructor, so messages can arrive
    /// before a subclass constructor has finished.
    /// </summary>
    public abstract class RCDiscoveryBase : BaseAsyncMarshalByRef
    {
        /// <summary>
        /// Default hop limit for outgoing multicast datagrams.
        /// </summary>
        public const int DefaultMulticastTTL = 5;
        private UdpConn m_conn;

        /// <summary>
        /// Maps a service type to the handlers that want responses for it; duplicate registrations
        /// are kept and each copy is invoked.
        /// </summary>
        private class HandlerTable : Dictionary<Guid, IList<RCDiscoveryHandler>>
        {
            public void AddHandler(Guid serviceType, RCDiscoveryHandler handler)
            {
                if (!ContainsKey(serviceType))
                {
                    Add(serviceType, new List<RCDiscoveryHandler>());
                }

                this[serviceType].Add(handler);
            }

            /// <summary>
            /// Removes every occurrence of the handler under every service type; lists left empty
            /// stay in the table, so later responses of that type find the key but call no one.
            /// </summary>
            internal void RemoveHandler(RCDiscoveryHandler handler)
            {
                foreach (IList<RCDiscoveryHandler> list in Values)
                {
                    while (list.Contains(handler))
                    {
                        list.Remove(handler);
                    }
                }
            }
        }

        private HandlerTable m_handlers = new HandlerTable();
        private List<IRCDiscoverable> m_services = new List<IRCDiscoverable>();

        protected RCDiscoveryBase(IPEndPoint multicastAddr) : this(multicastAddr, null, DefaultMulticastTTL, true) { }
        protected RCDiscoveryBase(IPEndPoint multicastAddr, IPEndPoint localEndpoint) : this(multicastAddr, localEndpoint, DefaultMulticastTTL, true) { }
        /// <summary>
        /// allowMultiple is passed negated as the last UdpConn argument, and a null localEndpoint
        /// leaves both the local node and the multicast interface unset.
        /// </summary>
        protected RCDiscoveryBase(IPEndPoint multicastAddr, IPEndPoint localEndpoint, int multicastTTL, bool allowMultiple)
        {
            ParamCheck.IsMulticast(multicastAddr);
            ParamCheck.NotNegative(multicastTTL);
            LOG.DEBUG(true, "Creating discovery utility for: {0}", multicastAddr);

            m_conn = new UdpConn(localEndpoint == null ? null : new NetNode(localEndpoint), "Discovery",
                                new NetNode(multicastAddr), !allowMultiple);

            m_conn.RxFilter = null;
            // Loopback makes this instance receive its own multicast sends, so services registered
            // locally also answer this process's requests and see its commands.
            m_conn.MulticastLoopback = true;
            m_conn.MulticastTTL = multicastTTL;
            if (localEndpoint != null)
            {
                m_conn.MulticastInterface = localEndpoint.Address;
            }
            Console.WriteLine(m_conn.MulticastInterface);

            m_conn.ConnectionLost += new EventHandler(OnConnectionLost);
            m_conn.ReceiveComplete += new EventHandler(OnRxComplete);
            m_conn.StartReceive(new RxDataHandler2(OnDataReceived));
        }

        private void OnRxComplete(object sender, EventArgs e)
        {
            LOG.WARN(true, "Discovery connection has finished receiving data");
        }

        private void OnConnectionLost(object sender, EventArgs e)
        {
            LOG.WARN(true, "Discovery connection has been closed");
        }

        /// <summary>
        /// The message type is read from the raw bytes first, so unrecognised datagrams are dropped
        /// with a warning before any parsing; the stream is limited to count bytes so a larger
        /// receive buffer's stale tail is never read.
        /// </summary>
        private void OnDataReceived(byte[] buffer, int count, DateTime utcRxTime, object remoteObject)
        {
            // Null when the connection reports a sender that is not an IPEndPoint.
            IPEndPoint remAddr = remoteObject as IPEndPoint;
            MemoryStream stream = new MemoryStream(buffer, 0, count);

            MsgType type;
            if (!BaseMsg.TryGetMessageType(buffer, count, out type))
            {
                LOG.WARN(true, "Failed to get the type of the discover message");
                return;
            }

            try
            {
                switch (type)
                {
                    case MsgType.Request:
                        HandleRequest(stream, remAddr);
                        break;
                    case MsgType.Response:
                        HandleResponse(stream, remAddr);
                        break;
                    case MsgType.Command:
                        HandleCommand(stream, remAddr);
                        break;
                    default:
                        LOG.WARN(true, "Unknown discovery message: {0}", type);
                        break;
                }
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to handle protocol message: {0}", e);
            }
        }

        private void HandleCommand(MemoryStream stream, IPEndPoint remAddr)
        {
            CommandMsg msg;

            try
            {
                msg = new CommandMsg(stream, remAddr);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to create command message: {0}", e);
                return;
            }

            using (SyncRoot.Enter())
            {
                // The loop stops at the first service that matches, so at most one service
                // receives each command.
                foreach (IRCDiscoverable ist in m_services)
                {
                    // Pool members address the whole pool by its service type, and hear their own
                    // multicast commands back.
                    if (ist.ServiceID == msg.RecipientServiceID ||
                        (ist.ServiceType == msg.RecipientServiceID && ist.ServiceID != msg.FromServiceID))
                    {
                        RCDiscoveryCmd cmd = new RCDiscoveryCmd(
                            msg.UtcTimestamp, msg.UtcOffset,
                            msg.FromServiceID, msg.FromServiceType,
                            msg.RemoteAddress, msg.CommandID, msg.CommandData
                            );

                        OneWayInvoke("PrivSendCommand", new object[] { ist, cmd });
                        break;
                    }
                }
            }
        }

        private void HandleResponse(MemoryStream stream, IPEndPoint remAddr)
        {
            ResponseMsg msg;

            try
            {
                msg = new ResponseMsg(stream, remAddr);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to create response message: {0}", e);
                return;
            }

            RCDiscoveryInfo info = new RCDiscoveryInfo(
                msg.RemoteAddress, msg.ServiceType, msg.ServiceID,
                msg.ServiceData, msg.UtcTimestamp, msg.UtcOffset
                );

            using (SyncRoot.Enter())
            {
                // A response with no registered handler for its type is silently ignored.
                if (m_handlers.ContainsKey(info.ServiceType))
                {
                    foreach (RCDiscoveryHandler handler in m_handlers[info.ServiceType])
                    {
                        OneWayInvoke("PrivSendIncoming", new object[] { handler, info });
                    }
                }
            }
        }

        private void HandleRequest(MemoryStream stream, IPEndPoint remAddr)
        {
            RequestMsg msg;

            try
            {
                msg = new RequestMsg(stream, remAddr);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to create request message: {0}", e);
                return;
            }

            using (SyncRoot.Enter())
            {
                // Every registered service of the requested type replies, so two local services of
                // one type send two responses.
                foreach (IRCDiscoverable service in m_services)
                {
                    if (service.ServiceType == msg.ServiceType)
                    {
                        OneWayInvoke("SendResponseMsg", new object[] { service.ServiceType, service.ServiceID, service.ServiceData });
                    }
                }
            }
        }

        /// <summary>
        /// Invoked by name via OneWayInvoke from HandleCommand; a service's exception is logged so
        /// it does not escape the invocation.
        /// </summary>
        internal void PrivSendCommand(IRCDiscoverable service, RCDiscoveryCmd command)
        {
            try
            {
                service.HandleCommand(command);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to send command to handler: {0}", e.Message);
            }
        }

        internal void PrivSendIncoming(RCDiscoveryHandler handler, RCDiscoveryInfo info)
        {
            try
            {
                handler(info);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to call discovery handler: {0}", e.Message);
            }
        }

        /// <summary>
        /// Serialisation happens outside the lock and only the send is guarded; failures are
        /// logged, never thrown to the caller.
        /// </summary>
        internal void SendResponseMsg(Guid serviceType, Guid serviceID, string serviceData)
        {
            try
            {
                ResponseMsg msg = new ResponseMsg(serviceType, serviceID, serviceData);

                byte[] array = msg.Serialise();
                using (SyncRoot.Enter())
                {
                    m_conn.Send(array);
                }
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to send outgoing response message: {0}", e.Message);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                // The connection is closed only on explicit disposal, and the finally block still
                // runs the base disposal if Close throws.
                if (isDisposing)
                {
                    m_conn.Close();
                    m_conn = null;
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        public IPEndPoint RemoteAddress { get { return m_conn.RemoteAddr as IPEndPoint; } }
        public IPEndPoint LocalAddress  { get { return m_conn.LocalIPAddr;             } }

        /// <summary>
        /// Registering an already-listed service does nothing; a new one is announced at once with
        /// an unsolicited response, so listeners learn of it without sending a request.
        /// </summary>
        public void RegisterDiscoverable(IRCDiscoverable service)
        {
            using (SyncRoot.Enter())
            {
                if (!m_services.Contains(service))
                {
                    m_services.Add(service);
                    OneWayInvoke("SendResponseMsg", new object[] { service.ServiceType, service.ServiceID, service.ServiceData });
                }
            }
        }

        /// <summary>
        /// No message is sent on removal, so remote peers keep any earlier information until they
        /// discover again.
        /// </summary>
        public void UnregisterDiscoverable(IRCDiscoverable service)
        {
            using (SyncRoot.Enter())
            {
                m_services.Remove(service);
            }
        }

        /// <summary>
        /// The request goes out after the lock is released, and Discover then takes the lock again;
        /// responses to it reach the new handler because it is already in the table.
        /// </summary>
        public void RegisterHandler(Guid serviceType, RCDiscoveryHandler handler)
        {
            ParamCheck.NotNull(handler);

            using (SyncRoot.Enter())
            {
                m_handlers.AddHandler(serviceType, handler);
            }

            this.Discover(serviceType);
        }

        public void UnregisterHandler(RCDiscoveryHandler handler)
        {
            using (SyncRoot.Enter())
            {
                m_handlers.RemoveHandler(handler);
            }
        }

        /// <summary>
        /// Throws through CheckDisposed once the instance is disposed, since the connection field
        /// is null by then.
        /// </summary>
        public void Discover(Guid serviceType)
        {
            using (SyncRoot.Enter())
            {
                CheckDisposed();

                RequestMsg msg = new RequestMsg(serviceType);
                m_conn.Send(msg.Serialise());
            }
        }

        /// <summary>
        /// Sends the request unicast to one host instead of the group. If the parsed address has
        /// port 0, the group's port is used: with a group on port 5000, a bare host address is sent
        /// to port 5000.
        /// </summary>
        public void Discover(Guid serviceType, string netAddr)
        {
            using (SyncRoot.Enter())
            {
                RequestMsg msg = new RequestMsg(serviceType);
                NetNode node = new NetNode(netAddr);

                if (node.Port == 0)
                {
                    node.Port = RemoteAddress.Port;
                }

                m_conn.SendTo(msg.Serialise(), node);
            }
        }

        public void SendCommand(IRCDiscoverable service, Guid recipient, long commandID, string commandData)
        {
            SendCommand(service, recipient, commandID, commandData, null);
        }

        /// <summary>
        /// Sends to host alone, or to the multicast group when host is null.
        /// </summary>
        public void SendCommand(IRCDiscoverable service, Guid recipient, long commandID, string commandData, IPEndPoint host)
        {
            using (SyncRoot.Enter())
            {
                if (!m_services.Contains(service))
                {
                    LOG.WARN(true, "Discoverable has not been registered");
                    return;
                }

                CommandMsg msg = new CommandMsg(service.ServiceID, service.ServiceType, recipient, commandID, commandData);
                byte[] array = msg.Serialise();

                if (host == null)
                {
                    m_conn.Send(array);
                }
                else
                {
                    m_conn.SendTo(array, new NetNode(host));
                }
            }
        }
    }
}
