using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    partial class AlarmConfig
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmConfig));
            this.m_alarmPicker = new JaldeMex.CCTV.UI.RCDeviceTree();
            this.m_devEventPicker = new JaldeMex.CCTV.UI.RCDeviceEventPicker();
            this.m_btnAddAlarm = new System.Windows.Forms.Button();
            this.m_alarmList = new JaldeMex.CCTV.UI.Alarms.RCComplexAlarmList();
            this.m_imgListAlarms = new System.Windows.Forms.ImageList(this.components);
            this.m_txtName = new System.Windows.Forms.TextBox();
            this.m_gbAlarms = new System.Windows.Forms.GroupBox();
            this.m_btnEditAlarm = new System.Windows.Forms.Button();
            this.m_btnDeleteAlarm = new System.Windows.Forms.Button();
            this.m_gbAlarmDetails = new System.Windows.Forms.GroupBox();
            this.m_comboAssocDev = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_btnAddSched = new System.Windows.Forms.Button();
            this.m_btnNot = new System.Windows.Forms.Button();
            this.m_btnBuffer = new System.Windows.Forms.Button();
            this.m_btnDeleteLogic = new System.Windows.Forms.Button();
            this.m_logicTree = new System.Windows.Forms.TreeView();
            this.m_imgListLogic = new System.Windows.Forms.ImageList(this.components);
            this.m_btnAddSource = new System.Windows.Forms.Button();
            this.m_btnOr = new System.Windows.Forms.Button();
            this.m_btnAnd = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_txtLocation = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_gbAlarms.SuspendLayout();
            this.m_gbAlarmDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_alarmPicker
            // 
            this.m_alarmPicker.AllowDrop = true;
            resources.ApplyResources(this.m_alarmPicker, "m_alarmPicker");
            this.m_alarmPicker.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_alarmPicker.HideSelection = false;
            this.m_alarmPicker.Name = "m_alarmPicker";
            this.m_alarmPicker.SelectedDevice = null;
            this.m_alarmPicker.DeviceSelected += new System.EventHandler(this.OnDeviceSelected);
            // 
            // m_devEventPicker
            // 
            resources.ApplyResources(this.m_devEventPicker, "m_devEventPicker");
            this.m_devEventPicker.Name = "m_devEventPicker";
            this.m_devEventPicker.OnCheckedChanges += new System.EventHandler(this.OnEventCheckedChanges);
            // 
            // m_btnAddAlarm
            // 
            resources.ApplyResources(this.m_btnAddAlarm, "m_btnAddAlarm");
            this.m_btnAddAlarm.Name = "m_btnAddAlarm";
            this.m_btnAddAlarm.UseVisualStyleBackColor = false;
            this.m_btnAddAlarm.Click += new System.EventHandler(this.OnAddAlarmClicked);
            // 
            // m_alarmList
            // 
            resources.ApplyResources(this.m_alarmList, "m_alarmList");
            this.m_alarmList.HideSelection = true;
            this.m_alarmList.MultiSelect = false;
            this.m_alarmList.Name = "m_alarmList";
            this.m_alarmList.SelectedDeviceIDs = new string[0];
            this.m_alarmList.SmallImageList = this.m_imgListAlarms;
            this.m_alarmList.SelectedAlarmsChanged += new System.EventHandler(this.OnSelectedAlarmsChanged);
            // 
            // m_imgListAlarms
            // 
            this.m_imgListAlarms.Images.AddStrip((System.Drawing.Image)resources.GetObject("m_imgListAlarms.ImageStream"));
            this.m_imgListAlarms.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imgListAlarms.Images.SetKeyName(0, "alarm_closed.png");
            this.m_imgListAlarms.Images.SetKeyName(1, "alarm_acked.png");
            // 
            // m_txtName
            // 
            resources.ApplyResources(this.m_txtName, "m_txtName");
            this.m_txtName.Name = "m_txtName";
            this.m_txtName.TextChanged += new System.EventHandler(this.OnAlarmNameChanged);
            // 
            // m_gbAlarms
            // 
            resources.ApplyResources(this.m_gbAlarms, "m_gbAlarms");
            this.m_gbAlarms.Controls.Add(this.m_btnEditAlarm);
            this.m_gbAlarms.Controls.Add(this.m_btnDeleteAlarm);
            this.m_gbAlarms.Controls.Add(this.m_alarmList);
            this.m_gbAlarms.Controls.Add(this.m_btnAddAlarm);
            this.m_gbAlarms.Name = "m_gbAlarms";
            this.m_gbAlarms.TabStop = false;
            // 
            // m_btnEditAlarm
            // 
            resources.ApplyResources(this.m_btnEditAlarm, "m_btnEditAlarm");
            this.m_btnEditAlarm.Name = "m_btnEditAlarm";
            this.m_btnEditAlarm.UseVisualStyleBackColor = false;
            this.m_btnEditAlarm.Click += new System.EventHandler(this.OnEditAlarmClicked);
            // 
            // m_btnDeleteAlarm
            // 
            resources.ApplyResources(this.m_btnDeleteAlarm, "m_btnDeleteAlarm");
            this.m_btnDeleteAlarm.Name = "m_btnDeleteAlarm";
            this.m_btnDeleteAlarm.UseVisualStyleBackColor = false;
            this.m_btnDeleteAlarm.Click += new System.EventHandler(this.OnDeleteClicked);
            // 
            // m_gbAlarmDetails
            // 
            resources.ApplyResources(this.m_gbAlarmDetails, "m_gbAlarmDetails");
            this.m_gbAlarmDetails.Controls.Add(this.m_comboAssocDev);
            this.m_gbAlarmDetails.Controls.Add(this.label3);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnAddSched);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnNot);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnBuffer);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnDeleteLogic);
            this.m_gbAlarmDetails.Controls.Add(this.m_logicTree);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnAddSource);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnOr);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnAnd);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnCancel);
            this.m_gbAlarmDetails.Controls.Add(this.m_btnOK);
            this.m_gbAlarmDetails.Controls.Add(this.m_txtLocation);
            this.m_gbAlarmDetails.Controls.Add(this.label2);
            this.m_gbAlarmDetails.Controls.Add(this.label1);
            this.m_gbAlarmDetails.Controls.Add(this.m_txtName);
            this.m_gbAlarmDetails.Controls.Add(this.m_alarmPicker);
            this.m_gbAlarmDetails.Controls.Add(this.m_devEventPicker);
            this.m_gbAlarmDetails.Name = "m_gbAlarmDetails";
            this.m_gbAlarmDetails.TabStop = false;
            this.m_gbAlarmDetails.Resize += new System.EventHandler(this.OnGroupAlarmDetailsResize);
            // 
            // m_comboAssocDev
            // 
            resources.ApplyResources(this.m_comboAssocDev, "m_comboAssocDev");
            this.m_comboAssocDev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboAssocDev.FormattingEnabled = true;
            this.m_comboAssocDev.Name = "m_comboAssocDev";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_btnAddSched
            // 
            resources.ApplyResources(this.m_btnAddSched, "m_btnAddSched");
            this.m_btnAddSched.Name = "m_btnAddSched";
            this.m_btnAddSched.UseVisualStyleBackColor = false;
            this.m_btnAddSched.Click += new System.EventHandler(this.OnAddSchedClicked);
            // 
            // m_btnNot
            // 
            resources.ApplyResources(this.m_btnNot, "m_btnNot");
            this.m_btnNot.Name = "m_btnNot";
            this.m_btnNot.UseVisualStyleBackColor = false;
            this.m_btnNot.Click += new System.EventHandler(this.OnNOTClicked);
            // 
            // m_btnBuffer
            // 
            resources.ApplyResources(this.m_btnBuffer, "m_btnBuffer");
            this.m_btnBuffer.Name = "m_btnBuffer";
            this.m_btnBuffer.UseVisualStyleBackColor = false;
            this.m_btnBuffer.Click += new System.EventHandler(this.OnBUFFERClicked);
            // 
            // m_btnDeleteLogic
            // 
            resources.ApplyResources(this.m_btnDeleteLogic, "m_btnDeleteLogic");
            this.m_btnDeleteLogic.Name = "m_btnDeleteLogic";
            this.m_btnDeleteLogic.UseVisualStyleBackColor = false;
            this.m_btnDeleteLogic.Click += new System.EventHandler(this.OnDeleteLogic);
            // 
            // m_logicTree
            // 
            resources.ApplyResources(this.m_logicTree, "m_logicTree");
            this.m_logicTree.HideSelection = false;
            this.m_logicTree.ImageList = this.m_imgListLogic;
            this.m_logicTree.Name = "m_logicTree";
            this.m_logicTree.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnLogicDoubleClick);
            this.m_logicTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            this.m_logicTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnLogicTreeClick);
            // 
            // m_imgListLogic
            // 
            this.m_imgListLogic.Images.AddStrip((System.Drawing.Image)resources.GetObject("m_imgListLogic.ImageStream"));
            this.m_imgListLogic.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imgListLogic.Images.SetKeyName(0, "complex_alarm_AND.png");
            this.m_imgListLogic.Images.SetKeyName(1, "complex_alarm_OR.png");
            this.m_imgListLogic.Images.SetKeyName(2, "complex_alarm_BUFFER.png");
            this.m_imgListLogic.Images.SetKeyName(3, "complex_alarm_NOT.png");
            this.m_imgListLogic.Images.SetKeyName(4, "flash.png");
            this.m_imgListLogic.Images.SetKeyName(5, "complex_alarm_SCHED.png");
            // 
            // m_btnAddSource
            // 
            resources.ApplyResources(this.m_btnAddSource, "m_btnAddSource");
            this.m_btnAddSource.Name = "m_btnAddSource";
            this.m_btnAddSource.UseVisualStyleBackColor = false;
            this.m_btnAddSource.Click += new System.EventHandler(this.OnAddSourceClicked);
            // 
            // m_btnOr
            // 
            resources.ApplyResources(this.m_btnOr, "m_btnOr");
            this.m_btnOr.Name = "m_btnOr";
            this.m_btnOr.UseVisualStyleBackColor = false;
            this.m_btnOr.Click += new System.EventHandler(this.OnORClicked);
            // 
            // m_btnAnd
            // 
            resources.ApplyResources(this.m_btnAnd, "m_btnAnd");
            this.m_btnAnd.Name = "m_btnAnd";
            this.m_btnAnd.UseVisualStyleBackColor = false;
            this.m_btnAnd.Click += new System.EventHandler(this.OnANDClicked);
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = false;
            this.m_btnCancel.Click += new System.EventHandler(this.OnCancelClicked);
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = false;
            this.m_btnOK.Click += new System.EventHandler(this.OnOKClicked);
            // 
            // m_txtLocation
            // 
            resources.ApplyResources(this.m_txtLocation, "m_txtLocation");
            this.m_txtLocation.Name = "m_txtLocation";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // AlarmConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(183)))), ((int)(((byte)(194)))));
            this.Controls.Add(this.m_gbAlarmDetails);
            this.Controls.Add(this.m_gbAlarms);
            this.MinimumSize = new System.Drawing.Size(905, 383);
            this.Name = "AlarmConfig";
            this.m_gbAlarms.ResumeLayout(false);
            this.m_gbAlarmDetails.ResumeLayout(false);
            this.m_gbAlarmDetails.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private JaldeMex.CCTV.UI.RCDeviceTree m_alarmPicker;
        private JaldeMex.CCTV.UI.RCDeviceEventPicker m_devEventPicker;
        private Button m_btnAddAlarm;
        private JaldeMex.CCTV.UI.Alarms.RCComplexAlarmList m_alarmList;
        private TextBox m_txtName;
        private ImageList m_imgListAlarms;
        private GroupBox m_gbAlarms;
        private Button m_btnDeleteAlarm;
        private GroupBox m_gbAlarmDetails;
        private Label label2;
        private Label label1;
        private TextBox m_txtLocation;
        private Button m_btnCancel;
        private Button m_btnOK;
        private Button m_btnOr;
        private Button m_btnAnd;
        private Button m_btnAddSource;
        private TreeView m_logicTree;
        private Button m_btnDeleteLogic;
        private Button m_btnEditAlarm;
        private Button m_btnBuffer;
        private Button m_btnNot;
        private ImageList m_imgListLogic;
        private Button m_btnAddSched;
        private Label label3;
        private ComboBox m_comboAssocDev;
    }
}
