namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    partial class Splash
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Splash));
            this.m_version = new System.Windows.Forms.Label();
            this.m_date = new System.Windows.Forms.Label();
            this.m_copyright = new System.Windows.Forms.Label();
            this.m_libraryVersion = new System.Windows.Forms.Label();
            this.m_panel = new System.Windows.Forms.Panel();
            this.m_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_version
            // 
            resources.ApplyResources(this.m_version, "m_version");
            this.m_version.BackColor = System.Drawing.Color.Transparent;
            this.m_version.ForeColor = System.Drawing.Color.Silver;
            this.m_version.Name = "m_version";
            // 
            // m_date
            // 
            resources.ApplyResources(this.m_date, "m_date");
            this.m_date.BackColor = System.Drawing.Color.Transparent;
            this.m_date.ForeColor = System.Drawing.Color.Silver;
            this.m_date.Name = "m_date";
            // 
            // m_copyright
            // 
            resources.ApplyResources(this.m_copyright, "m_copyright");
            this.m_copyright.BackColor = System.Drawing.Color.Transparent;
            this.m_copyright.ForeColor = System.Drawing.Color.Silver;
            this.m_copyright.Name = "m_copyright";
            // 
            // m_libraryVersion
            // 
            resources.ApplyResources(this.m_libraryVersion, "m_libraryVersion");
            this.m_libraryVersion.BackColor = System.Drawing.Color.Transparent;
            this.m_libraryVersion.ForeColor = System.Drawing.Color.Silver;
            this.m_libraryVersion.Name = "m_libraryVersion";
            // 
            // m_panel
            // 
            this.m_panel.BackColor = System.Drawing.Color.White;
            this.m_panel.BackgroundImage = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.logo_splash;
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.Controls.Add(this.m_version);
            this.m_panel.Controls.Add(this.m_libraryVersion);
            this.m_panel.Controls.Add(this.m_date);
            this.m_panel.Controls.Add(this.m_copyright);
            this.m_panel.Name = "m_panel";
            // 
            // Splash
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.Controls.Add(this.m_panel);
            this.Name = "Splash";
            this.TransparencyKey = System.Drawing.Color.Yellow;
            this.m_panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label m_version;
        private System.Windows.Forms.Label m_date;
        private System.Windows.Forms.Label m_copyright;
        private System.Windows.Forms.Label m_libraryVersion;
        private System.Windows.Forms.Panel m_panel;
    }
}
