namespace JaldeMex.CCTV.UI
{
    partial class RCScheduleGrid
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel m_table;
        private System.Windows.Forms.ToolTip m_toolTip;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCScheduleGrid));
            this.m_table = new System.Windows.Forms.TableLayoutPanel();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // m_table
            // 
            resources.ApplyResources(this.m_table, "m_table");
            this.m_table.BackColor = System.Drawing.Color.Transparent;
            this.m_table.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_table.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.m_table.Name = "m_table";
            // 
            // RCScheduleGrid
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.m_table);
            this.DoubleBuffered = true;
            this.Name = "RCScheduleGrid";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
