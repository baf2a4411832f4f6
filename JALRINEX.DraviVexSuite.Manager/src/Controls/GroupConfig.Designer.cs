namespace JALRINEX.DraviVexSuite.Manager.Controls
{
	partial class GroupConfig
	{
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupConfig));
			this.m_groupList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_panelGroupDetails = new System.Windows.Forms.Panel();
			this.groupBoxDetails = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.m_mapsetCombo = new System.Windows.Forms.ComboBox();
			this.m_deviceList = new System.Windows.Forms.CheckedListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_ctrlGroupName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_btnEdit = new System.Windows.Forms.Button();
			this.m_btnNew = new System.Windows.Forms.Button();
			this.m_btnDelete = new System.Windows.Forms.Button();
			this.m_panelButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.m_btnCopy = new System.Windows.Forms.Button();
			this.m_panelBottom = new System.Windows.Forms.Panel();
			this.m_panelGroupDetails.SuspendLayout();
			this.groupBoxDetails.SuspendLayout();
			this.m_panelButtons.SuspendLayout();
			this.m_panelBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_groupList
			// 
			this.m_groupList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			resources.ApplyResources(this.m_groupList, "m_groupList");
			this.m_groupList.LargeImageList = this.m_imageList;
			this.m_groupList.Name = "m_groupList";
			this.m_groupList.SmallImageList = this.m_imageList;
			this.m_groupList.UseCompatibleStateImageBehavior = false;
			this.m_groupList.View = System.Windows.Forms.View.List;
			this.m_groupList.SelectedIndexChanged += new System.EventHandler(this.OnGroupListSelectedIndexChanged);
			this.m_groupList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnGroupListColumnClick);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// m_imageList
			// 
			this.m_imageList.Images.AddStrip((System.Drawing.Image)resources.GetObject("m_imageList.ImageStream"));
			this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.m_imageList.Images.SetKeyName(0, "group");
			// 
			// m_panelGroupDetails
			// 
			this.m_panelGroupDetails.Controls.Add(this.groupBoxDetails);
			resources.ApplyResources(this.m_panelGroupDetails, "m_panelGroupDetails");
			this.m_panelGroupDetails.Name = "m_panelGroupDetails";
			// 
			// groupBoxDetails
			// 
			this.groupBoxDetails.Controls.Add(this.label3);
			this.groupBoxDetails.Controls.Add(this.m_mapsetCombo);
			this.groupBoxDetails.Controls.Add(this.m_deviceList);
			this.groupBoxDetails.Controls.Add(this.label2);
			this.groupBoxDetails.Controls.Add(this.m_ctrlGroupName);
			this.groupBoxDetails.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBoxDetails, "groupBoxDetails");
			this.groupBoxDetails.Name = "groupBoxDetails";
			this.groupBoxDetails.TabStop = false;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// m_mapsetCombo
			// 
			resources.ApplyResources(this.m_mapsetCombo, "m_mapsetCombo");
			this.m_mapsetCombo.Name = "m_mapsetCombo";
			this.m_mapsetCombo.Sorted = true;
			// 
			// m_deviceList
			// 
			resources.ApplyResources(this.m_deviceList, "m_deviceList");
			this.m_deviceList.ForeColor = System.Drawing.SystemColors.GrayText;
			this.m_deviceList.Name = "m_deviceList";
			this.m_deviceList.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.m_deviceList.Sorted = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// m_ctrlGroupName
			// 
			resources.ApplyResources(this.m_ctrlGroupName, "m_ctrlGroupName");
			this.m_ctrlGroupName.Name = "m_ctrlGroupName";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// m_btnEdit
			// 
			resources.ApplyResources(this.m_btnEdit, "m_btnEdit");
			this.m_btnEdit.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.group_edit;
			this.m_btnEdit.Name = "m_btnEdit";
			this.m_btnEdit.Click += new System.EventHandler(this.OnEditButtonClick);
			// 
			// m_btnNew
			// 
			resources.ApplyResources(this.m_btnNew, "m_btnNew");
			this.m_btnNew.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.group_add;
			this.m_btnNew.Name = "m_btnNew";
			this.m_btnNew.Click += new System.EventHandler(this.OnNewButtonClick);
			// 
			// m_btnDelete
			// 
			resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
			this.m_btnDelete.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.group_delete;
			this.m_btnDelete.Name = "m_btnDelete";
			this.m_btnDelete.Click += new System.EventHandler(this.OnDeleteButtonClick);
			// 
			// m_panelButtons
			// 
			this.m_panelButtons.Controls.Add(this.m_btnDelete);
			this.m_panelButtons.Controls.Add(this.m_btnEdit);
			this.m_panelButtons.Controls.Add(this.m_btnCopy);
			this.m_panelButtons.Controls.Add(this.m_btnNew);
			resources.ApplyResources(this.m_panelButtons, "m_panelButtons");
			this.m_panelButtons.Name = "m_panelButtons";
			// 
			// m_btnCopy
			// 
			resources.ApplyResources(this.m_btnCopy, "m_btnCopy");
			this.m_btnCopy.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.group_copy;
			this.m_btnCopy.Name = "m_btnCopy";
			this.m_btnCopy.Click += new System.EventHandler(this.OnCopyButtonClick);
			// 
			// m_panelBottom
			// 
			this.m_panelBottom.Controls.Add(this.m_panelGroupDetails);
			this.m_panelBottom.Controls.Add(this.m_panelButtons);
			resources.ApplyResources(this.m_panelBottom, "m_panelBottom");
			this.m_panelBottom.Name = "m_panelBottom";
			// 
			// GroupConfig
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(183)))), ((int)(((byte)(194)))));
			this.Controls.Add(this.m_groupList);
			this.Controls.Add(this.m_panelBottom);
			this.Name = "GroupConfig";
			this.m_panelGroupDetails.ResumeLayout(false);
			this.groupBoxDetails.ResumeLayout(false);
			this.groupBoxDetails.PerformLayout();
			this.m_panelButtons.ResumeLayout(false);
			this.m_panelButtons.PerformLayout();
			this.m_panelBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.ListView m_groupList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Panel m_panelGroupDetails;
		private System.Windows.Forms.Button m_btnEdit;
		private System.Windows.Forms.Button m_btnNew;
		private System.Windows.Forms.Button m_btnDelete;
		private System.Windows.Forms.GroupBox groupBoxDetails;
		private System.Windows.Forms.ComboBox m_mapsetCombo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckedListBox m_deviceList;
		private System.Windows.Forms.TextBox m_ctrlGroupName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.FlowLayoutPanel m_panelButtons;
		private System.Windows.Forms.ImageList m_imageList;
		private System.Windows.Forms.Panel m_panelBottom;
		private System.Windows.Forms.Button m_btnCopy;
	}
}
