/*
 * Shows live video from one device in a tool window through an embedded viewer. The constructor
 * stores the client and device. On load the viewer gets the client, its events are hooked, and an
 * asynchronous connect starts; its completion is moved back to the UI thread, where a failure is
 * reported in a message box. Connecting sets the title to the device's full name, while
 * disconnecting clears it and closes the form unless another connect is in progress. Full-screen
 * changes are re-raised to outside listeners on the UI thread, and disposing disconnects the
 * viewer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JALRINEX.DraviVexSuite.ClientUI;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    internal class VideoForm : Form
    {
        private IContainer components;
        private DraviVexSuite.ClientUI.DraviVexViewer m_videoDisplay;

        /// <summary>
        /// Holds the handlers for the public FullScreenChanged event and is raised only from
        /// OnFullScreenChanged, with this form as sender.
        /// </summary>
        private event EventHandler m_fullScreenEvent;

        private JaldeMex.CCTV.Client.RCServerClient m_client;
        private RCDevice m_device;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoForm));
            this.m_videoDisplay = new JALRINEX.DraviVexSuite.ClientUI.DraviVexViewer();
            this.SuspendLayout();
            // 
            // m_videoDisplay
            // 
            this.m_videoDisplay.AllowDrop = true;
            this.m_videoDisplay.ControlAspect = false;
            resources.ApplyResources(this.m_videoDisplay, "m_videoDisplay");
            this.m_videoDisplay.GroupID = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.m_videoDisplay.IsSyncingPlayback = false;
            this.m_videoDisplay.Name = "m_videoDisplay";
            // 
            // VideoForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_videoDisplay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "VideoForm";
            this.ShowInTaskbar = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);

        }
        public VideoForm(JaldeMex.CCTV.Client.RCServerClient client, RCDevice device)
        {
            InitializeComponent();

            m_client = client;
            m_device = device;
            Icon = Properties.Resources.icon_video;
        }
        protected override void OnLoad(EventArgs e)
        {
            m_videoDisplay.SetClient(m_client);
            m_videoDisplay.Viewer.FullScreenChanged += new EventHandler(OnFullScreenChanged);
            m_videoDisplay.Viewer.Disconnected += new EventHandler(OnVideoDisconnected);
            m_videoDisplay.Viewer.Connected += new EventHandler(OnVideoConnected);

            // The device is passed as the async state so OnConnComplete can name it if the connect
            // fails.
            m_videoDisplay.Viewer.BeginConnect(m_device, new AsyncCallback(OnConnComplete), m_device);

            base.OnLoad(e);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on explicit disposal, not from a finalizer.
                m_videoDisplay.Viewer.Disconnect();

                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void OnConnComplete(IAsyncResult asyncResult)
        {
            // The callback may arrive on another thread, so it is posted back to the UI thread; on
            // that second pass InvokeRequired is false and the else branch runs.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnConnComplete), asyncResult);
            }
            else
            {
                RCDevice device = asyncResult.AsyncState as RCDevice;

                try
                {
                    // A connect failure surfaces here, and any exception becomes a warning that
                    // names the device, while the form stays open.
                    m_videoDisplay.Viewer.EndConnect(asyncResult);
                }
                catch (Exception)
                {
                    MessageBox.Show(this, 
                        string.Format(
                        Properties.Resources.VideoFormMsgCannotConnectPattern, 
                        device.Name), 
                        Properties.Resources.VideoFormCaptionCannotConnect, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Warning);
                }
            }
        }
        public string DeviceID
        {
            // Returns null when the form has no device.
            get { return m_device == null ? null : m_device.DeviceID; }
        }
        private void OnFormClosing(object sender, CancelEventArgs e)
        {
        }
        public bool FullScreen
        {
            get { return m_videoDisplay.Viewer.FullScreen; }
            set { m_videoDisplay.Viewer.FullScreen = value; }
        }
        public event EventHandler FullScreenChanged
        {
            add { this.m_fullScreenEvent += value; }
            remove { this.m_fullScreenEvent -= value; }
        }
        private void OnFullScreenChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnFullScreenChanged), sender, e);
            }
            else
            {
                if (m_fullScreenEvent != null)
                    m_fullScreenEvent(this, e);
            }
        }

        private void OnVideoDisconnected(object sender, EventArgs e)
        {
            Text = "";

            // The form stays open if a new connect is already under way, and is not closed again
            // once disposed.
            if (!IsDisposed && !m_videoDisplay.Viewer.IsConnecting) Close();
        }

        private void OnVideoConnected(object sender, EventArgs e)
        {
            if (m_videoDisplay.HasDevice)
            {
                Text = m_videoDisplay.Viewer.Device.FullName;
            }
        }

    }
}
