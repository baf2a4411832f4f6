using System.Windows.Forms;
using System.ComponentModel;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    public partial class RCAuditEventPicker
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RCAuditEventPicker));
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_colName = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.CheckBoxes = true;
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colName});
            resources.ApplyResources(this.m_listView, "m_listView");
            this.m_listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup("Group 1"),
            new System.Windows.Forms.ListViewGroup("Group 2")});
            this.m_listView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            new System.Windows.Forms.ListViewItem("Item 1"),
            new System.Windows.Forms.ListViewItem("Item 2"),
            new System.Windows.Forms.ListViewItem("Item 3")});
            this.m_listView.Name = "m_listView";
            this.m_listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.SmallIcon;
            // 
            // m_colName
            // 
            resources.ApplyResources(this.m_colName, "m_colName");
            // 
            // RCAuditEventPicker
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_listView);
            this.Name = "RCAuditEventPicker";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView m_listView;
        private System.Windows.Forms.ColumnHeader m_colName;
    }
}
