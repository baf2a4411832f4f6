/*
 * Shows the mapsets that belong to a user group in one list and every other mapset in a second
 * list, and lets the user move mapsets between the two. Setting GroupID calls RefreshMapsetList,
 * which starts an asynchronous GetMapsetLists call. OnMapsetsListed then moves back onto the UI
 * thread and fills both lists from the returned PrivMapList. The add and remove buttons send the
 * IDs of the selected mapsets to the user service. When the service completes, the callbacks move
 * the matching items to the other list and raise GroupMapsetsChanged. While a request is in flight
 * the control is disabled and shows a wait cursor, and one sorter shared by both lists keeps their
 * sort column and order in step.
 */
namespace JaldeMex.CCTV.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    
    using Galvoza.NetMedEx.Utility;

    using JaldeMex.CCTV.Client;
    
    public class RCMapsetPicker : RCMapControl
    {
        #region Designer generated code

        /// <summary>
        /// Lays out a three-column table: all mapsets in column 0, the button panel in column 1 and
        /// the group's mapsets in column 2. It wires selection and column-click handlers on both
        /// lists and click handlers on both buttons. Both lists route column clicks to the same
        /// OnColumnClick.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMapsetPicker));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_allMaps = new System.Windows.Forms.ListView();
            this.m_colNameAll = new System.Windows.Forms.ColumnHeader();
            this.m_groupMaps = new System.Windows.Forms.ListView();
            this.m_colNameGrp = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_addMapsets = new System.Windows.Forms.Button();
            this.m_removeMapsets = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_allMaps, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_groupMaps, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_allMaps
            // 
            this.m_allMaps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colNameAll});
            resources.ApplyResources(this.m_allMaps, "m_allMaps");
            this.m_allMaps.FullRowSelect = true;
            this.m_allMaps.Name = "m_allMaps";
            this.m_allMaps.UseCompatibleStateImageBehavior = false;
            this.m_allMaps.View = System.Windows.Forms.View.List;
            this.m_allMaps.SelectedIndexChanged += new System.EventHandler(this.OnAllMapsetsSelected);
            this.m_allMaps.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
            // 
            // m_colNameAll
            // 
            resources.ApplyResources(this.m_colNameAll, "m_colNameAll");
            // 
            // m_groupMaps
            // 
            this.m_groupMaps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colNameGrp});
            resources.ApplyResources(this.m_groupMaps, "m_groupMaps");
            this.m_groupMaps.FullRowSelect = true;
            this.m_groupMaps.Name = "m_groupMaps";
            this.m_groupMaps.UseCompatibleStateImageBehavior = false;
            this.m_groupMaps.View = System.Windows.Forms.View.List;
            this.m_groupMaps.SelectedIndexChanged += new System.EventHandler(this.OnGroupMapsetsSelected);
            this.m_groupMaps.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
            // 
            // m_colNameGrp
            // 
            resources.ApplyResources(this.m_colNameGrp, "m_colNameGrp");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_addMapsets);
            this.panel1.Controls.Add(this.m_removeMapsets);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // m_addMapsets
            // 
            resources.ApplyResources(this.m_addMapsets, "m_addMapsets");
            this.m_addMapsets.Name = "m_addMapsets";
            this.m_addMapsets.UseVisualStyleBackColor = true;
            this.m_addMapsets.Click += new System.EventHandler(this.OnAddMapsetsToGroup);
            // 
            // m_removeMapsets
            // 
            resources.ApplyResources(this.m_removeMapsets, "m_removeMapsets");
            this.m_removeMapsets.Name = "m_removeMapsets";
            this.m_removeMapsets.UseVisualStyleBackColor = true;
            this.m_removeMapsets.Click += new System.EventHandler(this.OnRemoveMapsetsClick);
            // 
            // RCMapsetPicker
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "RCMapsetPicker";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Private members

        /// <summary>
        /// Key under which GroupMapsetsChanged handlers are stored through AddHandler and raised
        /// through CallEventAsync, so all three uses must share this string.
        /// </summary>
        private const string GroupMapsetsChangedEvent = "GroupMapsetsChanged";

        System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        System.Windows.Forms.ListView m_allMaps;
        System.Windows.Forms.ListView m_groupMaps;
        System.Windows.Forms.Panel panel1;
        System.Windows.Forms.Button m_addMapsets;
        System.Windows.Forms.Button m_removeMapsets;
        System.Windows.Forms.ColumnHeader m_colNameAll;
        System.Windows.Forms.ColumnHeader m_colNameGrp;

        /// <summary>
        /// One sorter instance is assigned to both lists, so changing its column or order affects
        /// both, and each change is followed by sorting both lists.
        /// </summary>
        RCListViewSorter    m_sorter = new RCListViewSorter();

        string  m_groupID;
        /// <summary>
        /// Set as a side effect of GetMapsetLists and read by OnAllMapsetsSelected to block
        /// selection in the all-mapsets list for an admin group.
        /// </summary>
        bool    m_isAdmin;

        #endregion

        #region ctor

        public RCMapsetPicker()
        {
            InitializeComponent();

            // Each list has a single column, so the name column's index is 0 and that becomes the
            // initial sort column.
            m_sorter.SortColumn = m_colNameAll.Index;
            m_allMaps.ListViewItemSorter = m_sorter;
            m_allMaps.Sort();

            m_groupMaps.ListViewItemSorter = m_sorter;
            m_groupMaps.Sort();
        }

        #endregion

        #region Client

        RCUserClient UserClient
        {
            get { return Client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient; }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Completion callback for BeginGetMapsetLists; it may run off the UI thread.
        /// </summary>
        void OnMapsetsListed(IAsyncResult asyncResult)
        {
            if( InvokeRequired )
            {
                // Re-posts the same async result to the UI thread, so the list updates below
                // always run there.
                BeginInvoke( new AsyncCallback(OnMapsetsListed), asyncResult );
                return;
            }

            try
            {
                // A result that is not a PrivMapList comes back as null here; the layout calls
                // then throw, and the catch block below handles the exception.
                PrivMapList mapList = EndGetMapsetLists(asyncResult);

                LayoutGroupMapsets(mapList);
                LayoutAllMapsets(mapList);

                // Undoes the disabling done in RefreshMapsetList; the catch block repeats this so
                // the control never stays locked after a failure.
                UseWaitCursor = false;
                Enabled = true;
            }
            catch( Exception e )
            {
                UseWaitCursor = false;
                Enabled = true;

                HandleException(e);
            }
        }

        /// <summary>
        /// Rebuilds the list of mapsets outside the group. Each item keeps its RCMapset in Tag,
        /// because the add handler and the move logic read MapsetID from there.
        /// </summary>
        void LayoutAllMapsets(PrivMapList mapList)
        {
            m_allMaps.SuspendLayout();
            m_allMaps.BeginUpdate();
            
            try
            {
                m_allMaps.Items.Clear();
                if (mapList.AllMapsets != null)
                {
                    foreach (RCMapset r in mapList.AllMapsets)
                    {
                        ListViewItem item = new ListViewItem(r.Name);
                        item.Tag = r;
                        m_allMaps.Items.Add(item);
                    }
                }
            }
            finally
            {
                m_allMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );
                m_allMaps.EndUpdate();
                m_allMaps.ResumeLayout();
            }
        }

        /// <summary>
        /// Rebuilds the group's list the same way LayoutAllMapsets does, with the RCMapset stored
        /// in each item's Tag.
        /// </summary>
        void LayoutGroupMapsets(PrivMapList mapList)
        {
            m_groupMaps.SuspendLayout();
            m_groupMaps.BeginUpdate();
            
            try
            {
                m_groupMaps.Items.Clear();
                if (mapList.GroupMapsets != null)
                {
                    foreach (RCMapset m in mapList.GroupMapsets)
                    {
                        ListViewItem item = new ListViewItem(m.Name);
                        item.Tag = m;
                        m_groupMaps.Items.Add(item);
                    }
                }
            }
            finally
            {
                m_groupMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );
                m_groupMaps.EndUpdate();
                m_groupMaps.ResumeLayout();
            }
        }

        IAsyncResult BeginGetMapsetLists(string groupID, AsyncCallback callback, object asyncState)
        {
            // Passes the operation name "GetMapsetLists" and the group ID through the base class's
            // DoBeginInvoke; EndGetMapsetLists must use the same name to collect the result.
            return DoBeginInvoke("GetMapsetLists", new object[] { groupID }, callback, asyncState);
        }

        PrivMapList EndGetMapsetLists(IAsyncResult asyncResult)
        {
            return DoEndInvoke("GetMapsetLists", asyncResult) as PrivMapList;
        }

        /// <summary>
        /// Click handler for the add button. It disables the control until OnResourcesAdded runs or
        /// the request fails to start.
        /// </summary>
        void OnAddMapsetsToGroup(object sender, EventArgs e)
        {
            UseWaitCursor = true;
            Enabled = false;
            
            try
            {
                List<string> resourceIDs = new List<string>();
                
                foreach (ListViewItem item in m_allMaps.SelectedItems)
                {
                    RCMapset m = item.Tag as RCMapset;
                    resourceIDs.Add(m.MapsetID);
                }

                // A second copy of the ID array travels as the async state, so the completion
                // callback knows exactly which IDs were sent even if the selection changes in the
                // meantime.
                UserClient.BeginAddResourcesToGroup(resourceIDs.ToArray(), m_groupID, new AsyncCallback(OnResourcesAdded), resourceIDs.ToArray());
            }
            catch (Exception x)
            {
                UseWaitCursor = false;
                Enabled = true;
                HandleException(x);
            }
        }

        /// <summary>
        /// Completion of an add request. It moves the sent mapsets from the all list into the group
        /// list locally rather than reloading both lists from the server.
        /// </summary>
        void OnResourcesAdded(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnResourcesAdded), asyncResult);
                return;
            }

            // Both lists are frozen for the whole move; the finally block releases them on success
            // and on failure.
            m_allMaps.BeginUpdate();
            m_allMaps.SuspendLayout();
            m_groupMaps.BeginUpdate();
            m_groupMaps.SuspendLayout();

            try
            {
                // Lets a server-side failure throw here, before any item is moved, so on error the
                // lists stay as they were.
                UserClient.EndAddResourcesToGroup(asyncResult);

                string[] acceptedIDs = asyncResult.AsyncState as string[];
                if (acceptedIDs != null)
                {
                    // Lets remove the items from the m_allMaps and add them to the m_groupMaps
                    List<ListViewItem> removedItems = new List<ListViewItem>();

                    // Nested scan: each item in the all list is checked against every sent ID. For
                    // example, with sent IDs {B, C} and items A, B, C, D, items B and C are cloned
                    // into the group list and queued for removal.
                    foreach (ListViewItem lvi in m_allMaps.Items)
                    {
                        RCMapset m = lvi.Tag as RCMapset;
                        for (int i = 0; i < acceptedIDs.Length; i++)
                        {
                            string id = acceptedIDs[i];
                            if (m.MapsetID == id)
                            {
                                // add to the other list
                                m_groupMaps.Items.Add(lvi.Clone() as ListViewItem);
                                // Removal is deferred to the loop below because removing from
                                // Items while a foreach is enumerating it would invalidate the
                                // enumeration.
                                removedItems.Add(lvi);
                                break;
                            }
                        }
                    }

                    foreach (ListViewItem removed in removedItems)
                    {
                        m_allMaps.Items.Remove(removed);
                    }

                    // Raised only when the async state held the ID array, that is, after a move
                    // has been applied.
                    CallEventAsync(GroupMapsetsChangedEvent);
                }

                UseWaitCursor = false;
                Enabled = true;
            }
            catch (Exception x)
            {
                UseWaitCursor = false;
                Enabled = true;
                HandleException(x);
            }
            finally
            {
                m_allMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );
                m_groupMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );

                m_allMaps.ResumeLayout();
                m_allMaps.EndUpdate();
                m_groupMaps.ResumeLayout();
                m_groupMaps.EndUpdate();
            }
        }

        /// <summary>
        /// For an admin group, GetMapsetLists puts every mapset in the group list, so selection in
        /// the all list is cleared and the add button stays disabled.
        /// </summary>
        void OnAllMapsetsSelected(object sender, EventArgs e)
        {
            if( m_isAdmin )
            {
                m_allMaps.SelectedItems.Clear();
            }
            // Adding needs both a group and at least one selected mapset; with no group ID the
            // button stays disabled whatever is selected.
            m_addMapsets.Enabled = !string.IsNullOrEmpty( m_groupID ) && m_allMaps.SelectedItems.Count > 0;
        }

        void OnGroupMapsetsSelected(object sender, EventArgs e)
        {
            // Same rule as the add button, applied to the group list and the remove button.
            m_removeMapsets.Enabled = !string.IsNullOrEmpty( m_groupID ) && m_groupMaps.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Mirror of OnAddMapsetsToGroup: sends the selected group mapsets' IDs for removal and
        /// passes a copy as async state for OnResourcesRemoved.
        /// </summary>
        void OnRemoveMapsetsClick(object sender, EventArgs e)
        {
            UseWaitCursor = true;
            Enabled = false;
            try
            {
                List<string> resourceIDs = new List<string>();
                
                foreach (ListViewItem item in m_groupMaps.SelectedItems)
                {
                    RCMapset m = item.Tag as RCMapset;
                    resourceIDs.Add(m.MapsetID);
                }

                UserClient.BeginRemoveResourcesFromGroup(resourceIDs.ToArray(), m_groupID, new AsyncCallback(OnResourcesRemoved), resourceIDs.ToArray());
            }
            catch (Exception x)
            {
                UseWaitCursor = false;
                Enabled = true;
                HandleException(x);
            }
        }

        /// <summary>
        /// Completion of a remove request. It moves the matching items from the group list back to
        /// the all list, using the same deferred-removal pattern as OnResourcesAdded.
        /// </summary>
        void OnResourcesRemoved(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnResourcesRemoved), asyncResult);
                return;
            }

            m_allMaps.BeginUpdate();
            m_allMaps.SuspendLayout();
            m_groupMaps.BeginUpdate();
            m_groupMaps.SuspendLayout();

            try
            {
                // A failure here skips the move entirely; the catch block re-enables the control
                // and reports the error.
                UserClient.EndRemoveResourcesFromGroup(asyncResult);

                string[] acceptedIDs = asyncResult.AsyncState as string[];
                if (acceptedIDs != null)
                {
                    // Lets remove the items from the m_groupMaps and add them to the m_allMaps
                    List<ListViewItem> removedItems = new List<ListViewItem>();

                    foreach (ListViewItem lvi in m_groupMaps.Items)
                    {
                        RCMapset m = lvi.Tag as RCMapset;
                        for (int i = 0; i < acceptedIDs.Length; i++)
                        {
                            string id = acceptedIDs[i];
                            if (m.MapsetID == id)
                            {
                                // add to the other list
                                m_allMaps.Items.Add(lvi.Clone() as ListViewItem);
                                removedItems.Add(lvi);
                                break;
                            }
                        }
                    }

                    foreach (ListViewItem removed in removedItems)
                    {
                        m_groupMaps.Items.Remove(removed);
                    }

                    CallEventAsync(GroupMapsetsChangedEvent);
                }

                UseWaitCursor = false;
                Enabled = true;
            }
            catch (Exception x)
            {
                UseWaitCursor = false;
                Enabled = true;
                HandleException(x);
            }
            finally
            {
                m_allMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );
                m_groupMaps.AutoResizeColumns( ColumnHeaderAutoResizeStyle.ColumnContent );

                m_allMaps.ResumeLayout();
                m_allMaps.EndUpdate();
                m_groupMaps.ResumeLayout();
                m_groupMaps.EndUpdate();
            }
        }

        /// <summary>
        /// Builds the data for BeginGetMapsetLists by splitting every mapset into group members and
        /// non-members. With no group ID, g stays null and every mapset lands in the all list. For
        /// an admin group, every mapset counts as a member. Otherwise membership is a linear match
        /// of MapsetID against the group's ResourceIDs: with mapsets A, B, C and ResourceIDs {B},
        /// the group gets [B] and the all list gets [A, C].
        /// </summary>
        internal PrivMapList GetMapsetLists(string groupID)
        {
            RCMapset[] incoming = this.MapClient.ListMapsets();
            RCGroup g = null;
            if (string.IsNullOrEmpty(groupID) == false)
                g = UserClient.GetGroup(groupID);

            List<RCMapset> allMaps = new List < RCMapset>();
            List<RCMapset> groupMaps = new List<RCMapset>();
            
            // Recomputed on every fetch, so the admin flag always reflects the most recently
            // loaded group.
            m_isAdmin = g != null && g.IsAdminGroup == true;
            bool isIn;
            foreach (RCMapset x in incoming)
            {
                isIn = false;
                if (g != null)
                {
                    if (g.IsAdminGroup == true)
                        isIn = true;
                    else
                    {
                        foreach (string r in g.ResourceIDs)
                        {
                            if (x.MapsetID == r)
                            {
                                isIn = true;
                                break;
                            }
                        }
                    }
                }

                if( isIn == true )
                {
                    groupMaps.Add( x );
                }
                else
                {
                    allMaps.Add( x );
                }
            }

            return new PrivMapList(groupMaps.ToArray(), allMaps.ToArray());
        }

        /// <summary>
        /// Pairs the two partitioned arrays so a single async result can carry both lists to
        /// OnMapsetsListed.
        /// </summary>
        internal sealed class PrivMapList
        {
            public PrivMapList(RCMapset[] group, RCMapset[] all)
            {
                ParamCheck.NotNull(group);
                ParamCheck.NotNull(all);

                m_groupMapsets = group;
                m_allMapsets = all;
            }

            public RCMapset[] GroupMapsets
            {
                get { return m_groupMapsets; }
            }

            public RCMapset[] AllMapsets
            {
                get { return m_allMapsets; }
            }

            private RCMapset[]  m_groupMapsets;
            private RCMapset[]  m_allMapsets;
        }

        #endregion

        #region Public events

        /// <summary>
        /// Handlers are kept in the base class's handler store under GroupMapsetsChangedEvent
        /// rather than in a field.
        /// </summary>
        public event EventHandler GroupMapsetsChanged
        {
            add { AddHandler(GroupMapsetsChangedEvent, value); }
            remove { RemoveHandler(GroupMapsetsChangedEvent, value); }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Does nothing when not logged in. With no group ID it just empties both lists without a
        /// request. Otherwise it disables the control and starts the fetch, and OnMapsetsListed
        /// re-enables it when the fetch completes.
        /// </summary>
        public void RefreshMapsetList()
        {
            if ( IsLoggedIn == false)
                return;

            if (string.IsNullOrEmpty(m_groupID))
            {
                m_allMaps.Items.Clear();
                m_groupMaps.Items.Clear();
            }
            else
            {
                Enabled = false;
                UseWaitCursor = true;

                try
                {
                    // The async state is null here; OnMapsetsListed takes everything it needs from
                    // the result.
                    BeginGetMapsetLists(m_groupID, new AsyncCallback(OnMapsetsListed), null);
                }
                catch (Exception x)
                {
                    UseWaitCursor = false;
                    Enabled = true;

                    HandleException(x);
                }
            }
        }

        [DefaultValue(null)]
        [Browsable(false)]
        public string GroupID
        {
            get
            {
                return m_groupID;
            }
            // Every assignment, including the same value again, triggers a refresh outside the
            // designer.
            set
            {
                m_groupID = value;
                if (IsInDesign == false)
                {
                    RefreshMapsetList();
                }
            }
        }

        [Category("Appearance")]
        [DefaultValue(View.List)]
        [Browsable(true)]
        public View View
        {
            get
            {
                // Only the all list is read; the setter keeps both lists on the same view, so
                // either list would give the same value.
                return m_allMaps.View;
            }
            set
            {
                m_allMaps.View = value;
                m_groupMaps.View = value;
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        [DefaultValue(ColumnHeaderStyle.Clickable)]
        public ColumnHeaderStyle HeaderStyle
        {
            get
            {
                return m_allMaps.HeaderStyle;
            }
            set
            {
                m_allMaps.HeaderStyle = value;
                m_groupMaps.HeaderStyle = value;
            }
        }

        [DefaultValue(true)]
        [Browsable(true)]
        [Category("Behavior")]
        public bool AllowColumnReorder
        {
            get
            {
                return m_allMaps.AllowColumnReorder;
            }
            set
            {
                m_allMaps.AllowColumnReorder = value;
                m_groupMaps.AllowColumnReorder = value;
            }
        }

        [Browsable(true)]
        [DefaultValue(SortOrder.Ascending)]
        [Category("Behavior")]
        public SortOrder SortOrder
        {
            get
            {
                return m_sorter.Order;
            }
            set
            {
                // Changes the shared sorter and then sorts both lists so they keep the same order.
                m_sorter.Order = value;
                m_allMaps.Sort();
                m_groupMaps.Sort();
            }
        }

        [DefaultValue("Name")]
        [Category("Behavior")]
        [Localizable(false)]
        [Browsable(true)]
        public string SortKey
        {
            get
            {
                // Compares the sorter's column with the name column's index, which is 0.
                if (m_sorter.SortColumn == m_colNameAll.Index)
                {
                    return "Name";
                }
                return string.Empty;
            }
            set
            {
                switch (value)
                {
                    case "Name":
                        m_sorter.SortColumn = m_colNameAll.Index;
                        break;
                    default:
                        // Any key other than "Name" also selects column 0, which is the name
                        // column. For example, setting "Size" sorts by name and the getter then
                        // returns "Name".
                        m_sorter.SortColumn = 0;
                        break;
                }
                m_allMaps.Sort();
                m_groupMaps.Sort();
            }
        }

        // Event handlers

        void OnColumnClick( object sender, ColumnClickEventArgs e )
        {
            // Clicking the current sort column flips the order; clicking another column sorts by
            // it ascending. Either way both lists are re-sorted, because they share one sorter.
            if (e.Column == m_sorter.SortColumn)
            {
                m_sorter.ToggleSortOrder();
            }
            else
            {
                m_sorter.SortColumn = e.Column;
                m_sorter.Order = SortOrder.Ascending;
            }
            m_allMaps.Sort();
            m_groupMaps.Sort();
        }  

        #endregion
    }
}
