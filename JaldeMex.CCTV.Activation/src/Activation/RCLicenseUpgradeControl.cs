using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace JaldeMex.CCTV.Activation
{
    public partial class RCLicenseUpgradeControl : UserControl
    {
        // This is Error used in ErrorLogCallback to let user know the type of error
        public enum Error
        {
            /// <summary>
            /// Key empty or rejected by the pattern check before any activation call.
            /// </summary>
            Format,
            /// <summary>
            /// Activation returned false or threw.
            /// </summary>
            Activation
        }

        // Delegate that notifies users of call to close this control
        // This control is not owning form but it is on it. Making them work separately is per requirement
        // of a user control which is to be used in multi-form application
        // restart is a flag to let caller know if this control can/should be restarting an app or not
        public delegate void RCLicenseControlCloseRequestDelegate(bool restart);
        /// <summary>
        /// Receives the detailed message, including the exception text when one was thrown.
        /// </summary>
        public delegate void RCLicenseControlErrorLogDelegate(Error type, string message);

        private string m_brandedName;
        private string m_brandedLink;
        private string[] m_parameters;
        private string[] m_parameterHeaders;
        private string m_customerID;
        private bool m_formStyleSet;
        private bool m_buttonStyleSet;
        private bool m_allowRemove;
        private string m_licenseInfo = String.Empty;
        private Point m_clickLocation;
        private RCLicenseControlCloseRequestDelegate m_closeRequest;
        private RCLicenseControlErrorLogDelegate m_errorLog;
        private FlatStyle m_flatStyle;
        private FlatButtonAppearance m_flatButtonAppearance;
        private Font m_font;
        private Color m_color;
        private FormBorderStyle m_borderStyle;
        private bool m_showErrorMessages = true;

        public RCLicenseUpgradeControl( string customerID )
        {
            m_customerID = customerID;
            InitializeComponent();
        }

        /// <summary>
        /// Designer form. The customer ID stays null, so the initial list fill is skipped unless
        /// CustomerID is assigned before load.
        /// </summary>
        public RCLicenseUpgradeControl()
        {
            m_customerID = null;
            InitializeComponent();
        }

        [Category("Activation")]
        [Browsable(true)]
        public string CustomerID
        {
            get { return m_customerID; }
            set { m_customerID = value; }
        }

        public string LicenseInfo
        {
            get { return m_licenseInfo; }
            set { m_licenseInfo = value; }
        }

        [Browsable(true)]
        [Category("Activation")]
        public string BrandedName
        {
            get { return m_brandedName; }
            set { m_brandedName = value; }
        }

        [Category("Activation")]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool AllowRestart
        {
            get { return m_restartApp.Visible; }
            set { m_restartApp.Visible = value; }
        }

        [Category("Activation")]
        [DefaultValue(false)]
        [Browsable(true)]
        public bool AllowRemove
        {
            get { return m_allowRemove; }
            set { m_allowRemove = value; }
        }

        [Category("Activation")]
        [DefaultValue(true)]
        [Browsable(true)]
        public bool ShowErrorMessages
        {
            get { return m_showErrorMessages; }
            set { m_showErrorMessages = value; }
        }

        [Browsable(true)]
        [Category("Activation")]
        public string[] LicenseParameters
        {
            set { m_parameters = value; }
            get { return m_parameters; }
        }
        
        /// <summary>
        /// Licence parameter headers.
        /// </summary>
        [Browsable(true)]
        [Category("Activation")]
        public string[] LicenseParameterHeaders
        {
            set { m_parameterHeaders = value; }
            get { return m_parameterHeaders; }
        }

        public void SetButtonStyle(
            FlatStyle flatStyle,
            FlatButtonAppearance flatButtonAppearance,
            Font font,
            Color color
        )
        {
            m_buttonStyleSet = true;
            m_flatStyle = flatStyle;
            // Button.FlatAppearance has no setter, so its fields are copied one by one below. The
            // values are also kept so the offline form can be given the same style.
            m_flatButtonAppearance = flatButtonAppearance;
            m_font = font;
            m_color = color;

            // Only buttons placed directly inside a group box are styled. Deeper containers and
            // controls outside group boxes are not searched.
            foreach (Control c in Controls)
            {
                if (c != null && c is GroupBox)
                {
                    foreach (Control c1 in (c as GroupBox).Controls)
                    {
                        if (c1 is Button)
                        {
                            (c1 as Button).FlatStyle = flatStyle;
                            (c1 as Button).Font = font;
                            (c1 as Button).FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
                            (c1 as Button).FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
                            (c1 as Button).FlatAppearance.CheckedBackColor = flatButtonAppearance.CheckedBackColor;
                            (c1 as Button).FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
                            (c1 as Button).FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
                            (c1 as Button).BackColor = color;
                        }
                    }
                }
            }
        }

        public void SetFormStyle(
            Color backColor,
            FormBorderStyle borderStyle,
            Color fontColor
        )
        {
            m_formStyleSet = true;
            this.BackColor = backColor;
            // This control does not apply the border style itself; it is stored only to pass on to
            // the offline form.
            m_borderStyle = borderStyle;
            this.ForeColor = fontColor;

            // Only group boxes and their text boxes get explicit colors. Other children without
            // their own colors inherit them from this control.
            foreach (Control c in Controls)
            {
                if (c != null && c is GroupBox)
                {
                    (c as GroupBox).BackColor = backColor;
                    (c as GroupBox).ForeColor = fontColor;

                    foreach (Control c1 in c.Controls)
                    {
                        if (c1 != null && c1 is TextBox)
                        {
                            (c1 as TextBox).BackColor = backColor;
                            (c1 as TextBox).ForeColor = fontColor;
                        }
                    }
                }
            }
        }

        // This property allows a user of this control to dynamically display activation and relicensing forms
        // to support offline activation and relicensing.
        // If set to true, the control will display and allow users to launch Activation
        // and Relicensing form to go through online process. Once the process is complete, the caller of the
        // control is notified of new activation or license via its close mechanism or during the closing event
        [DefaultValue(true)]
        [Browsable(true)]
        [Category("Activation")]
        public bool AllowOfflineActivation
        {
            get { return m_linkOfflineActivation.Visible; }
            // Visibility of activate and license sections can be changed after initialization
            set
            {
                // Both links are toggled together, so offline mode cannot be shown for one section
                // only.
                m_linkOfflineActivation.Visible = value;
                m_linkOfflineActivationRelicense.Visible = value;
            }
        }

        // BrandedLink membership allows callers to override the default value of a link used to go online
        [Browsable(true)]
        [Category("Activation")]
        public string BrandedLink
        {
            get { return m_brandedLink; }
            set { m_brandedLink = value; }
        }

        private void OnButtonActivateClick( object sender, EventArgs e )
        {
            Cursor = Cursors.WaitCursor;

            // Do minimum format test to make sure key is right format
            if (
                String.IsNullOrEmpty(m_textActivation.Text) ||
                !RCActivationLib.MatchLicense(m_textActivation.Text)
            )
            {
                ReportError(
                    Error.Format,
                    "Activation Failed: Wrong format or no key entered"
                );
                return;
            }

            // A false return and a thrown exception are both reported as Error.Activation. Only
            // the thrown case carries detail text.
            try
            {
                // Attempt to activate if we get null or empty string report activation error
                if (
                    !RCActivationLib.Activate(m_customerID, m_textActivation.Text, false)
                )
                {
                    ReportError(
                        Error.Activation,
                        "Activation Failed due to null or empty respons from RCActivator"
                    );
                    return;
                }
            }
            catch( Exception ex )
            {
                ReportError(
                    Error.Activation,
                    "Activation Failed due to exception while calling RCActivator: {0}",
                    ex.ToString()
                );
                return;
            }

            // Insert the new license into the local list box
            PopulateLicenses();

            // Let the user know we have success and inform the caller we are ready to close
            Cursor = Cursors.Default;
            // The success path does not pass through ReportError, so the cursor is reset just
            // before this modal box. The close request waits until the box is dismissed.
            MessageBox.Show(
                this,
                Properties.Resources.LicenseFormActivateSuccessMsg,
                Properties.Resources.LicenseFormActivateSuccessCaption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk
            );

            //Finish and call request close
            if (m_restartApp.Visible)
            {
                // The restart choice counts only while the checkbox is shown (AllowRestart).
                // Otherwise the host is always told not to restart.
                RequestClose(m_restartApp.Checked);
            }
            else
            {
                RequestClose(false);
            }
        }

        private void OnButtonRelicenseClick( object sender, EventArgs e )
        {
            Cursor = Cursors.WaitCursor;

            // Do minimum format test to make sure key is right format
            if (
                String.IsNullOrEmpty(m_textActivationRelicense.Text) ||
                !RCActivationLib.MatchLicense(m_textActivationRelicense.Text)
            )
            {
                ReportError(
                    Error.Format,
                    "Activation Failed: Wrong format or no key entered"
                );
                return;
            }

            // Same flow as activation, except Activate is called with true.
            try
            {
                // Attempt to activate - if we get null or empty string report activation error
                if (
                    !RCActivationLib.Activate(m_customerID, m_textActivationRelicense.Text, true)
                )
                {
                    ReportError(
                        Error.Activation,
                        "Activation Failed due to null or empty respons from RCActivator"
                    );
                    return;
                }
            }
            catch (Exception ex)
            {
                ReportError(
                    Error.Activation,
                    "Activation Failed due to exception while calling RCActivator: {0}",
                    ex.ToString()
                );
                return;
            }

            // Insert the new license into the local list box
            PopulateLicenses();

            // Let the user know we have success and inform the caller we are ready to close
            Cursor = Cursors.Default;
            MessageBox.Show(
                this,
                Properties.Resources.LicenseFormActivateSuccessMsg,
                Properties.Resources.LicenseFormActivateSuccessCaption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk
            );

            //Finish and call request close
            if (m_restartApp.Visible)
            {
                RequestClose(m_restartApp.Checked);
            }
            else
            {
                RequestClose(false);
            }
        }

        protected override void OnLoad( EventArgs e )
        {
            // The list is filled only here and after a successful activation or removal.
            // CustomerID must therefore be set before the control loads for installed keys to
            // show.
            if (!String.IsNullOrEmpty(m_customerID))
            {
                PopulateLicenses();
            }
            base.OnLoad (e);
        }

        /// <summary>
        /// Rebuilds columns and rows from scratch, so repeated calls do not duplicate entries.
        /// Columns are key, type, then one per header. Values are added in LicenseParameters order,
        /// so the two arrays are matched by position: header 0 titles parameter 0.
        /// </summary>
        private void PopulateLicenses()
        {
            m_currentLicenses.Items.Clear();

            // create columns
            try
            {
                m_currentLicenses.Columns.Clear();
                // Replaces the designer's columns with the resource headers.
                m_currentLicenses.Columns.Add( Properties.Resources.LicenseUpgradeFormHeaderKey );
                m_currentLicenses.Columns.Add( Properties.Resources.LicenseUpgradeFormHeaderType );
                if (m_parameterHeaders != null)
                {
                    foreach (string header in m_parameterHeaders)
                    {
                        m_currentLicenses.Columns.Add(header);
                    }
                }
            }
            catch (Exception e1)
            {
                LOG.INFO(true, "Caught exception while populating Licenses ListView Header: {0}", e1.ToString());
            }
            try
            {
                RCActivationInfo data = RCActivationLib.GetActivationInfo(m_customerID);

                // First insert the license (master key)
                if (!String.IsNullOrEmpty(data.ActivationKey))
                {
                    ListViewItem item = new ListViewItem(data.ActivationKey);
                    item.SubItems.Add(Properties.Resources.LicenseUpgradeFormTypeMaster);
                    if (m_parameters != null)
                    {
                        foreach (string param in m_parameters)
                        {
                            try
                            {
                                RCParam result = RCActivationLib.GetLicenseParam(param);
                                // A null result still adds an empty cell, so later values stay
                                // under their own headers. String.Format also renders a null
                                // AsObject as an empty string.
                                item.SubItems.Add(result == null ? String.Empty : String.Format("{0}", result.AsObject));
                            }
                            catch (Exception e2)
                            {
                                LOG.INFO(true, "Caught exception while populating Licenses ListView: {0}", e2.ToString());
                            }
                        }
                    }
                    m_currentLicenses.Items.Add(item);
                }

                // Second insert upgrade key(s)
                if (data.UpgradeKeys != null && data.UpgradeKeys.Length > 0)
                {
                    foreach (string key in data.UpgradeKeys)
                    {
                        ListViewItem item = new ListViewItem(key);
                        item.SubItems.Add(Properties.Resources.LicenseUpgradeFormTypeUpgrade);
                        if (m_parameters != null)
                        {
                            foreach (string param in m_parameters)
                            {
                                try
                                {
                                    // Each upgrade row passes its own key, while the master row
                                    // above asks without one.
                                    RCParam result = RCActivationLib.GetLicenseParam(param, key);
                                    item.SubItems.Add(result == null ? String.Empty : String.Format("{0}", result.AsObject));
                                }
                                catch (Exception e2)
                                {
                                    LOG.INFO(true, "Caught exception while populating Licenses ListView: {0}", e2.ToString());
                                }
                            }
                        }
                        m_currentLicenses.Items.Add(item);
                    }
                }
            }
            catch( Exception e1 )
            {
                LOG.INFO(true, "Caught exception while populating Licenses ListView: {0}", e1.ToString() );
            }
            // Runs even when reading activation info failed, and sizes whatever columns were
            // built.
            m_currentLicenses.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }
        
        /// <summary>
        /// Only the exception paths call this overload. Calls with no extra arguments bind to the
        /// overload below, so their text is never run through String.Format. Here the text must be
        /// a valid composite format string, while the arguments may contain braces freely.
        /// </summary>
        private void ReportError(Error type, string errortext, params object[] args)
        {
            ReportError(type, String.Format(errortext, args));
        }

        /// <summary>
        /// Every early return in the activate and relicense handlers leaves the wait cursor set, so
        /// this reset is what restores it on failure. The host callback gets the detailed text, and
        /// the message box shows it in a localized resource chosen by type.
        /// </summary>
        private void ReportError(Error type, string error)
        {
            Cursor = Cursors.Default;

            // Call user notification first
            // Error type determines action taken by the user
            // For example to revert any changes etc.
            if (m_errorLog != null)
            {
                try
                {
                    // Runs before any message box, so the host hears of the error first.
                    // Exceptions thrown by the host are swallowed and do not stop the message box
                    // below.
                    m_errorLog.Invoke(type, error);
                }
                catch { } // We don't want to burden the control with external errors
            }

            // User wants to display error message
            // Otherwise we just pass this logic to the owner
            if (m_showErrorMessages)
            {
                string msg;
                try
                {
                    switch (type)
                    {
                        case Error.Activation:
                            msg = String.Format(Properties.Resources.LicenseFormActivateActivateFailureMsg, error);
                            break;
                        case Error.Format:
                            msg = String.Format(Properties.Resources.LicenseFormActivateFormatFailureMsg, error);
                            break;
                        default:
                            msg = String.Format(Properties.Resources.LicenseFormActivateFailureMsg, "\n\n", error + "\n\n");
                            break;
                    }
                }
                catch
                {
                    // Falls back to the activation failure text if reading the chosen resource
                    // throws.
                    msg = String.Format(Properties.Resources.LicenseFormActivateActivateFailureMsg, error);
                }

                MessageBox.Show(
                    this,
                    msg,
                    Properties.Resources.LicenseFormActivateFailureCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }
        
        /// <summary>
        /// Write-only. Assigning null stops close requests, and exceptions from the callback are
        /// swallowed.
        /// </summary>
        public RCLicenseControlCloseRequestDelegate CloseRequestCallback
        {
            set { m_closeRequest = value; }
        }

        /// <summary>
        /// Write-only. Assigning null stops error callbacks.
        /// </summary>
        public RCLicenseControlErrorLogDelegate ErrorLogCallback
        {
            set { m_errorLog = value; }
        }
        
        private void OnOfflineActivationRelicenseLinkClick( object sender, LinkLabelLinkClickedEventArgs e )
        {
            OfflineLinkClicked( true );
        }

        private void OnOfflineActivationLinkClick( object sender, LinkLabelLinkClickedEventArgs e )
        {
            OfflineLinkClicked( false );
        }

        private void OfflineLinkClicked( bool relicense )
        {
            RCBrandableOfflineLicenseForm form = new RCBrandableOfflineLicenseForm( relicense, m_customerID );
            form.ShowSaveLicenseData = true;
            form.ShowActivationLink = true;
            form.ShowCopyLicense = true;
            form.BrandedName = BrandedName;
            // A null or empty BrandedLink keeps the offline form's own default link.
            if (!String.IsNullOrEmpty(m_brandedLink))
            {
                form.BrandedLink = m_brandedLink;
            }
            // Styles are forwarded only if the host set them. Otherwise the form keeps its own
            // defaults.
            if (m_formStyleSet)
            {
                form.SetFormStyle(
                    this.BackColor,
                    m_borderStyle,
                    this.ForeColor
                );
            }
            if (m_buttonStyleSet)
            {
                form.SetButtonStyle(
                    m_flatStyle,
                    m_flatButtonAppearance,
                    m_font,
                    m_color
                );
            }

            // Modal and owned by this control. Only an OK result triggers a close request, using
            // the same restart rule as the activate handlers.
            if (form.ShowDialog( this ) == DialogResult.OK)
            {
                if (m_restartApp.Visible)
                {
              	    RequestClose(m_restartApp.Checked);
                }
                else
                {
              	    RequestClose(false);
                }
            }
        }

        //Take Care of Close Request
        private void RequestClose(bool restart)
        {
            //Dispatch closure request if defined
            if (m_closeRequest != null)
            {
                try
                {
                    m_closeRequest(restart);
                }
                catch { }
            }
        }
	
        // On the mouse click code to yank the right click to produce a menu for removing a license
		private void OnCurrentLicensesMouseClick( object sender, MouseEventArgs e )
		{
		    if ( e.Button == MouseButtons.Right )
		    {
                ContextMenu menu = new ContextMenu();
                menu.MenuItems.Add( new MenuItem( Properties.Resources.LicenseUpgradeFormMenuCopy, OnMenuCopyClick ) );
		        // Copy is always offered; Remove appears only when AllowRemove is true.
		        if ( m_allowRemove )
		        {
                    menu.MenuItems.Add( new MenuItem( Properties.Resources.LicenseUpgradeFormMenuRemove, OnMenuRemoveClick ) );
                }
		        // Saved so the Copy and Remove handlers, which run after the menu has closed, find
		        // the item under the original right-click point rather than under the current
		        // mouse position.
		        m_clickLocation = e.Location;
		        menu.Show( m_currentLicenses, e.Location );
            }
	    }
	    
	    private void OnMenuCopyClick( object o, EventArgs ea )
	    {
		    Clipboard.SetText( GetKeyFromLicenseListView() );
	    }

	    private void OnMenuRemoveClick( object o, EventArgs ea )
	    {
            if ( MessageBox.Show(
			    this,
			    Properties.Resources.LicenseUpgradeFormRemoveText,
			    Properties.Resources.LicenseUpgradeFormRemoveCaption,
			    MessageBoxButtons.OKCancel,
			    MessageBoxIcon.Warning
		    ) == DialogResult.OK )
		    {
                // A failed removal gets its own message box and does not go through ReportError,
                // so the host's error callback is not called.
                if ( RCActivationLib.RemoveLicense( m_customerID, GetKeyFromLicenseListView() ) )
                {
				    PopulateLicenses();
                }
                else
                {
                    // The list is not repopulated on failure, so the saved point still resolves to
                    // the key that was just tried.
                    MessageBox.Show(
                        this,
                        String.Format( Properties.Resources.LicenseUpgradeFormRemoveFailure, GetKeyFromLicenseListView() ),
                        Properties.Resources.LicenseUpgradeFormRemoveCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
        }

	    private string GetKeyFromLicenseListView()
	    {
		    // Hit-tests the saved point. A click on empty space, or an item with no text, yields
		    // an empty string.
		    ListViewItem item = m_currentLicenses.GetItemAt( m_clickLocation.X, m_clickLocation.Y );
		    if ( item != null && !String.IsNullOrEmpty( item.Text ) )
		    {
			    return item.Text;
		    }
		    return String.Empty;
        }
    }
}
