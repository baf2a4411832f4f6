using System;
using System.Drawing;
using System.Windows.Forms;

using Galvoza.Shared;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI.Properties;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.UI.Export
{
    /// <summary>
    /// One row of RCExportPkgTableCtrl: exports a package through the device client
    /// (BeginExportRecordingPackage), shows its name and progress, and cancels it on request.
    /// A finished export clears its row; a failed one says so and is cleared by its button.
    /// </summary>
    public class RCExportPkgTaskCtrl : UserControl
    {
        public delegate void RCExportPkgTaskCtrlClearHandler(object sender, RCExportPkgTaskCtrlClearEventArgs args);

        public class RCExportPkgTaskCtrlClearEventArgs : EventArgs
        {
            private RCExportPkgTaskCtrl m_ctrl;

            public RCExportPkgTaskCtrlClearEventArgs(RCExportPkgTaskCtrl ctrl)
            {
                m_ctrl = ctrl;
            }

            /// <summary>The row to remove.</summary>
            public RCExportPkgTaskCtrl ExportPkgTaskCtrl
            {
                get { return m_ctrl; }
            }
        }

        /// <summary>
        /// Raised, possibly on a worker thread, when the row is done with.
        /// </summary>
        public event RCExportPkgTaskCtrlClearHandler ControlCleared;

        private const int StepsPerRequest = 100;

        private RCServerClient m_client;
        private RCExportPackageRequest m_request;
        private int m_requestsDone;
        private bool m_finished;
        private Label m_labelName;
        private ProgressBar m_progressBar;
        private Button m_button;

        public RCExportPkgTaskCtrl(RCServerClient client, RCExportPackageRequest exportPkgReq)
        {
            m_client = client;
            m_request = exportPkgReq;
            InitializeComponent();
            m_labelName.Text = exportPkgReq.PackageName;
            m_progressBar.Maximum = Math.Max(1, exportPkgReq.ExportRequests.Length) * StepsPerRequest;
        }

        private RCDeviceClient DeviceClient
        {
            get { return (m_client == null) ? null : m_client.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; }
        }

        /// <summary>
        /// Starts the export; throws when there is no device client to export through.
        /// </summary>
        public void StartExporting()
        {
            RCDeviceClient deviceClient = DeviceClient;
            if (deviceClient == null)
                throw new InvalidOperationException("No device client to export the package through");

            deviceClient.BeginExportRecordingPackage(m_request, null, m_request.Watermark, m_request.ExportPlayerFiles,
                new RCDeviceClient.OnBeforeExportRequestHandler(OnBeforeExportRequest),
                new RCDeviceClient.OnAfterExportRequestCompleteHandler(OnAfterExportRequest),
                new AsyncCallback(OnExportDone), deviceClient);
        }

        private RCProgressHandler OnBeforeExportRequest(RCDevRecExportRequest exportRequest)
        {
            return new RCProgressHandler(OnRequestProgress);
        }

        private void OnRequestProgress(object sender, RCProgressEventArgs e)
        {
            int done = m_requestsDone;
            OnGui(delegate { SetProgress(done * StepsPerRequest + e.Progress.Scaled(StepsPerRequest)); });
        }

        private void OnAfterExportRequest(RCDevRecExportRequest exportRequest)
        {
            int done = ++m_requestsDone;
            OnGui(delegate { SetProgress(done * StepsPerRequest); });
        }

        private void OnExportDone(IAsyncResult asyncResult)
        {
            ExportStatus status;
            try
            {
                status = ((RCDeviceClient)asyncResult.AsyncState).EndExportRecordingPackage(asyncResult);
            }
            catch (Exception ex)
            {
                RCLog.ERROR("RCExportPkgTaskCtrl", "Export of package {0} failed: {1}", m_request.PackageName, ex.Message);
                status = ExportStatus.Crashed;
            }

            m_finished = true;
            if (status == ExportStatus.Success)
            {
                RaiseCleared();
                return;
            }
            OnGui(delegate
            {
                m_labelName.Text = m_request.PackageName + ": " + Resources.ExportPkgFailedErrorBox;
                m_button.Text = Resources.ExportPkgCtrlBtnClear;
            });
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            if (m_finished)
            {
                RaiseCleared();
                return;
            }
            RCDeviceClient deviceClient = DeviceClient;
            if (deviceClient != null)
                deviceClient.CancelExportRecordingPackage(m_request);
        }

        private void SetProgress(int value)
        {
            m_progressBar.Value = Math.Min(m_progressBar.Maximum, Math.Max(m_progressBar.Value, value));
        }

        private void RaiseCleared()
        {
            RCExportPkgTaskCtrlClearHandler handler = ControlCleared;
            if (handler != null)
                handler(this, new RCExportPkgTaskCtrlClearEventArgs(this));
        }

        private void OnGui(MethodInvoker action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        private void InitializeComponent()
        {
            m_labelName = new Label();
            m_progressBar = new ProgressBar();
            m_button = new Button();
            SuspendLayout();

            m_labelName.Location = new Point(3, 6);
            m_labelName.Size = new Size(180, 18);
            m_labelName.AutoEllipsis = true;

            m_progressBar.Location = new Point(186, 4);
            m_progressBar.Size = new Size(150, 20);

            m_button.Location = new Point(342, 2);
            m_button.Size = new Size(75, 23);
            m_button.Text = Resources.ExportPkgCtrlBtnCancel;
            m_button.Click += new EventHandler(OnButtonClick);

            Controls.Add(m_labelName);
            Controls.Add(m_progressBar);
            Controls.Add(m_button);
            Size = new Size(420, 28);
            ResumeLayout(false);
        }
    }
}
