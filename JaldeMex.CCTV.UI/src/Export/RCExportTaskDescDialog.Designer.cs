using System;
using System.Windows.Forms;
namespace JaldeMex.CCTV.UI.Export
{
    partial class RCExportTaskDescDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCExportTaskDescDialog));
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_plRecDetails = new System.Windows.Forms.Panel();
            this.m_tbRecLen = new System.Windows.Forms.TextBox();
            this.m_tbRecEnd = new System.Windows.Forms.TextBox();
            this.m_tbRecStart = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_plDevDetails = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.m_tbDevLocation = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_tbDevName = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_plAlarmDetails = new System.Windows.Forms.Panel();
            this.m_tbAlarmTimeStamp = new System.Windows.Forms.TextBox();
            this.m_tbEventType = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_tbAlarmID = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_btnAdd = new System.Windows.Forms.Button();
            this.m_tbnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_plExportDetails = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.m_cbExportMPG4 = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.m_dtpExportStart = new System.Windows.Forms.DateTimePicker();
            this.m_tbExportLen = new System.Windows.Forms.TextBox();
            this.m_dtpExportEnd = new System.Windows.Forms.DateTimePicker();
            this.groupBox4.SuspendLayout();
            this.m_plRecDetails.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.m_plDevDetails.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.m_plAlarmDetails.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.m_plExportDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.m_plRecDetails);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // m_plRecDetails
            // 
            this.m_plRecDetails.Controls.Add(this.m_tbRecLen);
            this.m_plRecDetails.Controls.Add(this.m_tbRecEnd);
            this.m_plRecDetails.Controls.Add(this.m_tbRecStart);
            this.m_plRecDetails.Controls.Add(this.label8);
            this.m_plRecDetails.Controls.Add(this.label7);
            this.m_plRecDetails.Controls.Add(this.label6);
            resources.ApplyResources(this.m_plRecDetails, "m_plRecDetails");
            this.m_plRecDetails.Name = "m_plRecDetails";
            // 
            // m_tbRecLen
            // 
            resources.ApplyResources(this.m_tbRecLen, "m_tbRecLen");
            this.m_tbRecLen.Name = "m_tbRecLen";
            // 
            // m_tbRecEnd
            // 
            resources.ApplyResources(this.m_tbRecEnd, "m_tbRecEnd");
            this.m_tbRecEnd.Name = "m_tbRecEnd";
            // 
            // m_tbRecStart
            // 
            resources.ApplyResources(this.m_tbRecStart, "m_tbRecStart");
            this.m_tbRecStart.Name = "m_tbRecStart";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.m_plDevDetails);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // m_plDevDetails
            // 
            this.m_plDevDetails.Controls.Add(this.label5);
            this.m_plDevDetails.Controls.Add(this.m_tbDevLocation);
            this.m_plDevDetails.Controls.Add(this.label4);
            this.m_plDevDetails.Controls.Add(this.m_tbDevName);
            resources.ApplyResources(this.m_plDevDetails, "m_plDevDetails");
            this.m_plDevDetails.Name = "m_plDevDetails";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_tbDevLocation
            // 
            resources.ApplyResources(this.m_tbDevLocation, "m_tbDevLocation");
            this.m_tbDevLocation.Name = "m_tbDevLocation";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_tbDevName
            // 
            resources.ApplyResources(this.m_tbDevName, "m_tbDevName");
            this.m_tbDevName.Name = "m_tbDevName";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_plAlarmDetails);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // m_plAlarmDetails
            // 
            this.m_plAlarmDetails.Controls.Add(this.m_tbAlarmTimeStamp);
            this.m_plAlarmDetails.Controls.Add(this.m_tbEventType);
            this.m_plAlarmDetails.Controls.Add(this.label1);
            this.m_plAlarmDetails.Controls.Add(this.label3);
            this.m_plAlarmDetails.Controls.Add(this.label2);
            this.m_plAlarmDetails.Controls.Add(this.m_tbAlarmID);
            resources.ApplyResources(this.m_plAlarmDetails, "m_plAlarmDetails");
            this.m_plAlarmDetails.Name = "m_plAlarmDetails";
            // 
            // m_tbAlarmTimeStamp
            // 
            resources.ApplyResources(this.m_tbAlarmTimeStamp, "m_tbAlarmTimeStamp");
            this.m_tbAlarmTimeStamp.Name = "m_tbAlarmTimeStamp";
            // 
            // m_tbEventType
            // 
            resources.ApplyResources(this.m_tbEventType, "m_tbEventType");
            this.m_tbEventType.Name = "m_tbEventType";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_tbAlarmID
            // 
            resources.ApplyResources(this.m_tbAlarmID, "m_tbAlarmID");
            this.m_tbAlarmID.Name = "m_tbAlarmID";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.m_btnAdd);
            this.panel2.Controls.Add(this.m_tbnCancel);
            this.panel2.Name = "panel2";
            // 
            // m_btnAdd
            // 
            resources.ApplyResources(this.m_btnAdd, "m_btnAdd");
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.UseVisualStyleBackColor = true;
            this.m_btnAdd.Click += new System.EventHandler(this.OnAddClicked);
            // 
            // m_tbnCancel
            // 
            resources.ApplyResources(this.m_tbnCancel, "m_tbnCancel");
            this.m_tbnCancel.Name = "m_tbnCancel";
            this.m_tbnCancel.UseVisualStyleBackColor = true;
            this.m_tbnCancel.Click += new System.EventHandler(this.OnCancelClicked);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.m_plExportDetails);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_plExportDetails
            // 
            this.m_plExportDetails.Controls.Add(this.label12);
            this.m_plExportDetails.Controls.Add(this.m_cbExportMPG4);
            this.m_plExportDetails.Controls.Add(this.label11);
            this.m_plExportDetails.Controls.Add(this.label10);
            this.m_plExportDetails.Controls.Add(this.label9);
            this.m_plExportDetails.Controls.Add(this.m_dtpExportStart);
            this.m_plExportDetails.Controls.Add(this.m_tbExportLen);
            this.m_plExportDetails.Controls.Add(this.m_dtpExportEnd);
            resources.ApplyResources(this.m_plExportDetails, "m_plExportDetails");
            this.m_plExportDetails.Name = "m_plExportDetails";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // m_cbExportMPG4
            // 
            resources.ApplyResources(this.m_cbExportMPG4, "m_cbExportMPG4");
            this.m_cbExportMPG4.Name = "m_cbExportMPG4";
            this.m_cbExportMPG4.UseVisualStyleBackColor = true;
            this.m_cbExportMPG4.CheckedChanged += new System.EventHandler(this.OnExportMPEG4FormatCheckChanged);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // m_dtpExportStart
            // 
            resources.ApplyResources(this.m_dtpExportStart, "m_dtpExportStart");
            this.m_dtpExportStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtpExportStart.Name = "m_dtpExportStart";
            this.m_dtpExportStart.ValueChanged += new System.EventHandler(this.OnExportTimeValueChanged);
            // 
            // m_tbExportLen
            // 
            resources.ApplyResources(this.m_tbExportLen, "m_tbExportLen");
            this.m_tbExportLen.Name = "m_tbExportLen";
            // 
            // m_dtpExportEnd
            // 
            resources.ApplyResources(this.m_dtpExportEnd, "m_dtpExportEnd");
            this.m_dtpExportEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtpExportEnd.Name = "m_dtpExportEnd";
            this.m_dtpExportEnd.ValueChanged += new System.EventHandler(this.OnExportTimeValueChanged);
            // 
            // RCExportTaskDescDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCExportTaskDescDialog";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.groupBox4.ResumeLayout(false);
            this.m_plRecDetails.ResumeLayout(false);
            this.m_plRecDetails.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.m_plDevDetails.ResumeLayout(false);
            this.m_plDevDetails.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.m_plAlarmDetails.ResumeLayout(false);
            this.m_plAlarmDetails.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.m_plExportDetails.ResumeLayout(false);
            this.m_plExportDetails.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        
        private GroupBox groupBox4;
        private Panel m_plRecDetails;
        private TextBox m_tbRecLen;
        private TextBox m_tbRecEnd;
        private TextBox m_tbRecStart;
        private Label label8;
        private Label label7;
        private Label label6;
        private GroupBox groupBox3;
        private Panel m_plDevDetails;
        private Label label5;
        private TextBox m_tbDevLocation;
        private Label label4;
        private TextBox m_tbDevName;
        private GroupBox groupBox2;
        private Panel m_plAlarmDetails;
        private TextBox m_tbAlarmTimeStamp;
        private TextBox m_tbEventType;
        private Label label1;
        private Label label3;
        private Label label2;
        private TextBox m_tbAlarmID;
        private Panel panel2;
        private Button m_btnAdd;
        private Button m_tbnCancel;
        private GroupBox groupBox1;
        private Panel m_plExportDetails;
        private Label label11;
        private Label label10;
        private Label label9;
        private DateTimePicker m_dtpExportStart;
        private TextBox m_tbExportLen;
        private DateTimePicker m_dtpExportEnd;
        private Label label12;
        private CheckBox m_cbExportMPG4;

        RCDevice m_dev;
        RCDevRec m_rec;
        RCEvent m_alarm;

        DateTime m_exportMin;
        DateTime m_exportMax;

        /// <summary>
        /// Constructor with no event association / timestamp
        /// </summary>
        /// <param name="recording">Recording to export</param>
        /// <param name="device">Device to export</param>
        public RCExportTaskDescDialog(RCDevRec recording, RCDevice device)
            : this(recording, device, null)
        {
        }
    }
}
