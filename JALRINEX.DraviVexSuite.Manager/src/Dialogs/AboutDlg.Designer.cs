using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.Manager.Properties;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs {
	public partial class AboutDlg {
		private Button m_btnOk;
		private TextBox m_infoBox;
		private Panel panel1;
		private Button m_btnUpgrade;
		private Button m_btnLogging;

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDlg));
			this.m_btnOk = new Button();
			this.m_infoBox = new TextBox();
			this.panel1 = new Panel();
			this.m_btnUpgrade = new Button();
			this.m_btnLogging = new Button();
			this.SuspendLayout();
			// 
			// m_btnOk
			// 
			resources.ApplyResources(this.m_btnOk, "m_btnOk");
			this.m_btnOk.BackColor = Color.Transparent;
			this.m_btnOk.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
			this.m_btnOk.FlatAppearance.MouseOverBackColor = Color.DarkGray;
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.UseVisualStyleBackColor = false;
			this.m_btnOk.Click += new EventHandler(this.OnOkClick);
			// 
			// m_infoBox
			// 
			resources.ApplyResources(this.m_infoBox, "m_infoBox");
			this.m_infoBox.Name = "m_infoBox";
			this.m_infoBox.ReadOnly = true;
			this.m_infoBox.KeyDown += new KeyEventHandler(this.OnInfoBoxKeyDown);
			// 
			// panel1
			// 
			this.panel1.BackgroundImage = Resources.logo_splash;
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// m_btnUpgrade
			// 
			resources.ApplyResources(this.m_btnUpgrade, "m_btnUpgrade");
			this.m_btnUpgrade.BackColor = Color.Transparent;
			this.m_btnUpgrade.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
			this.m_btnUpgrade.FlatAppearance.MouseOverBackColor = Color.DarkGray;
			this.m_btnUpgrade.Name = "m_btnUpgrade";
			this.m_btnUpgrade.UseVisualStyleBackColor = false;
			this.m_btnUpgrade.Click += new EventHandler(this.OnUpgradeClick);
			// 
			// m_btnLogging
			// 
			resources.ApplyResources(this.m_btnLogging, "m_btnLogging");
			this.m_btnLogging.BackColor = Color.Transparent;
			this.m_btnLogging.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
			this.m_btnLogging.FlatAppearance.MouseOverBackColor = Color.DarkGray;
			this.m_btnLogging.Name = "m_btnLogging";
			this.m_btnLogging.UseVisualStyleBackColor = false;
			this.m_btnLogging.Click += new EventHandler(this.OnLoggingClick);
			// 
			// AboutDlg
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = Color.FromArgb(173, 183, 194);
			this.Controls.Add(this.m_btnLogging);
			this.Controls.Add(this.m_btnUpgrade);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.m_infoBox);
			this.Controls.Add(this.m_btnOk);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.Load += new EventHandler(this.OnLoad);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
