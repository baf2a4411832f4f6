namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    partial class ExportDlg
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDlg));
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_grpDetails = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_btnBrowse = new System.Windows.Forms.Button();
            this.m_txtExportPath = new System.Windows.Forms.TextBox();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_grpEvents = new System.Windows.Forms.GroupBox();
            this.m_selectedDuration = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.m_labelPickEnd = new System.Windows.Forms.Label();
            this.m_pickEnd = new System.Windows.Forms.DateTimePicker();
            this.m_labelPickStart = new System.Windows.Forms.Label();
            this.m_pickStart = new System.Windows.Forms.DateTimePicker();
            this.m_comboFirstTimes = new System.Windows.Forms.ComboBox();
            this.m_comboLastTimes = new System.Windows.Forms.ComboBox();
            this.m_radioFullRecording = new System.Windows.Forms.RadioButton();
            this.m_radioSpecificTimes = new System.Windows.Forms.RadioButton();
            this.m_radioFirstTimes = new System.Windows.Forms.RadioButton();
            this.m_radioLastTimes = new System.Windows.Forms.RadioButton();
            this.m_fullDuration = new System.Windows.Forms.Label();
            this.m_labelEnd = new System.Windows.Forms.Label();
            this.m_labelStart = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_cbUseMP4Format = new System.Windows.Forms.CheckBox();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_grpDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.m_grpEvents.SuspendLayout();
            this.m_tableMain.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.CausesValidation = false;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnCancel.Name = "m_btnCancel";
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnOK.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.record_export;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Click += new System.EventHandler(this.OnButtonExportClick);
            // 
            // m_grpDetails
            // 
            resources.ApplyResources(this.m_grpDetails, "m_grpDetails");
            this.m_grpDetails.Controls.Add(this.label1);
            this.m_grpDetails.Controls.Add(this.m_btnBrowse);
            this.m_grpDetails.Controls.Add(this.m_txtExportPath);
            this.m_grpDetails.Name = "m_grpDetails";
            this.m_grpDetails.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_btnBrowse
            // 
            resources.ApplyResources(this.m_btnBrowse, "m_btnBrowse");
            this.m_btnBrowse.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_btnBrowse.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnBrowse.Name = "m_btnBrowse";
            this.m_btnBrowse.UseVisualStyleBackColor = true;
            this.m_btnBrowse.Click += new System.EventHandler(this.OnButtonBrowseClick);
            // 
            // m_txtExportPath
            // 
            resources.ApplyResources(this.m_txtExportPath, "m_txtExportPath");
            this.m_txtExportPath.Name = "m_txtExportPath";
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_grpEvents
            // 
            resources.ApplyResources(this.m_grpEvents, "m_grpEvents");
            this.m_grpEvents.Controls.Add(this.m_selectedDuration);
            this.m_grpEvents.Controls.Add(this.label9);
            this.m_grpEvents.Controls.Add(this.m_labelPickEnd);
            this.m_grpEvents.Controls.Add(this.m_pickEnd);
            this.m_grpEvents.Controls.Add(this.m_labelPickStart);
            this.m_grpEvents.Controls.Add(this.m_pickStart);
            this.m_grpEvents.Controls.Add(this.m_comboFirstTimes);
            this.m_grpEvents.Controls.Add(this.m_comboLastTimes);
            this.m_grpEvents.Controls.Add(this.m_radioFullRecording);
            this.m_grpEvents.Controls.Add(this.m_radioSpecificTimes);
            this.m_grpEvents.Controls.Add(this.m_radioFirstTimes);
            this.m_grpEvents.Controls.Add(this.m_radioLastTimes);
            this.m_grpEvents.Controls.Add(this.m_fullDuration);
            this.m_grpEvents.Controls.Add(this.m_labelEnd);
            this.m_grpEvents.Controls.Add(this.m_labelStart);
            this.m_grpEvents.Controls.Add(this.label6);
            this.m_grpEvents.Controls.Add(this.label5);
            this.m_grpEvents.Controls.Add(this.label4);
            this.m_grpEvents.Controls.Add(this.label3);
            this.m_grpEvents.Controls.Add(this.label2);
            this.m_grpEvents.Name = "m_grpEvents";
            this.m_grpEvents.TabStop = false;
            // 
            // m_selectedDuration
            // 
            resources.ApplyResources(this.m_selectedDuration, "m_selectedDuration");
            this.m_selectedDuration.ForeColor = System.Drawing.Color.Red;
            this.m_selectedDuration.Name = "m_selectedDuration";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = System.Drawing.Color.Red;
            this.label9.Name = "label9";
            // 
            // m_labelPickEnd
            // 
            resources.ApplyResources(this.m_labelPickEnd, "m_labelPickEnd");
            this.m_labelPickEnd.Name = "m_labelPickEnd";
            // 
            // m_pickEnd
            // 
            resources.ApplyResources(this.m_pickEnd, "m_pickEnd");
            this.m_pickEnd.Name = "m_pickEnd";
            this.m_pickEnd.ValueChanged += new System.EventHandler(this.OnSelectedEndTimeChanged);
            // 
            // m_labelPickStart
            // 
            resources.ApplyResources(this.m_labelPickStart, "m_labelPickStart");
            this.m_labelPickStart.Name = "m_labelPickStart";
            // 
            // m_pickStart
            // 
            resources.ApplyResources(this.m_pickStart, "m_pickStart");
            this.m_pickStart.Name = "m_pickStart";
            this.m_pickStart.ValueChanged += new System.EventHandler(this.OnSelectedStartTimeChanged);
            // 
            // m_comboFirstTimes
            // 
            this.m_comboFirstTimes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboFirstTimes.FormattingEnabled = true;
            resources.ApplyResources(this.m_comboFirstTimes, "m_comboFirstTimes");
            this.m_comboFirstTimes.Name = "m_comboFirstTimes";
            this.m_comboFirstTimes.SelectedIndexChanged += new System.EventHandler(this.OnSelectedFirstTimeChanged);
            // 
            // m_comboLastTimes
            // 
            this.m_comboLastTimes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboLastTimes.FormattingEnabled = true;
            resources.ApplyResources(this.m_comboLastTimes, "m_comboLastTimes");
            this.m_comboLastTimes.Name = "m_comboLastTimes";
            this.m_comboLastTimes.SelectedIndexChanged += new System.EventHandler(this.OnSelectedLastTimeChanged);
            // 
            // m_radioFullRecording
            // 
            resources.ApplyResources(this.m_radioFullRecording, "m_radioFullRecording");
            this.m_radioFullRecording.Name = "m_radioFullRecording";
            this.m_radioFullRecording.TabStop = true;
            this.m_radioFullRecording.UseVisualStyleBackColor = true;
            this.m_radioFullRecording.CheckedChanged += new System.EventHandler(this.OnRadioButtonChanged);
            // 
            // m_radioSpecificTimes
            // 
            resources.ApplyResources(this.m_radioSpecificTimes, "m_radioSpecificTimes");
            this.m_radioSpecificTimes.Name = "m_radioSpecificTimes";
            this.m_radioSpecificTimes.TabStop = true;
            this.m_radioSpecificTimes.UseVisualStyleBackColor = true;
            this.m_radioSpecificTimes.CheckedChanged += new System.EventHandler(this.OnRadioButtonChanged);
            // 
            // m_radioFirstTimes
            // 
            resources.ApplyResources(this.m_radioFirstTimes, "m_radioFirstTimes");
            this.m_radioFirstTimes.Name = "m_radioFirstTimes";
            this.m_radioFirstTimes.TabStop = true;
            this.m_radioFirstTimes.UseVisualStyleBackColor = true;
            this.m_radioFirstTimes.CheckedChanged += new System.EventHandler(this.OnRadioButtonChanged);
            // 
            // m_radioLastTimes
            // 
            resources.ApplyResources(this.m_radioLastTimes, "m_radioLastTimes");
            this.m_radioLastTimes.Name = "m_radioLastTimes";
            this.m_radioLastTimes.TabStop = true;
            this.m_radioLastTimes.UseVisualStyleBackColor = true;
            this.m_radioLastTimes.CheckedChanged += new System.EventHandler(this.OnRadioButtonChanged);
            // 
            // m_fullDuration
            // 
            resources.ApplyResources(this.m_fullDuration, "m_fullDuration");
            this.m_fullDuration.Name = "m_fullDuration";
            // 
            // m_labelEnd
            // 
            resources.ApplyResources(this.m_labelEnd, "m_labelEnd");
            this.m_labelEnd.Name = "m_labelEnd";
            // 
            // m_labelStart
            // 
            resources.ApplyResources(this.m_labelStart, "m_labelStart");
            this.m_labelStart.Name = "m_labelStart";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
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
            // m_tableMain
            // 
            resources.ApplyResources(this.m_tableMain, "m_tableMain");
            this.m_tableMain.Controls.Add(this.m_grpEvents, 0, 2);
            this.m_tableMain.Controls.Add(this.flowLayoutPanel1, 0, 5);
            this.m_tableMain.Controls.Add(this.m_grpDetails, 0, 0);
            this.m_tableMain.Name = "m_tableMain";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.m_btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.m_btnOK);
            this.flowLayoutPanel1.Controls.Add(this.m_cbUseMP4Format);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // m_cbUseMP4Format
            // 
            resources.ApplyResources(this.m_cbUseMP4Format, "m_cbUseMP4Format");
            this.m_cbUseMP4Format.Name = "m_cbUseMP4Format";
            this.m_toolTip.SetToolTip(this.m_cbUseMP4Format, resources.GetString("m_cbUseMP4Format.ToolTip"));
            this.m_cbUseMP4Format.UseVisualStyleBackColor = true;
            // 
            // ExportDlg
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(173, 183, 194);
            this.Controls.Add(this.m_tableMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportDlg";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.m_grpDetails.ResumeLayout(false);
            this.m_grpDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.m_grpEvents.ResumeLayout(false);
            this.m_grpEvents.PerformLayout();
            this.m_tableMain.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.GroupBox m_grpDetails;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.GroupBox m_grpEvents;
        private System.Windows.Forms.TableLayoutPanel m_tableMain;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolTip m_toolTip;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_btnBrowse;
        private System.Windows.Forms.TextBox m_txtExportPath;
        private System.Windows.Forms.ComboBox m_comboFirstTimes;
        private System.Windows.Forms.ComboBox m_comboLastTimes;
        private System.Windows.Forms.RadioButton m_radioFullRecording;
        private System.Windows.Forms.RadioButton m_radioSpecificTimes;
        private System.Windows.Forms.RadioButton m_radioFirstTimes;
        private System.Windows.Forms.RadioButton m_radioLastTimes;
        private System.Windows.Forms.Label m_fullDuration;
        private System.Windows.Forms.Label m_labelEnd;
        private System.Windows.Forms.Label m_labelStart;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label m_labelPickEnd;
        private System.Windows.Forms.DateTimePicker m_pickEnd;
        private System.Windows.Forms.Label m_labelPickStart;
        private System.Windows.Forms.DateTimePicker m_pickStart;
        private System.Windows.Forms.Label m_selectedDuration;
        private System.Windows.Forms.CheckBox m_cbUseMP4Format;
    }
}
