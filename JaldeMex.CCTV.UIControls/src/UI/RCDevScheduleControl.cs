/*
 * A Windows Forms control that asynchronously fetches a device schedule list through DeviceClient
 * and exposes the last result. RefreshSchedules raises a cancellable QueryStarting, sets the
 * in-progress flag and starts BeginQuerySchedules with the device query and a copy of the schedule
 * query. The completion callback moves to the UI thread, stores the result and raises
 * ScheduleListUpdated and QueryFinished. The in-progress and re-query flags coordinate these
 * calls, and handlers are kept in the base class's store under string keys.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    public class RCDevScheduleControl : RCDeviceControl
    {
        /// <summary>
        /// These constant strings are the keys for the base handler store, so the add, remove and
        /// raise paths for one event must all use the same key.
        /// </summary>
        private const string ScheduleListUpdatedEvent = "ScheduleListUpdated";

        private const string QueryStartingEvent = "QueryStartingEvent";
        private const string QueryFinishedEvent = "QueryFinishedEvent";

        #region Instance member variables

        private RCDevScheduleQuery m_schedQuery;
        private RCDeviceQuery m_devQuery;

        private RCDevScheduleQueryResult m_result;
        private bool m_queryInProgress;
        /// <summary>
        /// Set when RefreshSchedules is called while a query is running, so any number of such
        /// calls collapse into a single follow-up query.
        /// </summary>
        private bool m_newQueryRequired;

        private IContainer components;

        #endregion

        #region Constructors and disposer

        public RCDevScheduleControl()
        {
            InitializeComponent();
        }
        #endregion

        private void OnQuerySchedulesComplete(IAsyncResult asyncResult)
        {
            // The completion can arrive on a worker thread, so the call is reposted to the
            // control's thread and the rest of the method runs there.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnQuerySchedulesComplete), asyncResult);
                return;
            }
            try
            {
                m_result = DeviceClient.EndQuerySchedules(asyncResult);
                this.OnScheduleListUpdated(new EventArgs());
            }
            catch (Exception x)
            {
                HandleException(x);
            }
            finally
            {
                // Clearing the flag in finally means a failed EndQuerySchedules still frees the
                // control; otherwise every later refresh would only set m_newQueryRequired and
                // never start a query.
                m_queryInProgress = false;
                this.OnQueryFinished(new EventArgs());
                // For example, three refresh calls during one query set the flag once, and exactly
                // one new query starts here.
                if (m_newQueryRequired)
                {
                    m_newQueryRequired = false;
                    RefreshSchedules();
                }
            }
        }

        #region Events

        protected virtual void OnQueryStarting(CancelEventArgs e)
        {
            // QueryStarting is raised synchronously so that a handler setting Cancel is seen by
            // RefreshSchedules before the query begins; the other two events use the async call.
            CallEvent(QueryStartingEvent, e);
        }

        protected virtual void OnQueryFinished(EventArgs e)
        {
            CallEventAsync(QueryFinishedEvent, e);
        }

        protected virtual void OnScheduleListUpdated(EventArgs e)
        {
            CallEventAsync(ScheduleListUpdatedEvent, e);
        }


        [Browsable(false)]
        protected RCDevScheduleQueryResult QueryResult
        {
            get { return this.m_result; }
        }

        /// <summary>
        /// Called whenever a querying operation is about to begin or was called.
        /// Can be used to cancel the Refresh procedures.
        /// </summary>
        public event CancelEventHandler QueryStarting
        {
            add { base.AddHandler(QueryStartingEvent, value); }
            remove { base.RemoveHandler(QueryStartingEvent, value); }
        }

        /// <summary>
        /// Called whenever a querying operation has finished.
        /// </summary>
        public event EventHandler QueryFinished
        {
            add { base.AddHandler(QueryFinishedEvent, value); }
            remove { base.RemoveHandler(QueryFinishedEvent, value); }
        }

        /// <summary>
        /// Fires when the list of schedules is updated.
        /// </summary>
        [Category("Schedules")]
        [Browsable(true)]
        public event EventHandler ScheduleListUpdated
        {
            add { base.AddHandler(ScheduleListUpdatedEvent, value); }
            remove { base.RemoveHandler(ScheduleListUpdatedEvent, value); }
        }
        #endregion

        #region Properties

        public bool IsQuerying
        {
            get { return m_queryInProgress; }
        }

        [Browsable(false)]
        [DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RCDevScheduleQuery ScheduleQuery
        {
            get 
            {
                if (m_schedQuery == null)
                    return null;
                // A clone is returned, and the setter stores a clone, so callers cannot change the
                // query the control will send.
                return m_schedQuery.Clone() as RCDevScheduleQuery;
            }
            set
            {
                if (value == null) 
                    m_schedQuery = null;
                else
                    m_schedQuery = value.Clone() as RCDevScheduleQuery;
            }
        }
        #endregion

        #region Methods

        public void RefreshSchedules()
        {
            // With no client the call does nothing and raises no events.
            if (DeviceClient == null)
                return;
            if (m_queryInProgress)
            {
                m_newQueryRequired = true;
                return;
            }
            // Only a request that passes the client and in-progress checks reaches QueryStarting,
            // so a queued request raises it later from the completion callback.
            CancelEventArgs x = new CancelEventArgs();
            OnQueryStarting(x);
            if (x.Cancel)
                return;

            m_queryInProgress = true;
            RCDeviceQuery d = ScheduleDeviceQuery;
            RCDevScheduleQuery s = ScheduleQuery;
            // A null schedule query is replaced by a default one, so the client always receives a
            // query object.
            if (s == null)
                s = new RCDevScheduleQuery();
            DeviceClient.BeginQuerySchedules(d, s, OnQuerySchedulesComplete, null);
        }
        #endregion

        #region Browsable properties

        [Browsable(false)]
        public RCDevScheduleInfo[] ScheduleList
        {
            get
            {
                // Before the first result, or when the result holds no schedules, callers get an
                // empty array rather than null.
                if (m_result == null || m_result.Schedules == null)
                    return new RCDevScheduleInfo[0];
                return m_result.Schedules;
            }
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public RCDeviceQuery AllDeviceQuery
        {
            // This only forwards to the inherited DeviceQuery; the query sent with schedule
            // requests is ScheduleDeviceQuery.
            get { return DeviceQuery; }
            set { DeviceQuery = value; }
        }

        [DefaultValue(null)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public RCDeviceQuery ScheduleDeviceQuery
        {
            get 
            {
                if (m_devQuery == null)
                    return null;
                // Unlike ScheduleQuery, the stored reference is returned and set directly, without
                // cloning.
                return m_devQuery;
            }
            set
            {
                if (value == null) 
                    m_devQuery = null;
                else 
                    m_devQuery = value;
            }
        }
        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose, not from a finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
