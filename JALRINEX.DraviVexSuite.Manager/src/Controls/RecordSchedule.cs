using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Settings page listing the recording schedules of the server's recorders.
    /// </summary>
    public class RecordSchedule : BasePage
    {
        private ScheduleList m_scheduleList;

        public RecordSchedule()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.m_scheduleList = new ScheduleList();
            this.SuspendLayout();
            this.m_scheduleList.Dock = DockStyle.Fill;
            this.m_scheduleList.Name = "m_scheduleList";
            this.Controls.Add(this.m_scheduleList);
            this.Name = "RecordSchedule";
            this.Size = new Size(600, 400);
            this.ResumeLayout(false);
        }
    }
}
