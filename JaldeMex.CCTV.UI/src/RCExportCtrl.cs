/*
 * Exports the device list, the user list or both to XML files in a folder the user picks. The
 * export click resets state, asks for a folder and starts asynchronous queries. Devices come back
 * through OnDeviceList; users take a chain of groups, then devices, then users, so UserList can be
 * built with the device list. Each finished list is serialized into a string field, and
 * CheckSerialization waits until every checked list has its string before ExportToFile writes the
 * files on the UI thread. Errors in the query steps go to ExportFailed, which shows a message on
 * the UI thread and clears the wait cursor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Xml.Serialization;
using System.IO;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    public class RCExportCtrl : RCImportExportBase
    {
        private string DeviceFileName = "devices.xml";
        private string UserFileName = "users.xml";
        /// <summary>
        /// Replaced by the folder chosen in OnButtonExportClick before any file is written.
        /// </summary>
        private string m_pathname = "c:";

        private RCGroup[] m_groupList;
        private RCDevice[] m_deviceList;

        /// <summary>
        /// Lets ExportFailed re-invoke itself on the UI thread with its message argument.
        /// </summary>
        private delegate void showdelegate(String message);

        public RCExportCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A checkbox whose client is null is unchecked as well as disabled, so OnButtonExportClick
        /// and CheckSerialization never wait on a list that cannot be queried.
        /// </summary>
        public void CheckClient()
        {
            if ( DeviceClient == null )
            {
                m_checkDevices.Enabled = false;
                m_checkDevices.Checked = false;
            }

            if ( UserClient == null )
            {
                m_checkUsers.Enabled = false;
                m_checkUsers.Checked = false;
            }
        }

        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {
            // Only direct children of this control are visited; buttons nested in containers keep
            // their style.
            foreach (Control control in this.Controls)
            {
                if (control != null && control is Button)
                {
                    (control as Button).FlatStyle = flatStyle;
                    (control as Button).Font = font;
                    (control as Button).FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
                    (control as Button).FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
                    (control as Button).FlatAppearance.CheckedBackColor = flatButtonAppearance.CheckedBackColor;
                    (control as Button).FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
                    (control as Button).FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
                    (control as Button).BackColor = color;
                }
            }
        }

        public void SetFormStyle(Color backColor)
        {
            this.BackColor = backColor;
        }

        /// <summary>
        /// Set on the first ExportToFile run so a second CheckSerialization pass that also finds
        /// every string ready does not write the files again.
        /// </summary>
        private bool m_exportDone = false;
        private void OnButtonExportClick(object sender, EventArgs e)
        {
            // Clearing the cached strings makes CheckSerialization wait for fresh results instead
            // of reusing those of an earlier export.
            m_exportDone = false;
            m_devices = null;
            m_users = null;
            if (m_checkDevices.Checked == false && m_checkUsers.Checked == false)
            {
                return;
            }

            // Returns before the wait cursor is turned on, so there is nothing to undo here.
            if (IsInRuntime == false || Client == null)
            {
                return;
            }

            UseWaitCursor = true;

            FolderBrowserDialog browse = new FolderBrowserDialog();
            browse.Description = Resources.ExportSelectDirMsg;
            browse.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (browse.ShowDialog() != DialogResult.OK)
            {
                UseWaitCursor = false;
                return;
            }

            m_pathname = browse.SelectedPath;

            // The message box below is shown as soon as the queries are started; the files are
            // written later, when ExportToFile runs.
            string strMessageBox = Resources.ExportDone + "." + Environment.NewLine;
            strMessageBox += Resources.ExportedToFiles + Environment.NewLine;

            if (m_checkDevices.Checked == true)
            {
                GetDevices();

                strMessageBox += Path.Combine(m_pathname, DeviceFileName) + Environment.NewLine;
            }

            if (m_checkUsers.Checked == true)
            {
                GetUsersAndGroups();

                strMessageBox += Path.Combine(m_pathname, UserFileName) + Environment.NewLine;
            }

            MessageBox.Show(this,
                strMessageBox,
                Resources.ExportDone,
                MessageBoxButtons.OK);
        }

        private void GetDevices()
        {
            RCDeviceQuery query = new RCDeviceQuery();
            try
            {
                // The catch only covers a throw while starting the query; errors in the query
                // itself surface from EndQueryDevices in OnDeviceList.
                DeviceClient.BeginQueryDevices(query, OnDeviceList, null);
            }
            catch
            {
                ExportFailed(Resources.ExportGetDevicesFailMsg);
            }
        }

        private void GetUsersAndGroups()
        {
            RCGroupQuery query = new RCGroupQuery();
            try
            {
                // Starts the user chain: OnGroupsList, then OnDevicesForUsers, then OnUsersList.
                UserClient.BeginQueryGroups(query, OnGroupsList, null);
            }
            catch
            {
                ExportFailed(Resources.ExportGetGroupsFailMsg);
            }
        }

        private void GetUsers()
        {
            if (UserClient == null)
            {
                ExportFailed(Resources.ExportNoUserClient);
            }

            RCUserQuery query = new RCUserQuery();
            try
            {
                UserClient.BeginQueryUsers(query, OnUsersList, null);
            }
            catch
            {
                ExportFailed(Resources.ExportGetUsersFailMsg);
            }
        }

        /// <summary>
        /// Runs as the query callback, so exceptions are turned into ExportFailed messages rather
        /// than left on that thread.
        /// </summary>
        private void OnDeviceList(IAsyncResult asyncResult)
        {
            try
            {
                RCDevice[] list = null;
                list = DeviceClient.EndQueryDevices(asyncResult);
                ExportPrepareDevices(list);
            }
            catch
            {
                ExportFailed(Resources.ExportGetDevicesFailMsg);
            }
        }

        private void OnGroupsList(IAsyncResult asyncResult)
        {
            try
            {
                RCGroup[] list = null;
                list = UserClient.EndQueryGroups(asyncResult);
                // Kept in a field; this chain does not pass it on to UserList.
                m_groupList = list;
                // The user export needs the device list, so a second device query is issued here
                // even when the device export runs its own.
                DeviceClient.BeginQueryDevices(new RCDeviceQuery(), OnDevicesForUsers, null);
            }
            catch
            {
                ExportFailed(Resources.ExportGetGroupsFailMsg);
            }
        }

        private void OnDevicesForUsers(IAsyncResult asyncResult)
        {
            try
            {
                RCDevice[] list = null;
                list = DeviceClient.EndQueryDevices(asyncResult);
                // Stored for ExportPrepareUsers, which hands it to UserList.
                m_deviceList = list;
                GetUsers();
            }
            catch
            {
                ExportFailed(Resources.ExportGetUsersFailMsg);
            }
        }

        private void OnUsersList(IAsyncResult asyncResult)
        {
            try
            {
                RCUser[] list = null;
                list = UserClient.EndQueryUsers(asyncResult);
                ExportPrepareUsers(list);
            }
            catch
            {
                ExportFailed(Resources.ExportGetUsersFailMsg);
            }
        }


        private void ExportPrepareDevices(RCDevice[] list)
        {
            // DeviceList wraps the array so XmlSerializer has a single root object to serialize.
            DeviceList devices = new DeviceList(list);

            StringWriter writer = new StringWriter();
            try
            {
                XmlSerializer xs = new XmlSerializer(devices.GetType());
                xs.Serialize(writer, devices);

                // The text is taken before the writer is closed in finally.
                m_devices = writer.ToString();
            }
            finally
            {
                writer.Close();
            }

            CheckSerialization();
        }

        private string m_devices = null;

        /// <summary>
        /// Runs on the callback thread, so the UI-bound parts of the export are deferred to
        /// ExportToFile.
        /// </summary>
        private void ExportPrepareUsers(RCUser[] list)
        {
            UserList users = new UserList(list, UserClient, m_deviceList);

            StringWriter writer = new StringWriter();
            try
            {
                XmlSerializer xs = new XmlSerializer(users.GetType());
                xs.Serialize(writer, users);
                m_users = writer.ToString();
            }
            finally
            {
                writer.Close();
            }

            CheckSerialization();
        }

        private string m_users = null;

        /// <summary>
        /// Called by both prepare methods; it proceeds only once each checked list has its string.
        /// With both checked and devices ready first, m_users is still null and this returns; the
        /// users callback then finds both set and calls ExportToFile.
        /// </summary>
        private void CheckSerialization()
        {
            if (m_checkDevices.Checked)
            {
                if (m_devices == null)
                {
                    return;
                }
            }

            if (m_checkUsers.Checked)
            {
                if (m_users == null)
                {
                    return;
                }
            }

            ExportToFile();
        }


        /// <summary>
        /// Writes each checked list to its file in the chosen folder. A StreamWriter opened on a
        /// path replaces any existing file of that name. Query callbacks run off the UI thread, so
        /// this re-enters itself through Invoke before touching the cursor.
        /// </summary>
        private void ExportToFile()
        {
            // Invoke blocks the callback thread until the UI thread has run ExportToFile, so the
            // m_exportDone check and set below always happen on the UI thread.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(ExportToFile));
                return;
            }
            if (m_exportDone == true)
            {
                return;
            }
            m_exportDone = true;

            if (m_checkDevices.Checked)
            {
                // The writer is closed in the catch and then after a successful write; an
                // exception from the write goes back through Invoke to the query callback, which
                // reports it through ExportFailed.
                TextWriter writer = new StreamWriter(Path.Combine(m_pathname, DeviceFileName));
                try
                {
                    writer.Write(m_devices);
                }
                catch
                {
                    writer.Close();
                    throw;
                }
                writer.Close();
            }

            if (m_checkUsers.Checked)
            {
                TextWriter writer = new StreamWriter(Path.Combine(m_pathname, UserFileName));
                try
                {
                    writer.Write(m_users);
                }
                catch
                {
                    writer.Close();
                    throw;
                }
                writer.Close();
            }

            // Only raised after every checked file has been written.
            CallEventAsync(ExportDoneEvent);
            UseWaitCursor = false;
        }

        private void ExportFailed(string message)
        {
            // Callbacks reach this from query threads; MessageBox with this as owner and the
            // cursor change must run on the UI thread, so the call is marshalled with the message.
            if (this.InvokeRequired)
            {
                showdelegate d = new showdelegate(ExportFailed);
                Invoke(d, new object[] { message });
            }
            else
            {
                UseWaitCursor = false;
                MessageBox.Show(this,
                    message,
                    Resources.ExportFailed,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }

        }

        /// <summary>
        /// Runs a synchronous group query filtered by user ID. The &amp;&amp; stops before
        /// UserClient is read when IsLoggedIn is false, and the caller gets an empty array rather
        /// than null.
        /// </summary>
        public RCGroup[] GetGroupsForUser(string userID) {
            if(this.IsLoggedIn && this.UserClient.CanQueryGroups) {
                RCGroupQuery query = new RCGroupQuery();
                query.UserID = userID;
                return this.UserClient.QueryGroups(query);
            } else {
                return new RCGroup[]{};
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_buttonImport;
        private System.Windows.Forms.Button m_buttonExport;
        private System.Windows.Forms.CheckBox m_checkUsers;
        private System.Windows.Forms.CheckBox m_checkDevices;
        private System.Windows.Forms.Button m_buttonBrowseDevices;
        private System.Windows.Forms.TextBox m_textUsers;
        private System.Windows.Forms.Label m_labelUsers;
        private System.Windows.Forms.TextBox m_textDevices;
        private System.Windows.Forms.Label m_labelDevices;
        private System.Windows.Forms.Button m_buttonBrowseUsers;
        private System.Windows.Forms.ToolTip m_toolTip;

        /// <summary>
        /// Disposes the designer container, which holds the tooltip, before the base class cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both checkboxes start checked. Of the controls created here, only the two checkboxes and
        /// the export button are added to Controls, so among them only the export button is styled
        /// by SetButtonStyle.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCExportCtrl));
            this.m_checkUsers = new System.Windows.Forms.CheckBox();
            this.m_checkDevices = new System.Windows.Forms.CheckBox();
            this.m_buttonExport = new System.Windows.Forms.Button();
            this.m_buttonBrowseUsers = new System.Windows.Forms.Button();
            this.m_buttonBrowseDevices = new System.Windows.Forms.Button();
            this.m_textUsers = new System.Windows.Forms.TextBox();
            this.m_labelUsers = new System.Windows.Forms.Label();
            this.m_textDevices = new System.Windows.Forms.TextBox();
            this.m_labelDevices = new System.Windows.Forms.Label();
            this.m_buttonImport = new System.Windows.Forms.Button();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // m_checkUsers
            // 
            resources.ApplyResources(this.m_checkUsers, "m_checkUsers");
            this.m_checkUsers.Checked = true;
            this.m_checkUsers.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkUsers.Name = "m_checkUsers";
            this.m_toolTip.SetToolTip(this.m_checkUsers, resources.GetString("m_checkUsers.ToolTip"));
            this.m_checkUsers.UseVisualStyleBackColor = true;
            // 
            // m_checkDevices
            // 
            resources.ApplyResources(this.m_checkDevices, "m_checkDevices");
            this.m_checkDevices.Checked = true;
            this.m_checkDevices.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkDevices.Name = "m_checkDevices";
            this.m_toolTip.SetToolTip(this.m_checkDevices, resources.GetString("m_checkDevices.ToolTip"));
            this.m_checkDevices.UseVisualStyleBackColor = true;
            // 
            // m_buttonExport
            // 
            resources.ApplyResources(this.m_buttonExport, "m_buttonExport");
            this.m_buttonExport.Name = "m_buttonExport";
            this.m_buttonExport.UseVisualStyleBackColor = true;
            this.m_buttonExport.Click += new System.EventHandler(this.OnButtonExportClick);
            // 
            // m_buttonBrowseUsers
            // 
            resources.ApplyResources(this.m_buttonBrowseUsers, "m_buttonBrowseUsers");
            this.m_buttonBrowseUsers.Name = "m_buttonBrowseUsers";
            this.m_buttonBrowseUsers.UseVisualStyleBackColor = true;
            // 
            // m_buttonBrowseDevices
            // 
            resources.ApplyResources(this.m_buttonBrowseDevices, "m_buttonBrowseDevices");
            this.m_buttonBrowseDevices.Name = "m_buttonBrowseDevices";
            this.m_buttonBrowseDevices.UseVisualStyleBackColor = true;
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
            // 
            // RCExportCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.m_checkUsers);
            this.Controls.Add(this.m_checkDevices);
            this.Controls.Add(this.m_buttonExport);
            this.Name = "RCExportCtrl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
