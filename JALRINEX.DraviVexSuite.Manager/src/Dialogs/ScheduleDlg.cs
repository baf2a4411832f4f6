using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Edits the weekly periods of an alarm schedule on a schedule grid.
    /// </summary>
    internal class ScheduleDlg : Form
    {
        private RCScheduleGrid m_grid;
        private Button m_btnOK;
        private Button m_btnCancel;

        public ScheduleDlg()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.icon_main;
        }

        /// <summary>
        /// The periods of the week the schedule is on.
        /// </summary>
        public RCSchedule.Period[] Periods
        {
            get { return m_grid.SchedulePeriods; }
            set { m_grid.SchedulePeriods = value; }
        }

        private void InitializeComponent()
        {
            this.m_grid = new RCScheduleGrid();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.SuspendLayout();
            this.m_grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_grid.Location = new Point(12, 12);
            this.m_grid.Size = new Size(600, 260);
            this.m_grid.Name = "m_grid";
            this.m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Location = new Point(456, 284);
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Text = "OK";
            this.m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(537, 284);
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Text = "Cancel";
            this.AcceptButton = this.m_btnOK;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(624, 319);
            this.Controls.AddRange(new Control[] { this.m_grid, this.m_btnOK, this.m_btnCancel });
            this.MinimizeBox = false;
            this.Name = "ScheduleDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Properties.Resources.AlarmConfigSchedule;
            this.ResumeLayout(false);
        }
    }
}
