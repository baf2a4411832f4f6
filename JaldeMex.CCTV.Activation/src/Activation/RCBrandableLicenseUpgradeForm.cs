/*
 * Wraps a license upgrade control in a fixed tool-window dialog with no icon, taskbar entry or
 * minimize and maximize buttons. The constructors build the layout first and then push the
 * customer ID, and optionally the license text, into the control. Nearly every property and method
 * forwards straight to the control, which holds the state. The form adds only its own caption text
 * and its own colors and border. The error-log and close-request callbacks are write-only and pass
 * straight through to the control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using JaldeMex.CCTV.Activation.Properties;


namespace JaldeMex.CCTV.Activation
{
    /// <summary>
    /// RCBrandableLicenseUpgradeForm.
    /// </summary>
    public class RCBrandableLicenseUpgradeForm : Form
    {
        /// <summary>
        /// Created in InitializeComponent, and every forwarding member below dereferences it, so
        /// none of them may be used before a constructor has called InitializeComponent.
        /// </summary>
        RCLicenseUpgradeControl m_licenseControl;

        #region Activation control designer support / independent test code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is true for an explicit Dispose and false when called from the finalizer,
            // where managed members such as the container must not be touched.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCBrandableLicenseUpgradeForm));
            this.m_licenseControl = new JaldeMex.CCTV.Activation.RCLicenseUpgradeControl();
            this.SuspendLayout();
            // 
            // m_licenseControl
            // 
            this.m_licenseControl.AllowRestart = false;
            resources.ApplyResources(this.m_licenseControl, "m_licenseControl");
            this.m_licenseControl.BrandedLink = null;
            this.m_licenseControl.BrandedName = null;
            this.m_licenseControl.CustomerID = null;
            this.m_licenseControl.LicenseInfo = global::JaldeMex.CCTV.Activation.Properties.Resources.LicenseUpgradeFormRemoveFailure;
            this.m_licenseControl.LicenseParameterHeaders = null;
            this.m_licenseControl.LicenseParameters = null;
            this.m_licenseControl.MinimumSize = new System.Drawing.Size(383, 221);
            this.m_licenseControl.Name = "m_licenseControl";
            // 
            // RCBrandableLicenseUpgradeForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_licenseControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCBrandableLicenseUpgradeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        public RCBrandableLicenseUpgradeForm(String customerID)
        {
            // Must come first because it creates m_licenseControl. This constructor keeps the
            // LicenseInfo value that InitializeComponent loads from the resources.
            InitializeComponent();
            m_licenseControl.CustomerID = customerID;
        }

        public RCBrandableLicenseUpgradeForm(String licenseInfo, String customerID)
        {
            InitializeComponent();
            m_licenseControl.CustomerID = customerID;
            // Assigned after InitializeComponent so the caller's text replaces the resource string
            // set there.
            m_licenseControl.LicenseInfo = licenseInfo;
        }

        /// <summary>
        /// Visibility of the check box.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool AllowRestart
        {
            get
            {
                return m_licenseControl.AllowRestart;
            }
            set
            {
                m_licenseControl.AllowRestart = value;
            }
        }

        /// <summary>
        /// User can remove a protection key or clear out expired evals.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(false)]
        public bool AllowRemove
        {
            get
            {
                return m_licenseControl.AllowRemove;
            }
            set
            {
                m_licenseControl.AllowRemove = value;
            }
        }

        /// <summary>
        /// Toggle Success and Failure messages on or off.
        /// </summary>
        [Category("Activation")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool ShowErrorMessages
        {
            get
            {
                return m_licenseControl.ShowErrorMessages;
            }
            set
            {
                m_licenseControl.ShowErrorMessages = value;
            }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String[] LicenseParameters
        {
            get { return m_licenseControl.LicenseParameters; }
            set { m_licenseControl.LicenseParameters = value; }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String[] LicenseParameterHeaders
        {
            get { return m_licenseControl.LicenseParameterHeaders; }
            set { m_licenseControl.LicenseParameterHeaders = value; }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String BrandedName
        {
            get { return m_licenseControl.BrandedName; }
            set
            {
                m_licenseControl.BrandedName = value;
                // The test reads the name back from the control, so the caption follows whatever
                // the control stored. For example, name "N" with caption resource "C" gives the
                // title "N C", while a null or empty name leaves just "C".
                if (!String.IsNullOrEmpty(m_licenseControl.BrandedName))
                    this.Text = string.Format("{0} {1}", m_licenseControl.BrandedName, Resources.LicenseUpgradeFormCaption);
                else
                    this.Text = Resources.LicenseUpgradeFormCaption;
            }
        }

        /// <summary>
        /// Write-only, and the form keeps no copy of the delegate, so the control is the only
        /// holder.
        /// </summary>
        public RCLicenseUpgradeControl.RCLicenseControlErrorLogDelegate ErrorLogCallback
        {
            set
            {
                m_licenseControl.ErrorLogCallback = value;
            }
        }

        public RCLicenseUpgradeControl.RCLicenseControlCloseRequestDelegate CloseRequestCallback
        {
            set
            {
                m_licenseControl.CloseRequestCallback = value;
            }
        }

        /// <summary>
        /// The form itself has no buttons, so all button styling is done by the control.
        /// </summary>
        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {
            m_licenseControl.SetButtonStyle(flatStyle, flatButtonAppearance, font, color);
        }

        public void SetFormStyle(Color backColor, FormBorderStyle borderStyle, Color fontColor)
        {
            // The form applies the border style to itself, and the colors are set on both the form
            // and the control so the area around the control matches.
            BackColor = backColor;
            FormBorderStyle = borderStyle;
            ForeColor = fontColor;

            // Called after the form's own properties are set, so the form and the control end up
            // with the same colors.
            m_licenseControl.SetFormStyle(backColor, borderStyle, fontColor);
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
                return m_licenseControl.AllowOfflineActivation;
            }
            set
            {
                m_licenseControl.AllowOfflineActivation = value;
            }
        }

        [Category("Activation")]
        [Browsable(true)]
        public String BrandedLink
        {
            get { return m_licenseControl.BrandedLink; }
            set { m_licenseControl.BrandedLink = value; }
        }
    }
}
