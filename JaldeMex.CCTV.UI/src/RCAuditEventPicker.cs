/*
 * Shows audit event types as a checklist and writes the checked ones into an audit profile.
 * ClearChanges runs on login and whenever AuditProfile is set; it asks the audit client for the
 * event types, and OnGotAuditableEvents rebuilds m_typesEnabled and the list from that reply and
 * from the profile. ApplyChanges stores the checked types in the profile and sends it;
 * OnUpdateProfileComplete then marks exactly the sent types as enabled. m_typesEnabled holds the
 * last loaded or applied state, and HasChanges compares the checkboxes against it. Both async
 * callbacks re-post themselves to the UI thread before touching the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using SM = System.Diagnostics;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    public partial class RCAuditEventPicker : RCAuditControl
    {
        /// <summary>
        /// Maps each event type name to whether it is audited. The empty-string key is the entry
        /// shown with the AuditEventsItemAll text.
        /// </summary>
        private BoolTable m_typesEnabled = new BoolTable();
        private bool m_isGroupingSupported = false;
        private RCParamGroup m_profile;

        public RCAuditEventPicker()
        {
            InitializeComponent();

            // ListView groups only display when visual styles are in use, so grouping is switched
            // on only in that case.
            if (OSFeature.Feature.IsPresent(OSFeature.Themes) && Application.RenderWithVisualStyles)
            {
                m_isGroupingSupported = true;
            }

            // At run time the placeholder groups and items added by InitializeComponent are
            // cleared, so the list starts empty until the event types arrive.
            if (IsInRuntime)
            {
                m_listView.Groups.Clear();
                m_listView.Items.Clear();
            }
        }

        /// <summary>
        /// Names that are not already keys are ignored. A profile entry for an event type the
        /// server did not report therefore adds no row.
        /// </summary>
        private void EnableEvents(string[] eventTypes)
        {
            foreach (string typ in eventTypes)
            {
                if (m_typesEnabled.ContainsKey(typ))
                {
                    m_typesEnabled[typ] = true;
                }
            }
        }

        private void DisableAllEvents()
        {
            // The keys are copied first, so the table is not written to while its own key
            // collection is being enumerated.
            StringList events = new StringList(m_typesEnabled.Keys);
            foreach (string typ in events)
            {
                m_typesEnabled[typ] = false;
            }
        }

        private void UpdateList()
        {
            m_listView.Items.Clear();
            foreach (string typ in m_typesEnabled.Keys)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Name = typ;
                lvi.Text = MakeItemText(typ);
                lvi.Checked = m_typesEnabled[typ];
                m_listView.Items.Add(lvi);

                // The group key is the name up to and including the first ".Event", so "A.Event.B"
                // goes into group "A.Event". A name without ".Event", including the empty entry,
                // uses its whole name as the key.
                if (m_isGroupingSupported)
                {
                    string grpKey = lvi.Name;
                    int index = grpKey.IndexOf(".Event");
                    if (index >= 0)
                    {
                        grpKey = grpKey.Substring(0,
                            index + ".Event".Length);
                    }
                    ListViewGroup grp = m_listView.Groups[grpKey];
                    if (grp == null)
                    {
                        index = 0;
                        // Finds the first existing group whose name sorts after the key and
                        // inserts before it, which keeps groups ordered by name. For example, with
                        // groups "A" and "C" and key "B", the loop stops at index 1.
                        for (; index < m_listView.Groups.Count; index++)
                        {
                            ListViewGroup search = m_listView.Groups[index];
                            if (search.Name.CompareTo(grpKey) > 0)
                            {
                                break;
                            }
                        }
                        grp = new ListViewGroup(grpKey, MakeGroupHeader(grpKey));
                        m_listView.Groups.Insert(index, grp);
                    }
                    lvi.Group = grp;
                    lvi.Text = MakeItemText(lvi.Name);
                }
            }
        }

        /// <summary>
        /// The empty key gets the AuditEventsGroupAll header; every other key is localized through
        /// RCConstLookup.
        /// </summary>
        private string MakeGroupHeader(string key)
        {
            if (key == string.Empty)
            {
                return Resources.AuditEventsGroupAll;
            }
            return RCConstLookup.GetLocalized(key);
        }

        private string MakeItemText(string eventType)
        {
            if (eventType == string.Empty)
            {
                return Resources.AuditEventsItemAll;
            }
            return RCConstLookup.GetLocalized(eventType);
        }

        /// <summary>
        /// Completion callback for BeginGetAuditableEvents. Any failure, including one from
        /// EndGetAuditableEvents, goes to HandleException.
        /// </summary>
        private void OnGotAuditableEvents(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnGotAuditableEvents), asyncResult);
                return;
            }
            try
            {
                string[] events = AuditClient.EndGetAuditableEvents(asyncResult);
                m_typesEnabled.Clear();
                // The empty entry is added before the server's types, so the list always contains
                // it after a successful load.
                m_typesEnabled[string.Empty] = false;
                foreach (string evt in events)
                {
                    m_typesEnabled[evt] = false;
                }
                string[] typesToAudit = GetEventsToAudit(this.AuditProfile);
                EnableEvents(typesToAudit);
                UpdateList();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// A null profile yields an empty array, so nothing gets checked. A profile without the
        /// EventsToAudit parameter yields only the empty entry, which checks just that one row.
        /// </summary>
        private string[] GetEventsToAudit(RCParamGroup profile)
        {
            StringList list = new StringList();
            if (profile != null)
            {
                RCParam param = profile["RapidCCTV.Audit.Param.EventsToAudit.StringArray"];
                if (param == null)
                {
                    return new string[] { string.Empty };
                }
                list.AddRange(param.AsStringArray);
            }
            return list.ToArray();
        }

        private void SetEventsToAudit(RCParamGroup profile, StringList list)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }
            profile.SetParam("RapidCCTV.Audit.Param.EventsToAudit.StringArray", list);
        }

        /// <summary>
        /// AsyncState is the array ApplyChanges passed in. Enabling exactly those types makes the
        /// table match the checkboxes again, so HasChanges returns false afterwards.
        /// </summary>
        private void OnUpdateProfileComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnUpdateProfileComplete), asyncResult);
                return;
            }
            try
            {
                AuditClient.EndUpdateProfile(asyncResult);
                DisableAllEvents();
                string[] types = asyncResult.AsyncState as string[];
                EnableEvents(types);
                UpdateList();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected override void OnLoggedIn(EventArgs e)
        {
            base.OnLoggedIn(e);
            ClearChanges();
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public RCParamGroup AuditProfile
        {
            get { return m_profile; }
            set
            {
                m_profile = value;
                ClearChanges();
            }
        }

        /// <summary>
        /// Returns true as soon as one item's checkbox differs from the table value stored under
        /// that item's Name.
        /// </summary>
        [Browsable(false)]
        public bool HasChanges
        {
            get
            {
                foreach (ListViewItem lvi in m_listView.Items)
                {
                    bool oldValue = m_typesEnabled[lvi.Name];
                    if(lvi.Checked != oldValue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void ApplyChanges()
        {
            if (!AuditClient.CanUpdateProfile)
            {
                throw new InvalidOperationException(
                    "User does not have permission to update events to audit");
            }
            if (AuditProfile == null)
            {
                throw new InvalidOperationException(
                    "AuditProfile object must be set in order to apply changes");
            }
            // When the empty entry is found among the checked items, the list is replaced with
            // only that entry and the loop stops, so every other check is dropped.
            StringList typesToAudit = new StringList();
            foreach (ListViewItem lvi in m_listView.CheckedItems)
            {
                if (lvi.Name == string.Empty)
                {
                    typesToAudit.Clear();
                    typesToAudit.Add(string.Empty);
                    break;
                }
                typesToAudit.Add(lvi.Name);
            }

            SetEventsToAudit(AuditProfile, typesToAudit);

            // m_typesEnabled is left unchanged here. It is only updated in
            // OnUpdateProfileComplete, once the server has accepted the profile.
            AuditClient.BeginUpdateProfile(AuditProfile,
                new AsyncCallback(OnUpdateProfileComplete), typesToAudit.ToArray());
        }

        /// <summary>
        /// Does nothing while there is no audit client. The list is editable only when the user may
        /// update the profile, and all types count as disabled until the reply to the request below
        /// arrives.
        /// </summary>
        public void ClearChanges()
        {
            if (AuditClient == null)
            {
                return;
            }
            m_listView.Enabled = AuditClient.CanUpdateProfile;
            DisableAllEvents();
            if (AuditClient.CanGetAuditableEvents)
            {
                AuditClient.BeginGetAuditableEvents(
                    new AsyncCallback(OnGotAuditableEvents), null);
            }
        }
    }
}
