namespace JALRINEX.DraviVexSuite.Manager.Views {
	partial class MapView {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapView));
			this.m_mapsetViewer = new JaldeMex.CCTV.UI.RCMapViewer();
			this.m_titleLabel = new System.Windows.Forms.Label();
			this.m_goButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_mapsetCombo = new JaldeMex.CCTV.UI.RCMapsetCombo();
			this.m_backBtn = new System.Windows.Forms.Button();
			this.m_homeBtn = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_mapsetViewer
			// 
			this.m_mapsetViewer.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_mapsetViewer, "m_mapsetViewer");
			this.m_mapsetViewer.Mapset = null;
			this.m_mapsetViewer.Name = "m_mapsetViewer";
			// 
			// m_titleLabel
			// 
			this.m_titleLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(71)))), ((int)(((byte)(81)))), ((int)(((byte)(91)))));
			resources.ApplyResources(this.m_titleLabel, "m_titleLabel");
			this.m_titleLabel.ForeColor = System.Drawing.Color.White;
			this.m_titleLabel.Name = "m_titleLabel";
			// 
			// m_goButton
			// 
			resources.ApplyResources(this.m_goButton, "m_goButton");
			this.m_goButton.Name = "m_goButton";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(71)))), ((int)(((byte)(81)))), ((int)(((byte)(91)))));
			this.panel1.Controls.Add(this.m_mapsetCombo);
			this.panel1.Controls.Add(this.m_backBtn);
			this.panel1.Controls.Add(this.m_homeBtn);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// m_mapsetCombo
			// 
			resources.ApplyResources(this.m_mapsetCombo, "m_mapsetCombo");
			this.m_mapsetCombo.Name = "m_mapsetCombo";
			this.m_mapsetCombo.SelectedMapsetIndex = -1;
			// 
			// m_backBtn
			// 
			resources.ApplyResources(this.m_backBtn, "m_backBtn");
			this.m_backBtn.ForeColor = System.Drawing.Color.White;
			this.m_backBtn.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mapset_back;
			this.m_backBtn.Name = "m_backBtn";
			this.m_backBtn.Click += new System.EventHandler(this.OnBackClick);
			// 
			// m_homeBtn
			// 
			resources.ApplyResources(this.m_homeBtn, "m_homeBtn");
			this.m_homeBtn.ForeColor = System.Drawing.Color.White;
			this.m_homeBtn.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mapset_home;
			this.m_homeBtn.Name = "m_homeBtn";
			this.m_homeBtn.Click += new System.EventHandler(this.OnHomeClick);
			// 
			// MapView
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.m_mapsetViewer);
			this.Controls.Add(this.m_titleLabel);
			this.Controls.Add(this.panel1);
			this.Name = "MapView";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private JaldeMex.CCTV.UI.RCMapViewer m_mapsetViewer;
		private System.Windows.Forms.Label m_titleLabel;
		private System.Windows.Forms.Button m_goButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button m_homeBtn;
		private System.Windows.Forms.Button m_backBtn;
		private JaldeMex.CCTV.UI.RCMapsetCombo m_mapsetCombo;
	}
}
