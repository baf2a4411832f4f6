using System.Net;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    //******************************************************************************************************************
    public sealed class RCServer
    {
        #region Constructors

        public RCServer(IRCServer server, string address)
        {
            ParamCheck.NotNull(server);
            ParamCheck.NotNullOrEmpty(address);

            m_server  = server;
            m_address = address;
        }

        /// <summary>
        /// A null IPAddress throws on ToString before any parameter check runs.
        /// </summary>
        public RCServer(IRCServer server, IPAddress address) : this(server, address.ToString())
        {}

        /// <summary>
        /// Only this constructor sets InProcess, and it uses the loopback address.
        /// </summary>
        public RCServer(IRCServer server) : this(server, IPAddress.Loopback)
        {
            m_inProcess = true;
        }

        #endregion

        //==============================================================================================================
        #region Properties

        public IRCServer Server
        {
            get { return m_server; }
        }

        public string Address
        {
            get { return m_address; }
        }

        public bool InProcess
        {
            get { return m_inProcess; }
        }

        #endregion

        //==============================================================================================================
        #region Variables

        private IRCServer   m_server;
        private string      m_address;
        private bool        m_inProcess;

        #endregion
    }
}
