/*
 * Runs recording queries against the device client asynchronously and keeps the latest result for
 * display. RefreshRecordings raises a cancellable QueryStarting, then begins the query with the
 * stored queries. The completion callback moves itself onto the control's thread, stores the
 * result, raises RecordListUpdated and then QueryFinished. Only one query runs at a time, and
 * refreshes requested meanwhile are merged into a single rerun once the current query ends.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace JaldeMex.CCTV.UI
{
    public class RCDevRecControl : RCDeviceControl
    {
        const string RecordListUpdatedEvent = "RecordListUpdated";
        const string QueryStartingEvent = "QueryStartingEvent";
        const string QueryFinishedEvent = "QueryFinishedEvent";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Held as a private copy; see RecQuery.
        /// </summary>
        RCDevRecQuery m_recQuery;

        /// <summary>
        /// Event raised when the recording list is updated.
        /// </summary>
        [Browsable(true), Category("Clips")]
        public event EventHandler RecordListUpdated
        {
            add { AddHandler(RecordListUpdatedEvent, value); }
            remove { RemoveHandler(RecordListUpdatedEvent, value); }
        }

        public event CancelEventHandler QueryStarting
        {
            add { AddHandler(QueryStartingEvent, value); }
            remove { RemoveHandler(QueryStartingEvent, value); }
        }

        public event EventHandler QueryFinished
        {
            add { AddHandler(QueryFinishedEvent, value); }
            remove { RemoveHandler(QueryFinishedEvent, value); }
        }

        RCDeviceQuery m_devQuery;
        /// <summary>
        /// Set from the start of a query until the finally block of its completion callback, and
        /// read by IsQuerying.
        /// </summary>
        bool m_queryInProgress;
        /// <summary>
        /// Records that refreshes arrived while a query ran; any number of them produce only one
        /// rerun.
        /// </summary>
        bool m_newQueryRequired;

        RCDevRecQueryResult m_result;

        public RCDevRecControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDevRecControl));
            this.SuspendLayout();
            // 
            // RCDevRecControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RCDevRecControl";
            this.ResumeLayout(false);
        }

        public bool IsQuerying
        {
            get { return m_queryInProgress; }
        }

        [Browsable(false), DefaultValue(null),
          DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RCDevRecQuery RecQuery
        {
            // Both accessors go through Clone, so changes to the object a caller passed in or got
            // back do not alter the stored query.
            get { return (m_recQuery == null) ? null : m_recQuery.Clone() as RCDevRecQuery; }
            set { m_recQuery = (value == null) ? null : value.Clone() as RCDevRecQuery; }
        }

        public void RefreshRecordings()
        {
            // Without a device client the request is dropped rather than deferred.
            if (DeviceClient == null) return;

            //If query in progress, tell us once it has finished
            if (m_queryInProgress)
            {
                m_newQueryRequired = true;
                return;
            }

            CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
            OnQueryStarting(e);
            // A cancelled start changes no state, so no query runs and IsQuerying stays false.
            if (e.Cancel) return;

            m_queryInProgress = true;
            RCDeviceQuery dq = this.RecDeviceQuery;
            RCDevRecQuery rq = this.RecQuery; //Make a copy somehow
            // With no query set, a default query object is sent.
            if (rq == null) rq = new RCDevRecQuery();
            DeviceClient.BeginQueryRecordings(dq, rq, OnQueryRecordingsComplete, null);
        }

        protected virtual void OnQueryStarting(CancelEventArgs e)
        {
            CallEvent(QueryStartingEvent, e);
        }

        protected virtual void OnQueryFinished(EventArgs e)
        {
            CallEventAsync(QueryFinishedEvent, e);
        }

        protected virtual void OnRecordListUpdated(EventArgs e)
        {
            CallEventAsync(RecordListUpdatedEvent, e);
        }

        private void OnQueryRecordingsComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                // Re-enters this method on the control's thread, so the flags and m_result are
                // only changed there.
                BeginInvoke(new AsyncCallback(OnQueryRecordingsComplete),
                    new object[] { asyncResult });
                return;
            }

            try
            {
                m_result = DeviceClient.EndQueryRecordings(asyncResult);
                OnRecordListUpdated(new EventArgs());
            }
            catch (Exception e)
            {
                // A failed query leaves the previous m_result in place.
                HandleException(e);
            }
            finally
            {
				//End query
                m_queryInProgress = false;
                // Raised on success and failure alike.
                OnQueryFinished(new EventArgs());

                // Checked after the flag is cleared, so the rerun starts a real query instead of
                // being deferred again.
                if (m_newQueryRequired)
                {
                    m_newQueryRequired = false;
                    RefreshRecordings();
                }
            }
        }

        [Browsable(false)]
        protected RCDevRecQueryResult QueryResult
        {
            get { return m_result; }
        }

        [Browsable(false)]
        public RCDevRec[] RecordingList
        {
            get
            {
                if (m_result == null || m_result.Recordings == null)
                    return new RCDevRec[0];
                return m_result.Recordings;
            }
        }

        [Browsable(false), DefaultValue(null)]
        public RCDeviceQuery AllDeviceQuery
        {
            get { return this.DeviceQuery; }
            set { this.DeviceQuery = value; }
        }

        [Browsable(false), DefaultValue(null),
          DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RCDeviceQuery RecDeviceQuery
        {
            // Unlike RecQuery, the stored object itself is returned and kept, not a copy.
            get { return (m_devQuery == null) ? null : m_devQuery; }
            set { m_devQuery = (value == null) ? null : value; }
        }
    }
}
