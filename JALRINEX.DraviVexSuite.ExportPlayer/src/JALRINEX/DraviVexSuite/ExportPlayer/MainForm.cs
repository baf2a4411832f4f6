/*
 * Main window of the player. File > Open picks a recording, which Importer imports in the
 * background while a progress bar tracks it, and the finished clip is then played in the viewer.
 * Input to the form is disabled for the whole import. Each asynchronous callback first checks
 * InvokeRequired and reposts itself to the UI thread before it touches any control. OnLoad
 * connects the viewer to the importer's client, assigns the transport buttons and moves the
 * timeline into its panel, and Dispose begins disconnecting the viewer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV.Client;

namespace JALRINEX.DraviVexSuite.ExportPlayer {
    class MainForm : Form {
        /// <summary>
        /// Created in the constructor from the recording directory; OnLoad hands its client to the
        /// viewer.
        /// </summary>
        private Importer                    m_importer;

        private System.Windows.Forms.MainMenu m_mainMenu;
        private System.Windows.Forms.MenuItem m_fileMenu;
        private System.Windows.Forms.MenuItem m_openMenu;
        private System.Windows.Forms.MenuItem m_exitMenu;
        private System.Windows.Forms.MenuItem m_menuSep;
        private JALRINEX.DraviVexSuite.ClientUI.DraviVexViewer m_viewer;
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.ComponentModel.IContainer components;
        private JaldeMex.CCTV.UI.RCVideoClock m_clock;
        private System.Windows.Forms.Panel panel1;

        #region Constructors

        public MainForm(string recordingDir) {
            // Designer setup runs first so that the progress bar exists before it is hidden.
            InitializeComponent();
            Icon = global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.icon_player;
            m_progressBar.Visible = false;
            m_importer = new Importer(recordingDir);
        }

        #endregion
        #region Event Handlers
        #region File Menu Events

        private void OnExitClick(object sender, EventArgs e) {
            Close();
        }

        private void OnOpenClick(object sender, EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.DereferenceLinks = true;
            dialog.Multiselect = false;
            dialog.Title = global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.ExportDlgOpenRecording;
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            m_progressBar.Show();
            m_progressBar.Value = 0;
            // The file name is also passed as the async state so that OnImportComplete can name
            // the file in its error message.
            m_importer.BeginImportClip(dialog.FileName, OnProgress, null, new AsyncCallback(OnImportComplete), dialog.FileName);

            // The form stays disabled until the finally block in OnImportComplete re-enables it,
            // whether the import succeeded or failed.
            Enabled = false;
        }

        #endregion

        private void OnProgress(object sender, RCProgressEventArgs args) {
            // Progress may arrive on a worker thread, so the call is reposted to the UI thread and
            // this invocation returns.
            if (InvokeRequired) {
                RCProgressHandler beginner = new RCProgressHandler(OnProgress);
                BeginInvoke(beginner, new object[] { sender, args});
                return;
            }

            if (args.Progress == null)
                return;

            // The bar gets a 0 to 1000 range and is filled from the progress scaled to that same
            // range.
            m_progressBar.Minimum = 0;
            m_progressBar.Maximum = 1000;
            m_progressBar.Value = args.Progress.Scaled(1000);
        }

        private void OnImportComplete(IAsyncResult asyncResult) {
            if (InvokeRequired) {
                AsyncCallback beginner = new AsyncCallback(OnImportComplete);
                BeginInvoke(beginner, new object[] { asyncResult });
                return;
            }

            m_progressBar.Hide();
            try {
                // Failures from the import surface here, and the catch below unwraps one level of
                // inner exception before logging.
                RCRecClip clip = m_importer.EndImportClip(asyncResult);

                // Starting playback is asynchronous too and completes in OnPlaybackStarted.
                m_viewer.Viewer.BeginStartPlayback(clip, new AsyncCallback(OnPlaybackStarted), null);
            }
            catch (Exception ex) {
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                RCLog.ERROR("ExportPlayer", "Import Failed: {0}", ex);
                string message = string.Format(global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.ExportMsgImportFailPattern, asyncResult.AsyncState as string);
                MessageBox.Show(this, message, global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.ExportCaptionImportFail, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally {
                Enabled = true;
            }
        }

        private void OnPlaybackStarted(IAsyncResult asyncResult) {
            if (InvokeRequired) {
                BeginInvoke(new AsyncCallback(OnPlaybackStarted), new object[] { asyncResult });
                return;
            }
            try {
                m_viewer.Viewer.EndStartPlayback(asyncResult);
                // The designer sets the viewer's ControlAspect to true while the checkbox starts
                // unchecked, so this brings the viewer back in line with the checkbox.
                m_viewer.ControlAspect = m_controlAspect.Checked;
            }
            catch (Exception ex) {
                // Walks down to the innermost exception so that the log records the root cause.
                for (; ex.InnerException != null; ex = ex.InnerException) { }

                RCLog.WARN("ExportPlayer.MainForm", "Failed to start playback:\n{0}", ex);

                MessageBox.Show(this,
                    global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.ExportMsgPlaybackFail,
                    global::JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources.ExportCaptionPlaybackFail,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnViewerDisconnected(IAsyncResult asyncResult) {
            if (InvokeRequired) {
                // Unlike the other callbacks this uses Invoke, so the calling thread waits until
                // the UI thread has ended the disconnect.
                Invoke(new AsyncCallback(OnViewerDisconnected), new object[] { asyncResult });
                return;
            }

            m_viewer.Viewer.EndDisconnect(asyncResult);
        }

        #endregion

        #region Overrides

        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnPlayForward;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnStart;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnPlayReverse;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnEnd;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnStepForward;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnStepBack;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton m_btnStop;
        private Panel panel2;
        private CheckBox m_controlAspect;

        private void OnAspectChanged(object sender, EventArgs e) {
            m_viewer.ControlAspect = m_controlAspect.Checked;
        }

        protected override void OnLoad(EventArgs e) {
            // The viewer uses the importer's client, whose server holds the clips that were
            // imported.
            m_viewer.SetClient(m_importer.Client);
            m_viewer.Viewer.Watermark = "RapidCCTVWatermark";
            m_clock.Viewer = m_viewer.Viewer;

            m_viewer.Viewer.PlayForwardButton = m_btnPlayForward;
            m_viewer.Viewer.PlayBackwardButton = m_btnPlayReverse;
            m_viewer.Viewer.PauseButton = m_btnStop;
            m_viewer.Viewer.GotoStartButton = m_btnStart;
            m_viewer.Viewer.GotoEndButton = m_btnEnd;
            m_viewer.Viewer.StepForwardButton = m_btnStepForward;
            m_viewer.Viewer.StepBackwardButton = m_btnStepBack;

            // The viewer's timeline replaces whatever panel2 held and fills the panel.
            ClientUI.PlaybackTimeLine timeLine = m_viewer.TimeLine;
            panel2.Controls.Clear();
            panel2.Controls.Add(timeLine);
            timeLine.Dock = DockStyle.Fill;

            // base.OnLoad runs last, so Load subscribers see the viewer, buttons and timeline
            // already wired.
            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The disconnect begun here is finished in OnViewerDisconnected.
                m_viewer.Viewer.BeginDisconnect(new AsyncCallback(OnViewerDisconnected), null);

                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.m_fileMenu = new System.Windows.Forms.MenuItem();
            this.m_openMenu = new System.Windows.Forms.MenuItem();
            this.m_menuSep = new System.Windows.Forms.MenuItem();
            this.m_exitMenu = new System.Windows.Forms.MenuItem();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_clock = new JaldeMex.CCTV.UI.RCVideoClock();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_controlAspect = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_viewer = new JALRINEX.DraviVexSuite.ClientUI.DraviVexViewer();
            this.m_btnEnd = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnStepForward = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnPlayForward = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnStop = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnPlayReverse = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnStepBack = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_btnStart = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainMenu
            // 
            this.m_mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_fileMenu});
            // 
            // m_fileMenu
            // 
            this.m_fileMenu.Index = 0;
            this.m_fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_openMenu,
            this.m_menuSep,
            this.m_exitMenu});
            resources.ApplyResources(this.m_fileMenu, "m_fileMenu");
            // 
            // m_openMenu
            // 
            this.m_openMenu.Index = 0;
            resources.ApplyResources(this.m_openMenu, "m_openMenu");
            this.m_openMenu.Click += new System.EventHandler(this.OnOpenClick);
            // 
            // m_menuSep
            // 
            this.m_menuSep.Index = 1;
            resources.ApplyResources(this.m_menuSep, "m_menuSep");
            // 
            // m_exitMenu
            // 
            this.m_exitMenu.Index = 2;
            resources.ApplyResources(this.m_exitMenu, "m_exitMenu");
            this.m_exitMenu.Click += new System.EventHandler(this.OnExitClick);
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            // 
            // m_clock
            // 
            resources.ApplyResources(this.m_clock, "m_clock");
            this.m_clock.ForeColor = System.Drawing.Color.Green;
            this.m_clock.FormatProvider = ((System.IFormatProvider)(resources.GetObject("m_clock.FormatProvider")));
            this.m_clock.Name = "m_clock";
            this.m_clock.Viewer = null;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_controlAspect);
            this.panel1.Controls.Add(this.m_btnEnd);
            this.panel1.Controls.Add(this.m_btnStepForward);
            this.panel1.Controls.Add(this.m_btnPlayForward);
            this.panel1.Controls.Add(this.m_btnStop);
            this.panel1.Controls.Add(this.m_btnPlayReverse);
            this.panel1.Controls.Add(this.m_btnStepBack);
            this.panel1.Controls.Add(this.m_btnStart);
            this.panel1.Controls.Add(this.m_clock);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // m_controlAspect
            // 
            resources.ApplyResources(this.m_controlAspect, "m_controlAspect");
            this.m_controlAspect.Checked = false;
            this.m_controlAspect.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.m_controlAspect.Name = "m_controlAspect";
            this.m_controlAspect.UseVisualStyleBackColor = true;
            this.m_controlAspect.CheckedChanged += new System.EventHandler(this.OnAspectChanged);
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // m_viewer
            // 
            this.m_viewer.ControlAspect = true;
            resources.ApplyResources(this.m_viewer, "m_viewer");
            this.m_viewer.GroupID = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.m_viewer.IsStandalonePlayer = true;
            this.m_viewer.IsSyncingPlayback = false;
            this.m_viewer.Name = "m_viewer";
            // 
            // m_btnEnd
            // 
            resources.ApplyResources(this.m_btnEnd, "m_btnEnd");
            this.m_btnEnd.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageDisable")));
            this.m_btnEnd.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageHover")));
            this.m_btnEnd.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnEnd.ImageMultiple = null;
            this.m_btnEnd.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageNormal")));
            this.m_btnEnd.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageSelected")));
            this.m_btnEnd.MultiClipSpacer = 1;
            this.m_btnEnd.Name = "m_btnEnd";
            this.m_btnEnd.StayChecked = false;
            // 
            // m_btnStepForward
            // 
            resources.ApplyResources(this.m_btnStepForward, "m_btnStepForward");
            this.m_btnStepForward.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageDisable")));
            this.m_btnStepForward.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageHover")));
            this.m_btnStepForward.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStepForward.ImageMultiple = null;
            this.m_btnStepForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageNormal")));
            this.m_btnStepForward.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageSelected")));
            this.m_btnStepForward.MultiClipSpacer = 1;
            this.m_btnStepForward.Name = "m_btnStepForward";
            this.m_btnStepForward.StayChecked = false;
            // 
            // m_btnPlayForward
            // 
            resources.ApplyResources(this.m_btnPlayForward, "m_btnPlayForward");
            this.m_btnPlayForward.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageDisable")));
            this.m_btnPlayForward.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageHover")));
            this.m_btnPlayForward.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnPlayForward.ImageMultiple = null;
            this.m_btnPlayForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageNormal")));
            this.m_btnPlayForward.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageSelected")));
            this.m_btnPlayForward.MultiClipSpacer = 1;
            this.m_btnPlayForward.Name = "m_btnPlayForward";
            this.m_btnPlayForward.StayChecked = false;
            // 
            // m_btnStop
            // 
            resources.ApplyResources(this.m_btnStop, "m_btnStop");
            this.m_btnStop.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageDisable")));
            this.m_btnStop.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageHover")));
            this.m_btnStop.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStop.ImageMultiple = null;
            this.m_btnStop.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageNormal")));
            this.m_btnStop.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageSelected")));
            this.m_btnStop.MultiClipSpacer = 1;
            this.m_btnStop.Name = "m_btnStop";
            // 
            // m_btnPlayReverse
            // 
            resources.ApplyResources(this.m_btnPlayReverse, "m_btnPlayReverse");
            this.m_btnPlayReverse.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageDisable")));
            this.m_btnPlayReverse.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageHover")));
            this.m_btnPlayReverse.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnPlayReverse.ImageMultiple = null;
            this.m_btnPlayReverse.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageNormal")));
            this.m_btnPlayReverse.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageSelected")));
            this.m_btnPlayReverse.MultiClipSpacer = 1;
            this.m_btnPlayReverse.Name = "m_btnPlayReverse";
            this.m_btnPlayReverse.StayChecked = false;
            // 
            // m_btnStepBack
            // 
            resources.ApplyResources(this.m_btnStepBack, "m_btnStepBack");
            this.m_btnStepBack.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageDisable")));
            this.m_btnStepBack.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageHover")));
            this.m_btnStepBack.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStepBack.ImageMultiple = null;
            this.m_btnStepBack.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageNormal")));
            this.m_btnStepBack.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageSelected")));
            this.m_btnStepBack.MultiClipSpacer = 1;
            this.m_btnStepBack.Name = "m_btnStepBack";
            this.m_btnStepBack.StayChecked = false;
            // 
            // m_btnStart
            // 
            resources.ApplyResources(this.m_btnStart, "m_btnStart");
            this.m_btnStart.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageDisable")));
            this.m_btnStart.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageHover")));
            this.m_btnStart.ImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_btnStart.ImageMultiple = null;
            this.m_btnStart.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageNormal")));
            this.m_btnStart.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageSelected")));
            this.m_btnStart.MultiClipSpacer = 1;
            this.m_btnStart.Name = "m_btnStart";
            this.m_btnStart.StayChecked = false;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_viewer);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Menu = this.m_mainMenu;
            this.Name = "MainForm";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
