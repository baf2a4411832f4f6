/*
 * Login dialog that collects a server, user name and password and logs the supplied client in
 * asynchronously. When shown it offers the loopback server, either added directly in the Lite
 * edition or probed on a worker thread, and otherwise also lists servers announced by discovery,
 * skipping duplicates and preselecting the one saved in settings. Clicking login disables the
 * inputs, animates a progress bar from a timer and calls BeginLogin. OnLoginComplete runs on the
 * UI thread and either saves the server and user and closes with OK, or unlocks the form and
 * reports the failure. Cancel nulls the progress timer, which tells a still-pending login
 * completion to log straight back out instead of closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Discovery;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    internal partial class LoginDlg : Galvoza.NetMedEx.Utility.BaseAsyncForm
    {
        /// <summary>
        /// Screen position of the pointer at the previous drag event; each move shifts the form by
        /// the distance from this point.
        /// </summary>
        private Point   m_start;
        private bool    m_dragging;
        /// <summary>
        /// Set only after EndLogin succeeds; Cancel uses it to decide whether a session must be
        /// logged out.
        /// </summary>
        private bool    m_isLoggedIn;
        private bool    m_allowDragging;
        /// <summary>
        /// Server wrapper built in OnLoginClick and handed to the client, only in the full edition.
        /// </summary>
        private RCServer            m_server;
        private RCServerClient      m_client;
        /// <summary>
        /// Drives the progress animation; OnCancelClick sets it to null, and OnLoginComplete treats
        /// null as meaning the dialog was cancelled.
        /// </summary>
        private Timer               m_progressTimer;
        private TimeSpan            m_progressPeriod;

        public LoginDlg(RCServerClient client)
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            InitializeComponent();

            this.Icon = Properties.Resources.icon_main;

            // Create the progress timer
            m_progressPeriod = TimeSpan.FromMilliseconds(500);
            // No Tick handler is attached here; OnLoginClick hooks it before each start.
            m_progressTimer = new Timer();

            m_client           = client;
            m_progressBar.Visible = false;

            // A settings failure is ignored, leaving the user name field empty.
            try
            {
                m_ctrlUserName.Text = Properties.Settings.Default.LoginUser;
            }
            catch { }

            // Items are discovery entries, shown by their FriendlyName property.
            m_serverDropDown.DisplayMember    = "FriendlyName";
         
            // Outside the full edition the server list cannot be changed by the user.
            m_serverDropDown.Enabled = Program.IsDraviVexFull;
            m_ctrlPassword.Enabled   = true;
            m_ctrlUserName.Enabled   = true;
            m_btnLogin.Enabled       = true;
        }

        #region Private Methods

        /// <summary>
        /// Runs FindServer on a thread-pool thread through the delegate's BeginInvoke, passing the
        /// delegate itself as state so OnFindServerComplete can call EndInvoke on it.
        /// </summary>
        private void AsyncFindServer(RCDirectDiscData discInfo)
        {
            FindServerDelegate sync;

            sync = new FindServerDelegate(FindServer);
            sync.BeginInvoke(discInfo, OnFindServerComplete, sync);
        }

        /// <summary>
        /// Probes a server by getting a remoting proxy for its URL and calling GetServerInfo; any
        /// exception, including one from a null proxy after the cast, marks the result as failed
        /// instead of propagating.
        /// </summary>
        private FindServerResult  FindServer(RCDirectDiscData discInfo)
        {
            FindServerResult   result = new FindServerResult();

            result.DiscInfo = discInfo;

            try
            {
                IRCServer   server;

                server = Activator.GetObject(typeof(IRCServer), discInfo.ConnUrl) as IRCServer;
                server.GetServerInfo();
                result.Success = true;
            }
            catch
            {
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// May run on a worker thread, so it re-posts itself to the UI thread before touching the
        /// drop-down.
        /// </summary>
        private void OnFindServerComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnFindServerComplete), asyncResult);
                return;
            }

            FindServerResult    result = null;
            try
            {
                FindServerDelegate sync;

                sync = asyncResult.AsyncState as FindServerDelegate;
                result = sync.EndInvoke(asyncResult);
                // I dont really want result to be null
                if (result == null || result.Success == false)
                    throw new Exception();

                // A reachable server is listed; a failed probe or null result is only logged as a
                // warning, with the URL when known.
                AddServerItem(result.DiscInfo);
            }
            catch
            {
                string  text = "";
                if (result != null && result.DiscInfo != null)
                    text = result.DiscInfo.ConnUrl;

                RCLog.WARN("LoginDlg", "Server not found via direct discovery: {0}", text);
            }
        }

        /// <summary>
        /// Selects the new entry when its address text equals the LoginServer saved after the last
        /// successful login, so the previous choice is preselected; returns the new item's index.
        /// </summary>
        private int AddServerItem(RCDiscData discInfo)
        {
            int index = m_serverDropDown.Items.Add(discInfo);

            if (discInfo.Address.ToString() == Properties.Settings.Default.LoginServer)
                m_serverDropDown.SelectedIndex = index;

            return index;
        }

        /// <summary>
        /// Handles a discovery announcement on the UI thread, dropping entries that cannot be
        /// converted and entries already listed with the same ServiceID and address text.
        /// </summary>
        private void OnDiscovery(RCDiscoveryInfo info)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCDiscoveryHandler(OnDiscovery), info);
                return;
            }
            
            RCDiscData  discData;
            try { discData = new RCDiscData(info); }    // Unsupported address families will cause exception
            catch       { return; }

            for (int i = 0; i < m_serverDropDown.Items.Count; i++)
            {
                RCDiscData  item = m_serverDropDown.Items[i] as RCDiscData;
                if (item == null)
                    continue;
                if (item.ServiceID != discData.ServiceID)
                    continue;
                if (item.Address.ToString() != discData.Address.ToString())
                    continue;

                // Already in the list so just ignore
                return;
            }

            AddServerItem(discData);
        }

        /// <summary>
        /// Validates the input, locks the form and starts the asynchronous login.
        /// </summary>
        private void OnLoginClick(object sender, EventArgs e)
        {
            if (m_serverDropDown.Text.Length == 0 || m_ctrlUserName.TextLength == 0 || m_ctrlPassword.TextLength == 0)
            { 
                MessageBox.Show(this,
                                    Properties.Resources.LoginMsgDetailsNotGiven,
                                    Properties.Resources.LoginCaptionInvalidDetails,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk); 
                return;
            }

            IPAddress   server = null;
            int         selectedIndex = m_serverDropDown.SelectedIndex;
            if (selectedIndex < 0 && !IPAddress.TryParse(m_serverDropDown.Text, out server))
            {
                MessageBox.Show(this,
                                    Properties.Resources.LoginMsgInvalidIPAddress,
                                    Properties.Resources.LoginCaptionInvalidDetails,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk); 
                
                return;
            }

            // Inputs stay disabled until OnLoginComplete or OnLoggedOut re-enables them.
            m_btnLogin.Enabled     = false;
            m_ctrlPassword.Enabled = false;
            m_ctrlUserName.Enabled = false;
            m_serverDropDown.Enabled = false;
    
            m_progressBar.Value       = m_progressBar.Minimum;
            m_progressBar.Visible     = true;
            m_progressBar.PerformStep();

            m_progressTimer.Interval = (int)m_progressPeriod.TotalMilliseconds;
            // Removing before adding keeps exactly one Tick handler across repeated attempts, so
            // the bar does not step twice per tick.
            m_progressTimer.Tick -= OnProgressTick;
            m_progressTimer.Tick += OnProgressTick;
            m_progressTimer.Start();

            RCDiscData  discInfo;   // No server object if this is null
            // A parsed address gets a direct entry built from the configured URL pattern;
            // otherwise the selected item is used.
            if (server == null)
                discInfo = m_serverDropDown.SelectedItem as RCDiscData;
            else
                discInfo = new RCDirectDiscData(server, Properties.Settings.Default.ConnUrlPattern);

            // Only the full edition points the client at a remoting proxy for the chosen URL
            // before logging in.
            if (Program.IsDraviVexFull)
            {
                string      connUrl;
                IRCServer   remoteServer;

                connUrl = discInfo.ConnUrl;
                remoteServer = Activator.GetObject(typeof(IRCServer), connUrl) as IRCServer;
                m_server  = new RCServer(remoteServer, discInfo.Address);
                m_client.SetServer(m_server);
            }

            // discInfo travels as the async state so OnLoginComplete can save its address or log
            // its URL.
            m_client.BeginLogin(m_ctrlUserName.Text, m_ctrlPassword.Text, 
                                OnLoginComplete, 
                                discInfo); 
        }

        private void OnLoginComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnLoginComplete), asyncResult);
                return;
            }

            // Ok check our login and handle accordingly
            RCDiscData    discInfo = asyncResult.AsyncState as RCDiscData;
            try
            {
                // EndLogin throws when the login failed, sending control to the catch block below.
                m_client.EndLogin(asyncResult);
                m_isLoggedIn           = true;
                if (m_progressTimer == null)
                {
                    // The dialog was cancelled while the login was pending, so end the session.
                    m_client.BeginLogout(OnLoggedOut, false);
                    return;
                }
                m_progressTimer.Stop();
                // Fills the bar to show completion before the dialog closes.
                m_progressBar.Value    = m_progressBar.Maximum;

                // Settings errors are ignored so a successful login still closes with OK; the
                // saved address is what AddServerItem preselects next time.
                try
                {
                    Properties.Settings.Default.LoginServer = discInfo.Address.ToString();
                    Properties.Settings.Default.LoginUser   = m_ctrlUserName.Text.Trim();
                    Properties.Settings.Default.Save();
                }
                catch { }

                DialogResult = DialogResult.OK;

                Close();
            }
            catch (Exception e)
            {
                // The form is unlocked for another attempt and the password cleared before the
                // cancel check.
                m_btnCancel.Enabled    = true;
                m_btnLogin.Enabled     = true;
                m_ctrlPassword.Enabled = true;
                m_ctrlUserName.Enabled = true;
                m_serverDropDown.Enabled = Program.IsDraviVexFull;
                m_ctrlPassword.Clear();

                // Cancel dropped the timer and closed the dialog, so nothing is left to report.
                if (m_progressTimer == null)
                    return;
                m_progressTimer.Stop();
                m_progressBar.Visible    = false;

                // One level is unwrapped so a SecurityException or SocketException wrapped once
                // still selects its specific message.
                if (e.InnerException != null)
                    e = e.InnerException;

                RCLog.ERROR("LoginDlg", "Unable to login to server with URL {0}\n{1}", discInfo.ConnUrl, e);

                if (e is System.Security.SecurityException)
                {
                    MessageBox.Show(this, 
                                    Properties.Resources.LoginMsgInvalidDetails,
                                    Properties.Resources.LoginCaptionInvalidDetails,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }
                else if (e is SocketException)
                {
                    MessageBox.Show(this,
                                    Properties.Resources.LoginMsgNetworkFailure,
                                    Properties.Resources.LoginCaptionInvalidDetails,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }
                else 
                {
                    string  text;

                    text = string.Format(Properties.Resources.LoginMsgGeneralFailurePattern, m_serverDropDown.Text);
                    // Retry simply returns to the unlocked form; Cancel exits the whole
                    // application.
                    if (MessageBox.Show(this,
                                        text,
                                        Properties.Resources.LoginCaptionLoginFailure,
                                        MessageBoxButtons.RetryCancel,
                                        MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {
                        Application.Exit();
                    }
                }
            }
        }

        /// <summary>
        /// Completes the logout begun after a cancel; logout errors are ignored and the controls
        /// are re-enabled.
        /// </summary>
        private void OnLoggedOut(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnLoggedOut), asyncResult);
                return;
            }
            try
            {
                m_client.EndLogout(asyncResult);
            }
            catch { }

            m_btnCancel.Enabled = true;
            m_btnLogin.Enabled     = true;
            m_ctrlPassword.Enabled = true;
            m_ctrlUserName.Enabled = true;
            m_serverDropDown.Enabled = true;
            m_ctrlPassword.Clear();
        }

        /// <summary>
        /// Steps the bar on each 500 ms tick, wrapping back to Minimum once full so it keeps
        /// cycling while the login is pending.
        /// </summary>
        private void OnProgressTick(object sender, EventArgs e)
        {
            if (m_progressBar.Value >= m_progressBar.Maximum)
                m_progressBar.Value = m_progressBar.Minimum;

            m_progressBar.PerformStep();
        }
        #region Dragging Window behaviour

        /// <summary>
        /// Starts a drag only for the left button and when AllowDragging is set; the top panel and
        /// its header label both route here.
        /// </summary>
        private void OnTopPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !AllowDragging)
                return;

            m_start    = PointToScreen(new Point(e.X, e.Y));
            m_dragging = true;
        }

        private void OnTopPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (!m_dragging)
                return;

            Point   current = PointToScreen(new Point(e.X, e.Y));

            // Only the difference between successive points is used, so a fixed offset between the
            // sender's and the form's coordinates cancels out; e.g. moving from (100,100) to
            // (110,105) shifts the form right 10 and down 5.
            Location = new Point(Location.X-(m_start.X - current.X), Location.Y-(m_start.Y - current.Y));
            m_start = current;
        }

        private void OnTopPanelMouseUp(object sender, MouseEventArgs e)
        {
            m_dragging = false;
        }

        #endregion

        /// <summary>
        /// Stopping and nulling the timer is the signal OnLoginComplete checks; an already
        /// completed login is logged out, and errors are ignored so the dialog always closes with
        /// Cancel.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {    
            try
            {
                if (m_progressTimer != null)
                {
                    m_progressTimer.Stop();
                    m_progressTimer = null;
                }
                if (m_isLoggedIn && m_client != null)
                    m_client.BeginLogout(OnLoggedOut, false);
            }
            catch {}

            DialogResult = DialogResult.Cancel;

                Close();
            
        }
        #endregion
        #region Protected Members

        protected override void OnShown(EventArgs e)
        {
            BringToFront();
            // Focus goes to the password when a user name was restored from settings.
            if (m_ctrlUserName.TextLength > 0)
            {
                m_ctrlPassword.Focus();
                m_ctrlPassword.SelectAll();
            }
            else
                m_ctrlUserName.Focus();

            // Try the loopback direct
            RCDirectDiscData    info;

            info = new RCDirectDiscData(IPAddress.Loopback, Properties.Settings.Default.ConnUrlPattern);
            info.HostName = "Local Host";
            // The Lite edition uses the loopback entry as its only server; otherwise it is probed
            // asynchronously and, if discovery is running, announced servers are added as they
            // arrive.
            if (Program.IsDraviVexLite)
            {
                // No searching just add the loopback service
                AddServerItem(info);
                m_serverDropDown.SelectedIndex = 0;
            }
            else
            {
                // Check for our server on the loopback directly
                AsyncFindServer(info);
                if (RCDiscovery.IsInitialised)
                    RCDiscovery.Instance.RegisterHandler(Const.DraviVexServerDiscoveryServiceType, OnDiscovery);
            }

            base.OnShown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the timer so no tick fires on a disposed form.
                if (m_progressTimer != null)
                    m_progressTimer.Stop();

                // Drops the handler OnShown registered, so later announcements no longer reach
                // this dialog.
                if (RCDiscovery.IsInitialised)
                    RCDiscovery.Instance.UnregisterHandler(OnDiscovery);

                if (components != null)
                    components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gates the top-panel drag; it is false until set.
        /// </summary>
        public bool AllowDragging
        {
            get { return m_allowDragging; }
            set { m_allowDragging = value; }
        }
        #endregion

        /// <summary>
        /// Carries a probe's outcome and its entry from the worker thread back to
        /// OnFindServerComplete.
        /// </summary>
        private class FindServerResult
        {
            public bool         Success;
            public RCDiscData   DiscInfo;
        }
        /// <summary>
        /// Signature through which FindServer is started with BeginInvoke and finished with
        /// EndInvoke.
        /// </summary>
        private delegate FindServerResult  FindServerDelegate(RCDirectDiscData info);
    }
}
