using System;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;

namespace Galvoza.Core.Events
{
    /// <summary>
    /// One event subscription of the EventManager: a target subscribed through the AccRouter and
    /// reference counted by the connects that share it.
    /// </summary>
    internal sealed class EventSource : IDisposable
    {
        #region Private Members
        private string m_target;
        private int m_count = 1;
        private bool m_connected = false;
        private object m_lock = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// The creating connect holds the first reference.
        /// </summary>
        public EventSource(string target)
        {
            m_target = target;
        }
        #endregion

        #region Properties
        public string Target
        {
            get { return m_target; }
        }

        public int Count
        {
            get { lock (m_lock) { return m_count; } }
        }

        /// <summary>
        /// True once the subscribe command has succeeded.
        /// </summary>
        public bool IsConnected
        {
            get { lock (m_lock) { return m_connected; } }
        }
        #endregion

        #region Methods
        public void AddRef()
        {
            lock (m_lock)
            {
                m_count++;
            }
        }

        public void RemoveRef()
        {
            lock (m_lock)
            {
                m_count--;
            }
        }

        /// <summary>
        /// Sends "subscribe" for the target, the options as parameters; a failed response throws.
        /// </summary>
        public void Connect(NamedValue[] options)
        {
            AccCmd cmd = new AccCmd("subscribe", m_target);
            if (options != null)
            {
                for (int i = 0; i < options.Length; i++)
                {
                    cmd.AddParam(new AccParam(options[i].Name, options[i].Value));
                }
            }
            AccResp rsp = AccRouter.GetInstance().SendCommand(cmd);
            if (!rsp.Success)
            {
                LOG.ERROR_SDK("Subscribe to {0} failed with message: {1}", m_target, rsp.Message);
                throw new ApplicationException(rsp.Message);
            }
            lock (m_lock)
            {
                m_connected = true;
            }
        }

        /// <summary>
        /// Sends "unsubscribe" for a connected target.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                if (!m_connected)
                    return;
                m_connected = false;
            }
            AccResp rsp = AccRouter.GetInstance().SendCommand("unsubscribe", m_target);
            if (!rsp.Success)
            {
                LOG.WARN_SDK("Unsubscribe from {0} failed with message: {1}", m_target, rsp.Message);
            }
        }
        #endregion
    }
}
