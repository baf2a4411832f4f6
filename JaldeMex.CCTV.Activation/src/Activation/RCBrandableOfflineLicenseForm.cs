/*
 * Runs offline license activation in a dialog with three groups stacked in one table: one saves
 * the customer's activation data to a text file, one offers an activation link through a popup
 * menu, and one takes a license key and a license file path and stores the activation. Each
 * constructor builds the controls, copies the activation link from settings into the link data,
 * and sets both paths to the user's Personal folder, so the buttons work without any further
 * setup. The customer ID and the master flag, both fixed at construction, pass into every library
 * call the two save buttons make. Public methods and properties let a host restyle, relabel and
 * show or hide the groups after construction.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using JaldeMex.CCTV.Activation;
using JaldeMex.CCTV.Activation.Properties;

namespace JaldeMex.CCTV.Activation
{
    public class RCBrandableOfflineLicenseForm : Form
    {

        // Local constants
        const string DefLicenseData = "LicenseData.txt";
        /// <summary>
        /// When the user picks a new data location, the copy-from path is reset to this name inside
        /// the chosen folder.
        /// </summary>
        const string DefLicenseFileName = "PelviVelLicense.ral";

        // Local data
        System.ComponentModel.IContainer components;
        private Button m_buttonSaveData;
        private Label label3;
        private TextBox m_textPreamble;
        private TextBox m_textDataLocation;
        private Button m_buttonChangeDataLocation;
        private GroupBox m_groupSaveData;
        private TextBox textBox1;
        private GroupBox m_groupSaveLicense;
        private Button m_buttonCopyLicense;
        private GroupBox m_groupActivateLicense;
        private TextBox textBox3;
        private LinkLabel m_linkLicenseActivation;
        private TextBox textBox4;
        private Label label2;
        private TextBox m_licenseCopyFrom;
        private Button m_changeCopyFrom;
        private ContextMenuStrip menuPopup;
        private ToolStripMenuItem copyLinkToClipboardToolStripMenuItem;
        private ToolStripMenuItem browseToLinkToolStripMenuItem;
        private TableLayoutPanel m_tableMain;
        private Label label1;
        private TextBox m_licenseKey;
        /// <summary>
        /// Passed unchanged to both the data export call and the license save call; this form does
        /// not check it.
        /// </summary>
        private string m_customerID;
        private string m_brandedName;
        private string m_brandedLink;
        /// <summary>
        /// Only the two-argument constructor that takes a bool changes this. True sends the license
        /// save to SaveOfflineActivatedMaster and false sends it to SaveOfflineActivatedUpgrade.
        /// </summary>
        private bool m_masterLicense = true;

        /// <summary>
        /// The link text is set from settings after ApplyResources, so it overrides any resource
        /// text. The popup menu is not attached to any control, so it only appears when the link
        /// click handler shows it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCBrandableOfflineLicenseForm));
            this.m_buttonSaveData = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_textPreamble = new System.Windows.Forms.TextBox();
            this.m_textDataLocation = new System.Windows.Forms.TextBox();
            this.m_buttonChangeDataLocation = new System.Windows.Forms.Button();
            this.m_groupSaveData = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.m_groupSaveLicense = new System.Windows.Forms.GroupBox();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_licenseCopyFrom = new System.Windows.Forms.TextBox();
            this.m_changeCopyFrom = new System.Windows.Forms.Button();
            this.m_buttonCopyLicense = new System.Windows.Forms.Button();
            this.m_groupActivateLicense = new System.Windows.Forms.GroupBox();
            this.m_linkLicenseActivation = new System.Windows.Forms.LinkLabel();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.menuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyLinkToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.browseToLinkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_licenseKey = new System.Windows.Forms.TextBox();
            this.m_groupSaveData.SuspendLayout();
            this.m_groupSaveLicense.SuspendLayout();
            this.m_groupActivateLicense.SuspendLayout();
            this.menuPopup.SuspendLayout();
            this.m_tableMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonSaveData
            // 
            resources.ApplyResources(this.m_buttonSaveData, "m_buttonSaveData");
            this.m_buttonSaveData.Name = "m_buttonSaveData";
            this.m_buttonSaveData.UseVisualStyleBackColor = true;
            this.m_buttonSaveData.Click += new System.EventHandler(this.OnSaveLicenseDataClick);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_textPreamble
            // 
            this.m_textPreamble.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textPreamble, "m_textPreamble");
            this.m_textPreamble.Name = "m_textPreamble";
            this.m_textPreamble.ReadOnly = true;
            this.m_textPreamble.TabStop = false;
            // 
            // m_textDataLocation
            // 
            resources.ApplyResources(this.m_textDataLocation, "m_textDataLocation");
            this.m_textDataLocation.Name = "m_textDataLocation";
            // 
            // m_buttonChangeDataLocation
            // 
            resources.ApplyResources(this.m_buttonChangeDataLocation, "m_buttonChangeDataLocation");
            this.m_buttonChangeDataLocation.Name = "m_buttonChangeDataLocation";
            this.m_buttonChangeDataLocation.UseVisualStyleBackColor = true;
            this.m_buttonChangeDataLocation.Click += new System.EventHandler(this.OnChangeDataLocationClick);
            // 
            // m_groupSaveData
            // 
            this.m_groupSaveData.Controls.Add(this.textBox1);
            this.m_groupSaveData.Controls.Add(this.m_textPreamble);
            this.m_groupSaveData.Controls.Add(this.m_buttonSaveData);
            this.m_groupSaveData.Controls.Add(this.m_textDataLocation);
            this.m_groupSaveData.Controls.Add(this.m_buttonChangeDataLocation);
            resources.ApplyResources(this.m_groupSaveData, "m_groupSaveData");
            this.m_groupSaveData.Name = "m_groupSaveData";
            this.m_groupSaveData.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // m_groupSaveLicense
            // 
            this.m_groupSaveLicense.Controls.Add(this.label1);
            this.m_groupSaveLicense.Controls.Add(this.m_licenseKey);
            this.m_groupSaveLicense.Controls.Add(this.textBox4);
            this.m_groupSaveLicense.Controls.Add(this.label2);
            this.m_groupSaveLicense.Controls.Add(this.m_licenseCopyFrom);
            this.m_groupSaveLicense.Controls.Add(this.m_changeCopyFrom);
            this.m_groupSaveLicense.Controls.Add(this.m_buttonCopyLicense);
            resources.ApplyResources(this.m_groupSaveLicense, "m_groupSaveLicense");
            this.m_groupSaveLicense.Name = "m_groupSaveLicense";
            this.m_groupSaveLicense.TabStop = false;
            // 
            // textBox4
            // 
            this.textBox4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox4, "textBox4");
            this.textBox4.Name = "textBox4";
            this.textBox4.ReadOnly = true;
            this.textBox4.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_licenseCopyFrom
            // 
            resources.ApplyResources(this.m_licenseCopyFrom, "m_licenseCopyFrom");
            this.m_licenseCopyFrom.Name = "m_licenseCopyFrom";
            // 
            // m_changeCopyFrom
            // 
            resources.ApplyResources(this.m_changeCopyFrom, "m_changeCopyFrom");
            this.m_changeCopyFrom.Name = "m_changeCopyFrom";
            this.m_changeCopyFrom.UseVisualStyleBackColor = true;
            this.m_changeCopyFrom.Click += new System.EventHandler(this.OnChangeCopyFromLocationClick);
            // 
            // m_buttonCopyLicense
            // 
            resources.ApplyResources(this.m_buttonCopyLicense, "m_buttonCopyLicense");
            this.m_buttonCopyLicense.Name = "m_buttonCopyLicense";
            this.m_buttonCopyLicense.UseVisualStyleBackColor = true;
            this.m_buttonCopyLicense.Click += new System.EventHandler(this.OnSaveLicenseClick);
            // 
            // m_groupActivateLicense
            // 
            this.m_groupActivateLicense.Controls.Add(this.m_linkLicenseActivation);
            this.m_groupActivateLicense.Controls.Add(this.textBox3);
            resources.ApplyResources(this.m_groupActivateLicense, "m_groupActivateLicense");
            this.m_groupActivateLicense.Name = "m_groupActivateLicense";
            this.m_groupActivateLicense.TabStop = false;
            // 
            // m_linkLicenseActivation
            // 
            resources.ApplyResources(this.m_linkLicenseActivation, "m_linkLicenseActivation");
            this.m_linkLicenseActivation.Name = "m_linkLicenseActivation";
            this.m_linkLicenseActivation.TabStop = true;
            this.m_linkLicenseActivation.Text = JaldeMex.CCTV.Activation.Properties.Settings.Default.OfflineActivationLink;
            this.m_linkLicenseActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnActivateLicenseLinkClicked);
            // 
            // textBox3
            // 
            this.textBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox3, "textBox3");
            this.textBox3.Name = "textBox3";
            this.textBox3.ReadOnly = true;
            this.textBox3.TabStop = false;
            // 
            // menuPopup
            // 
            this.menuPopup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyLinkToClipboardToolStripMenuItem,
            this.browseToLinkToolStripMenuItem});
            this.menuPopup.Name = "menuCopyToClip";
            resources.ApplyResources(this.menuPopup, "menuPopup");
            // 
            // copyLinkToClipboardToolStripMenuItem
            // 
            this.copyLinkToClipboardToolStripMenuItem.Name = "copyLinkToClipboardToolStripMenuItem";
            resources.ApplyResources(this.copyLinkToClipboardToolStripMenuItem, "copyLinkToClipboardToolStripMenuItem");
            this.copyLinkToClipboardToolStripMenuItem.Click += new System.EventHandler(this.OnCopyLinkToClipboard);
            // 
            // browseToLinkToolStripMenuItem
            // 
            this.browseToLinkToolStripMenuItem.Name = "browseToLinkToolStripMenuItem";
            resources.ApplyResources(this.browseToLinkToolStripMenuItem, "browseToLinkToolStripMenuItem");
            this.browseToLinkToolStripMenuItem.Click += new System.EventHandler(this.OnBrowseLink);
            // 
            // m_tableMain
            // 
            resources.ApplyResources(this.m_tableMain, "m_tableMain");
            this.m_tableMain.Controls.Add(this.m_groupActivateLicense, 0, 1);
            this.m_tableMain.Controls.Add(this.m_groupSaveData, 0, 0);
            this.m_tableMain.Controls.Add(this.m_groupSaveLicense, 0, 2);
            this.m_tableMain.Name = "m_tableMain";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_licenseKey
            // 
            resources.ApplyResources(this.m_licenseKey, "m_licenseKey");
            this.m_licenseKey.Name = "m_licenseKey";
            // 
            // RCBrandableOfflineLicenseForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_tableMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCBrandableOfflineLicenseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.m_groupSaveData.ResumeLayout(false);
            this.m_groupSaveData.PerformLayout();
            this.m_groupSaveLicense.ResumeLayout(false);
            this.m_groupSaveLicense.PerformLayout();
            this.m_groupActivateLicense.ResumeLayout(false);
            this.m_groupActivateLicense.PerformLayout();
            this.menuPopup.ResumeLayout(false);
            this.m_tableMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows all three groups, with the master flag left at true.
        /// </summary>
        public RCBrandableOfflineLicenseForm(string customerID)
        {
            // Must run first, because the following lines read controls and the link's first
            // entry, which only exist after it.
            InitializeComponent();

            m_customerID = customerID;
            // LinkData holds the settings link apart from the visible Text. BrandedLink changes
            // only Text, so browsing still opens this value.
            m_linkLicenseActivation.Links[0].LinkData = JaldeMex.CCTV.Activation.Properties.Settings.Default.OfflineActivationLink;
            // With the Personal folder at <Documents>, this yields <Documents>\LicenseData.txt.
            // The license path below follows the same pattern.
            m_textDataLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseData);
            m_licenseCopyFrom.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseFileName);

            ShowSaveLicenseData = true;
            ShowActivationLink = true;
            ShowCopyLicense = true;
        }

        /// <summary>
        /// Same as the single-argument constructor, except masterLicense = false makes the license
        /// save use the upgrade call.
        /// </summary>
        public RCBrandableOfflineLicenseForm(bool masterLicense, string customerID)
        {
            InitializeComponent();

            m_customerID = customerID;
            m_masterLicense = masterLicense;
            m_linkLicenseActivation.Links[0].LinkData = JaldeMex.CCTV.Activation.Properties.Settings.Default.OfflineActivationLink;
            m_textDataLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseData);
            m_licenseCopyFrom.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseFileName);

            ShowSaveLicenseData = true;
            ShowActivationLink = true;
            ShowCopyLicense = true;
        }

        /// <summary>
        /// When fromMSI is true, the two browse buttons and the clipboard menu item are hidden.
        /// Both path boxes stay editable, and the browse menu item stays available.
        /// </summary>
        public RCBrandableOfflineLicenseForm(string customerID, bool fromMSI)
        {
            InitializeComponent();

            m_customerID = customerID;
            m_linkLicenseActivation.Links[0].LinkData = JaldeMex.CCTV.Activation.Properties.Settings.Default.OfflineActivationLink;
            m_textDataLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseData);
            m_licenseCopyFrom.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseFileName);

            ShowSaveLicenseData = true;
            ShowActivationLink = true;
            ShowCopyLicense = true;

            if (fromMSI)
            {
                m_buttonChangeDataLocation.Visible = false;
                m_changeCopyFrom.Visible = false;
                copyLinkToClipboardToolStripMenuItem.Visible = false;
            }
        }

        /// <summary>
        /// Seeds a save dialog from the current data path. On OK it stores the new path and also
        /// moves the copy-from path into the same folder, which replaces any file the user chose
        /// earlier.
        /// </summary>
        private void OnChangeDataLocationClick(object sender, EventArgs e)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.AddExtension = true;
            dlgSave.OverwritePrompt = true;
            dlgSave.DefaultExt = ".txt";
            dlgSave.Filter = String.Format(Resources.OfflineLicFormFileDataFilter, "*.txt", "*.*");
            dlgSave.Title = Resources.OfflineLicFormSaveDataLocMsg;
            // When the text is empty, the initial directory is left empty, so the dialog falls
            // back to its own starting folder.
            dlgSave.InitialDirectory = String.IsNullOrEmpty(m_textDataLocation.Text) ? String.Empty : Path.GetDirectoryName(m_textDataLocation.Text);
            dlgSave.FileName = Path.GetFileName(m_textDataLocation.Text);
            if (dlgSave.ShowDialog(this) == DialogResult.OK)
            {
                m_textDataLocation.Text = dlgSave.FileName;
                // For example, choosing D:\Lic\data.txt sets the copy-from path to D:\Lic\ plus
                // the default license file name.
                m_licenseCopyFrom.Text = Path.Combine(Path.GetDirectoryName(dlgSave.FileName), DefLicenseFileName);
            }
        }

        /// <summary>
        /// On OK only the copy-from path changes; the data location is left as it is.
        /// </summary>
        private void OnChangeCopyFromLocationClick(object sender, EventArgs e)
        {
            OpenFileDialog dlgLICFile = new OpenFileDialog();
            dlgLICFile.AddExtension = true;
            dlgLICFile.DefaultExt = ".ral";
            dlgLICFile.Filter = String.Format(Resources.OfflineLicFormLicFileFilter, "*.ral", "*.*");
            dlgLICFile.Title = Resources.OfflineLicFormCopyLicFileMsg;
            dlgLICFile.InitialDirectory = String.IsNullOrEmpty(m_licenseCopyFrom.Text) ? String.Empty : Path.GetDirectoryName(m_licenseCopyFrom.Text);
            dlgLICFile.FileName = Path.GetFileName(m_licenseCopyFrom.Text);
            if (dlgLICFile.ShowDialog(this) == DialogResult.OK)
            {
                m_licenseCopyFrom.Text = dlgLICFile.FileName;
            }
        }

        /// <summary>
        /// Asks the library for the activation data string and writes it to the path in the data
        /// box. Any exception, whether from the library, a bad path or denied access, is reported
        /// with its message, and the form stays open.
        /// </summary>
        private void OnSaveLicenseDataClick(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                string txt = RCActivationLib.GetPartialActivationData(m_customerID);
                // Opening a StreamWriter on a path creates the file or overwrites an existing one.
                // The using block closes the file before the success message appears.
                using (StreamWriter fw = new StreamWriter(m_textDataLocation.Text))
                {
                    fw.Write(txt);
                }

                // There is no finally block, so the catch restores the cursor itself as well.
                Cursor.Current = Cursors.Default;

                MessageBox.Show(this, String.Format(Resources.OfflineLicFormCopyPartialMsg, m_textDataLocation.Text),
                    Resources.OfflineLicFormCopyPartialSuccessCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(this, Resources.OfflineLicFormSaveFailMsg + "\n" + ex.Message,
                    Resources.OfflineLicFormSaveFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Rejects an empty key or one that MatchLicense turns down before touching any file. A
        /// false result from either save call is turned into an exception, so one catch reports
        /// every failure. Only success sets the dialog result and closes the form.
        /// </summary>
        private void OnSaveLicenseClick(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(m_licenseKey.Text) || !RCActivationLib.MatchLicense(m_licenseKey.Text))
            {
                // The format string receives a newline and the enter-key message as its two
                // arguments. The catch below reuses the same format with ex.Message in place of
                // that message.
                MessageBox.Show(this, String.Format(Resources.OfflineLicFormCopyFailMsg, "\n", Resources.OfflineLicFormEnterKeyMsg),
                    Resources.OfflineLicFormCopyFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                if (m_masterLicense)
                {
                    if (!RCActivationLib.SaveOfflineActivatedMaster(m_customerID, m_licenseKey.Text, m_licenseCopyFrom.Text))
                    {
                        throw new InvalidOperationException(String.Format("Could not save offline activated license for key {0}, from file {1}!", 
                            m_licenseKey.Text, m_licenseCopyFrom.Text));
                    }
                }
                else
                {
                    if (!RCActivationLib.SaveOfflineActivatedUpgrade(m_customerID, m_licenseKey.Text, m_licenseCopyFrom.Text))
                    {
                        throw new InvalidOperationException(String.Format("Could not save offline activated license for key {0}, from file {1}!",
                            m_licenseKey.Text, m_licenseCopyFrom.Text));
                    }
                }

                MessageBox.Show(this, Resources.OfflineLicFormCopySuccessMsg,
                    Resources.OfflineLicFormCopySuccessCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // Tells a caller of ShowDialog that activation succeeded. No other path in this
                // form sets DialogResult.
                this.DialogResult = DialogResult.OK;
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(this, String.Format(Resources.OfflineLicFormCopyFailMsg, "\n", ex.Message),
                    Resources.OfflineLicFormCopyFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Clicking the link does not navigate; it opens the popup menu centred under the link. For
        /// example, a link at (10,20) in a group whose screen origin is (100,200), 80 wide and 16
        /// high, opens the menu at (150,236).
        /// </summary>
        private void OnActivateLicenseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Point pt = m_linkLicenseActivation.Location;
            // Location is relative to the parent group, so the parent converts it to screen
            // coordinates.
            pt = m_linkLicenseActivation.Parent.PointToScreen(pt);
            pt.Offset(m_linkLicenseActivation.Width / 2, m_linkLicenseActivation.Height);
            menuPopup.Show(pt);
        }

        private void OnCopyLinkToClipboard(object sender, EventArgs e)
        {
            // Copies the label's displayed text, which BrandedLink may have replaced; LinkData is
            // not read here.
            Clipboard.SetText(m_linkLicenseActivation.Text, TextDataFormat.Text);
        }

        private void OnBrowseLink(object sender, EventArgs e)
        {
            // If LinkData is not a string, the cast gives null and the menu item does nothing.
            string webLink = m_linkLicenseActivation.Links[0].LinkData as string;
            if (webLink != null)
            {
                try
                {
                    // Passing a URL to Process.Start opens it with the system's default handler.
                    // Visited is set only if the launch did not throw.
                    Process.Start(webLink);
                    m_linkLicenseActivation.Links[0].Visited = true;
                }
                catch
                {
                    // Any failure shows the link itself, so the user can open it by hand.
                    MessageBox.Show(this, Resources.LicenseFormWebBrowserFailMsg + "\n" + webLink,
                        Resources.LicenseFormWebBrowserFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base class is disposed even if disposing the
            // components throws.
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Only reaches group boxes placed directly in the table and buttons placed directly in
        /// them. FlatAppearance is read-only, so its values are copied one by one instead of the
        /// object being replaced.
        /// </summary>
        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {

            foreach (Control c in m_tableMain.Controls)
            {
                if (c != null && c is GroupBox)
                {
                    foreach (Control b in (c as GroupBox).Controls)
                    {
                        if (b is Button)
                        {
                            (b as Button).FlatStyle = flatStyle;
                            (b as Button).Font = font;
                            (b as Button).FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
                            (b as Button).FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
                            (b as Button).FlatAppearance.CheckedBackColor = flatButtonAppearance.CheckedBackColor;
                            (b as Button).FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
                            (b as Button).FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
                            (b as Button).BackColor = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The form's border style and colours are set first. After that, only group boxes and the
        /// text boxes directly inside them get explicit colours, which lets the borderless
        /// read-only instruction boxes blend into the new background.
        /// </summary>
        public void SetFormStyle(Color backColor, FormBorderStyle borderStyle, Color fontColor)
        {
            this.BackColor = backColor;
            // Replaces the FixedToolWindow border set in InitializeComponent.
            this.FormBorderStyle = borderStyle;
            this.ForeColor = fontColor;

            foreach (Control c in m_tableMain.Controls)
            {
                if (c != null && c is GroupBox)
                {
                    (c as GroupBox).BackColor = backColor;
                    (c as GroupBox).ForeColor = fontColor;
                    foreach (Control textBox in c.Controls)
                    {
                        if (textBox != null && textBox is TextBox)
                        {
                            (textBox as TextBox).BackColor = backColor;
                            (textBox as TextBox).ForeColor = fontColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the default folder location for the location to save the customer data.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.Browsable(true)]
        public string DefaultLicenseDataPath
        {
            // Reads and writes the text box directly, so a value set before showing the form seeds
            // it and a value read afterwards includes the user's edits. Unlike the browse dialog,
            // setting it does not move the copy-from path.
            get { return m_textDataLocation.Text; }
            set { m_textDataLocation.Text = value; }
        }

        /// <summary>
        /// Set the default folder location to be searched for the customer license file in the CopyFrom dialog box.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.Browsable(true)]
        public string DefaultCopyFromPath
        {
            // Backed by the text box in the same way, so the license save uses whatever value is
            // here when the button is clicked.
            get { return m_licenseCopyFrom.Text; }
            set { m_licenseCopyFrom.Text = value; }
        }

        /// <summary>
        /// Show or hide the control for saving customer data to send to support to get a license.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        public bool ShowSaveLicenseData
        {
            // Backed by the group's Visible property. In Windows Forms the getter also depends on
            // whether the parents are shown, so it reads false until the form is visible.
            get { return m_groupSaveData.Visible; }
            set { m_groupSaveData.Visible = value; }
        }

        /// <summary>
        /// Show or hide the control for showing the license activation link. Usually this would be hidden
        /// if the customer has already received their support license file.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        public bool ShowActivationLink
        {
            // Hiding this group removes the only way to reach the popup menu with the copy and
            // browse actions.
            get { return m_groupActivateLicense.Visible; }
            set { m_groupActivateLicense.Visible = value; }
        }

        /// <summary>
        /// Show or hide the control for entering their license and key and copying the license to activate it.
        /// Usually this is shown so the customer can enter their license.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        public bool ShowCopyLicense
        {
            // Hiding this group leaves no way to finish activation from this form.
            get { return m_groupSaveLicense.Visible; }
            set { m_groupSaveLicense.Visible = value; }
        }

        /// <summary>
        /// Used to change the text of the form for branding. The form text becomes
        /// the branded name followed by the license form caption.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.Browsable(true)]
        public string BrandedName
        {
            get { return m_brandedName; }
            set
            {
                // A name such as "X" gives the caption "X" followed by a space and the standard
                // caption. Null or empty restores the plain caption.
                m_brandedName = value;
                if (!String.IsNullOrEmpty(m_brandedName))
                {
                    this.Text = String.Format("{0} {1}", m_brandedName, Resources.LicenseFormCaption);
                }
                else
                {
                    this.Text = Resources.LicenseFormCaption;
                }
            }
        }


        /// <summary>
        /// Used to replace the text of the activation hyperlink. When empty, the
        /// standard activation link text is shown.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.Browsable(true)]
        public string BrandedLink
        {
            get { return m_brandedLink; }
            set
            {
                m_brandedLink = value;
                // Null or empty restores the standard link text. LinkData is left unchanged in
                // both cases.
                if (!String.IsNullOrEmpty(m_brandedLink))
                {
                    m_linkLicenseActivation.Text = m_brandedLink;
                }
                else
                {
                    m_linkLicenseActivation.Text = Resources.OfflineLicFormStandardLink;
                }
            }
        }

        /// <summary>
        /// Sets the text of the final button that creates the license.
        /// Usually it's "Copy License File..." and it copies the license file
        /// to the application.
        /// </summary>
        [System.ComponentModel.Category("Activation")]
        [System.ComponentModel.Browsable(true)]
        public string BrandedActivationButton
        {
            get { return m_buttonCopyLicense.Text; }
            // Null is ignored, but an empty string is accepted and leaves the button without a
            // label.
            set { if (value != null) m_buttonCopyLicense.Text = value; }
        }
    }
}
