/*
 * Runs offline activation in three steps: it saves the request data given to the constructor to a
 * text file, offers the activation web link through a popup menu for copying or browsing, and
 * copies a downloaded license file to the license path given at construction, then closes with
 * DialogResult.OK. The designer partial creates the controls and wires the click handlers here.
 * The path text boxes hold the form's state, so the properties read and write them directly.
 * Choosing a new data location also moves the copy-from path to that folder, and each of the three
 * groups can be hidden through its Show property.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using JaldeMex.CCTV.Activation.Properties;
using System.Diagnostics;
using System.Drawing;

namespace JaldeMex.CCTV.Activation
{
    /// <summary>Provides a generic Form for retrieving offline activation response files</summary>
    public partial class RCOfflineLicenseForm : Form
    {
        #region Constants

        /// <summary>
        /// Default file names, placed in the user's Personal folder by the constructor; the license
        /// name is also reused in whatever folder the user picks for the data file.
        /// </summary>
        private const string DefLicenseData = "LicenseData.txt";
        private const string DefLicenseFileName = "RapidCCTVLicense.ral";

        #endregion //Constants

        #region Member Variables

        /// <summary>
        /// Request data passed in at construction, written unchanged by OnSaveLicenseDataClick and
        /// never modified afterwards.
        /// </summary>
        private string m_licenseData;

		#region Controls

        private System.Windows.Forms.Button m_buttonSaveData;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_textPreamble;
        private System.Windows.Forms.TextBox m_textDataLocation;
        private System.Windows.Forms.Button m_buttonChangeDataLocation;
        private System.Windows.Forms.GroupBox m_groupSaveData;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.GroupBox m_groupSaveLicense;
        private System.Windows.Forms.Button m_buttonCopyLicense;
        private System.Windows.Forms.TextBox m_licenseCopyTo;
        private System.Windows.Forms.Button m_changeCopyTo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox m_groupActivateLicense;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.LinkLabel m_linkLicenseActivation;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_licenseCopyFrom;
        private System.Windows.Forms.Button m_changeCopyFrom;
        private System.Windows.Forms.ContextMenuStrip menuPopup;
        private System.Windows.Forms.ToolStripMenuItem copyLinkToClipboardToolStripMenuItem;
        private ToolStripMenuItem browseToLinkToolStripMenuItem;
        private TableLayoutPanel m_tableMain;

        #endregion //Controls

        #endregion //Member Variables

        #region Construction

        public RCOfflineLicenseForm(string licenseInfo, string licensePath)
        {
            // Must run first, because every following line uses controls that InitializeComponent
            // creates.
            InitializeComponent();

            m_licenseData = licenseInfo;
            // LinkData is what OnBrowseLink launches, while the copy menu item uses the label's
            // Text; the designer sets both from the same setting.
            m_linkLicenseActivation.Links[0].LinkData = Settings.Default.OfflineActivationLink;

            // setup some sensible initial values
            m_textDataLocation.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseData);
            // Data and license file default to the same Personal folder, for example
            // ...\LicenseData.txt and ...\RapidCCTVLicense.ral, so the downloaded license is
            // looked for next to the saved request.
            m_licenseCopyFrom.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefLicenseFileName);
            // The destination box is read-only in the designer, so this argument and the copy-to
            // dialog are the only ways LicensePath changes.
            m_licenseCopyTo.Text = licensePath;

            // show defaults
            ShowSaveLicenseData = true;
            // All three sections start visible, matching the DefaultValue(true) attributes on the
            // Show properties.
            ShowActivationLink = true;
            ShowCopyLicense = true;
        }

        #endregion //Construction

        #region Event Handlers

        /// <summary>Opens a File Select dialog to change where the LicenseResponse file is created</summary>
        private void OnChangeDataLocationClick(object sender, System.EventArgs e)
        {
            SaveFileDialog browse = new SaveFileDialog();
            browse.AddExtension = true;
            browse.OverwritePrompt = true;
            browse.DefaultExt = ".txt";
            browse.Filter = string.Format(Resources.OfflineLicFormFileDataFilter, "*.txt", "*.*");
            browse.Title = Resources.OfflineLicFormSaveDataLocMsg;
            // Seeds the dialog with the folder and file name currently in the text box.
            browse.InitialDirectory = Path.GetDirectoryName(m_textDataLocation.Text);
            browse.FileName = Path.GetFileName(m_textDataLocation.Text);

            // On cancel, neither path is touched.
            if (browse.ShowDialog(this) == DialogResult.OK)
            {
                m_textDataLocation.Text = browse.FileName;
                m_licenseCopyFrom.Text = Path.Combine(Path.GetDirectoryName(browse.FileName), DefLicenseFileName);
            }
        }

        /// <summary>Opens a File Dialog to change which file will be copied away</summary>
        private void OnChangeCopyFromLocationClick(object sender, System.EventArgs e)
        {
            OpenFileDialog browse = new OpenFileDialog();
            browse.AddExtension = true;
            browse.DefaultExt = ".ral";
            browse.Filter = string.Format(Resources.OfflineLicFormLicFileFilter, "*.ral", "*.*");
            browse.Title = Resources.OfflineLicFormCopyLicFileMsg;
            browse.InitialDirectory = Path.GetDirectoryName(m_licenseCopyFrom.Text);
            browse.FileName = Path.GetFileName(m_licenseCopyFrom.Text);

            // Only the source path changes here; the request data location stays as it was.
            if (browse.ShowDialog(this) == DialogResult.OK)
            {
                m_licenseCopyFrom.Text = browse.FileName;
            }
        }

        /// <summary>Opens a File Dialog to change where to copy the license</summary>
        private void OnChangeCopyToLocationClick(object sender, System.EventArgs e)
        {
            SaveFileDialog browse = new SaveFileDialog();
            browse.AddExtension = true;
            browse.OverwritePrompt = true;
            browse.DefaultExt = ".ral";
            browse.Filter = string.Format(Resources.LicenseFormFileFilter, "*.ral");
            browse.Title = Resources.LicenseFormSaveLocMsg;
            // LicensePath is the destination text box, so the dialog opens on the current
            // destination.
            browse.InitialDirectory = Path.GetDirectoryName(this.LicensePath);
            browse.FileName = Path.GetFileName(this.LicensePath);

            if (browse.ShowDialog(this) == DialogResult.OK)
            {
                m_licenseCopyTo.Text = browse.FileName;
            }
        }

        /// <summary>User wants to save the LicenseData to a file</summary>
        private void OnSaveLicenseDataClick(object sender, System.EventArgs e)
        {
            try
            {
                // StreamWriter creates or overwrites the file at the typed path; any failure, such
                // as a bad path or denied access, is caught, shown as a warning, and the form
                // stays open.
                using (StreamWriter f = new StreamWriter(m_textDataLocation.Text))
                {
                    f.Write(m_licenseData);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Resources.OfflineLicFormSaveFailMsg + "\n" + ex.Message,
                    Resources.OfflineLicFormSaveFailCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Copy the LicenseFile to its permanent spot</summary>
        private void OnSaveLicenseClick(object sender, EventArgs e)
        {
            try
            {
                // The third argument overwrites an existing license at the destination. If the
                // copy throws, the success message and close are skipped.
                File.Copy(m_licenseCopyFrom.Text, this.LicensePath, true);

                MessageBox.Show(this, Resources.OfflineLicFormCopySuccessMsg,
                    Resources.OfflineLicFormCopySuccessCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Lets a caller using ShowDialog see that the license was copied; the failure path
                // leaves the form open so the user can correct the paths and retry.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // The newline and exception message are passed as format arguments, so the
                // resource string decides where they appear.
                MessageBox.Show(this, String.Format(Resources.OfflineLicFormCopyFailMsg, "\n", ex.Message),
                    Resources.OfflineLicFormCopyFailCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>show context menu when link is clicked (there is a menu!)</summary>
        private void OnActivateLicenseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Location is relative to the parent, so it is converted through the parent to screen
            // coordinates, then shifted by half the width and the full height. A link at (10,20)
            // in a parent whose screen origin is (100,200), 80 wide and 16 high, opens the menu at
            // (150,236), centred under the link.
            Point loc = m_linkLicenseActivation.Location;
            loc = m_linkLicenseActivation.Parent.PointToScreen(loc);
            loc.X += m_linkLicenseActivation.Width / 2;
            loc.Y += m_linkLicenseActivation.Height;
            menuPopup.Show(loc);
        }

        /// <summary>Copies the link to the clipboard</summary>
        private void OnCopyLinkToClipboard(object sender, EventArgs e)
        {
            // Copies the visible label text, not the LinkData used for browsing.
            Clipboard.SetText(m_linkLicenseActivation.Text, TextDataFormat.Text);
        }

        /// <summary>Browse to selected link</summary>
        private void OnBrowseLink(object sender, EventArgs e)
        {
            // The as cast yields null when LinkData is not a string, and then the click does
            // nothing.
            string url = m_linkLicenseActivation.Links[0].LinkData as string;
            if (url != null)
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                    // Marked visited only after the launch call returns without throwing.
                    m_linkLicenseActivation.Links[0].Visited = true;
                }
                catch
                {
                    // Includes the URL so the user can open it by hand.
                    MessageBox.Show(this, Resources.LicenseFormWebBrowserFailMsg + "\n" + url,
                        Resources.LicenseFormWebBrowserFailCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        #endregion //Event Handlers

        #region cleanup

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // components owns designer-created items such as the popup menu; they are released
                // only on explicit disposal, and the base class always runs through the finally
                // block.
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

        #endregion //clean up

        #region Properties

        /// <summary>Gets/Sets the default location of the License Data file</summary>
        [Browsable(true), Category("Activation")]
        public string DefaultLicenseDataPath
        {
            // Reads and writes the text box directly, so a value set before showing the form
            // becomes the save location.
            get { return m_textDataLocation.Text; }
            set { m_textDataLocation.Text = value; }
        }

        /// <summary>Gets/Sets the path of the file that will be copied to the license location. ie. if user is
        /// updating a license, pass the full path to the older file here and this form will default to that file
        /// for copying to the new location.</summary>
        [Browsable(true), Category("Activation")]
        public string DefaultCopyFromPath
        {
            // Setting this after construction overrides the Personal-folder default, and a later
            // change of data location replaces it again.
            get { return m_licenseCopyFrom.Text; }
            set { m_licenseCopyFrom.Text = value; }
        }

        /// <summary>Gets the final path to the License file</summary>
        [Browsable(true), Category("Activation")]
        public string LicensePath
        {
            // No setter; the value comes from the constructor argument or the copy-to dialog.
            get { return m_licenseCopyTo.Text; }
        }

        /// <summary>Gets/Shows whether the 'Save LicenseData' features on this form</summary>
        [Browsable(true), Category("Activation"), DefaultValue(true)]
        public bool ShowSaveLicenseData
        {
            get { return m_groupSaveData.Visible; }
            // Each Show property maps straight to its group box's Visible flag, so hiding a group
            // hides all of its controls at once.
            set { m_groupSaveData.Visible = value; }
        }

        /// <summary>Shows the activation link</summary>
        [Browsable(true), Category("Activation"), DefaultValue(true)]
        public bool ShowActivationLink
        {
            get { return m_groupActivateLicense.Visible; }
            set { m_groupActivateLicense.Visible = value; }
        }

        /// <summary>Gets/Shows the 'Copy License' section of this form</summary>
        [Browsable(true), Category("Activation"), DefaultValue(true)]
        public bool ShowCopyLicense
        {
            get { return m_groupSaveLicense.Visible; }
            set { m_groupSaveLicense.Visible = value; }
        }

        #endregion //Properties
    }
}
