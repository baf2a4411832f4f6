using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Settings page with the users (left) and the groups (right) side by side.
    /// </summary>
    public class UserGroupConfig : BasePage
    {
        private SplitContainer m_split;
        private UserConfig m_userConfig;
        private GroupConfig m_groupConfig;

        public UserGroupConfig()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.m_split = new SplitContainer();
            this.m_userConfig = new UserConfig();
            this.m_groupConfig = new GroupConfig();
            this.m_split.Panel1.SuspendLayout();
            this.m_split.Panel2.SuspendLayout();
            this.m_split.SuspendLayout();
            this.SuspendLayout();
            this.m_split.Dock = DockStyle.Fill;
            this.m_split.Name = "m_split";
            this.m_split.Panel1.Controls.Add(this.m_userConfig);
            this.m_split.Panel2.Controls.Add(this.m_groupConfig);
            this.m_split.Size = new Size(800, 500);
            this.m_split.SplitterDistance = 400;
            this.m_userConfig.Dock = DockStyle.Fill;
            this.m_userConfig.Name = "m_userConfig";
            this.m_groupConfig.Dock = DockStyle.Fill;
            this.m_groupConfig.Name = "m_groupConfig";
            this.Controls.Add(this.m_split);
            this.Name = "UserGroupConfig";
            this.Size = new Size(800, 500);
            this.m_split.Panel1.ResumeLayout(false);
            this.m_split.Panel2.ResumeLayout(false);
            this.m_split.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Showing the page shows (and refreshes) both halves.
        /// </summary>
        public override bool IsPageVisible
        {
            get { return base.IsPageVisible; }
            set
            {
                base.IsPageVisible = value;
                m_userConfig.IsPageVisible = value;
                m_groupConfig.IsPageVisible = value;
            }
        }
    }
}
