/*
 * Runs license activation in a dialog. The user types an activation code and may pick where the
 * result file goes. Activate confirms any overwrite, locks the inputs and starts an asynchronous
 * RCActivator call. Its completion handler moves back to the UI thread, writes the returned string
 * to LicensePath, and either closes with OK or unlocks the inputs and shows the innermost error.
 * The offline link hands the same license info and path to RCOfflineLicenseForm and passes its OK
 * result on. Callers read LicensePath and RestartRequested once the dialog has closed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using JaldeMex.CCTV.Activation.Properties;

namespace JaldeMex.CCTV.Activation
{
    public class RCLicenseForm : Form
    {
        private const string DefLicenseFileName = "PelviVelLicense.ral";
        private string m_licenseInfo;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_buttonActivate;
        private System.Windows.Forms.TextBox m_textActivation;
        private System.Windows.Forms.Label m_labelActivation;
        private System.Windows.Forms.LinkLabel m_linkTrialLicense;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_textPreamble;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_textLocation;
        private System.Windows.Forms.Button m_buttonChange;
        private System.Windows.Forms.LinkLabel m_linkOfflineActivation;
        private System.Windows.Forms.GroupBox m_groupActivateLicense;
        private System.Windows.Forms.GroupBox m_groupTrialLicense;
        private System.Windows.Forms.GroupBox m_groupOfflineActivation;
        private System.Windows.Forms.CheckBox m_restartApp;
        private System.Windows.Forms.TableLayoutPanel m_tableMain;

        /// <summary>
        /// licenseInfo is passed unchanged to both online and offline activation; licensePath seeds
        /// the read-only location box that LicensePath reads back.
        /// </summary>
        public RCLicenseForm(string licenseInfo, string licensePath)
        {
            InitializeComponent();
            m_licenseInfo = licenseInfo;
            // The target address is stored on the label's first link, and the click handler reads
            // it back from there.
            m_linkTrialLicense.Links[0].LinkData = Settings.Default.TrialActivationLink;
            // The location box is read-only, so only this line and OnChangeLocationClick ever
            // change what LicensePath returns.
            m_textLocation.Text = licensePath;
            // Offline activation and the restart option start visible and the trial group hidden,
            // matching the DefaultValue attributes.
            AllowOfflineActivation = true;
            AllowRestartRequest = true;
            AllowTrialLicense = false;
        }

        /// <summary>
        /// The property is private and only the constructor sets it, so the trial group stays
        /// hidden for the life of the form.
        /// </summary>
        [DefaultValue(false)]
        [Category("Activation")]
        [Browsable(false)]
        private bool AllowTrialLicense
        {
            get { return m_groupTrialLicense.Visible; }
            set { m_groupTrialLicense.Visible = value; }
        }

        /// <summary>
        /// Starts online activation with the code exactly as typed; nothing is checked here, so an
        /// empty code is still passed on. Declining the overwrite prompt returns with nothing
        /// changed.
        /// </summary>
        private void OnButtonActivateClick(object sender, EventArgs e)
        {
            // The file dialog has OverwritePrompt off, so overwriting an existing licence is
            // confirmed here; the default button is No.
            if (File.Exists(LicensePath))
            {
                DialogResult result = MessageBox.Show(this, Resources.LicenseFormConfirmOverwriteMsg,
                    Resources.LicenseFormConfirmOverwriteCaption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result != DialogResult.Yes)
                {
                    return;
                }
            }
            // Inputs are locked before the asynchronous call so the code and path cannot change or
            // a second activation start while one is pending.
            m_buttonChange.Enabled = false;
            m_textLocation.Enabled = false;
            m_buttonActivate.Enabled = false;
            m_textActivation.Enabled = false;
            // Forces a repaint of the disabled controls before the activation call.
            Update();
            // The code text is read at this moment. The null state means OnActivateComplete
            // receives only the IAsyncResult.
            RCActivator.BeginActivateLicense(m_licenseInfo, m_textActivation.Text, OnActivateComplete, null);
        }

        /// <summary>
        /// This handler may run twice: first on the worker thread, where it only posts itself and
        /// returns, then on the UI thread, where it does the work.
        /// </summary>
        private void OnActivateComplete(IAsyncResult asyncResult)
        {
            // Completion of the asynchronous activation may arrive on a worker thread; re-posting
            // to the UI thread keeps every control and MessageBox access below on the thread that
            // owns the form.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnActivateComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                // EndActivateLicense surfaces any activation failure as an exception, so the write
                // and the success message run only after a successful activation.
                string activationData = RCActivator.EndActivateLicense(asyncResult);
                // Takes the folder part of the target path, for example "C:\Lic" from
                // "C:\Lic\a.ral".
                string licensePath = Path.GetDirectoryName(LicensePath);
                // The chosen path may point into a folder that does not exist yet; without this
                // the StreamWriter would throw and the failure branch would run.
                if (!Directory.Exists(licensePath))
                    Directory.CreateDirectory(licensePath);
                // The StreamWriter creates the file or truncates an existing one. The using block
                // closes the file before the success message appears.
                using (StreamWriter writer = new StreamWriter(LicensePath))
                    writer.Write(activationData);
                MessageBox.Show(this, Resources.LicenseFormActivateSuccessMsg, Resources.LicenseFormActivateSuccessCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Closes with OK only when shown modally; a modeless form stays open after
                // success.
                if (Modal)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Re-enables exactly the four inputs disabled before activation started, so the
                // user can correct the code or location and retry.
                m_buttonChange.Enabled = true;
                m_textLocation.Enabled = true;
                m_buttonActivate.Enabled = true;
                m_textActivation.Enabled = true;
                string message = Resources.LicenseFormActivateFailureMsg;
                // The innermost exception's message is the one shown.
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                // The resource text gets "\n\n" as argument 0 and the innermost message followed
                // by "\n\n" as argument 1. For example, if a wrapper exception holds a timeout,
                // the timeout's message is shown.
                MessageBox.Show(this, String.Format(message, "\n\n", ex.Message + "\n\n"), Resources.LicenseFormActivateFailureCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void OnTrialActivationLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string link = e.Link.LinkData as string;
            // Only a string link can be opened; a null or non-string LinkData leaves the click
            // with no effect.
            if (link != null)
            {
                try
                {
                    // Visited is set only if Process.Start returns without throwing. On failure
                    // the message shows the link so the user can open it by hand.
                    Process.Start(link);
                    e.Link.Visited = true;
                }
                catch
                {
                    MessageBox.Show(this, Resources.LicenseFormWebBrowserFailMsg +
                        "\n" + link, Resources.LicenseFormWebBrowserFailCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Offers activation without a network call in a separate dialog, using the same license
        /// info and the current location.
        /// </summary>
        private void OnOfflineActivationLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DialogResult result;
            RCOfflineLicenseForm offlineForm = new RCOfflineLicenseForm(m_licenseInfo, LicensePath);
            offlineForm.ShowSaveLicenseData = true;
            offlineForm.ShowActivationLink = true;
            offlineForm.ShowCopyLicense = true;
            // ShowDialog blocks until the offline form closes, and this form is its owner.
            result = offlineForm.ShowDialog(this);
            // A successful offline activation closes this dialog with the same OK result; any
            // other result keeps it open for online activation.
            if (result == DialogResult.OK)
            {
                DialogResult = result;
                Close();
            }
        }

        /// <summary>
        /// Lets the user choose a new target file. Only an OK from the dialog changes the location;
        /// Cancel leaves it as it was.
        /// </summary>
        private void OnChangeLocationClick(object sender, EventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.AddExtension = true;
            // Overwrite confirmation is deferred to the Activate click so it is asked only when a
            // file is actually written.
            saveDialog.OverwritePrompt = false;
            saveDialog.DefaultExt = ".ral";
            // The resource string gets "*.ral" as argument 0. SaveFileDialog.Filter throws unless
            // the result is made of "description|pattern" pairs.
            saveDialog.Filter = string.Format(Resources.LicenseFormFileFilter, "*.ral");
            saveDialog.Title = Resources.LicenseFormSaveLocMsg;
            // Both values come from the current path, so "C:\Lic\a.ral" opens the dialog in
            // "C:\Lic" with "a.ral" filled in.
            saveDialog.InitialDirectory = Path.GetDirectoryName(LicensePath);
            saveDialog.FileName = Path.GetFileName(LicensePath);
            if (saveDialog.ShowDialog(this) == DialogResult.OK)
            {
                m_textLocation.Text = saveDialog.FileName;
            }
        }

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the components throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
        /// Reads the checkbox, which starts checked; turning AllowRestartRequest off also clears
        /// it, so a hidden box never requests a restart.
        /// </summary>
        public bool RestartRequested
        {
            get { return m_restartApp.Checked; }
        }

        /// <summary>
        /// Returns whatever the location box shows: the constructor's path or the last file chosen
        /// in the save dialog. After a successful online activation this is the file that was
        /// written.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        public string LicensePath
        {
            get { return m_textLocation.Text; }
        }

        /// <summary>
        /// WinForms reports Visible as false while the form itself is not shown, so reading this
        /// property before display returns false even after it was set to true.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool AllowOfflineActivation
        {
            get { return m_groupOfflineActivation.Visible; }
            set { m_groupOfflineActivation.Visible = value; }
        }

        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool AllowRestartRequest
        {
            // Like AllowOfflineActivation, this getter reflects the control's Visible state, which
            // is false until the form is on screen.
            get { return m_restartApp.Visible; }
            set 
            { 
                m_restartApp.Visible = value;
                // Clearing the check keeps RestartRequested false whenever the option is hidden.
                if (!value)
                {
                    m_restartApp.Checked = false;
                }
            }
        }

        /// <summary>
        /// Builds the controls and must run before the constructor touches any of them. Text, sizes
        /// and positions come from the form's resources. The table puts the trial group in row 0,
        /// activation in row 1 and offline in row 2. The restart box starts checked, and layout
        /// stays suspended until every control has been added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCLicenseForm));
            this.m_buttonActivate = new System.Windows.Forms.Button();
            this.m_textActivation = new System.Windows.Forms.TextBox();
            this.m_labelActivation = new System.Windows.Forms.Label();
            this.m_linkTrialLicense = new System.Windows.Forms.LinkLabel();
            this.label3 = new System.Windows.Forms.Label();
            this.m_textPreamble = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_textLocation = new System.Windows.Forms.TextBox();
            this.m_buttonChange = new System.Windows.Forms.Button();
            this.m_linkOfflineActivation = new System.Windows.Forms.LinkLabel();
            this.m_groupActivateLicense = new System.Windows.Forms.GroupBox();
            this.m_restartApp = new System.Windows.Forms.CheckBox();
            this.m_groupTrialLicense = new System.Windows.Forms.GroupBox();
            this.m_groupOfflineActivation = new System.Windows.Forms.GroupBox();
            this.m_tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_groupActivateLicense.SuspendLayout();
            this.m_groupTrialLicense.SuspendLayout();
            this.m_groupOfflineActivation.SuspendLayout();
            this.m_tableMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonActivate
            // 
            resources.ApplyResources(this.m_buttonActivate, "m_buttonActivate");
            this.m_buttonActivate.Name = "m_buttonActivate";
            this.m_buttonActivate.UseVisualStyleBackColor = true;
            this.m_buttonActivate.Click += new System.EventHandler(this.OnButtonActivateClick);
            // 
            // m_textActivation
            // 
            resources.ApplyResources(this.m_textActivation, "m_textActivation");
            this.m_textActivation.Name = "m_textActivation";
            // 
            // m_labelActivation
            // 
            resources.ApplyResources(this.m_labelActivation, "m_labelActivation");
            this.m_labelActivation.Name = "m_labelActivation";
            // 
            // m_linkTrialLicense
            // 
            resources.ApplyResources(this.m_linkTrialLicense, "m_linkTrialLicense");
            this.m_linkTrialLicense.Name = "m_linkTrialLicense";
            this.m_linkTrialLicense.TabStop = true;
            this.m_linkTrialLicense.UseCompatibleTextRendering = true;
            this.m_linkTrialLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnTrialActivationLinkClicked);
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_textLocation
            // 
            resources.ApplyResources(this.m_textLocation, "m_textLocation");
            this.m_textLocation.Name = "m_textLocation";
            this.m_textLocation.ReadOnly = true;
            // 
            // m_buttonChange
            // 
            resources.ApplyResources(this.m_buttonChange, "m_buttonChange");
            this.m_buttonChange.Name = "m_buttonChange";
            this.m_buttonChange.UseVisualStyleBackColor = true;
            this.m_buttonChange.Click += new System.EventHandler(this.OnChangeLocationClick);
            // 
            // m_linkOfflineActivation
            // 
            resources.ApplyResources(this.m_linkOfflineActivation, "m_linkOfflineActivation");
            this.m_linkOfflineActivation.Name = "m_linkOfflineActivation";
            this.m_linkOfflineActivation.TabStop = true;
            this.m_linkOfflineActivation.UseCompatibleTextRendering = true;
            this.m_linkOfflineActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOfflineActivationLinkClick);
            // 
            // m_groupActivateLicense
            // 
            this.m_groupActivateLicense.Controls.Add(this.m_restartApp);
            this.m_groupActivateLicense.Controls.Add(this.m_textPreamble);
            this.m_groupActivateLicense.Controls.Add(this.m_buttonChange);
            this.m_groupActivateLicense.Controls.Add(this.m_buttonActivate);
            this.m_groupActivateLicense.Controls.Add(this.label1);
            this.m_groupActivateLicense.Controls.Add(this.m_textActivation);
            this.m_groupActivateLicense.Controls.Add(this.m_textLocation);
            this.m_groupActivateLicense.Controls.Add(this.m_labelActivation);
            this.m_groupActivateLicense.Controls.Add(this.label3);
            resources.ApplyResources(this.m_groupActivateLicense, "m_groupActivateLicense");
            this.m_groupActivateLicense.Name = "m_groupActivateLicense";
            this.m_groupActivateLicense.TabStop = false;
            // 
            // m_restartApp
            // 
            resources.ApplyResources(this.m_restartApp, "m_restartApp");
            this.m_restartApp.Checked = true;
            this.m_restartApp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_restartApp.Name = "m_restartApp";
            this.m_restartApp.UseVisualStyleBackColor = true;
            // 
            // m_groupTrialLicense
            // 
            this.m_groupTrialLicense.Controls.Add(this.m_linkTrialLicense);
            resources.ApplyResources(this.m_groupTrialLicense, "m_groupTrialLicense");
            this.m_groupTrialLicense.Name = "m_groupTrialLicense";
            this.m_groupTrialLicense.TabStop = false;
            // 
            // m_groupOfflineActivation
            // 
            this.m_groupOfflineActivation.Controls.Add(this.m_linkOfflineActivation);
            resources.ApplyResources(this.m_groupOfflineActivation, "m_groupOfflineActivation");
            this.m_groupOfflineActivation.Name = "m_groupOfflineActivation";
            this.m_groupOfflineActivation.TabStop = false;
            // 
            // m_tableMain
            // 
            resources.ApplyResources(this.m_tableMain, "m_tableMain");
            this.m_tableMain.Controls.Add(this.m_groupTrialLicense, 0, 0);
            this.m_tableMain.Controls.Add(this.m_groupOfflineActivation, 0, 2);
            this.m_tableMain.Controls.Add(this.m_groupActivateLicense, 0, 1);
            this.m_tableMain.Name = "m_tableMain";
            // 
            // RCLicenseForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tableMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCLicenseForm";
            this.ShowIcon = false;
            this.m_groupActivateLicense.ResumeLayout(false);
            this.m_groupActivateLicense.PerformLayout();
            this.m_groupTrialLicense.ResumeLayout(false);
            this.m_groupTrialLicense.PerformLayout();
            this.m_groupOfflineActivation.ResumeLayout(false);
            this.m_groupOfflineActivation.PerformLayout();
            this.m_tableMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
