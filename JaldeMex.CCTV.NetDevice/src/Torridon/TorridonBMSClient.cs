using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

using Galvoza.Core.Utilities;

namespace JaldeMex.CCTV.NetDevice.Torridon
{
    /// <summary>
    /// Kinds of message exchanged with the building management system.
    /// </summary>
    public enum TMsgType
    {
        Login,
        Logout,
        Alarm,
        Action
    }

    /// <summary>
    /// An action sent by the building management system; it carries the action text as sent.
    /// </summary>
    public class TAction
    {
        private string m_action;

        public TAction(string serialised)
        {
            m_action = serialised;
        }

        public string Action
        {
            get { return m_action; }
        }
    }

    /// <summary>
    /// XML-over-TCP link to a building management system (BMS).
    /// </summary>
    /// <remarks>
    /// Wire format (no BMS specification is held in this code base; this is the format this client
    /// speaks): UTF-8 text, one XML element per line, <c>&lt;Message type="..." .../&gt;</c> with
    /// the type a TMsgType name. Login connects to the remote node and sends
    /// <c>&lt;Message type="Login" user="..." password="..."/&gt;</c>; it also listens on the local
    /// node, so the BMS may push messages on a connection of its own. On any connection,
    /// <c>&lt;Message type="Alarm" link="3"&gt;device|endpoint|condition|priority|dd/MM/yy|HH:mm:ss&lt;/Message&gt;</c>
    /// raises AlarmReceived with the TAlarm and the link id, and type "Action" raises
    /// ActionReceived likewise. Logout sends <c>&lt;Message type="Logout" user="..."/&gt;</c> and
    /// closes everything.
    /// </remarks>
    public class TorridonBMSClient
    {
        public delegate void TAlarmDelegate(TAlarm alarm, string id);
        public delegate void TActionDelegate(TAction action, string id);

        public event TAlarmDelegate AlarmReceived;
        public event TActionDelegate ActionReceived;

        private string m_username;
        private string m_password;
        private NetNode m_localNode;
        private NetNode m_remoteNode;

        private TcpListener m_listener;
        private TcpClient m_remote;
        private List<TcpClient> m_connections = new List<TcpClient>();
        private object m_syncRoot = new object();

        public TorridonBMSClient(string username, string password, NetNode localNode, NetNode remoteNode)
        {
            m_username = username;
            m_password = password;
            m_localNode = localNode;
            m_remoteNode = remoteNode;
        }

        /// <summary>
        /// Starts listening on the local node, connects to the remote node and sends the login.
        /// A failure closes whatever was opened and is thrown to the caller.
        /// </summary>
        public void Login()
        {
            try
            {
                m_listener = new TcpListener(m_localNode);
                m_listener.Start();
                m_listener.BeginAcceptTcpClient(OnAccept, m_listener);

                m_remote = new TcpClient();
                m_remote.Connect(m_remoteNode);
                StartReader(m_remote);

                Send(m_remote, BuildMessage(TMsgType.Login,
                    new string[] { "user", m_username, "password", m_password }));
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Sends the logout when the remote connection is up, then closes all connections.
        /// </summary>
        public void Logout()
        {
            try
            {
                if (m_remote != null && m_remote.Connected)
                {
                    Send(m_remote, BuildMessage(TMsgType.Logout, new string[] { "user", m_username }));
                }
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Torridon logout failed: {0}", e.Message);
            }
            Close();
        }

        private void Close()
        {
            lock (m_syncRoot)
            {
                if (m_listener != null)
                {
                    m_listener.Stop();
                    m_listener = null;
                }
                foreach (TcpClient conn in m_connections)
                {
                    conn.Close();
                }
                m_connections.Clear();
                m_remote = null;
            }
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpListener listener = ar.AsyncState as TcpListener;
            try
            {
                TcpClient conn = listener.EndAcceptTcpClient(ar);
                StartReader(conn);
                listener.BeginAcceptTcpClient(OnAccept, listener);
            }
            catch (ObjectDisposedException)
            {
                // The listener was stopped by Logout.
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Torridon listener stopped: {0}", e.Message);
            }
        }

        private void StartReader(TcpClient conn)
        {
            lock (m_syncRoot)
            {
                m_connections.Add(conn);
            }
            Thread reader = new Thread(ReadMessages);
            reader.IsBackground = true;
            reader.Name = "Torridon BMS reader";
            reader.Start(conn);
        }

        /// <summary>
        /// Reads lines until the peer closes the connection or Logout closes it.
        /// </summary>
        private void ReadMessages(object state)
        {
            TcpClient conn = state as TcpClient;
            try
            {
                StreamReader reader = new StreamReader(conn.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        ProcessMessage(line);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.DEBUG(true, "Torridon connection closed: {0}", e.Message);
            }
            finally
            {
                lock (m_syncRoot)
                {
                    m_connections.Remove(conn);
                }
                conn.Close();
            }
        }

        /// <summary>
        /// A malformed message is logged and dropped; the connection stays open.
        /// </summary>
        private void ProcessMessage(string line)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(line);
                XmlElement msg = doc.DocumentElement;
                TMsgType type = (TMsgType)Enum.Parse(typeof(TMsgType), msg.GetAttribute("type"), true);
                string link = msg.GetAttribute("link");
                switch (type)
                {
                    case TMsgType.Alarm:
                        TAlarm alarm = new TAlarm(msg.InnerText);
                        if (AlarmReceived != null)
                        {
                            AlarmReceived(alarm, link);
                        }
                        break;
                    case TMsgType.Action:
                        if (ActionReceived != null)
                        {
                            ActionReceived(new TAction(msg.InnerText), link);
                        }
                        break;
                    default:
                        LOG.DEBUG(true, "Ignoring Torridon message {0}", type);
                        break;
                }
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Discarding Torridon message '{0}': {1}", line, e.Message);
            }
        }

        /// <summary>
        /// attributes holds name/value pairs.
        /// </summary>
        private static string BuildMessage(TMsgType type, string[] attributes)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement msg = doc.CreateElement("Message");
            msg.SetAttribute("type", type.ToString());
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                msg.SetAttribute(attributes[i], attributes[i + 1]);
            }
            return msg.OuterXml;
        }

        private void Send(TcpClient conn, string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message + "\n");
            lock (m_syncRoot)
            {
                conn.GetStream().Write(data, 0, data.Length);
            }
        }
    }
}
