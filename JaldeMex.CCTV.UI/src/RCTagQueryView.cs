/*
 * A Windows Forms control that lists recording tags fetched from the recorder service, one row per
 * tag showing clip, time, user, type, data and a recording-or-playback label. The filter
 * properties and SetPeriod change one shared query object, and each of them reruns the
 * asynchronous query. The completion callback moves back to the UI thread before it rebuilds the
 * list. After login the control listens for tagging notifications and queries again when the
 * tagged clip matches the current filter, while row selection and clicks are raised as this
 * control's own events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
    public class RCTagQueryView : RCBaseControl
    {
        /// <summary>
        /// AddHandler, RemoveHandler and CallEventAsync all use this one key, so handlers added
        /// through SelectedTagChanged are the ones that get called.
        /// </summary>
        const string SelectedTagChangedEvent = "SelectedTagChanged";

        #region Designer
        private IContainer components;
        private ListView m_tagList;
        private ColumnHeader m_timestamp;
        private ColumnHeader m_type;
        private ColumnHeader m_data;
        private ColumnHeader m_user;
        private ColumnHeader m_recOrPlay;
        private ColumnHeader m_clipID;

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RCTagQueryView));
            m_tagList = new ListView();
            m_clipID = new ColumnHeader();
            m_timestamp = new ColumnHeader();
            m_user = new ColumnHeader();
            m_type = new ColumnHeader();
            m_data = new ColumnHeader();
            m_recOrPlay = new ColumnHeader();
            SuspendLayout();
            // 
            // m_tagList
            // 
            m_tagList.Columns.AddRange(new ColumnHeader[] {
                                                              m_clipID,
                                                              m_timestamp,
                                                              m_user,
                                                              m_type,
                                                              m_data,
                                                              m_recOrPlay
                                                          });
            resources.ApplyResources(m_tagList,"m_tagList");
            m_tagList.FullRowSelect = true;
            m_tagList.GridLines = true;
            m_tagList.MultiSelect = false;
            m_tagList.Name = "m_tagList";
            m_tagList.UseCompatibleStateImageBehavior = false;
            m_tagList.View = View.Details;
            m_tagList.SelectedIndexChanged += new EventHandler(OnSelectionChanged);
            m_tagList.DoubleClick += new EventHandler(OnTagDoubleClicked);
            m_tagList.Click += new EventHandler(OnTagClicked);
            // 
            // columns
            // 
            resources.ApplyResources(m_clipID,"m_clipID");
            resources.ApplyResources(m_timestamp,"m_timestamp");
            resources.ApplyResources(m_user,"m_user");
            resources.ApplyResources(m_type,"m_type");
            resources.ApplyResources(m_data,"m_data");
            resources.ApplyResources(m_recOrPlay,"m_recOrPlay");
            // 
            // RCTagQueryView
            // 
            Controls.Add(m_tagList);
            Name = "RCTagQueryView";
            resources.ApplyResources(this,"$this");
            ResumeLayout(false);
        }
        #endregion

        public RCTagQueryView()
        {
            // The list must exist before querying, because OnQueryComplete fills m_tagList; if no
            // recorder client is available yet, PerformQuery does nothing and the list stays empty
            // until a later query, such as the one after login.
            InitializeComponent();

            // Show all tags to start
            PerformQuery();
        }

        [Browsable(false)]
        RCRecorderClient Recorder
        {
            // The "as" cast yields null when the service client is missing or of another type.
            get { return GetServiceClient(typeof(IRCRecorder)) as RCRecorderClient; }
        }

        private void PerformQuery()
        {
            if(Recorder == null) return;

            // m_query is read when the call is made, so a filter setter's new value is used;
            // OnQueryComplete receives the result, and no state object is passed.
            Recorder.BeginQueryTags(m_query,OnQueryComplete,null);
        }

        private void OnQueryComplete(IAsyncResult asyncResult)
        {
            // The callback may arrive on a worker thread; it re-posts itself to the UI thread,
            // where InvokeRequired is false and the list can be touched.
            if(InvokeRequired) {
                BeginInvoke(new AsyncCallback(OnQueryComplete),new object[] { asyncResult });
                return;
            }
            
            try {
                RCRecTag[] recTags = Recorder.EndQueryTags(asyncResult);

                m_tagList.SuspendLayout();
                // Clearing before refilling means the list shows only the latest query result, not
                // an accumulation.
                m_tagList.Items.Clear();
                try {
                    for(int i = 0; i < recTags.Length; i++) {
                        RCRecTag tag = recTags[i];
                        string [] strItemInfo = new string [] {
                                                                    tag.Clip.ClipID,
                                                                    FormatTimestamp(tag.TimestampUTC),
                                                                    tag.UserID,
                                                                    tag.TagType,
                                                                    tag.Data,
                                                                    RecOrPlayFormat(tag.IsRecTag)
                                                              };
                                        
                        ListViewItem item = new ListViewItem(strItemInfo);
                        

                        // Storing the tag object on the row lets SelectedTag hand it back without
                        // parsing the displayed strings.
                        item.Tag = tag;
                        m_tagList.Items.Add(item);
                    }
                }
                finally {
                    // Layout is resumed even if building a row throws; the outer catch then logs
                    // the error and the list keeps the rows added so far.
                    m_tagList.ResumeLayout();
                }
            }
            catch(Exception ex) {
                LOG.ERROR(true,"Failed to query tags: {0}",ex.Message);
            }
        }

        protected virtual string FormatTimestamp(DateTime utcTimestamp)
        {
            // For example, a UTC time of 12:00 on a machine at UTC+2 is shown as 14:00:00.000 with
            // the default format.
            if(LocalTimestamps)
                utcTimestamp = utcTimestamp.ToLocalTime();
            return utcTimestamp.ToString(TimestampFormat);
        }

        protected override void ListRequiredServices(TypeList services)
        {
            // The recorder is added before the base class adds its own required services.
            services.Add(typeof(IRCRecorder));
            base.ListRequiredServices(services);
        }

        /// <summary>
        /// Subscribing before querying means tags added while the query runs still cause a refresh.
        /// </summary>
        protected override void OnLoggedIn(EventArgs e)
        {
            // Listen for tags that were added
            Recorder.RecordingTagged += 
                new RCRecEventHandler(OnClipTagged);

            // Query now
            PerformQuery();

            base.OnLoggedIn(e);
        }
        

        protected virtual string RecOrPlayFormat(bool rec)
        {
            if(rec) 
                return Properties.Resources.RecTagRecording;
            else
                return Properties.Resources.RecTagPlayback;
        }

        #region Display Formatting
        bool m_localTime = true;
        [Category("Appearance"),
        Browsable(true),
        DefaultValue(true)]
        public bool LocalTimestamps
        {
            get { return m_localTime; }
            set { 
                m_localTime = value;
                // Must update our display!
                PerformQuery();
            }
        }

        string m_timestampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        [Localizable(true),
        Browsable(true),
        DefaultValue("yyyy-MM-dd HH:mm:ss.fff"),
        Category("Appearance")]
        public string TimestampFormat {
            get { return m_timestampFormat; }
            // Unlike LocalTimestamps, changing the format does not requery, so rows already shown
            // keep the old format until the next query.
            set { m_timestampFormat = value; }
        }

        #endregion

        #region Filtering
        private RCRecTagQuery m_query = new RCRecTagQuery();
        public void QueryAllClips()
        {
            // Goes through the ClipID setter, which logs, clears the clip on the query and reruns
            // it.
            ClipID = null;
        }

        [Browsable(false),
        DefaultValue(null)]
        public string ClipID
        {
            get {
                return m_query.RecID;
            }
            set {
                LOG.DEBUG(false,"ClipID set to {0}",value);
                m_query.RecID = value;
                PerformQuery();
            }
        }

        [Browsable(false),
        DefaultValue(null)]
        public string TagType
        {
            get {
                return m_query.TagType;
            }
            set {
                m_query.TagType = value;
                PerformQuery();
            }
        }

        [Browsable(false),
        DefaultValue(null)]        
        public bool RecordTags
        {
            get {
                return m_query.RecTags;
            }
            set {
                m_query.RecTags = value;
                PerformQuery();
            }
        }

        [Browsable(false),
        DefaultValue(null)]
        public bool PlaybackTags
        {
            get {
                return m_query.PlayTags;
            }
            set {
                m_query.PlayTags = value;
                PerformQuery();
            }
        }

        public void SetPeriod(DateTime utcStart,DateTime utcEnd)
        {
            m_query.SetPeriod(utcStart,utcEnd);
            PerformQuery();
        }
        #endregion
        private void OnClipTagged(
            object sender,
            RCRecEventArgs e)
        {
            if(InvokeRequired) {
                BeginInvoke(new RCRecEventHandler(OnClipTagged),
                    new object[] { sender, e });
                return;
            }

            LOG.INFO(false,"Clip {0} has been tagged",e.ClipID);

            // If this is something we care about, performa a query
            if( (m_query.SingleClip && e.ClipID == m_query.RecID ) ||
                (m_query.AllClips ) ) {
                PerformQuery();
            }
        }
        #region Handling User Selections
        public event EventHandler SelectedTagChanged
        {
            add { AddHandler(SelectedTagChangedEvent,value); }
            remove { RemoveHandler(SelectedTagChangedEvent,value); }
        }
        
        public RCRecTag SelectedTag
        {
            get {
                // MultiSelect is off, so there is at most one selected row.
                if(m_tagList.SelectedItems.Count == 0) return null;
                return m_tagList.SelectedItems[0].Tag as RCRecTag;
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when a row is deselected; that case is skipped, so
            // the event only reports a new selection.
            if(SelectedTag != null) {
                CallEventAsync(SelectedTagChangedEvent,new EventArgs());
            }
        }
        #endregion
        #region Overloading so that Clicking and Double Clicking works
        private void OnTagDoubleClicked(object sender, EventArgs e)
        {
            // The list fills the control, so its clicks are forwarded as this control's Click and
            // DoubleClick for outside handlers to receive.
            OnDoubleClick(e);
        }

        private void OnTagClicked(object sender, EventArgs e)
        {
            OnClick(e);
        }
        #endregion
    }
}
