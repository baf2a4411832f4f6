using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Progress of a configuration import (RCImportCtrl): a message, a progress bar and the log
    /// of what was done. The import thread calls it, so every member passes to the dialog's own
    /// thread. Closing it while the import runs cancels the import (the Closing event); once
    /// Done or Failed is called, its button just closes it.
    /// </summary>
    public class RCImportExportProgressDialog : Form
    {
        private Label m_labelMessage;
        private ProgressBar m_progressBar;
        private TextBox m_textLog;
        private Button m_buttonClose;

        /// <param name="length">Number of steps of the progress bar.</param>
        /// <param name="caption">The dialog's title.</param>
        /// <param name="message">The message above the progress bar.</param>
        public RCImportExportProgressDialog(int length, string caption, string message)
        {
            InitializeComponent();
            Text = caption;
            m_labelMessage.Text = message;
            m_progressBar.Maximum = Math.Max(1, length);
        }

        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font)
        {
            m_buttonClose.FlatStyle = flatStyle;
            m_buttonClose.Font = font;
            m_buttonClose.FlatAppearance.BorderColor = flatButtonAppearance.BorderColor;
            m_buttonClose.FlatAppearance.BorderSize = flatButtonAppearance.BorderSize;
            m_buttonClose.FlatAppearance.MouseDownBackColor = flatButtonAppearance.MouseDownBackColor;
            m_buttonClose.FlatAppearance.MouseOverBackColor = flatButtonAppearance.MouseOverBackColor;
        }

        /// <summary>
        /// The message above the progress bar.
        /// </summary>
        public string Message
        {
            set { OnGui(delegate { m_labelMessage.Text = value; }); }
        }

        /// <summary>
        /// Adds a line to the log.
        /// </summary>
        public void Inform(string message)
        {
            OnGui(delegate { m_textLog.AppendText(message + Environment.NewLine); });
        }

        /// <summary>
        /// Advances the progress bar one step.
        /// </summary>
        public void Tick()
        {
            OnGui(delegate
            {
                if (m_progressBar.Value < m_progressBar.Maximum)
                    m_progressBar.Value++;
            });
        }

        /// <summary>
        /// Restarts the progress bar with the given number of steps.
        /// </summary>
        public void SetDeviceBarLength(int length)
        {
            OnGui(delegate
            {
                m_progressBar.Value = 0;
                m_progressBar.Maximum = Math.Max(1, length);
            });
        }

        /// <summary>
        /// Restarts the progress bar.
        /// </summary>
        public void Reset()
        {
            OnGui(delegate { m_progressBar.Value = 0; });
        }

        /// <summary>
        /// The import has finished.
        /// </summary>
        public void Done()
        {
            OnGui(delegate
            {
                m_progressBar.Value = m_progressBar.Maximum;
                m_buttonClose.Text = Resources.ImportExportCloseButtonText;
            });
        }

        /// <summary>
        /// The import has finished with errors.
        /// </summary>
        public void Failed()
        {
            OnGui(delegate
            {
                m_labelMessage.ForeColor = Color.Red;
                m_buttonClose.Text = Resources.ImportExportCloseButtonText;
            });
        }

        private void OnGui(MethodInvoker action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        private void OnButtonCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            m_labelMessage = new Label();
            m_progressBar = new ProgressBar();
            m_textLog = new TextBox();
            m_buttonClose = new Button();
            SuspendLayout();

            m_labelMessage.Location = new Point(12, 9);
            m_labelMessage.Size = new Size(400, 20);

            m_progressBar.Location = new Point(12, 32);
            m_progressBar.Size = new Size(400, 20);
            m_progressBar.Step = 1;

            m_textLog.Location = new Point(12, 60);
            m_textLog.Size = new Size(400, 200);
            m_textLog.Multiline = true;
            m_textLog.ReadOnly = true;
            m_textLog.ScrollBars = ScrollBars.Vertical;

            m_buttonClose.Location = new Point(337, 268);
            m_buttonClose.Size = new Size(75, 23);
            m_buttonClose.Text = Resources.ExportPkgCtrlBtnCancel;
            m_buttonClose.Click += new EventHandler(OnButtonCloseClick);

            ClientSize = new Size(424, 300);
            Controls.Add(m_labelMessage);
            Controls.Add(m_progressBar);
            Controls.Add(m_textLog);
            Controls.Add(m_buttonClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
