using JaldeMex.CCTV.UI.Properties;
using JaldeMex.CCTV.Client;
namespace JaldeMex.CCTV.UI.Export
{
    public partial class RCExportPkgTableCtrl
    {
        private RCServerClient m_client;

        /// <summary>
        /// Gets the device client.
        /// </summary>
        /// <value>The device client.</value>
        private RCDeviceClient DeviceClient
        {
            get
            {
                if (m_client == null)
                {
                    return null;
                }
                return m_client.GetServiceClient(typeof(RCDeviceClient)) as RCDeviceClient;
            }
        }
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
                UnregisterControlClearHandlers();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCExportPkgTableCtrl));
            this.m_tblExportTaskTable = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // m_tblExportTaskTable
            // 
            resources.ApplyResources(this.m_tblExportTaskTable, "m_tblExportTaskTable");
            this.m_tblExportTaskTable.Name = "m_tblExportTaskTable";
            // 
            // RCExportPkgTableCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tblExportTaskTable);
            this.Name = "RCExportPkgTableCtrl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_tblExportTaskTable;

    }
}
