namespace JaldeMex.CCTV.UI.Export
{

    partial class RCExportPageDetails
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {

            if ( disposing && ( components != null ) )
            {

                components.Dispose();

            }

            base.Dispose( disposing );

        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RCExportPageDetails ) );
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_gbNotes = new System.Windows.Forms.GroupBox();
            this.m_tbTaskNote = new System.Windows.Forms.TextBox();
            this.m_plTaskDetails = new System.Windows.Forms.Panel();
            this.m_tbPackageName = new System.Windows.Forms.TextBox();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_tbPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.m_gbNotes.SuspendLayout();
            this.m_plTaskDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add( this.m_gbNotes );
            this.panel1.Controls.Add( this.m_plTaskDetails );
            resources.ApplyResources( this.panel1, "panel1" );
            this.panel1.Name = "panel1";
            // 
            // m_gbNotes
            // 
            this.m_gbNotes.Controls.Add( this.m_tbTaskNote );
            resources.ApplyResources( this.m_gbNotes, "m_gbNotes" );
            this.m_gbNotes.Name = "m_gbNotes";
            this.m_gbNotes.TabStop = false;
            // 
            // m_tbTaskNote
            // 
            resources.ApplyResources( this.m_tbTaskNote, "m_tbTaskNote" );
            this.m_tbTaskNote.Name = "m_tbTaskNote";
            this.m_tbTaskNote.TextChanged += new System.EventHandler( this.OnNotesChanged );
            // 
            // m_plTaskDetails
            // 
            this.m_plTaskDetails.Controls.Add( this.m_tbPackageName );
            this.m_plTaskDetails.Controls.Add( this.m_btnBrowse );
            this.m_plTaskDetails.Controls.Add( this.label1 );
            this.m_plTaskDetails.Controls.Add( this.m_tbPath );
            this.m_plTaskDetails.Controls.Add( this.label2 );
            resources.ApplyResources( this.m_plTaskDetails, "m_plTaskDetails" );
            this.m_plTaskDetails.Name = "m_plTaskDetails";
            // 
            // m_tbPackageName
            // 
            resources.ApplyResources( this.m_tbPackageName, "m_tbPackageName" );
            this.m_tbPackageName.Name = "m_tbPackageName";
            this.m_tbPackageName.TextChanged += new System.EventHandler( this.OnPackageNameChanged );
            // 
            // m_btnBrowse
            // 
            resources.ApplyResources( this.m_btnBrowse, "m_btnBrowse" );
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.UseVisualStyleBackColor = true;
            this.m_btnBrowse.Click += new System.EventHandler( this.OnBrowseClick );
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.Name = "label1";
            // 
            // m_tbPath
            // 
            resources.ApplyResources( this.m_tbPath, "m_tbPath" );
            this.m_tbPath.Name = "m_tbPath";
            this.m_tbPath.ReadOnly = true;
            this.m_tbPath.TextChanged += new System.EventHandler( this.OnPathChanged );
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // RCExportPageDetails
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.panel1 );
            this.Name = "RCExportPageDetails";
            this.panel1.ResumeLayout( false );
            this.m_gbNotes.ResumeLayout( false );
            this.m_gbNotes.PerformLayout();
            this.m_plTaskDetails.ResumeLayout( false );
            this.m_plTaskDetails.PerformLayout();
            this.ResumeLayout( false );

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox m_tbTaskNote;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_tbPath;
        private System.Windows.Forms.TextBox m_tbPackageName;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.GroupBox m_gbNotes;
        private System.Windows.Forms.Panel m_plTaskDetails;
    }
}
