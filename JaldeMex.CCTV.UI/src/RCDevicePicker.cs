/*
 * A two-list device picker: the left list holds devices outside a chosen group and the right list
 * holds that group's devices, and buttons move the selected devices between them. Outside design
 * time, setting GroupID calls RefreshDeviceList, which starts an asynchronous "GetDeviceLists"
 * request through the base class; OnDevicesListed then fills both lists on the UI thread from the
 * returned PrivDeviceList. The add and remove buttons send the selected device IDs to the user
 * service asynchronously, and their completion handlers move the matching rows across and raise
 * GroupDevicesChanged. The control is disabled with a wait cursor while a request runs and
 * re-enabled when it finishes or fails. Both lists share one sorter, so sort settings apply to
 * both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
  public class RCDevicePicker : JaldeMex.CCTV.UI.RCDeviceControl
  {
    /// <summary>
    /// Key under which GroupDevicesChanged handlers are stored and raised; the event accessors and
    /// both completion handlers must use this same string.
    /// </summary>
    private const string GroupDevicesChangedEvent = "GroupDevicesChanged";

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.ListView m_allDevices;
    private System.Windows.Forms.ListView m_groupDevices;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button m_addDevices;
    private System.Windows.Forms.Button m_removeDevices;
    private System.Windows.Forms.ColumnHeader m_colTypeAll;
    private System.Windows.Forms.ColumnHeader m_colNameAll;
    private System.Windows.Forms.ColumnHeader m_colLocationAll;
    private System.Windows.Forms.ColumnHeader m_colTypeGroup;
    private System.Windows.Forms.ColumnHeader m_colNameGroup;
    private System.Windows.Forms.ColumnHeader m_colLocationGroup;
    /// <summary>
    /// Group being edited. When it is null or empty, refreshing clears both lists and the add and
    /// remove buttons stay disabled.
    /// </summary>
    private String m_groupID;
    /// <summary>
    /// Set by GetDeviceLists when the group is an admin group; OnAllDevicesSelected then blocks any
    /// selection in the left list.
    /// </summary>
    private bool m_isAdmin;
    /// <summary>
    /// One sorter instance is assigned to both lists, so a column index refers to the same column
    /// in each because both lists add Name, Location and Type in that order.
    /// </summary>
    private JaldeMex.CCTV.UI.RCListViewSorter m_sorter;

    //--//

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDevicePicker));
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.m_allDevices = new System.Windows.Forms.ListView();
      this.m_colNameAll = new System.Windows.Forms.ColumnHeader();
      this.m_colLocationAll = new System.Windows.Forms.ColumnHeader();
      this.m_colTypeAll = new System.Windows.Forms.ColumnHeader();
      this.m_groupDevices = new System.Windows.Forms.ListView();
      this.m_colNameGroup = new System.Windows.Forms.ColumnHeader();
      this.m_colLocationGroup = new System.Windows.Forms.ColumnHeader();
      this.m_colTypeGroup = new System.Windows.Forms.ColumnHeader();
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_addDevices = new System.Windows.Forms.Button();
      this.m_removeDevices = new System.Windows.Forms.Button();
      this.tableLayoutPanel1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      //
      // tableLayoutPanel1
      //
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.m_allDevices, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.m_groupDevices, 2, 0);
      this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      //
      // m_allDevices
      //
      this.m_allDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colNameAll,
            this.m_colLocationAll,
            this.m_colTypeAll});
      resources.ApplyResources(this.m_allDevices, "m_allDevices");
      this.m_allDevices.FullRowSelect = true;
      this.m_allDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.m_allDevices.Name = "m_allDevices";
      this.m_allDevices.UseCompatibleStateImageBehavior = false;
      this.m_allDevices.View = System.Windows.Forms.View.Details;
      this.m_allDevices.SelectedIndexChanged += new System.EventHandler(this.OnAllDevicesSelected);
      this.m_allDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
      //
      // m_colNameAll
      //
      resources.ApplyResources(this.m_colNameAll, "m_colNameAll");
      //
      // m_colLocationAll
      //
      resources.ApplyResources(this.m_colLocationAll, "m_colLocationAll");
      //
      // m_colTypeAll
      //
      resources.ApplyResources(this.m_colTypeAll, "m_colTypeAll");
      //
      // m_groupDevices
      //
      this.m_groupDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colNameGroup,
            this.m_colLocationGroup,
            this.m_colTypeGroup});
      resources.ApplyResources(this.m_groupDevices, "m_groupDevices");
      this.m_groupDevices.FullRowSelect = true;
      this.m_groupDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.m_groupDevices.Name = "m_groupDevices";
      this.m_groupDevices.UseCompatibleStateImageBehavior = false;
      this.m_groupDevices.View = System.Windows.Forms.View.Details;
      this.m_groupDevices.SelectedIndexChanged += new System.EventHandler(this.OnGroupDevicesSelected);
      this.m_groupDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
      //
      // m_colNameGroup
      //
      resources.ApplyResources(this.m_colNameGroup, "m_colNameGroup");
      //
      // m_colLocationGroup
      //
      resources.ApplyResources(this.m_colLocationGroup, "m_colLocationGroup");
      //
      // m_colTypeGroup
      //
      resources.ApplyResources(this.m_colTypeGroup, "m_colTypeGroup");
      //
      // panel1
      //
      this.panel1.Controls.Add(this.m_addDevices);
      this.panel1.Controls.Add(this.m_removeDevices);
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Name = "panel1";
      //
      // m_addDevices
      //
      resources.ApplyResources(this.m_addDevices, "m_addDevices");
      this.m_addDevices.Name = "m_addDevices";
      this.m_addDevices.UseVisualStyleBackColor = true;
      this.m_addDevices.Click += new System.EventHandler(this.OnAddDevicesToGroup);
      //
      // m_removeDevices
      //
      resources.ApplyResources(this.m_removeDevices, "m_removeDevices");
      this.m_removeDevices.Name = "m_removeDevices";
      this.m_removeDevices.UseVisualStyleBackColor = true;
      this.m_removeDevices.Click += new System.EventHandler(this.OnRemoveDevicesClick);
      //
      // RCDevicePicker
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "RCDevicePicker";
      this.tableLayoutPanel1.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Field initializers run before the constructor body, so this lookup happens once per
    /// instance; the designer can replace it through UnknownDeviceTypeString.
    /// </summary>
    private String m_unknownTypeString = JaldeMex.CCTV.RCConstLookup.GetLocalized("Unknown");
    private String m_noLocationString = "";

    //--//

    public RCDevicePicker()
    {
      InitializeComponent();
      m_sorter = new RCListViewSorter();
      // The Name column is first in the column order, so its Index is 0 and the initial sort is by
      // name.
      m_sorter.SortColumn = m_colNameAll.Index;
      m_allDevices.ListViewItemSorter = m_sorter;
      m_groupDevices.ListViewItemSorter = m_sorter;
      m_allDevices.Sort();
      m_groupDevices.Sort();
    }

    //--//

    private RCUserClient UserClient
    {
      // The client is fetched again on every access and cast with as, so a service client of
      // another type gives null here.
      get { return base.Client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient; }
    }

    private void OnDevicesListed(IAsyncResult asyncResult)
    {
      // The completion may arrive on a worker thread; BeginInvoke re-enters this method on the UI
      // thread before any control is touched.
      if (InvokeRequired)
      {
        BeginInvoke(new AsyncCallback(OnDevicesListed), asyncResult);
        return;
      }

      try
      {
			// EndGetDeviceLists rethrows a failed request here, which skips the list updates and
			// goes to the catch.
			PrivDeviceList dls = this.EndGetDeviceLists(asyncResult);

	    LayoutGroupDevices( dls );
	    LayoutAllDevices( dls );

        // These two lines re-enable the control after RefreshDeviceList disabled it; the catch
        // does the same so a failed fetch does not leave it locked.
        this.UseWaitCursor = false;
        this.Enabled = true;
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
    }

    /// <summary>
    /// Fills the left list from PrivDeviceList.AllDevices, which GetDeviceLists fills with the
    /// devices outside the group. Each row keeps its RCDevice in Tag so the add and remove handlers
    /// can read DeviceID back.
    /// </summary>
    private void LayoutAllDevices( PrivDeviceList devLists )
    {
      m_allDevices.SuspendLayout();
      m_allDevices.BeginUpdate();
      try
      {
        m_allDevices.Items.Clear();

        if (devLists.AllDevices != null)
        {
          foreach (RCDevice device in devLists.AllDevices)
          {
            string type;
            string name;
            string location;

            FormatDevice(device, out name, out location, out type);
            ListViewItem li = new ListViewItem(name);
            li.SubItems.Add(location);
            li.SubItems.Add(type);
            li.Tag = device;
            m_allDevices.Items.Add(li);
          }
        }
      }
      finally
      {
        // Columns are resized and updating resumed in finally, so the list is repainted even if
        // formatting a device throws.
        m_allDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_allDevices.EndUpdate();
        m_allDevices.ResumeLayout();
      }
    }

    /// <summary>
    /// Same as LayoutAllDevices but for devices inside the group.
    /// </summary>
    private void LayoutGroupDevices( PrivDeviceList devLists )
    {
      m_groupDevices.SuspendLayout();
      m_groupDevices.BeginUpdate();
      try
      {
        m_groupDevices.Items.Clear();

        if (devLists.GroupDevices != null)
        {
          foreach (RCDevice device in devLists.GroupDevices)
          {
            string type;
            string name;
            string location;

            FormatDevice(device, out name, out location, out type);
            ListViewItem li = new ListViewItem(name);
            li.SubItems.Add(location);
            li.SubItems.Add(type);
            li.Tag = device;
            m_groupDevices.Items.Add(li);
          }
        }
      }
      finally
      {
        m_groupDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_groupDevices.EndUpdate();
        m_groupDevices.ResumeLayout();
      }
    }

    private IAsyncResult BeginGetDeviceLists(String groupID, System.AsyncCallback callback, Object asyncState)
    {
      return this.DoBeginInvoke("GetDeviceLists", new Object[] { groupID }, callback, asyncState);
    }

    private PrivDeviceList EndGetDeviceLists(IAsyncResult asyncResult)
    {
      return this.DoEndInvoke("GetDeviceLists", asyncResult) as PrivDeviceList;
    }


    /// <summary>
    /// Collects the DeviceIDs of the selected left-hand rows and starts the add request. The ID
    /// array is also passed as the async state so OnResourcesAdded knows which rows to move. The
    /// catch only covers failures raised while starting the request; later failures reach the
    /// callback.
    /// </summary>
    private void OnAddDevicesToGroup(object sender, EventArgs e)
    {
      this.UseWaitCursor = true;
      this.Enabled = false;
      try
      {
        System.Collections.Generic.List<string> devList = new List<string>();

        foreach (ListViewItem lvi in m_allDevices.SelectedItems)
        {
          RCDevice device = lvi.Tag as RCDevice;
          devList.Add(device.DeviceID);
        }

        UserClient.BeginAddResourcesToGroup(devList.ToArray(), m_groupID, new AsyncCallback(OnResourcesAdded), devList.ToArray());
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
    }

    /// <summary>
    /// Moves rows only after EndAddResourcesToGroup succeeds, so a failed request leaves both lists
    /// as they were.
    /// </summary>
    private void OnResourcesAdded(IAsyncResult asyncResult)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new AsyncCallback(OnResourcesAdded), asyncResult);
        return;
      }

      m_allDevices.BeginUpdate();
      m_allDevices.SuspendLayout();
      m_groupDevices.BeginUpdate();
      m_groupDevices.SuspendLayout();
      try
      {
        UserClient.EndAddResourcesToGroup(asyncResult);

        // The state is the ID array built in OnAddDevicesToGroup. For example, IDs {"B"} against
        // left rows A, B, C copies B to the right list and then removes it from the left.
        string[] devList = asyncResult.AsyncState as string[];
        if (devList != null)
        {
          System.Collections.Generic.List<ListViewItem> removalList = new List<ListViewItem>();
          foreach (ListViewItem lvi in m_allDevices.Items)
          {
            RCDevice device = lvi.Tag as RCDevice;
            for (int iDev = 0; iDev < devList.Length; iDev++)
            {
              if (device.DeviceID == devList[iDev])
              {
                    // A ListViewItem can belong to only one ListView, so a clone is added and the
                    // original is removed from the source list.
                    m_groupDevices.Items.Add(lvi.Clone() as ListViewItem);
                removalList.Add(lvi);
                break;
              }
            }
          }
          // Matches are gathered first and removed after the walk, so the collection is not
          // changed while it is being enumerated.
          foreach (ListViewItem lvi in removalList)
          {
            m_allDevices.Items.Remove(lvi);
          }
          CallEventAsync(GroupDevicesChangedEvent);
        }

        this.UseWaitCursor = false;
        this.Enabled = true;
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
      finally
      {
        // Runs on success and on failure, closing the BeginUpdate and SuspendLayout pairs opened
        // above.
        m_allDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_groupDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

        m_allDevices.ResumeLayout();
        m_allDevices.EndUpdate();
        m_groupDevices.ResumeLayout();
        m_groupDevices.EndUpdate();
      }
    }

    private void OnAllDevicesSelected(object sender, EventArgs e)
    {
      // In an admin group every device counts as a member, so the left list offers nothing to add
      // and any selection there is dropped at once.
      if (m_isAdmin)
      {
        m_allDevices.SelectedItems.Clear();
      }
      // Add needs a group and at least one selected row; after the admin clear above the count is
      // 0, so the button stays disabled.
      m_addDevices.Enabled = !String.IsNullOrEmpty(m_groupID) && m_allDevices.SelectedItems.Count > 0;
    }

    private void OnGroupDevicesSelected(object sender, EventArgs e)
    {
      m_removeDevices.Enabled = !String.IsNullOrEmpty(m_groupID) && m_groupDevices.SelectedItems.Count > 0;
    }

    private void OnColumnClick(object sender, ColumnClickEventArgs e)
    {
      // Clicking the current sort column flips its direction; clicking another column sorts by it
      // ascending. Because the sorter is shared, a click in either list re-sorts both.
      if (e.Column == m_sorter.SortColumn)
      {
        m_sorter.ToggleSortOrder();
      }
      else
      {
        m_sorter.SortColumn = e.Column;
        m_sorter.Order = System.Windows.Forms.SortOrder.Ascending;
      }
      m_allDevices.Sort();
      m_groupDevices.Sort();
    }

    /// <summary>
    /// Mirror of OnAddDevicesToGroup for the right list: the selected DeviceIDs go to the remove
    /// request and are also passed as state to OnResourcesRemoved.
    /// </summary>
    private void OnRemoveDevicesClick(object sender, EventArgs e)
    {
      this.UseWaitCursor = true;
      this.Enabled = false;
      try
      {
        System.Collections.Generic.List<string> devList = new List<string>();

        foreach (ListViewItem lvi in m_groupDevices.SelectedItems)
        {
          RCDevice device = lvi.Tag as RCDevice;
          devList.Add(device.DeviceID);
        }

        UserClient.BeginRemoveResourcesFromGroup(devList.ToArray(), m_groupID, new AsyncCallback(OnResourcesRemoved), devList.ToArray());
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
    }

    /// <summary>
    /// Mirror of OnResourcesAdded: once the remove request succeeds, matching rows are cloned into
    /// the left list and dropped from the right list, and GroupDevicesChanged is raised.
    /// </summary>
    private void OnResourcesRemoved(IAsyncResult asyncResult)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new AsyncCallback(OnResourcesRemoved), asyncResult);
        return;
      }

      m_allDevices.BeginUpdate();
      m_allDevices.SuspendLayout();
      m_groupDevices.BeginUpdate();
      m_groupDevices.SuspendLayout();
      try
      {
        UserClient.EndRemoveResourcesFromGroup(asyncResult);

        string[] devList = asyncResult.AsyncState as string[];
        if (devList != null)
        {
          System.Collections.Generic.List<ListViewItem> removalList = new List<ListViewItem>();
          foreach (ListViewItem lvi in m_groupDevices.Items)
          {
            RCDevice device = lvi.Tag as RCDevice;
            for (int iDev = 0; iDev < devList.Length; iDev++)
            {
              if (device.DeviceID == devList[iDev])
              {
                m_allDevices.Items.Add(lvi.Clone() as ListViewItem);
                removalList.Add(lvi);
                break;
              }
            }
          }
          foreach (ListViewItem lvi in removalList)
          {
            m_groupDevices.Items.Remove(lvi);
          }
          CallEventAsync(GroupDevicesChangedEvent);
        }

        this.UseWaitCursor = false;
        this.Enabled = true;
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
      finally
      {
        m_allDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        m_groupDevices.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

        m_allDevices.ResumeLayout();
        m_allDevices.EndUpdate();
        m_groupDevices.ResumeLayout();
        m_groupDevices.EndUpdate();
      }
    }

    /// <summary>
    /// Produces the three column texts for one device; virtual so a subclass can change how rows
    /// read.
    /// </summary>
    protected virtual void FormatDevice(RCDevice device, out String name, out String location, out String type)
    {
      ParamCheck.NotNull(device);
      name = device.Name;
      location = device.Location;
      // A missing or empty location shows NoLocationString, which is empty by default.
      if (string.IsNullOrEmpty(location))
      {
        location = m_noLocationString;
      }
      // Complex devices take their display type from a device parameter, falling back to
      // UnknownDeviceTypeString when it is not set; other types are looked up as localized
      // strings.
      if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
      {
        type = device.GetStringValue("PelviVel.Devices.Param.ComplexFriendlyType.String", m_unknownTypeString);
      }
      else
      {
        type = JaldeMex.CCTV.RCConstLookup.GetLocalized(device.DeviceType);
      }
    }

    /// <summary>
    /// Splits every device from a blank query into members and non-members of the group. Example:
    /// devices A, B, C with ResourceIDs {"B"} give group [B] and others [A, C]; an admin group puts
    /// all three in the group; an empty groupID or null group leaves all three outside.
    /// </summary>
    internal PrivDeviceList GetDeviceLists(String groupID)
    {
      RCDeviceQuery query = new RCDeviceQuery();
      RCDevice[] devices = base.DeviceClient.QueryDevices(query);

      RCGroup group = null;
      if (!String.IsNullOrEmpty(groupID))
      {
        group = this.UserClient.GetGroup(groupID);
      }

      System.Collections.Generic.List<RCDevice> notInGroupList = new List<RCDevice>();
      System.Collections.Generic.List<RCDevice> inGroupList = new List<RCDevice>();

      m_isAdmin = (group != null && group.IsAdminGroup);
      foreach (RCDevice device in devices)
      {
        bool isInGroup = false;
        if (group != null)
        {
          if (group.IsAdminGroup)
          {
            isInGroup = true;
          }
          else
          {
            // A linear search of the group's IDs for each device, so the cost grows with devices
            // times resources.
            foreach (String resID in group.ResourceIDs)
            {
              if (device.DeviceID == resID)
              {
                isInGroup = true;
                break;
              }
            }
          }
        }
        if (isInGroup)
        {
          inGroupList.Add(device);
        }
        else
        {
          notInGroupList.Add(device);
        }
      }

      // Argument order matters: the members go to GroupDevices and the non-members to AllDevices.
      return new PrivDeviceList(inGroupList.ToArray(), notInGroupList.ToArray());
    }

    /// <summary>
    /// Result of one fetch, carrying both partitions from GetDeviceLists to the layout methods.
    /// </summary>
    internal sealed class PrivDeviceList
    {
      private RCDevice[] m_groupDevices;
      private RCDevice[] m_allDevices;

      public PrivDeviceList(RCDevice[] group, RCDevice[] all)
      {
        ParamCheck.NotNull(group);
        ParamCheck.NotNull(all);
        m_groupDevices = group;
        m_allDevices = all;
      }

      public RCDevice[] GroupDevices
      {
        get { return m_groupDevices; }
      }

      public RCDevice[] AllDevices
      {
        get { return m_allDevices; }
      }
    }

    [Category("Appearance")]
    [Localizable(true)]
    [Browsable(true)]
    public String NoLocationString
    {
      get { return m_noLocationString; }
      set { m_noLocationString = value; }
    }

    [Category("Appearance")]
    [Localizable(true)]
    [Browsable(true)]
    public String UnknownDeviceTypeString
    {
      get { return m_unknownTypeString; }
      set { m_unknownTypeString = value; }
    }

    /// <summary>
    /// Handlers go into the base class's store under GroupDevicesChangedEvent, which is the key
    /// CallEventAsync raises after devices are added or removed.
    /// </summary>
    public event EventHandler GroupDevicesChanged
    {
      add { AddHandler(GroupDevicesChangedEvent, value); }
      remove { RemoveHandler(GroupDevicesChangedEvent, value); }
    }

    //--//

    public void RefreshDeviceList()
    {
      // Does nothing when not logged in, so the lists keep their previous contents.
      if (!IsLoggedIn)
      {
        return;
      }
      // With no group there is nothing to fetch, so both lists are emptied without a request.
      if (String.IsNullOrEmpty(m_groupID))
      {
        m_allDevices.Items.Clear();
        m_groupDevices.Items.Clear();
        return;
      }

      // turn the Enable off by default...
      Enabled = false;
      this.UseWaitCursor = true;

      try
      {
        // OnDevicesListed re-enables the control; the catch here only handles a failure to start
        // the request.
        BeginGetDeviceLists(m_groupID, new AsyncCallback(OnDevicesListed), null);
      }
      catch (Exception x)
      {
        this.UseWaitCursor = false;
        this.Enabled = true;
        HandleException(x);
      }
    }

    [DefaultValue(null)]
    [Browsable(false)]
    public String GroupID
    {
      get { return m_groupID; }
      set
      {
        m_groupID = value;

        // At design time setting the ID only stores it, with no device query.
        if (!IsInDesign)
        {
          RefreshDeviceList();
        }
      }
    }

    [DefaultValue(System.Windows.Forms.View.Details)]
    [Category("Appearance")]
    [Browsable(true)]
    public View View
    {
      // The getter reads the left list, and the setter keeps both lists the same. HeaderStyle and
      // AllowColumnReorder below follow the same pattern.
      get { return m_allDevices.View; }
      set
      {
        m_allDevices.View = value;
        m_groupDevices.View = value;
      }
    }

    [DefaultValue(ColumnHeaderStyle.None)]
    [Category("Behavior")]
    [Browsable(true)]
    public ColumnHeaderStyle HeaderStyle
    {
      get { return m_allDevices.HeaderStyle; }
      set
      {
        m_allDevices.HeaderStyle = value;
        m_groupDevices.HeaderStyle = value;
      }
    }

    [DefaultValue(true)]
    [Category("Behavior")]
    [Browsable(true)]
    public bool AllowColumnReorder
    {
      get { return m_allDevices.AllowColumnReorder; }
      set
      {
        m_allDevices.AllowColumnReorder = value;
        m_groupDevices.AllowColumnReorder = value;
      }
    }

    [DefaultValue(SortOrder.Ascending)]
    [Category("Behavior")]
    [Browsable(true)]
    public SortOrder SortOrder
    {
      get { return m_sorter.Order; }
      set
      {
        // Changing the direction re-sorts both lists immediately.
        m_sorter.Order = value;
        m_allDevices.Sort();
        m_groupDevices.Sort();
      }
    }

    [DefaultValue("Name")]
    [Category("Behavior")]
    [Browsable(true)]
    [Localizable(false)]
    public String SortKey
    {
      get
      {
        // The shared column index is mapped back to a name; an index that matches no known column
        // gives an empty string.
        if (m_sorter.SortColumn == m_colNameAll.Index)
        {
          return @"Name";
        }
        if (m_sorter.SortColumn == m_colLocationAll.Index)
        {
          return @"Location";
        }
        if (m_sorter.SortColumn == m_colTypeAll.Index)
        {
          return @"DeviceType";
        }
        return String.Empty;
      }
      set
      {
        switch(value)
        {
          case "Name" :
            m_sorter.SortColumn = m_colNameAll.Index;
            break;
          case "Location" :
            m_sorter.SortColumn = m_colLocationAll.Index;
            break;
          case "DeviceType" :
            m_sorter.SortColumn = m_colTypeAll.Index;
            break;
          // Any other value, including null, sorts by column 0, which is the Name column.
          default :
            m_sorter.SortColumn = 0;
            break;
        }
        m_allDevices.Sort();
        m_groupDevices.Sort();
      }
    }
  }
}
