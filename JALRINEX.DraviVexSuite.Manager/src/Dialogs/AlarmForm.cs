using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Asks for the comment that acknowledging or closing an alarm requires; the caller reads
    /// Comment once it returns DialogResult.OK.
    /// </summary>
    internal class AlarmForm : Form
    {
        private Label m_labelComment;
        private TextBox m_ctrlComment;
        private Button m_btnOK;
        private Button m_btnCancel;
        private bool m_isAckAlarm;
        private bool m_isCloseAlarm;

        public AlarmForm()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.icon_alarm;
        }

        /// <summary>
        /// The comment is for acknowledging the alarm.
        /// </summary>
        public bool IsAckAlarm
        {
            get { return m_isAckAlarm; }
            set
            {
                m_isAckAlarm = value;
                if (value)
                    Text = "Acknowledge Alarm";
            }
        }

        /// <summary>
        /// The comment is for closing the alarm.
        /// </summary>
        public bool IsCloseAlarm
        {
            get { return m_isCloseAlarm; }
            set
            {
                m_isCloseAlarm = value;
                if (value)
                    Text = "Close Alarm";
            }
        }

        public string Comment
        {
            get { return m_ctrlComment.Text; }
        }

        private void InitializeComponent()
        {
            this.m_labelComment = new Label();
            this.m_ctrlComment = new TextBox();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.SuspendLayout();
            this.m_labelComment.AutoSize = true;
            this.m_labelComment.Location = new Point(12, 9);
            this.m_labelComment.Text = "Comment:";
            this.m_ctrlComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_ctrlComment.Location = new Point(12, 28);
            this.m_ctrlComment.Multiline = true;
            this.m_ctrlComment.Size = new Size(280, 80);
            this.m_ctrlComment.Name = "m_ctrlComment";
            this.m_ctrlComment.TextChanged += new EventHandler(this.OnCommentChanged);
            this.m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Enabled = false;
            this.m_btnOK.Location = new Point(136, 118);
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Text = "OK";
            this.m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(217, 118);
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Text = "Cancel";
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(304, 153);
            this.Controls.AddRange(new Control[] { this.m_labelComment, this.m_ctrlComment, this.m_btnOK, this.m_btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlarmForm";
            this.Text = "Alarm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The comment is required.
        /// </summary>
        private void OnCommentChanged(object sender, EventArgs e)
        {
            m_btnOK.Enabled = m_ctrlComment.Text.Trim().Length > 0;
        }
    }
}
