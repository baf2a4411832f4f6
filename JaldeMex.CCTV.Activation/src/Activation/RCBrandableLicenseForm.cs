/*
 * Hosts one RCLicenseControl and gives callers a single form to configure it. The constructors
 * pass the customer ID, and optionally the license info, to the control and register
 * ReceiveCloseRequest as the control's close callback. The activation and branding properties
 * forward reads and writes to the control, with BrandedName also setting the window caption. When
 * the control asks to close, the form either closes itself with an OK result or hands the request
 * to a caller-supplied handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.Activation
{
    public partial class RCBrandableLicenseForm : Form
    {
        /// <summary>
        /// Caller's close handler; while it is null, ReceiveCloseRequest closes this form itself.
        /// </summary>
        private RCLicenseControl.RCLicenseControlCloseRequestDelegate m_closeRequest = null;

        /// <summary>
        /// LicenseInfo keeps the empty string that InitializeComponent assigns.
        /// </summary>
        public RCBrandableLicenseForm(string customerID)
        {
            // Must run before the assignments below, because m_licenseControl is created here and
            // is null until then.
            InitializeComponent();

            m_licenseControl.CustomerID = customerID;
            // The control always reports close requests to this form, so CloseRequestCallback can
            // change the outcome later without touching the control.
            m_licenseControl.CloseRequestCallback = new RCLicenseControl.RCLicenseControlCloseRequestDelegate(ReceiveCloseRequest);
        }

        public RCBrandableLicenseForm(string licenseInfo, string customerID)
        {
            InitializeComponent();

            m_licenseControl.CustomerID = customerID;
            m_licenseControl.LicenseInfo = licenseInfo;
            m_licenseControl.CloseRequestCallback = new RCLicenseControl.RCLicenseControlCloseRequestDelegate(ReceiveCloseRequest);
        }

        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Activation")]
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

        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Activation")]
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

        [System.ComponentModel.DefaultValue(true)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Activation")]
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

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Activation")]
        public string BrandedName
        {
            get
            {
                return m_licenseControl.BrandedName;
            }
            set
            {
                m_licenseControl.BrandedName = value;
                // Reads back the control's value after assigning it. For example, the name "Cam"
                // gives the caption "Cam " followed by the resource caption, while null or empty
                // gives the resource caption alone.
                if (!String.IsNullOrEmpty(m_licenseControl.BrandedName))
                {
                    this.Text = String.Format("{0} {1}", m_licenseControl.BrandedName, Properties.Resources.LicenseFormCaption);
                }
                else
                {
                    this.Text = Properties.Resources.LicenseFormCaption;
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Activation")]
        public string BrandedLink
        {
            get
            {
                return m_licenseControl.BrandedLink;
            }
            set
            {
                m_licenseControl.BrandedLink = value;
            }
        }

        public RCLicenseControl.RCLicenseControlErrorLogDelegate ErrorLogCallback
        {
            set
            {
                m_licenseControl.ErrorLogCallback = value;
            }
        }

        /// <summary>
        /// Only stored, never passed to the control: ReceiveCloseRequest reads this field at each
        /// request, so setting it to null brings back self-closing.
        /// </summary>
        public RCLicenseControl.RCLicenseControlCloseRequestDelegate CloseRequestCallback
        {
            set
            {
                m_closeRequest = value;
            }
        }

        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {
            m_licenseControl.SetButtonStyle(flatStyle, flatButtonAppearance, font, color);
        }

        /// <summary>
        /// Styles both the form and the hosted control with the same three values.
        /// </summary>
        public void SetFormStyle(Color backColor, FormBorderStyle borderStyle, Color fontColor)
        {
            this.BackColor = backColor;
            this.FormBorderStyle = borderStyle;
            this.ForeColor = fontColor;

            m_licenseControl.SetFormStyle(backColor, borderStyle, fontColor);
        }

        /// <summary>
        /// The restart flag only reaches the caller's handler and is dropped when no handler is
        /// set.
        /// </summary>
        private void ReceiveCloseRequest(bool restart)
        {
            if (m_closeRequest == null)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // OK is set on both paths, but only the null path calls Close. On a form shown
                // with ShowDialog, setting DialogResult alone still ends the dialog.
                this.DialogResult = DialogResult.OK;
                m_closeRequest(restart);
            }
        }

    }
}
