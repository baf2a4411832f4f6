/*
 * Carries an IRCView and an IRCViewPort as read-only event data, both set only by the constructor.
 */
namespace JaldeMex.CCTV.UI
{
    using System;

    public class ViewPortEventArgs : EventArgs
    {
        private IRCView m_view;
        private IRCViewPort m_port;

        public IRCView View
        {
            get
            {
                return m_view;
            }
        }

        public IRCViewPort ViewPort
        {
            get
            {
                return m_port;
            }
        }

        public ViewPortEventArgs(IRCView view, IRCViewPort port)
        {
            m_view = view;
            // Either value may be null; view selection passes the chosen view with a null port.
            m_port = port;
        }
    }
}
