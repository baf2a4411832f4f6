namespace JaldeMex.CCTV.UI
{

    partial class NVRBackupConfigDlg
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( NVRBackupConfigDlg ) );
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_listDays = new System.Windows.Forms.CheckedListBox();
            this.m_dtTime = new System.Windows.Forms.DateTimePicker();
            this.m_cbPartitions = new System.Windows.Forms.ComboBox();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources( this.label3, "label3" );
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources( this.label4, "label4" );
            this.label4.Name = "label4";
            // 
            // m_listDays
            // 
            this.m_listDays.CheckOnClick = true;
            this.m_listDays.FormattingEnabled = true;
            this.m_listDays.Items.AddRange( new object[] {
                resources.GetString( "m_listDays.Items" ),
                resources.GetString( "m_listDays.Items1" ),
                resources.GetString( "m_listDays.Items2" ),
                resources.GetString( "m_listDays.Items3" ),
                resources.GetString( "m_listDays.Items4" ),
                resources.GetString( "m_listDays.Items5" ),
                resources.GetString( "m_listDays.Items6" ) } );
            resources.ApplyResources( this.m_listDays, "m_listDays" );
            this.m_listDays.Name = "m_listDays";
            // 
            // m_dtTime
            // 
            resources.ApplyResources( this.m_dtTime, "m_dtTime" );
            this.m_dtTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtTime.Name = "m_dtTime";
            this.m_dtTime.ShowUpDown = true;
            // 
            // m_cbPartitions
            // 
            resources.ApplyResources( this.m_cbPartitions, "m_cbPartitions" );
            this.m_cbPartitions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbPartitions.FormattingEnabled = true;
            this.m_cbPartitions.Name = "m_cbPartitions";
            // 
            // m_btnOK
            // 
            resources.ApplyResources( this.m_btnOK, "m_btnOK" );
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler( this.OnOKClick );
            // 
            // m_btnCancel
            // 
            resources.ApplyResources( this.m_btnCancel, "m_btnCancel" );
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler( this.m_btnCancel_Click );
            // 
            // NVRBackupConfigDlg
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.Controls.Add( this.m_btnCancel );
            this.Controls.Add( this.m_btnOK );
            this.Controls.Add( this.m_cbPartitions );
            this.Controls.Add( this.m_dtTime );
            this.Controls.Add( this.m_listDays );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NVRBackupConfigDlg";
            this.ShowIcon = false;
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckedListBox m_listDays;
        private System.Windows.Forms.DateTimePicker m_dtTime;
        private System.Windows.Forms.ComboBox m_cbPartitions;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
    }
}
