/*
 * Lets the user pick an XML device file and an XML user and group file, reads them, and adds to
 * the connected server only the devices, groups and users that are not already there. It then
 * shows a per-item report in a progress dialog. The Import button starts a worker thread that
 * handles devices first and users second, so group resources can be resolved against the device
 * list queried again after the device import. Devices that carry complex alarm logic are held back
 * until all other devices exist; their logic is then pointed at the new device IDs by full name.
 * The worker and the UI share the instance fields: closing the progress dialog sets a cancel flag
 * that the worker checks between items, and UI-only work is sent back to the UI thread with
 * Invoke.
 */
namespace JaldeMex.CCTV.UI {
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Drawing;
  using System.Xml;
  using System.Xml.Serialization;
  using System.Threading;
  using JaldeMex.CCTV;
  using JaldeMex.CCTV.UI.Properties;

  /// <summary>
  /// Import specific files that contain RCGroups, RCUsers and RCDevices and upon importing
  /// shows a report about which RCGroups, RCUsers and RCDevices have been successfully
  /// added or skipped due to already existing at this JaldeMex installation.
  /// </summary>
  public class RCImportCtrl : RCImportExportBase {
    /// <summary>
    /// Signature used to run ShowImportReport again on the UI thread.
    /// </summary>
    protected delegate void voidDelegate();
    /// <summary>
    /// Signature the error message methods use to move themselves onto the UI thread.
    /// </summary>
    private delegate void ShowMsgDelegate();
    
    /// <summary>
    /// Set when the progress dialog closes before the report removes its closing handler; every
    /// import loop checks it and returns early.
    /// </summary>
    private bool m_userCancel;
    /// <summary>
    /// Set when the user file could not be read or a single user could not be added; together with
    /// m_deviceFailed it makes the report call Failed instead of Done.
    /// </summary>
    private bool m_userFailed;
    /// <summary>
    /// Set when the device file could not be read or a single device could not be added.
    /// </summary>
    private bool m_deviceFailed;
    /// <summary>
    /// Set only when the user file did not deserialize to a UserList; it switches the report to the
    /// users failure text.
    /// </summary>
    private bool m_usersFailed;
    /// <summary>
    /// Set only when the device file did not deserialize to a DeviceList; it switches the report to
    /// the devices failure text and leaves out the device result lines.
    /// </summary>
    private bool m_devicesFailed;
    /// <summary>
    /// Devices on the server after the device phase; GetDeviceID searches it to turn resource full
    /// names into device IDs.
    /// </summary>
    private RCDevice[] m_currentDevices;
    /// <summary>
    /// Snapshot of users taken before any user is added; an imported user whose name matches one of
    /// them is skipped.
    /// </summary>
    private RCUser[] m_currentUsers;
    /// <summary>
    /// Snapshot of groups taken before any group is added, used to skip groups that already exist.
    /// </summary>
    private RCGroup[] m_currentGroups;
    /// <summary>
    /// Groups queried again after the imported groups were added, so GetGroupID can also find the
    /// new ones.
    /// </summary>
    private RCGroup[] m_groupList;
    /// <summary>
    /// Maps each device display name to the status header shown for it in the report.
    /// </summary>
    private Dictionary<string, string> m_deviceSuccess;
    /// <summary>
    /// Maps each group or user name to its status header. Groups are added with Add and users are
    /// written by indexer, so a user with the same name as a group replaces that group's entry.
    /// </summary>
    private Dictionary<string, string> m_userSuccess;
    /// <summary>
    /// The deserialized device list of the current run; RestoreChildDevices and
    /// ImportPostponedDevices read child items and original IDs from it.
    /// </summary>
    private DeviceList m_devicesList;
    /// <summary>
    /// Devices whose complex alarm logic has to wait until all plain devices exist.
    /// </summary>
    private List<DeviceListItem> m_postponedDevicesList;
    /// <summary>
    /// Maps an imported device name to its index in m_devicesList. It is written just before
    /// RestoreChildDevices, which reads it by the new device's name.
    /// </summary>
    private Dictionary<string, int> m_devicesListIndex;
    /// <summary>
    /// Created anew on each Import click; the worker reports progress and the final result through
    /// it.
    /// </summary>
    private RCImportExportProgressDialog m_progressDlg;
    private Thread m_importThread;
    /// <summary>
    /// Paths captured on the UI thread before the worker starts. Each is null when its text box is
    /// disabled, so the worker never reads the controls for them.
    /// </summary>
    private String m_devicesFile;
    private String m_usersFile;
    /// <summary>
    /// Assigned from the thread argument, which is this instance; InsertDevices reports progress
    /// through it.
    /// </summary>
    private static RCImportCtrl m_self;
    private IContainer components;
    private Button m_buttonImport;
    private CheckBox m_checkUsers;
    private CheckBox m_checkDevices;
    private Button m_buttonBrowseDevices;
    private TextBox m_textUsers;
    private Label m_labelUsers;
    private TextBox m_textDevices;
    private Label m_labelDevices;
    private Button m_buttonBrowseUsers;
    private ToolTip m_toolTip;
    /// <summary>
    /// Shared by both browse dialogs. Each successful pick moves it to the chosen file's folder, so
    /// the other dialog opens there too. It starts in the user's documents folder.
    /// </summary>
    private string m_initialDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

    /// <summary>
    /// Creates an instance of <see cref="JaldeMex.CCTV.UI.RCImportCtrl"/> to let the user import files
    /// that contain RCGroup, RCUser and RCDevice elements.
    /// </summary>
    /// <seealso cref="RCGroup"/>
    /// <seealso cref="RCUser"/>
    /// <seealso cref="RCDevice"/>
    /// <seealso cref="RCImportExportBase"/>
    /// <seealso cref="RCExportCtrl"/>
    public RCImportCtrl() {
      // Builds the controls; both options start checked and enabled until CheckClient disables
      // them.
      InitializeComponent();
    }

    /// <summary>
    /// Checks and disables the role of users or devices, depending on the <see cref="P:DeviceClient"/>
    /// and <see cref="P:UserClient"/> properties has been set (connected to a JaldeMex instance) or not.
    /// </summary>
    public void CheckClient() {
      // This method only disables options. Nothing here enables an option again if a client is set
      // later. Once the text box is disabled, OnButtonImportClick captures a null path for that
      // part.
      if(this.DeviceClient == null) {
        m_checkDevices.Enabled = false;
        m_checkDevices.Checked = false;
        m_textDevices.Enabled = false;
        m_buttonBrowseDevices.Enabled = false;
      }

      if(this.UserClient == null) {
        m_checkUsers.Enabled = false;
        m_checkUsers.Checked = false;
        m_textUsers.Enabled = false;
        m_buttonBrowseUsers.Enabled = false;
      }
    }

    /// <summary>
    /// Overrides the current visual settings for its buttons.
    /// </summary>
    /// <param name="flatStyle">The new flat style. Default value: Flat.</param>
    /// <param name="flatButtonAppearance">The new flat button appearance.</param>
    /// <param name="font">The new font. Default value: "Arial", 10</param>
    /// <param name="color">A <see cref="System.Drawing.Color"/> for setting the new background color.</param>
    public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color) {
      // The same flat appearance values are copied to all three buttons. The Import button's
      // resulting style is later passed on to the progress dialog.
      List<Button> buttons = new List<Button>();
      buttons.Add(m_buttonBrowseDevices);
      buttons.Add(m_buttonBrowseUsers);
      buttons.Add(m_buttonImport);
      foreach(Button button in buttons) {
        button.FlatStyle = flatStyle;
        button.Font = font;
        button.FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
        button.FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
        button.FlatAppearance.CheckedBackColor = flatButtonAppearance.CheckedBackColor;
        button.FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
        button.FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
        button.BackColor = color;
      }
    }

    /// <summary>
    /// Overrides the current visual settings for the form.
    /// </summary>
    /// <param name="backColor">The form's back color.</param>
    public void SetFormStyle(Color backColor) {
      this.BackColor = backColor;
    }

    void OnButtonImportClick(object sender, EventArgs e) {
      // Nothing happens unless at least one option is both checked and has a non-empty path. For
      // example, devices checked with an empty box and users unchecked returns here without
      // starting a thread.
      if(((!m_checkDevices.Checked) || (m_checkDevices.Checked && (m_textDevices.Text == String.Empty))) && ((!m_checkUsers.Checked) || (m_checkUsers.Checked && (m_textUsers.Text == String.Empty))))
        return;

      // All flags are cleared so a cancel or failure from an earlier run does not carry into this
      // one.
      m_userCancel = false;
      m_userFailed = false;
      m_deviceFailed = false;
      m_usersFailed = false;
      m_devicesFailed = false;

      this.UseWaitCursor = true;
      // The worker reads these strings instead of the controls. Enabled follows the check boxes
      // through the change handlers and CheckClient.
      m_devicesFile = m_textDevices.Enabled ? m_textDevices.Text : null;
      m_usersFile = m_textUsers.Enabled ? m_textUsers.Text : null;

      m_progressDlg = new RCImportExportProgressDialog(10, Resources.ImpprtImportingMsg, Resources.ImpprtImportingMsg);
      m_progressDlg.SetButtonStyle(m_buttonImport.FlatStyle, m_buttonImport.FlatAppearance, m_buttonImport.Font);
      // Closing the dialog while the worker runs counts as cancel. ShowImportReport removes this
      // handler before the dialog shows its final state.
      m_progressDlg.Closing += new CancelEventHandler(OnProgressDlgClosing);
      m_importThread = new Thread(new ParameterizedThreadStart(StartImportThread));
      // The control passes itself as the argument; StartImportThread stores it in m_self.
      m_importThread.Start(this);
      // ShowDialog blocks this handler while the worker runs. The modal loop keeps pumping
      // messages, so the worker's Invoke calls still run on the UI thread.
      m_progressDlg.ShowDialog();
    }

    void OnProgressDlgClosing(object sender, EventArgs e) {
      // This only raises the flag. The worker notices it at its next check between items, so an
      // add already in progress still completes.
      m_userCancel = true;
    }

    /// <summary>
    /// When tick is true the bar advances one step. Callers pass false for "importing" messages and
    /// true when an item is finished, so each item ticks once.
    /// </summary>
    void ProgressUpdate(String message, Boolean tick) {
      m_progressDlg.Inform(message);
      if(tick)
        m_progressDlg.Tick();
    }

    void ProgressSetDevicesSize(int length) {
      m_progressDlg.SetDeviceBarLength(length);
    }

    void ShowErrorUsers() {
      // Called from the worker. Invoke runs this method again on the UI thread and blocks the
      // worker until the message box is closed.
      if(InvokeRequired) {
        Invoke(new ShowMsgDelegate(ShowErrorUsers));
      } else {
        // Marks a failure so the report ends with Failed rather than Done.
        m_userFailed = true;
        MessageBox.Show(
          this,
          String.Format(Resources.ImportUsersFailMsg, m_textUsers.Text),
          Resources.ImportUsersFailCaption,
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
      }
    }

    void ShowErrorDevices() {
      if(InvokeRequired) {
        Invoke(new ShowMsgDelegate(ShowErrorDevices));
      } else {
        // Same pattern as ShowErrorUsers, for the device file.
        m_deviceFailed = true;
        MessageBox.Show(
          this,
          String.Format(Resources.ImportDevicesFailMsg, m_textDevices.Text),
          Resources.ImportDevicesFailCaption,
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
      }
    }

    void StartImportThread(object obj) {
      m_self = obj as RCImportCtrl;
      // Without a device client the existing list is empty, so no imported device counts as
      // already present.
      RCDevice[] currentDevices = this.DeviceClient != null ? this.DeviceClient.QueryDevices(new RCDeviceQuery()) : new RCDevice[0];

      if(!String.IsNullOrEmpty(m_devicesFile)) {
        // Deserialize returns null on any read or parse failure, so the type test also serves as
        // the success check.
        Object devicesDeserialized = this.Deserialize(m_devicesFile, typeof(DeviceList));
        if(devicesDeserialized is DeviceList) {
          InsertDevices((DeviceList)devicesDeserialized, currentDevices);
          // Queried again so the user phase sees the devices added just now, and group resources
          // that name them can be resolved.
          currentDevices = this.DeviceClient.QueryDevices(new RCDeviceQuery());
        } else {
          Invoke((MethodInvoker)delegate { this.UseWaitCursor = false; });
          m_devicesFailed = true;
          ShowErrorDevices();
        }
      }

      if(!String.IsNullOrEmpty(m_usersFile)) {
        Object usersDeserialized = this.Deserialize(m_usersFile, typeof(UserList));
        if(usersDeserialized is UserList) {
          // GetDeviceID reads this field, so it must be set before RetrieveUsers runs.
          m_currentDevices = currentDevices;
          RetrieveUsers((UserList)usersDeserialized);
        } else {
          Invoke((MethodInvoker)delegate { this.UseWaitCursor = false; });
          m_usersFailed = true;
          ShowErrorUsers();
        }
      }

      // Runs even after a cancel or failure; ShowImportReport moves itself to the UI thread.
      ShowImportReport();
      Invoke((MethodInvoker)delegate { this.UseWaitCursor = false; });
      // Raised after the report on both the success and the failure paths.
      CallEventAsync(ImportDoneEvent);
   }

    /// <summary>
    /// Returns the deserialized object, or null if anything fails: every exception, from opening
    /// the file through XML parsing, is swallowed. DTD processing is prohibited and no resolver is
    /// set, so a document with a DTD throws inside the try and yields null.
    /// </summary>
    Object Deserialize(String file, Type type) {
      Object returnObj = null;
      TextReader stream = null;
      try {
        XmlSerializer xs = new XmlSerializer(type);
        stream = new StreamReader(file);
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        returnObj = xs.Deserialize(XmlReader.Create(stream, settings));
      } catch {
        // Ignore problems here
      } finally {
        // Closes the reader whether or not deserialization succeeded.
        if(stream != null)
          stream.Close();
      }
      return returnObj;
    }

    protected void ShowImportReport() {
      // Called from the worker thread. It runs itself again on the UI thread and returns, so the
      // body runs only there.
      if(InvokeRequired) {
        Invoke(new voidDelegate(ShowImportReport));
        return;
      }
      // The device section comes first and the users section is appended after it. Each section
      // either states that its file failed or lists one line per item.
      String messageStr = String.Empty;
      if(m_devicesFailed) {
        messageStr = Resources.ImportAddDevFailMsg;
      } else if(m_textDevices.Enabled && m_textDevices.Text != String.Empty) {
        String resultStr = Resources.ImportAddDevDoneMsg;
        // Each entry becomes one line built from ImportDoneLinePattern, with the status header as
        // the first argument and the name as the second.
        foreach(KeyValuePair<String, String> pair in m_deviceSuccess)
          resultStr += String.Format(Environment.NewLine + Resources.ImportDoneLinePattern, pair.Value, pair.Key);
        messageStr = messageStr + Environment.NewLine + Environment.NewLine + resultStr;
      }
      if(m_usersFailed) {
        messageStr = messageStr + Environment.NewLine + Resources.ImportAddUsersFailMsg;
      } else if(m_textUsers.Enabled && m_textUsers.Text != String.Empty) {
        // After a cancel the report stops here and leaves the dialog as it is.
        if(m_userCancel)
          return;
        String resulStr = Resources.ImportAddUsersGroupsDoneMsg;
        foreach(KeyValuePair<String, String> pair in m_userSuccess)
          resulStr += String.Format(Environment.NewLine + Resources.ImportDoneLinePattern, pair.Value, pair.Key);
        messageStr = messageStr + Environment.NewLine + Environment.NewLine + resulStr;
      }
      m_progressDlg.Inform(messageStr);
      // Removed before the final state so closing the finished dialog is not taken as a cancel.
      // Removing with a new delegate works because delegates for the same target and method
      // compare equal.
      m_progressDlg.Closing -= new CancelEventHandler(OnProgressDlgClosing);
      m_progressDlg.Message = Resources.ImportDoneText;


      // Per-item failures and unreadable files choose the failed state; skipped items do not count
      // as failures.
      if(m_deviceFailed || m_userFailed)
        m_progressDlg.Failed();
      else
        m_progressDlg.Done();
    }

    /// <summary>
    /// Keeps the path box and browse button enabled exactly when the box is checked.
    /// OnButtonImportClick relies on Enabled to decide which file to import.
    /// </summary>
    void OnCheckUsersChanged(object sender, EventArgs e) {
      if(!m_checkUsers.Checked) {
        m_textUsers.Enabled = false;
        m_buttonBrowseUsers.Enabled = false;
      } else {
        m_textUsers.Enabled = true;
        m_buttonBrowseUsers.Enabled = true;
      }
    }

    void OnCheckDevicesChanged(object sender, EventArgs e) {
      if(!m_checkDevices.Checked) {
        m_textDevices.Enabled = false;
        m_buttonBrowseDevices.Enabled = false;
      } else {
        m_textDevices.Enabled = true;
        m_buttonBrowseDevices.Enabled = true;
      }
    }

    /// <summary>
    /// Restores the <see cref="RCGroup"/> and <see cref="RCUser"/> items from the imported list.
    /// </summary>
    /// <param name="list">The list with users and groups.</param>
    private void RetrieveUsers(UserList list) {
      // The bar is resized to one step per group plus one per user; for example, 3 groups and 5
      // users give 8 steps.
      m_progressDlg.Reset();
      m_progressDlg.SetDeviceBarLength(list.Groups.Length + list.Users.Length);
      ProgressUpdate(Resources.ImportUsersStartMsg, true);
      m_userSuccess = new Dictionary<String, String>();

      // Both snapshots are taken before anything is added, so matches are against the state at the
      // start of this phase.
      this.m_currentUsers = this.UserClient.QueryUsers(new RCUserQuery());
      this.m_currentGroups = this.UserClient.QueryGroups(new RCGroupQuery());
      List<RCGroup> groups = new List<RCGroup>();
      foreach(GroupItem item in list.Groups) {
        Boolean alreadyThere = false;
        #region Filter Groups
        // Matching is by exact group name only. A match is recorded as skipped, and nothing from
        // that imported group is applied.
        foreach(RCGroup group in this.m_currentGroups) {
          if(group.GroupName == item.Name) {
            alreadyThere = true;
            m_userSuccess.Add(item.Name, Resources.ImportSkippedHeader);
            ProgressUpdate(Resources.ImportGroupSkippedMsg + item.Name, true);
            break;
          }
        }
        #endregion
        if(!alreadyThere) {
          #region Group's Resources
          Dictionary<String, String[]> permissions = new Dictionary<string, string[]>();
          // Each resource names a device by full name. Resources whose device is not in
          // m_currentDevices are dropped, and a null permission array is stored as an empty one.
          foreach(ResourceItem resource in item.Resources) {
            String deviceID = this.GetDeviceID(resource.Fullname);
            if(!String.IsNullOrEmpty(deviceID)) {
              if(resource.ResourcePermissions == null)
                permissions.Add(deviceID, new string[0]);
              else
                permissions.Add(deviceID, resource.ResourcePermissions);
            }
          }
          #endregion
          #region Authentication
          // The first object only supplies a GroupID. The second construction reuses it with the
          // imported name, privilege, per-device permissions and the item's own permissions.
          RCGroup authorization = new RCGroup(" ", 5000, new string[0], new string[0]);
          authorization = new RCGroup(authorization.GroupID, item.Name, Convert.ToInt32(item.Privilege), permissions, item.Permissions);
          groups.Add(authorization);
          #endregion
        }
      }
      // Groups are added only after all of them have been filtered and built. Each add first
      // checks for cancel, and a failing add is recorded as a failure without stopping the loop.
      // The report key for a success is the name returned by the server.
      foreach(RCGroup group in groups) {
        if(m_userCancel)
          return;
        try {
          this.m_userSuccess.Add(this.UserClient.AddGroup(group).GroupName, Resources.ImportSuccessHeader);
          ProgressUpdate(Resources.ImportGroupSuccessBody + group.GroupName, true);
        } catch {
          this.m_userSuccess.Add(group.GroupName, Resources.ImportFailureHeader);
          ProgressUpdate(Resources.ImportGroupFailureBody + group.GroupName, true);
        }
      }
      // Users are inserted after groups so a user's primary group can be one that was just
      // created.
      this.InsertUsers(list);
    }

    /// <summary>
    /// Inserts all the users that are pending.
    /// </summary>
    /// <param name="list">The list with users and groups.</param>
    private void InsertUsers(UserList list) {
      // Queried again so GetGroupID finds the groups added by RetrieveUsers.
      this.m_groupList = this.UserClient.QueryGroups(new RCGroupQuery());
      Dictionary<RCUser, UserListItem> usersPending = new Dictionary<RCUser, UserListItem>();
      foreach(UserListItem item in list.Users) {
        if(m_userCancel)
          return;

        Boolean alreadyThere = false;
        // Existing users are matched by exact username. A match overwrites the report entry as
        // skipped and adds nothing.
        foreach(RCUser user in this.m_currentUsers) {
          if(user.Username == item.Name) {
            alreadyThere = true;
            this.m_userSuccess[item.Name] = Resources.ImportSkippedHeader;
            ProgressUpdate(Resources.ImportUserSkippedBody + item.Name, true);
            break;
          }
        }
        if(!alreadyThere) {
          // As with groups, the first object only provides a UserID for the real one built from
          // the imported item.
          RCUser user = new RCUser(" ", " ");
          user = new RCUser(user.UserID, item.Name, item.FullName, true, item.PrimaryGroupName);
          user.SetParam("PelviVel.Users.Param.PasswordCreation.DateTime", new DateTime());
          // Periods are given in days as text; for example, "30" becomes a 30-day TimeSpan. An
          // empty or missing value leaves the parameter unset.
          if(!String.IsNullOrEmpty(item.PasswordExpiryPeriod))
            user.SetParam("PelviVel.Users.Param.PasswordExpiry.TimeSpan", TimeSpan.FromDays(Double.Parse(item.PasswordExpiryPeriod)));
          if(!String.IsNullOrEmpty(item.PasswordWarningPeriod))
            user.SetParam("PelviVel.Users.Param.PasswordWarning.TimeSpan", TimeSpan.FromDays(Double.Parse(item.PasswordWarningPeriod)));
          usersPending.Add(user, item);
        }
      }
      // Second pass: adds the users collected above. A failed add sets m_userFailed, so the report
      // ends in the failed state.
      foreach(KeyValuePair<RCUser, UserListItem> pairs in usersPending) {
        if(m_userCancel)
          return;
        try {
          // GetGroupID returns null when the primary group name is not among the groups queried at
          // the start of this method.
          RCUser user = this.UserClient.AddUser(pairs.Key, GetGroupID(pairs.Value.PrimaryGroupName));
          this.UserClient.SetUserPassword(user.UserID, null, user.Username);
          ProgressUpdate(Resources.ImportUserSuccesBody + pairs.Key.Username, true);
          m_userSuccess[pairs.Key.Username] = Resources.ImportSuccessHeader;
        } catch {
          this.m_userFailed = true;
          this.m_userSuccess[pairs.Key.Username] = Resources.ImportFailureHeader;
          ProgressUpdate(Resources.ImportUserFailureBody + pairs.Key.Username, true);
        }
      }
    }

    /// <summary>
    /// Gets the device ID of a given device name.
    /// </summary>
    /// <param name="deviceName">The device's full name.</param>
    /// <returns>The device's ID.</returns>
    private String GetDeviceID(String deviceName) {
      // Linear search by exact full name. It returns null when nothing matches, which makes
      // RetrieveUsers drop that resource.
      foreach(RCDevice device in this.m_currentDevices) {
        if(device.FullName == deviceName)
          return device.DeviceID;
      }
      return null;
    }

    /// <summary>
    /// Gets the group ID of a given group name.
    /// </summary>
    /// <param name="groupName">The group name.</param>
    /// <returns>The group's ID.</returns>
    private String GetGroupID(String groupName) {
      // Linear search by exact group name; returns null when nothing matches.
      foreach(RCGroup item in this.m_groupList) {
        if(item.GroupName == groupName)
          return item.GroupID;
      }
      return null;
    }

    /// <summary>
    /// Inserts all the new devices to the server.
    /// </summary>
    /// <param name="newDevices">A list of new devices.</param>
    /// <param name="currentDevices">A list of current devices, for comparison on restoring phase.</param>
    private void InsertDevices(DeviceList newDevices, RCDevice[] currentDevices) {
      if(newDevices == null)
        return;
      // Stored for RestoreChildDevices and ImportPostponedDevices, which run later in this same
      // call.
      m_devicesList = newDevices;
      // One step per imported device. Skipped, added, failed and postponed devices each tick once;
      // postponed ones tick in ImportPostponedDevices.
      m_progressDlg.SetDeviceBarLength(newDevices.Devices.Length);
      m_deviceSuccess = new Dictionary<String, String>();
      m_devicesListIndex = new Dictionary<string, int>();
      m_postponedDevicesList = new List<DeviceListItem>();
      m_self.ProgressUpdate(Resources.ImportDeviceStartMsg + Environment.NewLine, true);
      for(Int32 i = 0; i < newDevices.Devices.Length; i++) {
        if(m_userCancel)
          return;
        Boolean alreadyThere = false;
        // An imported device counts as present when an existing device has the same non-empty
        // network address and a matching complex type. In general that means the same protocol
        // type; for one specific complex type value it also needs the same full name, so several
        // such devices sharing an address are told apart by name.
        foreach(RCDevice dev in currentDevices) {
          String netAddress = dev.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", null);
          if(!String.IsNullOrEmpty(netAddress) && netAddress == newDevices.Devices[i].NetworkAddress) {
            String complexType = dev.GetStringValue("PelviVel.Devices.Param.ComplexType.String", null);
            if(complexType == "A6430B61F621480EB0FF9FA312262598") {
              // continue moves on to the next existing device rather than ending the search, so a
              // later one can still match.
              if(newDevices.Devices[i].FullName != dev.FullName)
                continue;
              alreadyThere = true;
              break;
            } else if(complexType == newDevices.Devices[i].ProtocolType) {
              alreadyThere = true;
              break;
            }
          }
        }
        if(alreadyThere) {
          String deviceName = String.Format(Resources.ImportDeviceNamePattern, newDevices.Devices[i].ProtocolFriendlyName, newDevices.Devices[i].Location, newDevices.Devices[i].Name);
          m_self.ProgressUpdate(Resources.ImportDeviceSkippingBody + deviceName, true);
          this.m_deviceSuccess.Add(deviceName, Resources.ImportDeviceSkippingHeader);
          continue;
        }

        // Display name used in the progress text and the report, built from the protocol friendly
        // name, location and name.
        String newDeviceName = String.Format(Resources.ImportDeviceNamePattern, newDevices.Devices[i].ProtocolFriendlyName, newDevices.Devices[i].Location, newDevices.Devices[i].Name);
        m_self.ProgressUpdate(Resources.ImportDevicesImportingBody + newDeviceName, false);
        try {
          // Optional parameters are added only when present, while PtzAddress is always sent, cast
          // to Int64.
          List<RCParam> list = new List<RCParam>();
          if(!String.IsNullOrEmpty(newDevices.Devices[i].UserName))
            list.Add(new RCParam("PelviVel.Devices.Param.Username.String", newDevices.Devices[i].UserName));
          if(!String.IsNullOrEmpty(newDevices.Devices[i].Password))
            list.Add(new RCParam("PelviVel.Devices.Param.Password.String", newDevices.Devices[i].Password));
          list.Add(new RCParam("PelviVel.Devices.Param.PtzAddress.Integer", (Int64)newDevices.Devices[i].PtzAddress));
          if(newDevices.Devices[i].PtzEnabledIndexes != null) {
            List<String> indexes = new List<String>(newDevices.Devices[i].PtzEnabledIndexes);
            list.Add(new RCParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray", indexes));
          }
          if(!String.IsNullOrEmpty(newDevices.Devices[i].PtzProtocol))
            list.Add(new RCParam("PelviVel.Devices.Param.PtzProtocol.String", newDevices.Devices[i].PtzProtocol));


          // Devices with complex alarm logic are not added now. Their logic refers to device IDs
          // that must first be mapped to the devices created in this loop.
          if(!String.IsNullOrEmpty(newDevices.Devices[i].ComplexAlarmLogic)) {
            m_postponedDevicesList.Add(newDevices.Devices[i]);
            this.ProgressUpdate(Resources.ImportDevicesPostponeAlarmBody + newDevices.Devices[i].FullName, false);
          } else {
            String deviceId = DeviceClient.AddComplexDevice(
              newDevices.Devices[i].ProtocolType,
              newDevices.Devices[i].ProtocolFriendlyName,
              newDevices.Devices[i].Name,
              newDevices.Devices[i].Location,
              newDevices.Devices[i].NetworkAddress,
              null,
              list.ToArray());
            // Must be written before RestoreChildDevices, which looks up the imported item by the
            // new device's name.
            m_devicesListIndex[newDevices.Devices[i].Name] = i;
            // The child devices found under the new device then get their settings overwritten
            // from the imported item.
            RestoreChildDevices(DeviceClient.GetDeviceInfo(deviceId));

            this.m_deviceSuccess.Add(newDeviceName, Resources.ImportDeviceSuccesHeader);
            m_self.ProgressUpdate(Resources.ImportDeviceSuccessBody + newDeviceName, true);
          }
        } catch(Exception e) {
          this.m_deviceFailed = true;
          this.m_deviceSuccess.Add(newDeviceName, Resources.ImportDeviceFailureHeader);
          m_self.ProgressUpdate(Resources.ImportDeviceFailureBody + newDeviceName, true);
          LOG.ERROR(true,"Exception thrown while Importing device {0}, exception: {1}", newDeviceName, e.Message);
        }
      }
      // Runs after every plain device exists, so the postponed logic can refer to them. It is not
      // reached after a cancel.
      ImportPostponedDevices();
    }

    /// <summary>
    /// Restores settings for child devices from the imported list. The child devices
    /// of the target device are matched to the imported ones by their service number.
    /// </summary>
    /// <param name="targetDevice">The device from the current system.</param>
    private void RestoreChildDevices(RCDevice targetDevice) {
      // All devices are queried again and filtered by ContainerID to find the children of
      // targetDevice.
      RCDevice[] allCurrentDevices = this.DeviceClient.QueryDevices(new RCDeviceQuery());
      // Requires m_devicesListIndex to hold targetDevice.Name, which InsertDevices sets just
      // before calling this method.
      DeviceListItem itemToMerge = m_devicesList.Devices[m_devicesListIndex[targetDevice.Name]];
      foreach(RCDevice dev in allCurrentDevices) {
        // If the device is a child of the target device.
        if(dev.ContainerID == targetDevice.DeviceID) {
          // Each child is paired with imported items by the service suffix of its ID; for example,
          // a child ending in "RCLiveService2" pairs with the imported camera whose ID ends the
          // same way. A child whose ID lacks the service word hits continue, which moves to the
          // next device in the outer loop.
          switch(dev.DeviceType) {
            case "PelviVel.Devices.Type.Camera": {
              // Get an index
              String serviceNr = GetServiceNr(dev.DeviceID, "RCLiveService");
              if(serviceNr == String.Empty)
                continue;
              // Search an original item with equal index
              foreach(CameraItem serviceToMerge in itemToMerge.Cameras) {
                // A camera is left untouched only when its name, events and description match and
                // the import sets no PTZ protocol. Otherwise it is rebuilt from the imported
                // values, including the PTZ address, and updated. Only the first paired item is
                // used because of the break.
                if(serviceNr == GetServiceNr(serviceToMerge.ID, "RCLiveService")) {
                  // If the meta data settings equals
                  if(dev.FullName == serviceToMerge.FullName && !DiffEventsToRaise(dev.EventsToRaise, serviceToMerge.EventsToRaise) && dev.Description == serviceToMerge.Description && String.IsNullOrEmpty(serviceToMerge.PTZProtocol))
                    break;
                  RCDevice camera = new RCDevice(dev, serviceToMerge.FullName, serviceToMerge.Description);
                  if(serviceToMerge.EventsToRaise == null)
                    camera.EventsToRaise = new String[0];
                  else
                    camera.EventsToRaise = serviceToMerge.EventsToRaise;
                  camera.SetParam("PelviVel.Devices.Param.PtzAddress.Integer", serviceToMerge.PTZAddress);
                  if(!String.IsNullOrEmpty(serviceToMerge.PTZProtocol)) 
                    camera.SetParam("PelviVel.Devices.Param.PtzProtocol.String", serviceToMerge.PTZProtocol);
                  DeviceClient.UpdateDevice(camera);
                  ProgressUpdate(Resources.ImportDeviceCameraUpdatedBody + camera.FullName, false);
                  break;
                }
              }
              break;
            }
            case "PelviVel.Devices.Type.Trigger": {
              // Get an index
              String serviceNr = GetServiceNr(dev.DeviceID, "RCTriggerService");
              if(serviceNr == String.Empty)
                continue;
              // Search an original item with equal index
              foreach(TriggerItem serviceToMerge in itemToMerge.Triggers) {
                // Same rule as for cameras, with the associated camera taking the place of the PTZ
                // protocol.
                if(serviceNr == GetServiceNr(serviceToMerge.ID, "RCTriggerService")) {
                  // If the meta data settings equals
                  if(dev.FullName == serviceToMerge.FullName && !DiffEventsToRaise(dev.EventsToRaise, serviceToMerge.EventsToRaise) && dev.Description == serviceToMerge.Description && String.IsNullOrEmpty(serviceToMerge.Camera))
                    break;
                  RCDevice trigger = new RCDevice(dev, serviceToMerge.FullName, serviceToMerge.Description);
                  if(serviceToMerge.EventsToRaise == null)
                    trigger.EventsToRaise = new String[0];
                  else
                    trigger.EventsToRaise = serviceToMerge.EventsToRaise;
                  if(!String.IsNullOrEmpty(serviceToMerge.Camera))
                    trigger.SetParam("PelviVel.Devices.Param.AssociatedCamera.String", serviceToMerge.Camera);
                  DeviceClient.UpdateDevice(trigger);
                  ProgressUpdate(Resources.ImportDeviceTriggerUpdatedBody + trigger.FullName, false);
                  break;
                }
              }
              break;
            }
            case "PelviVel.Devices.Type.Output": {
              // Get an index
              String serviceNr = GetServiceNr(dev.DeviceID, "RCOutputService");
              if(serviceNr == String.Empty)
                continue;
              // Search original items with equal index
              foreach(OutputItem serviceToMerge in itemToMerge.Outputs) {
                // Unlike cameras and triggers there is no break here, so every imported output
                // with the same suffix is compared and can cause an update.
                if(serviceNr == GetServiceNr(serviceToMerge.ID, "RCOutputService")) {
                  // If the meta data settings differ
                  if(dev.FullName != serviceToMerge.FullName || DiffEventsToRaise(dev.EventsToRaise, serviceToMerge.EventsToRaise) || dev.Description != serviceToMerge.Description) {
                    RCDevice output = new RCDevice(dev, serviceToMerge.FullName, serviceToMerge.Description);
                    if(serviceToMerge.EventsToRaise == null)
                      output.EventsToRaise = new String[0];
                    else
                      output.EventsToRaise = serviceToMerge.EventsToRaise;
                    DeviceClient.UpdateDevice(output);
                    ProgressUpdate(Resources.ImportDeviceOutputUpdatedBody + output.FullName, false);
                  }
                }
              }
              break;
            }
            case "PelviVel.Devices.Type.EventSource": {
              // Get an index
              String serviceNr = GetServiceNr(dev.DeviceID, "RCCustomEventService");
              if(serviceNr == String.Empty)
                continue;
              // Search original items with equal index
              foreach(CustomEventItem serviceToMerge in itemToMerge.CustomEvents) {
                // Handled the same way as outputs: with no break, every paired event item is
                // compared.
                if(serviceNr == GetServiceNr(serviceToMerge.ID, "RCCustomEventService")) {
                  // If the meta data settings differ
                  if(dev.FullName != serviceToMerge.FullName || DiffEventsToRaise(dev.EventsToRaise, serviceToMerge.EventsToRaise) || dev.Description != serviceToMerge.Description) {
                    RCDevice output = new RCDevice(dev, serviceToMerge.FullName, serviceToMerge.Description);
                    if(serviceToMerge.EventsToRaise == null)
                      output.EventsToRaise = new String[0];
                    else
                      output.EventsToRaise = serviceToMerge.EventsToRaise;
                    DeviceClient.UpdateDevice(output);
                    ProgressUpdate(Resources.ImportDeviceEventUpdatedBody + output.FullName, false);
                  }
                }
              }
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the substring of a given long string that contains the service name. E.g. <br />
    /// If you supply as parameters: <br />
    /// id == "MyDevice/RCTriggerService0Service" and <br />
    /// service == "RCTriggerService" <br />
    /// this function returns "RCTriggerService0Service"
    /// </summary>
    /// <param name="ID">A long string of a unique device id.</param>
    /// <param name="service">The word that identifies the service type.</param>
    /// <returns>Just that part of the device's ID that contains its service functionality.</returns>
    private String GetServiceNr(String ID, String service) {
      // Cuts away everything before the last occurrence of service; for example,
      // "Cam/RCLiveService1" with "RCLiveService" gives "RCLiveService1". With no occurrence it
      // returns an empty string, which callers treat as no pairing.
      if(ID.Contains(service))
        return ID.Remove(0, ID.LastIndexOf(service));
      return String.Empty;
    }

    /// <summary>
    /// Compares two string arrays to determine if there are any differences.
    /// </summary>
    /// <param name="current">The current device list.</param>
    /// <param name="candidate">The "new device list".</param>
    /// <returns><see langword="true"/> if there are changes between the two arrays.</returns>
    Boolean DiffEventsToRaise(String[] current, String[] candidate) {
      // A null array and an empty array count as equal; only a null against a non-empty array
      // reaches the true result below.
      if(current == null && candidate == null)
        return false;
      if(current == null && candidate.Length == 0)
        return false;
      else if(candidate == null && current.Length == 0)
        return false;
      if(current == null || candidate == null)
        return true;
      // Order is ignored: {"a","b"} against {"b","a"} has equal length and every current string is
      // found, so the result is false.
      if(current.Length != candidate.Length)
        return true;
      foreach(String currentStr in current) {
        Boolean found = false;
        foreach(String candidateStr in candidate) {
          if(candidateStr == currentStr) {
            found = true;
            break;
          }
        }
        if(found == false)
          return true;
      }
      return false;
    }

    void ImportPostponedDevices() {
      // Nothing was postponed, so there is no logic to remap.
      if(m_postponedDevicesList.Count == 0)
        return;

      // Queried once, after all plain devices were added, so the IDs in the alarm logic can be
      // pointed at them.
      RCDevice[] currentDevices = this.DeviceClient.QueryDevices(new RCDeviceQuery());
      foreach(DeviceListItem dev in m_postponedDevicesList) {
        if(m_userCancel)
          return;

        RCLogicOperator complexAlarmLogic = RCLogic.Deserialise(dev.ComplexAlarmLogic) as RCLogicOperator;
        // Manage device index numbers since they will be wrong using Deserialisation
        for(Int32 i = 0; i < complexAlarmLogic.Elements.Length; i++) {
          // Only timed elements carry a device ID. Each original ID is turned into a full name
          // through the imported list, then into the ID of the current device with that name. When
          // several devices share the name the last one wins, and with no match the original ID
          // stays.
          if((complexAlarmLogic.Elements[i] as RCLogicTimedElement) != null) {
            // Get the original's name
            String name = m_devicesList.GetFullNameFromID((complexAlarmLogic.Elements[i] as RCLogicTimedElement).DeviceID);
            if(!String.IsNullOrEmpty(name)) {
              if(currentDevices == null)
                break;
              // Compare to all current devices...
              foreach(RCDevice device in currentDevices) {
                if(device.FullName == name) // but just if they are named equally.
                  (complexAlarmLogic.Elements[i] as RCLogicTimedElement).DeviceID = device.DeviceID;
              }
            }
          }
        }

        // Try to add.
        String newDeviceName = String.Format(Resources.ImportDeviceNamePattern, dev.ProtocolFriendlyName, dev.Location, dev.Name);
        try {
          List<RCParam> list = new List<RCParam>();
          // The remapped logic, serialized again, is the only parameter sent for these devices; no
          // credentials or PTZ settings are passed.
          list.Add(new RCParam("PelviVel.Devices.Param.ComplexAlarmLogic.String", complexAlarmLogic.Serialise()));
          DeviceClient.AddComplexDevice(
            dev.ProtocolType,
            dev.ProtocolFriendlyName,
            dev.Name,
            dev.Location,
            dev.NetworkAddress,
            null,
            list.ToArray());
          // Postponed devices are reported with the general success and failure headers.
          this.m_deviceSuccess.Add(newDeviceName, Resources.ImportSuccessHeader);
          ProgressUpdate(Resources.ImportDevicePostponeSuccessBody + newDeviceName, true);
        } catch {
          this.m_deviceSuccess.Add(newDeviceName, Resources.ImportFailureHeader);
          ProgressUpdate(Resources.ImportDevicePostponeFailureBody + newDeviceName, true);
        }
      }
    }

    /// <summary>
    /// Exceptions from the dialog are swallowed, leaving the path unchanged.
    /// </summary>
    void OnButtonBrowseDevicesClick(object sender, EventArgs e) {
      try {
        System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
        dialog.CheckFileExists = true;
        dialog.InitialDirectory = m_initialDir;
        dialog.DefaultExt = ".xml";
        dialog.SupportMultiDottedExtensions = true;
        dialog.Filter = String.Format(Resources.ImportXMLFilter, "*.xml", "*.*");
        dialog.Title = Resources.ImportSelectDevFileMsg;
        if(dialog.ShowDialog() == DialogResult.OK) {
          // The chosen folder becomes the starting folder for both browse dialogs.
          m_initialDir = Path.GetDirectoryName(dialog.FileName);
          m_textDevices.Text = dialog.FileName;
        }
       } catch {
       }
    }

    /// <summary>
    /// Same steps as the device browser, but without the exception guard.
    /// </summary>
    void OnButtonBrowseUsersClick(object sender, EventArgs e) {
      System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
      dialog.CheckFileExists = true;
      dialog.DefaultExt = ".xml";
      dialog.SupportMultiDottedExtensions = true;
      dialog.InitialDirectory = m_initialDir;
      dialog.Filter = String.Format(Resources.ImportXMLFilter, "*.xml", "*.*");
      dialog.Title = Resources.ImportSelectUsersFileMsg;
      if(dialog.ShowDialog() == DialogResult.OK) {
        m_initialDir = Path.GetDirectoryName(dialog.FileName);
        m_textUsers.Text = dialog.FileName;
      }
    }

    protected override void Dispose(bool disposing) {
      // components owns the tool tip, so disposing it releases the tool tip as well.
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: both check boxes start checked, and the change, browse and import handlers
    /// are connected here.
    /// </summary>
    private void InitializeComponent() {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(RCImportCtrl));
      this.m_checkUsers = new CheckBox();
      this.m_checkDevices = new CheckBox();
      this.m_buttonBrowseUsers = new Button();
      this.m_buttonBrowseDevices = new Button();
      this.m_textUsers = new TextBox();
      this.m_labelUsers = new Label();
      this.m_textDevices = new TextBox();
      this.m_labelDevices = new Label();
      this.m_buttonImport = new Button();
      this.m_toolTip = new ToolTip(this.components);
      this.SuspendLayout();
      // 
      // m_checkUsers
      // 
      resources.ApplyResources(this.m_checkUsers, "m_checkUsers");
      this.m_checkUsers.Checked = true;
      this.m_checkUsers.CheckState = CheckState.Checked;
      this.m_checkUsers.Name = "m_checkUsers";
      this.m_toolTip.SetToolTip(this.m_checkUsers, resources.GetString("m_checkUsers.ToolTip"));
      this.m_checkUsers.UseVisualStyleBackColor = true;
      this.m_checkUsers.CheckedChanged += new EventHandler(this.OnCheckUsersChanged);
      // 
      // m_checkDevices
      // 
      resources.ApplyResources(this.m_checkDevices, "m_checkDevices");
      this.m_checkDevices.Checked = true;
      this.m_checkDevices.CheckState = CheckState.Checked;
      this.m_checkDevices.Name = "m_checkDevices";
      this.m_toolTip.SetToolTip(this.m_checkDevices, resources.GetString("m_checkDevices.ToolTip"));
      this.m_checkDevices.UseVisualStyleBackColor = true;
      this.m_checkDevices.CheckedChanged += new EventHandler(this.OnCheckDevicesChanged);
      // 
      // m_buttonBrowseUsers
      // 
      resources.ApplyResources(this.m_buttonBrowseUsers, "m_buttonBrowseUsers");
      this.m_buttonBrowseUsers.Name = "m_buttonBrowseUsers";
      this.m_buttonBrowseUsers.UseVisualStyleBackColor = true;
      this.m_buttonBrowseUsers.Click += new EventHandler(this.OnButtonBrowseUsersClick);
      // 
      // m_buttonBrowseDevices
      // 
      resources.ApplyResources(this.m_buttonBrowseDevices, "m_buttonBrowseDevices");
      this.m_buttonBrowseDevices.Name = "m_buttonBrowseDevices";
      this.m_buttonBrowseDevices.UseVisualStyleBackColor = true;
      this.m_buttonBrowseDevices.Click += new EventHandler(this.OnButtonBrowseDevicesClick);
      // 
      // m_textUsers
      // 
      resources.ApplyResources(this.m_textUsers, "m_textUsers");
      this.m_textUsers.Name = "m_textUsers";
      // 
      // m_labelUsers
      // 
      resources.ApplyResources(this.m_labelUsers, "m_labelUsers");
      this.m_labelUsers.Name = "m_labelUsers";
      // 
      // m_textDevices
      // 
      resources.ApplyResources(this.m_textDevices, "m_textDevices");
      this.m_textDevices.Name = "m_textDevices";
      // 
      // m_labelDevices
      // 
      resources.ApplyResources(this.m_labelDevices, "m_labelDevices");
      this.m_labelDevices.Name = "m_labelDevices";
      // 
      // m_buttonImport
      // 
      resources.ApplyResources(this.m_buttonImport, "m_buttonImport");
      this.m_buttonImport.Name = "m_buttonImport";
      this.m_buttonImport.UseVisualStyleBackColor = true;
      this.m_buttonImport.Click += new EventHandler(this.OnButtonImportClick);
      // 
      // RCImportCtrl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.Transparent;
      this.Controls.Add(this.m_buttonBrowseUsers);
      this.Controls.Add(this.m_buttonBrowseDevices);
      this.Controls.Add(this.m_textUsers);
      this.Controls.Add(this.m_labelUsers);
      this.Controls.Add(this.m_textDevices);
      this.Controls.Add(this.m_labelDevices);
      this.Controls.Add(this.m_buttonImport);
      this.Controls.Add(this.m_checkUsers);
      this.Controls.Add(this.m_checkDevices);
      this.Name = "RCImportCtrl";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
