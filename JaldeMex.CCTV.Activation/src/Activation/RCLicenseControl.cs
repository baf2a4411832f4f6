/*
 * Lets a user enter an activation key and activate it online, or open an offline-activation dialog
 * instead. Clicking Activate checks the key's format, may ask before replacing an existing
 * license, and then calls the activation library with the stored customer ID. On success it asks
 * the host to close, passing the restart flag from the checkbox only when the checkbox is visible.
 * Every failure goes through ReportError, which resets the cursor, logs the message and may show a
 * message box. Styles are applied to the child controls and also stored, so the offline dialog
 * gets the same look.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.Activation.Properties;

namespace JaldeMex.CCTV.Activation
{
    public class RCLicenseControl : UserControl
    {
        /// <summary>
        /// Selects the caption template ReportError uses and is passed to the log callback along
        /// with the text.
        /// </summary>
        public enum Error
        {
            Format,
            Activation,
        }

        public delegate void RCLicenseControlCloseRequestDelegate(bool restart);
        public delegate void RCLicenseControlErrorLogDelegate(Error type, String message);

        private String m_brandedName;
        private String m_brandedLink;
        private String m_customerID;
        private String m_licenseInfo = String.Empty;
        /// <summary>
        /// Starts true, matching IgnoreOverwrite's DefaultValue, so by default no overwrite prompt
        /// appears.
        /// </summary>
        private bool m_ignoreOverwrite = true;
        private bool m_showErrorMessages = true;
        /// <summary>
        /// The two flags record whether SetFormStyle or SetButtonStyle has been called. When they
        /// are false, the offline dialog keeps its own default look.
        /// </summary>
        private bool m_formStyleSet = false;
        private bool m_buttonStyleSet = false;
        private RCLicenseControlCloseRequestDelegate m_closeRequest = null;
        private RCLicenseControlErrorLogDelegate m_errorLog = null;
        private FlatStyle m_flatStyle;
        private FlatButtonAppearance m_flatButtonAppearance;
        private Font m_font;
        private Color m_color;
        /// <summary>
        /// Only stored, because a user control has no border of its own. It is passed on to the
        /// offline dialog.
        /// </summary>
        private FormBorderStyle m_borderStyle;

        #region Windows Designer items
        private System.Windows.Forms.GroupBox m_groupOfflineActivation;
        private System.Windows.Forms.LinkLabel m_linkOfflineActivation;
        private System.Windows.Forms.GroupBox m_groupActivateLicense;
        private System.Windows.Forms.CheckBox m_restartApp;
        private System.Windows.Forms.TextBox m_textPreamble;
        private System.Windows.Forms.Button m_buttonActivate;
        private System.Windows.Forms.TextBox m_textActivation;
        private System.Windows.Forms.Label m_labelActivation;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_textErrorMessage;
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// The ID is stored before the layout is built. The parameterless constructor leaves it
        /// null until CustomerID is set.
        /// </summary>
        public RCLicenseControl(String customerID)
        {
            m_customerID = customerID;
            InitializeComponent();
        }

        public RCLicenseControl()
        {
            m_customerID = null;
            InitializeComponent();
        }

        

        [Category("Activation")]
        [Browsable(true)]
        public String CustomerID
        {
            get { return m_customerID; }
            set { m_customerID = value; }
        }

        public String LicenseInfo
        {
            get { return m_licenseInfo; }
            set { m_licenseInfo = value; }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String BrandedName
        {
            get { return m_brandedName; }
            set { m_brandedName = value; }
        }

        /// <summary>
        /// Visibility of the check box.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Activation")]
        public bool AllowRestart
        {
            get
            {
                // Control.Visible reports effective visibility, so this reads false while the
                // control or one of its parents is not shown, even after being set to true.
                return m_restartApp.Visible;
            }
            set
            {
                m_restartApp.Visible = value;
            }
        }

        /// <summary>
        /// Ignore the overwrite form warning and behave like it's a failure without warning.
        /// </summary>
        [Category("Activation")]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool IgnoreOverwrite
        {
            get
            {
                return m_ignoreOverwrite;
            }
            set
            {
                m_ignoreOverwrite = value;
            }
        }

        /// <summary>
        /// Toggle Success and Failure messages on or off.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Activation")]
        public bool ShowErrorMessages
        {
            get
            {
                return m_showErrorMessages;
            }
            set
            {
                m_showErrorMessages = value;
            }
        }

        public RCLicenseControlCloseRequestDelegate CloseRequestCallback
        {
            set { m_closeRequest = value; }
        }

        public RCLicenseControlErrorLogDelegate ErrorLogCallback
        {
            set { m_errorLog = value; }
        }

        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {
            // Stored before applying, so the same look can be handed on to the offline dialog.
            m_buttonStyleSet = true;
            m_flatStyle = flatStyle;
            m_flatButtonAppearance = flatButtonAppearance;
            m_font = font;
            m_color = color;

            // Searches only one level into GroupBoxes, which is where the designer places the
            // Activate button. A button added directly to this control would not be styled.
            foreach (Control c in this.Controls)
            {
                if (c != null && c is GroupBox)
                {
                    foreach (Control bc in (c as GroupBox).Controls) // each group's control not outer user control's
                    {
                        // Button.FlatAppearance cannot be replaced, so each appearance value is
                        // copied onto the button's own instance.
                        if (bc is Button)
                        {
                            (bc as Button).FlatStyle = flatStyle;
                            (bc as Button).Font = font;
                            (bc as Button).FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
                            (bc as Button).FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
                            (bc as Button).FlatAppearance.CheckedBackColor = flatButtonAppearance.CheckedBackColor;
                            (bc as Button).FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
                            (bc as Button).FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
                            (bc as Button).BackColor = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recolors only the GroupBoxes and the TextBoxes inside them. The border style is only
        /// stored.
        /// </summary>
        public void SetFormStyle(Color backColor, FormBorderStyle borderStyle, Color fontColor)
        {
            m_formStyleSet = true;
            BackColor = backColor;
            m_borderStyle = borderStyle;
            ForeColor = fontColor;

            foreach (Control c in this.Controls)
            {
                if (c != null && c is GroupBox)
                {
                    (c as GroupBox).BackColor = backColor;
                    (c as GroupBox).ForeColor = fontColor;

                    foreach (Control gc in c.Controls)
                    {
                        if (gc != null && gc is TextBox)
                        {
                            (gc as TextBox).BackColor = backColor;
                            (gc as TextBox).ForeColor = fontColor;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Visible for offline activation.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool AllowOfflineActivation
        {
            get
            {
                return m_groupOfflineActivation.Visible;
            }
            set
            {
                m_groupOfflineActivation.Visible = value;
            }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String BrandedLink
        {
            get { return m_brandedLink; }
            set { m_brandedLink = value; }
        }

        // Events
        private void OnButtonActivateClick(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            // A null or empty key fails here without calling MatchLicense. ReportError resets the
            // wait cursor, so an early return does not leave it spinning.
            if (String.IsNullOrEmpty(m_textActivation.Text) || !RCActivationLib.MatchLicense(m_textActivation.Text))
            {
                ReportError(Error.Format, @"Activation Failed: Wrong format or no key entered");
                return;
            }

            // With the default IgnoreOverwrite of true, the overwrite check and its prompt are
            // skipped.
            if (!IgnoreOverwrite && !CheckOverwrite())
            {
                ReportError(Error.Activation, @"Activation Failed due to user cancel on overwrite query");
                return;
            }

            try
            {
                // Returns before the success message, so a false result never triggers a close
                // request.
                if (!RCActivationLib.Activate(m_customerID, m_textActivation.Text, true))
                {
                    ReportError(Error.Activation, @"Activation Failed due to null or empty respons from RCActivator");
                    return; // not successful
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the stack trace, which reaches the log callback and the
                // error box alike.
                ReportError(Error.Activation, @"Activation Failed due to exception while calling RCActivator: {0}", ex.ToString());
                return; // not successful
            }

            // Reset explicitly only on this success path. Failure paths reset the cursor inside
            // ReportError.
            Cursor = Cursors.Default;
            MessageBox.Show(this, Resources.LicenseFormActivateSuccessMsg,
                Resources.LicenseFormActivateSuccessCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);

			// A hidden checkbox forces restart to false, even though the designer starts it
			// checked.
			if (m_restartApp.Visible)
                RequestClose(m_restartApp.Checked);
            else
                RequestClose(false);
        }

        private bool CheckOverwrite()
        {
            // The prompt appears only when a license already exists. With no license, or after the
            // user answers Yes, activation continues.
            if (RCActivationLib.DoesLicenseExist(m_customerID))
            {
                if (MessageBox.Show(this, Resources.LicenseFormConfirmOverwriteMsg,
                    Resources.LicenseFormConfirmOverwriteCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                    != DialogResult.Yes)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only the exception path uses this overload. Calls with no extra arguments bind to the
        /// two-argument overload, so their text is never treated as a format string.
        /// </summary>
        private void ReportError(Error type, string errortext, params object[] args)
        {
            ReportError(type, String.Format(errortext, args));
        }

        /// <summary>
        /// The detailed text goes to the log callback, and into the message box's text chosen by
        /// error type.
        /// </summary>
        private void ReportError(Error type, string error)
        {
            Cursor = Cursors.Default;

            // Exceptions from the log callback are swallowed, so a failing logger cannot stop the
            // message box or the cursor reset.
            if (m_errorLog != null)
            {
                try
                {
                    m_errorLog(type, error);
                }
                catch
                {
                }
            }

            if (m_showErrorMessages)
            {
                String errorCaption;
                try
                {
                    // The type picks which resource template wraps the text. The default branch
                    // passes two arguments, each padded with blank lines.
                    switch (type)
                    {
                        case Error.Activation: errorCaption = String.Format(Resources.LicenseFormActivateActivateFailureMsg, error); break;
                        case Error.Format: errorCaption = String.Format(Resources.LicenseFormActivateFormatFailureMsg, error); break;
                        default: errorCaption = String.Format(Resources.LicenseFormActivateFailureMsg, "\n\n", error + "\n\n"); break;
                    }
                }
                catch
                {
                    // If building the caption throws, the activation-failure template is used
                    // instead, whatever the error type was.
                    errorCaption = String.Format(Resources.LicenseFormActivateActivateFailureMsg, error);
                }

                MessageBox.Show(this, errorCaption, Resources.LicenseFormActivateFailureCaption,
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnOfflineActivationLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog is modal. Only an OK result leads to a close request, and Cancel leaves
            // this control open.
            RCBrandableOfflineLicenseForm form = new RCBrandableOfflineLicenseForm(m_customerID);
            form.ShowSaveLicenseData = true;
            form.ShowActivationLink = true;
            form.ShowCopyLicense = true;
            form.BrandedName = BrandedName;

            // Branding is passed on only when set, and styles only when the matching Set method
            // has been called.
            if (!String.IsNullOrEmpty(m_brandedLink))
                form.BrandedLink = m_brandedLink;
            if (m_formStyleSet)
                form.SetFormStyle(BackColor, m_borderStyle, ForeColor);
            if (m_buttonStyleSet)
                form.SetButtonStyle(m_flatStyle, m_flatButtonAppearance, m_font, m_color);

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                if (m_restartApp.Visible)
                    RequestClose(m_restartApp.Checked);
                else
                    RequestClose(false);
            }
        }

        /// <summary>
        /// Does nothing if no callback was set. Exceptions from the host's handler are swallowed so
        /// they cannot escape the click handlers.
        /// </summary>
        private void RequestClose(bool restart)
        {
            if (m_closeRequest != null)
            {
                try
                {
                    m_closeRequest(restart);
                }
                catch
                {
                }
            }
        }

        #region Activation control designer support / independent test code
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is false when called from the finalizer, and then managed members such as
            // the container must not be touched.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Texts, positions and sizes come from the resource file through ApplyResources. This
        /// method also connects the Activate button and the offline link to their handlers and
        /// starts the restart checkbox checked.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCLicenseControl));
            this.m_groupOfflineActivation = new System.Windows.Forms.GroupBox();
            this.m_linkOfflineActivation = new System.Windows.Forms.LinkLabel();
            this.m_groupActivateLicense = new System.Windows.Forms.GroupBox();
            this.m_textErrorMessage = new System.Windows.Forms.TextBox();
            this.m_restartApp = new System.Windows.Forms.CheckBox();
            this.m_textPreamble = new System.Windows.Forms.TextBox();
            this.m_buttonActivate = new System.Windows.Forms.Button();
            this.m_textActivation = new System.Windows.Forms.TextBox();
            this.m_labelActivation = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_groupOfflineActivation.SuspendLayout();
            this.m_groupActivateLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_groupOfflineActivation
            // 
            resources.ApplyResources(this.m_groupOfflineActivation, "m_groupOfflineActivation");
            this.m_groupOfflineActivation.Controls.Add(this.m_linkOfflineActivation);
            this.m_groupOfflineActivation.Name = "m_groupOfflineActivation";
            this.m_groupOfflineActivation.TabStop = false;
            // 
            // m_linkOfflineActivation
            // 
            resources.ApplyResources(this.m_linkOfflineActivation, "m_linkOfflineActivation");
            this.m_linkOfflineActivation.Name = "m_linkOfflineActivation";
            this.m_linkOfflineActivation.TabStop = true;
            this.m_linkOfflineActivation.UseCompatibleTextRendering = true;
            this.m_linkOfflineActivation.LinkClicked += new LinkLabelLinkClickedEventHandler(OnOfflineActivationLinkClick);
            // 
            // m_groupActivateLicense
            // 
            resources.ApplyResources(this.m_groupActivateLicense, "m_groupActivateLicense");
            this.m_groupActivateLicense.Controls.Add(this.m_textErrorMessage);
            this.m_groupActivateLicense.Controls.Add(this.m_restartApp);
            this.m_groupActivateLicense.Controls.Add(this.m_textPreamble);
            this.m_groupActivateLicense.Controls.Add(this.m_buttonActivate);
            this.m_groupActivateLicense.Controls.Add(this.m_textActivation);
            this.m_groupActivateLicense.Controls.Add(this.m_labelActivation);
            this.m_groupActivateLicense.Controls.Add(this.label3);
            this.m_groupActivateLicense.Name = "m_groupActivateLicense";
            this.m_groupActivateLicense.TabStop = false;
            // 
            // m_textErrorMessage
            // 
            this.m_textErrorMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textErrorMessage, "m_textErrorMessage");
            this.m_textErrorMessage.Name = "m_textErrorMessage";
            this.m_textErrorMessage.ReadOnly = true;
            this.m_textErrorMessage.TabStop = false;
            // 
            // m_restartApp
            // 
            resources.ApplyResources(this.m_restartApp, "m_restartApp");
            this.m_restartApp.Checked = true;
            this.m_restartApp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_restartApp.Name = "m_restartApp";
            this.m_restartApp.UseVisualStyleBackColor = true;
            // 
            // m_textPreamble
            // 
            this.m_textPreamble.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textPreamble, "m_textPreamble");
            this.m_textPreamble.Name = "m_textPreamble";
            this.m_textPreamble.ReadOnly = true;
            this.m_textPreamble.TabStop = false;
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
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // RCLicenseControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_groupOfflineActivation);
            this.Controls.Add(this.m_groupActivateLicense);
            this.MinimumSize = new System.Drawing.Size(383, 221);
            this.Name = "RCLicenseControl";
            this.m_groupOfflineActivation.ResumeLayout(false);
            this.m_groupOfflineActivation.PerformLayout();
            this.m_groupActivateLicense.ResumeLayout(false);
            this.m_groupActivateLicense.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
