using JALRINEX.DraviVexSuite.Manager.Controls;
namespace JALRINEX.DraviVexSuite.Manager.Controls {
	partial class UserList {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserList));
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_colUserName = new System.Windows.Forms.ColumnHeader();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// m_listView
			// 
			this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colUserName});
			resources.ApplyResources(this.m_listView, "m_listView");
			this.m_listView.LargeImageList = this.m_imageList;
			this.m_listView.MultiSelect = false;
			this.m_listView.Name = "m_listView";
			this.m_listView.SmallImageList = this.m_imageList;
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.SelectedIndexChanged += new System.EventHandler(this.OnListViewSelectedIndexChanged);
			this.m_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListViewColumnClick);
			// 
			// m_colUserName
			// 
			resources.ApplyResources(this.m_colUserName, "m_colUserName");
			// 
			// m_imageList
			// 
			this.m_imageList.Images.AddStrip((System.Drawing.Image)resources.GetObject("m_imageList.ImageStream"));
			this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.m_imageList.Images.SetKeyName(0, "user");
			// 
			// UserList
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.m_listView);
			this.Name = "UserList";
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.ListView m_listView;
		private System.Windows.Forms.ColumnHeader m_colUserName;
		private System.Windows.Forms.ImageList m_imageList;

	}
}
