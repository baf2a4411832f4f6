namespace JaldeMex.CCTV.UI.Export
{
    partial class RCExportTaskDescListView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCExportTaskDescListView));
            this.m_lvExportList = new System.Windows.Forms.ListView();
            this.m_chCameraName = new System.Windows.Forms.ColumnHeader();
            this.m_chCameraLocation = new System.Windows.Forms.ColumnHeader();
            this.m_chStartTime = new System.Windows.Forms.ColumnHeader();
            this.m_chEndTime = new System.Windows.Forms.ColumnHeader();
            this.m_cmExportList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_tsmRemoveTask = new System.Windows.Forms.ToolStripMenuItem();
            this.m_cmExportList.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lvExportList
            // 
            this.m_lvExportList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_chCameraName,
            this.m_chCameraLocation,
            this.m_chStartTime,
            this.m_chEndTime});
            this.m_lvExportList.ContextMenuStrip = this.m_cmExportList;
            resources.ApplyResources(this.m_lvExportList, "m_lvExportList");
            this.m_lvExportList.FullRowSelect = true;
            this.m_lvExportList.GridLines = true;
            this.m_lvExportList.Name = "m_lvExportList";
            this.m_lvExportList.UseCompatibleStateImageBehavior = false;
            this.m_lvExportList.View = System.Windows.Forms.View.Details;
            this.m_lvExportList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListColumnClick);
            // 
            // m_chCameraName
            // 
            resources.ApplyResources(this.m_chCameraName, "m_chCameraName");
            // 
            // m_chCameraLocation
            // 
            resources.ApplyResources(this.m_chCameraLocation, "m_chCameraLocation");
            // 
            // m_chStartTime
            // 
            resources.ApplyResources(this.m_chStartTime, "m_chStartTime");
            // 
            // m_chEndTime
            // 
            resources.ApplyResources(this.m_chEndTime, "m_chEndTime");
            // 
            // m_cmExportList
            // 
            this.m_cmExportList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_tsmRemoveTask});
            this.m_cmExportList.Name = "m_cmExportList";
            resources.ApplyResources(this.m_cmExportList, "m_cmExportList");
            this.m_cmExportList.Opening += new System.ComponentModel.CancelEventHandler(this.OnExportTaskContextOpening);
            // 
            // m_tsmRemoveTask
            // 
            this.m_tsmRemoveTask.Name = "m_tsmRemoveTask";
            resources.ApplyResources(this.m_tsmRemoveTask, "m_tsmRemoveTask");
            this.m_tsmRemoveTask.Click += new System.EventHandler(this.OnRemoveExportTask);
            // 
            // RCExportTaskDescListView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lvExportList);
            this.Name = "RCExportTaskDescListView";
            this.m_cmExportList.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView m_lvExportList;

        private System.Windows.Forms.ColumnHeader m_chCameraName;

        private System.Windows.Forms.ColumnHeader m_chCameraLocation;

        private System.Windows.Forms.ColumnHeader m_chStartTime;

        private System.Windows.Forms.ColumnHeader m_chEndTime;

        private System.Windows.Forms.ContextMenuStrip m_cmExportList;

        private System.Windows.Forms.ToolStripMenuItem m_tsmRemoveTask;
    }
}
