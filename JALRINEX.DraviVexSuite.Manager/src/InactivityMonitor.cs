using System;
using System.ComponentModel;
using System.Timers;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager
{
    /// <summary>
    /// Locks the session after Interval milliseconds without keyboard or mouse input on the thread
    /// that created it; the next input while locked raises Reactivated (on the SynchronizingObject
    /// when one is set), once until the lock is cleared or the monitor re-enabled.
    /// </summary>
    internal class InactivityMonitor : IMessageFilter
    {
        private readonly System.Timers.Timer m_timer;
        private bool m_enabled;
        private bool m_locked;
        private bool m_reactivating;

        public InactivityMonitor()
        {
            m_timer = new System.Timers.Timer();
            m_timer.AutoReset = false;
            m_timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Milliseconds without input before the session locks.
        /// </summary>
        public double Interval
        {
            get { return m_timer.Interval; }
            set { m_timer.Interval = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                m_reactivating = false;
                m_timer.Enabled = value && !m_locked;
            }
        }

        /// <summary>
        /// Set once the interval has passed without input; clearing it restarts the count.
        /// </summary>
        public bool Locked
        {
            get { return m_locked; }
            set
            {
                m_locked = value;
                m_reactivating = false;
                m_timer.Enabled = m_enabled && !value;
            }
        }

        /// <summary>
        /// Where the lock and Reactivated are raised (the main window).
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get { return m_timer.SynchronizingObject; }
            set { m_timer.SynchronizingObject = value; }
        }

        public event EventHandler Reactivated;

        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            if (m_enabled && IsInput(m.Msg))
            {
                if (!m_locked)
                {
                    // Restart the count.
                    m_timer.Stop();
                    m_timer.Start();
                }
                else if (!m_reactivating)
                {
                    m_reactivating = true;
                    // Raised after the message is handled, so a dialog shown by a handler doesn't
                    // run inside the filter.
                    if (SynchronizingObject != null)
                        SynchronizingObject.BeginInvoke(new EventHandler(OnReactivated), new object[] { this, EventArgs.Empty });
                    else
                        OnReactivated(this, EventArgs.Empty);
                }
            }
            return false;
        }

        private static bool IsInput(int msg)
        {
            return (msg >= (int)Win32Message.WM_KEYFIRST && msg <= (int)Win32Message.WM_SYSDEADCHAR)
                || (msg >= (int)Win32Message.WM_MOUSEFIRST && msg <= (int)Win32Message.WM_MOUSEWHEEL);
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_enabled)
                m_locked = true;
        }

        private void OnReactivated(object sender, EventArgs e)
        {
            EventHandler handler = Reactivated;
            if (handler != null)
                handler(sender, e);
        }
    }
}
