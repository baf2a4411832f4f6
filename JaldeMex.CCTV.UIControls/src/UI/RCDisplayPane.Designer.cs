using System;

namespace JaldeMex.CCTV.UI
{
    partial class RCDisplayPane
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDisplayPane));
            this.m_paneMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.disconnectCameraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_paneMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_paneMenu
            // 
            this.m_paneMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.disconnectCameraToolStripMenuItem});
            this.m_paneMenu.Name = "m_paneMenu";
            resources.ApplyResources(this.m_paneMenu, "m_paneMenu");
            // 
            // disconnectCameraToolStripMenuItem
            // 
            this.disconnectCameraToolStripMenuItem.Name = "disconnectCameraToolStripMenuItem";
            resources.ApplyResources(this.disconnectCameraToolStripMenuItem, "disconnectCameraToolStripMenuItem");
            this.disconnectCameraToolStripMenuItem.Click += new System.EventHandler(this.OnDisconnectMenuItemClick);
            // 
            // m_imageList
            // 
            this.m_imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.m_imageList, "m_imageList");
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // RCDisplayPane
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RCDisplayPane";
            this.m_paneMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ContextMenuStrip m_paneMenu;
        private System.Windows.Forms.ToolStripMenuItem disconnectCameraToolStripMenuItem;
        private System.Windows.Forms.ImageList m_imageList;
    }
}
