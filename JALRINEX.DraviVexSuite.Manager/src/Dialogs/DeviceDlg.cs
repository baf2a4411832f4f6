/*
 * Builds a dialog that creates a new device or edits an existing one on the server behind an
 * RCServerClient, and returns the result through HasDeviceChanges and Devices. The constructor
 * fills the type combo with DeviceType entries. SetDevice switches to edit mode: it may first
 * fetch the parent device asynchronously, then ShowDeviceDetails selects the type, locks the
 * identity fields and loads credentials, events, sub-devices and associated-camera or PTZ choices.
 * On OK, the Validating handlers act only while m_doValidate is set, and MakeDevice turns the
 * controls into an RCDevice that is added to m_devices; nested dialogs for sub-devices add their
 * own results. Async query callbacks re-post themselves with BeginInvoke so controls are touched
 * only on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;


namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    public partial class DeviceDlg : Form
    {
        #region Private Classes

        /// <summary>
        /// A type entry for the type combo. It is either complex, identified by a complex type id
        /// that forces the basic type to ComplexDevice, or basic, with its own target pattern, PTZ
        /// protocol, input range and PTZ address range. Once a complex id is set, the target,
        /// protocol and range setters throw, so those must be set before the id, never after.
        /// Setting BasicDeviceType to any other value clears the complex id again.
        /// </summary>
        private class DeviceType
        {
            public DeviceType(string displayName)
            {
                DisplayName = displayName;
            }

            /// <summary>
            /// This flag is what the target, PTZ and range setters check before throwing, and what
            /// MakeDevice and SelectTypeByTarget branch on.
            /// </summary>
            public bool IsComplex
            {
                get { return m_complexDevType != null; }
            }

            public string DisplayName
            {
                get { return m_displayName; }
                set
                {
                    // The constructor goes through this setter, so no entry, including the
                    // fallback unknown entry, can exist with a null or empty name that the combo
                    // would show as blank.
                    if (value == null || value == string.Empty)
                        throw new ArgumentException("Cannot be null or empty");
                    m_displayName = value;
                }
            }

            public string BasicDeviceType
            {
                get { return m_devType; }
                set
                {
                    if (value == null || value == string.Empty)
                        throw new ArgumentException("Cannot be null or empty");
                    m_devType = value;
                    // Moving to any basic type drops the complex id, so IsComplex turns false;
                    // assigning the ComplexDevice type string itself leaves the id in place.
                    if (m_devType != "PelviVel.Devices.Type.ComplexDevice")
                        m_complexDevType = null;
                }
            }

            public string ComplexDeviceType
            {
                get { return m_complexDevType; }
                set
                {
                    if (value == null || value == string.Empty)
                        throw new ArgumentException("Cannot be null or empty");
                    m_complexDevType = value;
                    // Keeps the two fields consistent: after this line BasicDeviceType always
                    // reads as the complex type string and IsComplex is true.
                    m_devType = "PelviVel.Devices.Type.ComplexDevice";
                }
            }

            public string TargetPattern
            {
                get { return m_targetPattern; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices specify their own target");
                    m_targetPattern = value;
                }
            }

            public string Target(params object[] args)
            {
                if (IsComplex == true
                  || TargetPattern == null || TargetPattern == string.Empty)
                    return null;
                return string.Format(TargetPattern, args);
            }

            public string PtzProtocol
            {
                get { return m_ptzProtocol; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices don't have a PTZ protocol");
                    m_ptzProtocol = value;
                }
            }

            /// <summary>
            /// Both bounds start at -1, so this is false until a non-negative minimum and a maximum
            /// at least that large are set; for example 0..15 counts, while 0..-1 does not.
            /// </summary>
            public bool HasInputs
            {
                get { return (m_minInput >= 0 && m_maxInput >= m_minInput); }
            }

            public int MinInput
            {
                get { return m_minInput; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices specify their own inputs");
                    m_minInput = value;
                }
            }

            public int MaxInput
            {
                get { return m_maxInput; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices specify their own inputs");
                    m_maxInput = value;
                }
            }

            /// <summary>
            /// Same rule as HasInputs, applied to the PTZ address bounds.
            /// </summary>
            public bool HasPtzAddress
            {
                get { return (m_minPtzAddress >= 0 && m_maxPtzAddress >= m_minPtzAddress); }
            }

            public int MinPtzAddress
            {
                get { return m_minPtzAddress; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices specify their own PTZ addresses");
                    m_minPtzAddress = value;
                }
            }

            public int MaxPtzAddress
            {
                get { return m_maxPtzAddress; }
                set
                {
                    if (IsComplex == true)
                        throw new ArgumentException("Complex devices specify their own PTZ addresses");
                    m_maxPtzAddress = value;
                }
            }

            private string m_displayName;
            private string m_complexDevType;
            private string m_devType;
            private string m_targetPattern;
            private string m_ptzProtocol;
            /// <summary>
            /// -1 is the "no range" marker that HasInputs and HasPtzAddress test for.
            /// </summary>
            private int m_minInput = -1;
            private int m_maxInput = -1;
            private int m_minPtzAddress = -1;
            private int m_maxPtzAddress = -1;
        }

        /// <summary>
        /// An entry in the associated-device combo, wrapping either a real RCDevice or a text-only
        /// placeholder for the "none" and "deleted" entries. MakeDevice and SelectAssocDevice use
        /// IsDevice to tell the two apart, and the combo shows DisplayName.
        /// </summary>
        private class AssocDev
        {
            public AssocDev(RCDevice dev)
            {
                m_device = dev;
                // Cameras are listed by FullName; every other device type is listed by its short
                // Name.
                if (dev.DeviceType == "PelviVel.Devices.Type.Camera")
                    m_displayName = dev.FullName;
                else
                    m_displayName = dev.Name;
            }

            /// <summary>
            /// Placeholder entry: it has no device, so IsDevice is false and only its text
            /// identifies it.
            /// </summary>
            public AssocDev(string text)
            {
                m_device = null;
                m_displayName = text;
            }

            public string DisplayName
            {
                get { return m_displayName; }
            }

            public bool IsDevice
            {
                get { return (m_device != null); }
            }

            public RCDevice Device
            {
                get { return m_device; }
            }

            private string m_displayName;
            private RCDevice m_device;
        }

        #endregion Private

        #region Dialog methods

        /// <summary>
        /// Creates the controls and wires the handlers that drive the dialog: the OK click, the
        /// type combo's SelectedIndexChanged, the sub-device list events, and Validating on the
        /// full name, input, username, password, network address and PTZ address boxes, where
        /// username and password share one handler. Cancel has CausesValidation off, so pressing it
        /// never runs the Validating handlers. OK carries DialogResult.OK, which its click handler
        /// can replace with None or Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceDlg));
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_txtFullName = new System.Windows.Forms.TextBox();
            this.m_labelFullName = new System.Windows.Forms.Label();
            this.m_labelInput = new System.Windows.Forms.Label();
            this.m_labelDesc = new System.Windows.Forms.Label();
            this.m_txtInputID = new System.Windows.Forms.TextBox();
            this.m_txtDescription = new System.Windows.Forms.TextBox();
            this.m_comboAssocDev = new System.Windows.Forms.ComboBox();
            this.m_grpDetails = new System.Windows.Forms.GroupBox();
            this.m_transportCombo = new System.Windows.Forms.ComboBox();
            this.m_codecCombo = new System.Windows.Forms.ComboBox();
            this.m_labelCodecTpt = new System.Windows.Forms.Label();
            this.m_labelDevType = new System.Windows.Forms.Label();
            this.m_labelNetworkAddress = new System.Windows.Forms.Label();
            this.m_txtPassword = new System.Windows.Forms.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_txtUsername = new System.Windows.Forms.TextBox();
            this.m_labelUsername = new System.Windows.Forms.Label();
            this.m_txtNetworkAddress = new System.Windows.Forms.TextBox();
            this.m_comboDevType = new System.Windows.Forms.ComboBox();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_grpEvents = new System.Windows.Forms.GroupBox();
            this.m_evtPicker = new JaldeMex.CCTV.UI.RCDeviceEventPicker();
            this.m_txtMonitorEvents = new System.Windows.Forms.TextBox();
            this.m_grpSubDevices = new System.Windows.Forms.GroupBox();
            this.m_txtSubDevices = new System.Windows.Forms.TextBox();
            this.m_listSubDevices = new JALRINEX.DraviVexSuite.Manager.Controls.DeviceList();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_grpAssocDev = new System.Windows.Forms.GroupBox();
            this.m_lblPtzAddress = new System.Windows.Forms.Label();
            this.m_tbPtzAddress = new System.Windows.Forms.TextBox();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_grpDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.m_grpEvents.SuspendLayout();
            this.m_grpSubDevices.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.m_grpAssocDev.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.CausesValidation = false;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.m_btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnCancel.Name = "m_btnCancel";
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.m_btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnOK.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.devices_add;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Click += new System.EventHandler(this.OnButtonOKClick);
            // 
            // m_txtFullName
            // 
            resources.ApplyResources(this.m_txtFullName, "m_txtFullName");
            this.m_txtFullName.Name = "m_txtFullName";
            this.m_txtFullName.Validating += new System.ComponentModel.CancelEventHandler(this.OnFullNameValidating);
            // 
            // m_labelFullName
            // 
            resources.ApplyResources(this.m_labelFullName, "m_labelFullName");
            this.m_labelFullName.Name = "m_labelFullName";
            this.m_toolTip.SetToolTip(this.m_labelFullName, resources.GetString("m_labelFullName.ToolTip"));
            // 
            // m_labelInput
            // 
            resources.ApplyResources(this.m_labelInput, "m_labelInput");
            this.m_labelInput.Name = "m_labelInput";
            this.m_toolTip.SetToolTip(this.m_labelInput, resources.GetString("m_labelInput.ToolTip"));
            // 
            // m_labelDesc
            // 
            resources.ApplyResources(this.m_labelDesc, "m_labelDesc");
            this.m_labelDesc.Name = "m_labelDesc";
            this.m_toolTip.SetToolTip(this.m_labelDesc, resources.GetString("m_labelDesc.ToolTip"));
            // 
            // m_txtInputID
            // 
            resources.ApplyResources(this.m_txtInputID, "m_txtInputID");
            this.m_txtInputID.Name = "m_txtInputID";
            this.m_txtInputID.Validating += new System.ComponentModel.CancelEventHandler(this.OnInputIDValidating);
            // 
            // m_txtDescription
            // 
            resources.ApplyResources(this.m_txtDescription, "m_txtDescription");
            this.m_txtDescription.Name = "m_txtDescription";
            // 
            // m_comboAssocDev
            // 
            resources.ApplyResources(this.m_comboAssocDev, "m_comboAssocDev");
            this.m_comboAssocDev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboAssocDev.Name = "m_comboAssocDev";
            // 
            // m_grpDetails
            // 
            resources.ApplyResources(this.m_grpDetails, "m_grpDetails");
            this.m_grpDetails.Controls.Add(this.m_transportCombo);
            this.m_grpDetails.Controls.Add(this.m_codecCombo);
            this.m_grpDetails.Controls.Add(this.m_labelCodecTpt);
            this.m_grpDetails.Controls.Add(this.m_labelDevType);
            this.m_grpDetails.Controls.Add(this.m_labelNetworkAddress);
            this.m_grpDetails.Controls.Add(this.m_txtDescription);
            this.m_grpDetails.Controls.Add(this.m_labelDesc);
            this.m_grpDetails.Controls.Add(this.m_txtFullName);
            this.m_grpDetails.Controls.Add(this.m_txtPassword);
            this.m_grpDetails.Controls.Add(this.m_txtInputID);
            this.m_grpDetails.Controls.Add(this.m_labelInput);
            this.m_grpDetails.Controls.Add(this.m_labelPassword);
            this.m_grpDetails.Controls.Add(this.m_txtUsername);
            this.m_grpDetails.Controls.Add(this.m_labelUsername);
            this.m_grpDetails.Controls.Add(this.m_txtNetworkAddress);
            this.m_grpDetails.Controls.Add(this.m_labelFullName);
            this.m_grpDetails.Controls.Add(this.m_comboDevType);
            this.m_grpDetails.Name = "m_grpDetails";
            this.m_grpDetails.TabStop = false;
            // 
            // m_transportCombo
            // 
            this.m_transportCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_transportCombo.FormattingEnabled = true;
            resources.ApplyResources(this.m_transportCombo, "m_transportCombo");
            this.m_transportCombo.Name = "m_transportCombo";
            // 
            // m_codecCombo
            // 
            this.m_codecCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_codecCombo.FormattingEnabled = true;
            resources.ApplyResources(this.m_codecCombo, "m_codecCombo");
            this.m_codecCombo.Name = "m_codecCombo";
            // 
            // m_labelCodecTpt
            // 
            resources.ApplyResources(this.m_labelCodecTpt, "m_labelCodecTpt");
            this.m_labelCodecTpt.Name = "m_labelCodecTpt";
            this.m_toolTip.SetToolTip(this.m_labelCodecTpt, resources.GetString("m_labelCodecTpt.ToolTip"));
            this.m_labelCodecTpt.UseMnemonic = false;
            // 
            // m_labelDevType
            // 
            resources.ApplyResources(this.m_labelDevType, "m_labelDevType");
            this.m_labelDevType.Name = "m_labelDevType";
            this.m_toolTip.SetToolTip(this.m_labelDevType, resources.GetString("m_labelDevType.ToolTip"));
            // 
            // m_labelNetworkAddress
            // 
            resources.ApplyResources(this.m_labelNetworkAddress, "m_labelNetworkAddress");
            this.m_labelNetworkAddress.Name = "m_labelNetworkAddress";
            this.m_toolTip.SetToolTip(this.m_labelNetworkAddress, resources.GetString("m_labelNetworkAddress.ToolTip"));
            this.m_labelNetworkAddress.UseMnemonic = false;
            // 
            // m_txtPassword
            // 
            resources.ApplyResources(this.m_txtPassword, "m_txtPassword");
            this.m_txtPassword.Name = "m_txtPassword";
            this.m_txtPassword.UseSystemPasswordChar = true;
            this.m_txtPassword.Validating += new System.ComponentModel.CancelEventHandler(this.OnUserPassValidating);
            // 
            // m_labelPassword
            // 
            resources.ApplyResources(this.m_labelPassword, "m_labelPassword");
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_toolTip.SetToolTip(this.m_labelPassword, resources.GetString("m_labelPassword.ToolTip"));
            // 
            // m_txtUsername
            // 
            resources.ApplyResources(this.m_txtUsername, "m_txtUsername");
            this.m_txtUsername.Name = "m_txtUsername";
            this.m_txtUsername.Validating += new System.ComponentModel.CancelEventHandler(this.OnUserPassValidating);
            // 
            // m_labelUsername
            // 
            resources.ApplyResources(this.m_labelUsername, "m_labelUsername");
            this.m_labelUsername.Name = "m_labelUsername";
            this.m_toolTip.SetToolTip(this.m_labelUsername, resources.GetString("m_labelUsername.ToolTip"));
            // 
            // m_txtNetworkAddress
            // 
            resources.ApplyResources(this.m_txtNetworkAddress, "m_txtNetworkAddress");
            this.m_txtNetworkAddress.Name = "m_txtNetworkAddress";
            this.m_txtNetworkAddress.Validating += new System.ComponentModel.CancelEventHandler(this.OnNetworkAddressValidating);
            // 
            // m_comboDevType
            // 
            resources.ApplyResources(this.m_comboDevType, "m_comboDevType");
            this.m_comboDevType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboDevType.Name = "m_comboDevType";
            this.m_toolTip.SetToolTip(this.m_comboDevType, resources.GetString("m_comboDevType.ToolTip"));
            this.m_comboDevType.SelectedIndexChanged += new System.EventHandler(this.OnSelectedDevTypeChanged);
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_grpEvents
            // 
            resources.ApplyResources(this.m_grpEvents, "m_grpEvents");
            this.m_grpEvents.Controls.Add(this.m_evtPicker);
            this.m_grpEvents.Controls.Add(this.m_txtMonitorEvents);
            this.m_grpEvents.Name = "m_grpEvents";
            this.m_grpEvents.TabStop = false;
            // 
            // m_evtPicker
            // 
            resources.ApplyResources(this.m_evtPicker, "m_evtPicker");
            this.m_evtPicker.Name = "m_evtPicker";
            // 
            // m_txtMonitorEvents
            // 
            this.m_txtMonitorEvents.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.m_txtMonitorEvents.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_txtMonitorEvents, "m_txtMonitorEvents");
            this.m_txtMonitorEvents.Name = "m_txtMonitorEvents";
            this.m_txtMonitorEvents.ReadOnly = true;
            // 
            // m_grpSubDevices
            // 
            resources.ApplyResources(this.m_grpSubDevices, "m_grpSubDevices");
            this.m_grpSubDevices.Controls.Add(this.m_txtSubDevices);
            this.m_grpSubDevices.Controls.Add(this.m_listSubDevices);
            this.m_grpSubDevices.Name = "m_grpSubDevices";
            this.m_grpSubDevices.TabStop = false;
            // 
            // m_txtSubDevices
            // 
            resources.ApplyResources(this.m_txtSubDevices, "m_txtSubDevices");
            this.m_txtSubDevices.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.m_txtSubDevices.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_txtSubDevices.Name = "m_txtSubDevices";
            this.m_txtSubDevices.ReadOnly = true;
            // 
            // m_listSubDevices
            // 
            resources.ApplyResources(this.m_listSubDevices, "m_listSubDevices");
            this.m_listSubDevices.Name = "m_listSubDevices";
            this.m_listSubDevices.SelectedDevice = null;
            this.m_listSubDevices.View = System.Windows.Forms.View.SmallIcon;
            this.m_listSubDevices.DeviceListUpdated += new System.EventHandler(this.OnSubDeviceListUpdated);
            this.m_listSubDevices.DeviceDoubleClick += new RCTargetEventHandler(this.OnSubDeviceDoubleClick);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.m_btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.m_btnOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // m_grpAssocDev
            // 
            resources.ApplyResources(this.m_grpAssocDev, "m_grpAssocDev");
            this.m_grpAssocDev.Controls.Add(this.m_lblPtzAddress);
            this.m_grpAssocDev.Controls.Add(this.m_tbPtzAddress);
            this.m_grpAssocDev.Controls.Add(this.m_comboAssocDev);
            this.m_grpAssocDev.Name = "m_grpAssocDev";
            this.m_grpAssocDev.TabStop = false;
            // 
            // m_lblPtzAddress
            // 
            resources.ApplyResources(this.m_lblPtzAddress, "m_lblPtzAddress");
            this.m_lblPtzAddress.Name = "m_lblPtzAddress";
            // 
            // m_tbPtzAddress
            // 
            resources.ApplyResources(this.m_tbPtzAddress, "m_tbPtzAddress");
            this.m_tbPtzAddress.Name = "m_tbPtzAddress";
            this.m_tbPtzAddress.Validating += new System.ComponentModel.CancelEventHandler(this.OnPtzAddressValidating);
            // 
            // DeviceDlg
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.Controls.Add(this.m_grpSubDevices);
            this.Controls.Add(this.m_grpEvents);
            this.Controls.Add(this.m_grpAssocDev);
            this.Controls.Add(this.m_grpDetails);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceDlg";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.m_grpDetails.ResumeLayout(false);
            this.m_grpDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.m_grpEvents.ResumeLayout(false);
            this.m_grpEvents.PerformLayout();
            this.m_grpSubDevices.ResumeLayout(false);
            this.m_grpSubDevices.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.m_grpAssocDev.ResumeLayout(false);
            this.m_grpAssocDev.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion Dialog

        #region Member Variables

        /// <summary>
        /// The last parameter name SelectType tries when matching a stored type name against the
        /// combo's display names.
        /// </summary>
        private const string CameraTypeNameParam = "JALRINEX.DraviVexSuite.Devices.CameraTypeName.String";

        /// <summary>
        /// Marks "no stored address" in GetPtzParameters. It lies outside the 0..255 range, so it
        /// cannot be mistaken for a real address.
        /// </summary>
        private const int BlankPtzAddress = -99;
        /// <summary>
        /// The lower and upper bounds below are both inclusive in OnPtzAddressValidating.
        /// </summary>
        private const int MinPtzAddress = 0;
        /// <summary>
        /// The address written into the box whenever a real PTZ protocol is chosen.
        /// </summary>
        private const int DefPtzAddress = 1;
        private const int MaxPtzAddress = 255;
        /// <summary>
        /// The Value of the synthetic "none" entry appended to the PTZ protocol list; SelectedValue
        /// is compared against it to tell that PTZ is off.
        /// </summary>
        private const string BlankPtzProtocol = "BlankPtzProtocol";
        private const string BlankPtzTargetPattern = "";
        private System.ComponentModel.IContainer components;
        private Label m_labelFullName;
        private Label m_labelInput;
        private Label m_labelDesc;
        private Button m_btnCancel;
        private TextBox m_txtFullName;
        private TextBox m_txtInputID;
        private TextBox m_txtDescription;
        private ComboBox m_comboAssocDev;
        private GroupBox m_grpDetails;
        private ErrorProvider m_errorProvider;
        private Label m_labelDevType;
        private ComboBox m_comboDevType;
        private Button m_btnOK;
        private Label m_labelNetworkAddress;
        private TextBox m_txtNetworkAddress;
        private GroupBox m_grpEvents;
        private GroupBox m_grpSubDevices;
        private FlowLayoutPanel flowLayoutPanel1;
        private TextBox m_txtMonitorEvents;
        private TextBox m_txtSubDevices;
        private Controls.DeviceList m_listSubDevices;
        private GroupBox m_grpAssocDev;
        private Label m_labelPassword;
        private Label m_labelUsername;
        private TextBox m_txtPassword;
        private TextBox m_txtUsername;
        private ToolTip m_toolTip;
        private RCDeviceEventPicker m_evtPicker;
        private Label m_lblPtzAddress;
        private TextBox m_tbPtzAddress;
        private ComboBox m_transportCombo;
        private ComboBox m_codecCombo;
        private Label m_labelCodecTpt;
        /// <summary>
        /// The server connection; DevClient is derived from it on each use, and it is handed on to
        /// nested dialogs and to the sub-device list.
        /// </summary>
        private RCServerClient m_client;
        /// <summary>
        /// Devices to hand back to the caller: this dialog's own result plus any devices returned
        /// by nested sub-device dialogs. A non-empty list is what HasDeviceChanges reports and what
        /// OnClosing checks before confirming a cancel.
        /// </summary>
        private List<RCDevice> m_devices = new List<RCDevice>();
        /// <summary>
        /// Null while creating a device; when set by SetDevice, the dialog is in edit mode and
        /// MakeDevice keeps this device's type and target.
        /// </summary>
        private RCDevice m_origDevice;
        /// <summary>
        /// The container of the edited device, if known; SelectType falls back to its complex type
        /// when the device has none.
        /// </summary>
        private RCDevice m_parentDev;

        #endregion Member Variables

        #region Constructors/Destructor

        /// <summary>
        /// Builds a dialog in create mode. The groups for associated devices, events and
        /// sub-devices, and the input field, start hidden; ShowDeviceDetails shows the ones that
        /// apply in edit mode.
        /// </summary>
        public DeviceDlg(RCServerClient client)
        {
            InitializeComponent();
            m_client = client;
            this.Icon = Properties.Resources.icon_device;

            // Runs after InitializeComponent so that the type combo's SelectedIndexChanged handler
            // is already wired when PopulateDeviceTypes selects the first entry, which fills the
            // codec and transport lists.
            PopulateDeviceTypes();

            m_grpAssocDev.Visible = false;
            m_grpEvents.Visible = false;
            m_grpSubDevices.Visible = false;

            m_labelInput.Visible = false;
            m_txtInputID.Visible = false;
        }

        /// <summary>
        /// Rebuilds the type list from complex-device entries with display names from resources or
        /// literal text. The full edition adds further entries. The combo is sorted by DisplayName,
        /// so the entry at index 0 is the alphabetically first one, not the first one added.
        /// </summary>
        protected void PopulateDeviceTypes()
        {
            m_comboDevType.Items.Clear();
            // DisplayName is used both for display and as the sort key, because sorting follows
            // the shown text.
            m_comboDevType.DisplayMember = "DisplayName";
            m_comboDevType.ValueMember = "DisplayName";
            m_comboDevType.Sorted = true;

            DeviceType dt = new DeviceType(Properties.Resources.DeviceTypePrivazaZNPT304L);
            // The type ids are opaque strings; they are passed to the server as the complex type
            // parameter and to RCDevConfigAttribute for the codec and transport options.
            dt.ComplexDeviceType = "5C726D58858411DD9BE2BA2856D89593";
            m_comboDevType.Items.Add(dt);

            dt = new DeviceType(Properties.Resources.DeviceTypePrivazaZNYH305);
            dt.ComplexDeviceType = "82CD2B0015924216AE0BBAC437D1369F";
            m_comboDevType.Items.Add(dt);

            dt = new DeviceType(Properties.Resources.DeviceTypePrivazaZVS306);
            dt.ComplexDeviceType = "E7326330858411DD8A4D412E56D89593";
            m_comboDevType.Items.Add(dt);

            dt = new DeviceType(Properties.Resources.DeviceTypePrivaza8000Series);
            dt.ComplexDeviceType = "3C70A730AFDD11DDB8E6887C56D89593";
            m_comboDevType.Items.Add(dt);

            dt = new DeviceType(Properties.Resources.DeviceTypePrivaza9000Series);
            dt.ComplexDeviceType = "003DE4E5315142348A11BA95970543D2";
            m_comboDevType.Items.Add(dt);

            dt = new DeviceType(Properties.Resources.DeviceTypePrivazaZND2024);
            dt.ComplexDeviceType = "67D2B65E8E2011DD8F30DBD355D89593";
            m_comboDevType.Items.Add(dt);

             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaDHCSeries);
             dt.ComplexDeviceType = "8100B605BB1B4A8EAB10806EBEB500CA";
             m_comboDevType.Items.Add(dt);

             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaDRN4Input);
             dt.ComplexDeviceType = "46BA4C22DEE64e7e90D3953BF10E6CD3";
             m_comboDevType.Items.Add(dt);

             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaDRN8Input);
             dt.ComplexDeviceType = "55E7151FFFAF4a6c89462E691B83F1B8";
             m_comboDevType.Items.Add(dt);

             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaDRN16Input);
             dt.ComplexDeviceType = "BF5AB5AF68504cc787AA4B02E1F68F1F";
             m_comboDevType.Items.Add(dt);

             dt = new DeviceType(Properties.Resources.DeviceTypeIPXDDK1500);
             dt.ComplexDeviceType = "795A6F061FEE4b8bA188BAED6EB3679C";
             m_comboDevType.Items.Add(dt);

             // Privaza IP Camera
             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaIPCamera);
             dt.ComplexDeviceType = "3C2F7450D4CD4950A0162DD8AC597CC8";
             m_comboDevType.Items.Add(dt);

             // Arecont Camera
             dt = new DeviceType(Properties.Resources.DeviceTypeArecont);
             dt.ComplexDeviceType = "607F228B58354146843F061D00197613";
             m_comboDevType.Items.Add(dt);

             // Arecont H264 Camera
             dt = new DeviceType(Properties.Resources.DeviceTypeArecontH264);
             dt.ComplexDeviceType = "2ABED1297E4547E8B52E048AC81C1619";
             m_comboDevType.Items.Add(dt);

             // Privaza MCE4
             dt = new DeviceType(Properties.Resources.DeviceTypePrivazaMCE4);
             dt.ComplexDeviceType = "A6BCC257337D48C995636DCBDDED5793";
             m_comboDevType.Items.Add(dt);

            // Some entries in this block reuse a complex id that another entry also carries.
            // SelectTypeByComplexType then picks whichever of them comes first in sorted order, so
            // those devices are best matched by their stored friendly name.
            if (Program.IsDraviVexFull == true)
            {
                // Privaza DM Dvr
                dt = new DeviceType(Properties.Resources.DeviceTypeDMDvr);
                dt.ComplexDeviceType = "37C4FC6BFEB54280A003D94A1F588E3C";
                m_comboDevType.Items.Add(dt);

                // DRAVIVEX Recorder
                dt = new DeviceType(Properties.Resources.DeviceTypeDraviVexRecorder);
                dt.ComplexDeviceType = "778824AB3A304DE69F46A7F551C1F5B3";
                m_comboDevType.Items.Add(dt);

                // VipX1
                dt = new DeviceType(Properties.Resources.DeviceTypeVipX1);
                dt.ComplexDeviceType = "003DE4E5315142348A11BA95970543D2";
                m_comboDevType.Items.Add(dt);

                // VipX2
                dt = new DeviceType(Properties.Resources.DeviceTypeVipX2);
                dt.ComplexDeviceType = "27BA14D72EAC408c90D67BE33F8BBD3C";
                m_comboDevType.Items.Add(dt);

                // VipX4
                dt = new DeviceType(Properties.Resources.DeviceTypeVipX4);
                dt.ComplexDeviceType = "EFB020150A03406D882BD66DDBC08A07";
                m_comboDevType.Items.Add(dt);

                // UDP NVC1000
                dt = new DeviceType("UDP NVC1000");
                dt.ComplexDeviceType = "28F629F5A5C348e78F87905ED9A85814";
                m_comboDevType.Items.Add(dt);

                // UDP IPC3500 H264
                dt = new DeviceType("UDP IPC3500");
                dt.ComplexDeviceType = "3F765D4A726E4b728EDBC362DB881F5F";
                m_comboDevType.Items.Add(dt);

                // UDP IPC3100 MPEG
                dt = new DeviceType("UDP IPC3100");
                dt.ComplexDeviceType = "3F765D4A726E4b728EDBC362DB881F5F";
                m_comboDevType.Items.Add(dt);

                // UDP IPE1100
                dt = new DeviceType("UDP IPE1100");
                dt.ComplexDeviceType = "28F629F5A5C348e78F87905ED9A85814";
                m_comboDevType.Items.Add(dt);

                // DraviVex video wall
                dt = new DeviceType(Properties.Resources.DeviceTypeDraviVexVideoWall);
                dt.ComplexDeviceType = "DD3019DA1FE44AD19F43140C7B8AC401";
                m_comboDevType.Items.Add(dt);

            }

            // Raises SelectedIndexChanged, so OnSelectedDevTypeChanged fills the codec and
            // transport combos for the first sorted entry.
            m_comboDevType.SelectedIndex = 0;
        }

        /// <summary>
        /// The sub-device list only has a DeviceQuery after PopulateSubDevices has run for a
        /// complex device in edit mode. Only then is the client set and the list fetched, just as
        /// the dialog is shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Populate the subdevice list, if it has been activated
            if (m_listSubDevices.DeviceQuery != null)
            {
                m_listSubDevices.SetClient(m_client);
                m_listSubDevices.RefreshDevices();
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Asks for confirmation when the dialog closes with a Cancel result but devices have
        /// already been collected, for example from nested sub-device dialogs or when MakeDevice
        /// gave null. The default button is No, and answering No cancels the close, keeping the
        /// dialog open.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel && HasDeviceChanges == true)
            {
                DialogResult result = MessageBox.Show(
                  this,
                  Properties.Resources.CameraDlgMsgConfirmCancelChanges,
                  Properties.Resources.CameraDlgCaptionUnsavedChanges,
                  MessageBoxButtons.YesNo,
                  MessageBoxIcon.Warning,
                  MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                    e.Cancel = true;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the error provider and tooltip,
        /// before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructors/Destructor

        #region Device Client Helpers

        /// <summary>
        /// Looks up the device-manager service on each access and casts it with "as", so it yields
        /// null if the service is not an RCDeviceClient.
        /// </summary>
        private RCDeviceClient DevClient
        {
            get { return m_client.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; }
        }

        #endregion Device Client Helpers

        #region Assoc. Device List 

        /// <summary>
        /// Inserts the "none" placeholder at index 0, with text chosen by device type:
        /// camera-specific for cameras, generic otherwise. Sorted is turned off first so that the
        /// insert position is kept, which is what lets SelectAssocDevice rely on index 0 being the
        /// placeholder.
        /// </summary>
        private void AddNoDevice(string devType)
        {
            string s;
            switch (devType)
            {
                case "PelviVel.Devices.Type.Camera":
                    s = Properties.Resources.DeviceConfigAssocCameraNone;
                    break;
                default:
                    s = Properties.Resources.DeviceConfigAssocDeviceNone;
                    break;
            }
            AssocDev dev = new AssocDev(s);
            m_comboAssocDev.Sorted = false;
            m_comboAssocDev.Items.Insert(0, dev);
        }

        /// <summary>
        /// Appends a "deleted" placeholder at the end of the list, with sorting off so it stays
        /// there, and returns its index so the caller can select it.
        /// </summary>
        private int AddDeletedDevice(string devType, string devID)
        {
            string s;
            switch (devType)
            {
                case "PelviVel.Devices.Type.Camera":
                    s = Properties.Resources.DeviceConfigAssocCameraDeleted;
                    break;
                default:
                    s = Properties.Resources.DeviceConfigAssocDeviceDeleted;
                    break;
            }
            AssocDev dev = new AssocDev(s);
            int i;
            m_comboAssocDev.Sorted = false;
            i = m_comboAssocDev.Items.Add(dev);
            return i;
        }

        /// <summary>
        /// Completion callback for the associated-device query started in PopulateAssocDevice;
        /// AsyncState carries the device type string passed there. The list is rebuilt sorted by
        /// display name, the "none" placeholder goes back to index 0, and the stored association is
        /// then selected. On failure the innermost exception is logged and the list keeps the
        /// placeholder added before the query started.
        /// </summary>
        private void OnQueryAssocDevicesComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired == true)
            {
                // The async completion may arrive on a worker thread, so the call is re-posted to
                // the UI thread with the same result object and handled there.
                BeginInvoke(new AsyncCallback(OnQueryAssocDevicesComplete), asyncResult);
                return;
            }
            string devType = asyncResult.AsyncState as string;
            try
            {
                RCDevice[] devs = DevClient.EndQueryDevices(asyncResult);

                m_comboAssocDev.BeginUpdate();
                m_comboAssocDev.Items.Clear();
                m_comboAssocDev.DisplayMember = "DisplayName";
                // Sorting is switched on while the devices are added so they are ordered by
                // DisplayName; AddNoDevice switches it off again before inserting the placeholder
                // at the top.
                m_comboAssocDev.Sorted = true;
                foreach (RCDevice dev in devs)
                    m_comboAssocDev.Items.Add(new AssocDev(dev));
                AddNoDevice(devType);
                m_comboAssocDev.EndUpdate();

                SelectAssocDevice(devType);
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so the log records the root cause rather than
                // an async wrapper.
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                RCLog.WARN("DeviceDlg", "Unable to query for associated {0} devices.\n{1}", devType, ex);
            }
        }

        #endregion Assoc. Device List

        #region Make Device 

        /// <summary>
        /// Returns null when no type is selected or the address or full name is empty;
        /// OnButtonOKClick then closes with Cancel. Otherwise it collects parameters to set and
        /// names to remove, builds the device as a copy of the original in edit mode or as a new
        /// device from type and target, applies the association and events, and finally writes and
        /// removes the collected parameters.
        /// </summary>
        private RCDevice MakeDevice()
        {
            if (m_comboDevType.SelectedIndex < 0
              || m_txtNetworkAddress.TextLength <= 0
              || m_txtFullName.TextLength <= 0)
                return null;

            bool updateDevice = (m_origDevice != null);
            List<RCParam> paramsToSet = new List<RCParam>();
            List<string> paramsToRemove = new List<string>();

            string fullName = m_txtFullName.Text;
            string description = m_txtDescription.Text;
            string netAddress = m_txtNetworkAddress.Text;
            string[] netSplit = netAddress.Split(':');
            if (netSplit.Length > 0)
            {
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.NetworkAddress.String", netSplit[0]));
                if (netSplit.Length > 1)
                    paramsToSet.Add(new RCParam("PelviVel.Devices.Param.NetworkPort.Integer", (long)Convert.ToInt32(netSplit[1])));
            }

            // A blank username or password adds nothing here and is not put on the removal list
            // either.
            if (m_txtUsername.TextLength > 0)
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.Username.String", m_txtUsername.Text));
            if (m_txtPassword.TextLength > 0)
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.Password.String", m_txtPassword.Text));

            // These cannot be null (nor the empty string)
            if (!string.IsNullOrEmpty((string)m_codecCombo.SelectedItem))
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.Codec.String", m_codecCombo.SelectedItem));
            if (!string.IsNullOrEmpty((string)m_transportCombo.SelectedItem))
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.Transport.String", m_transportCombo.SelectedItem));

            // In edit mode this entry may be the fallback "unknown" type, but the edit branch
            // below does not use it.
            DeviceType dt = m_comboDevType.SelectedItem as DeviceType;
            string devType;
            string target;
            // Edit mode keeps the original type and target, since the type combo and address box
            // are disabled then.
            if (updateDevice == true)
            {
                devType = m_origDevice.DeviceType;
                target = m_origDevice.Target;
            }
            else if (dt.IsComplex == true)
            {
                // New complex devices get no target; the complex id tells the server which device
                // to create, and the friendly name is stored so SelectType can later match it by
                // display name before trying anything else.
                devType = "PelviVel.Devices.Type.ComplexDevice";
                target = null;
                // Add the complex type param, to let us know which complex device to instantiate
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.ComplexType.String", dt.ComplexDeviceType));
                paramsToSet.Add(new RCParam("PelviVel.Devices.Param.ComplexFriendlyType.String", dt.DisplayName));
            }
            else
            {
                // Basic devices build their target from the entry's pattern using the raw address
                // text and the input text, then store the display name so SelectType can match it
                // by name later.
                devType = dt.BasicDeviceType;
                target = dt.Target(m_txtNetworkAddress.Text, m_txtInputID.Text);

                // Add the inputID, if used
                if (dt.HasInputs == true)
                    paramsToSet.Add(RCParam.FromStringPair("PelviVel.Devices.Param.InputID.Integer", m_txtInputID.Text));

                paramsToSet.Add(new RCParam("JALRINEX.DraviVexSuite2.Devices.DeviceTypeName.String", dt.DisplayName));
            }

            // Construct the device
            RCDevice outDev = null;
            RCDevice outAssocCam = null;
            if (updateDevice == true)
            {
                // The edit constructor takes the original device plus the possibly changed name
                // and description.
                outDev = new RCDevice(m_origDevice, fullName, description);
            }
            else
            {
                outDev = new RCDevice(devType, target, fullName, description);
            }

            // Set associated device relationships
            if (m_grpAssocDev.Visible == true)
            {
                string assocParamType = null;
                string assocNoneString = null;
                switch (devType)
                {
                    // Triggers hold AssocDev entries. The "none" placeholder removes the stored
                    // camera link, a real device stores its ID, and the "deleted" placeholder
                    // matches neither branch, so the ID already stored is kept.
                    case "PelviVel.Devices.Type.Trigger":
                        assocParamType = "PelviVel.Devices.Param.AssociatedCamera.String";
                        assocNoneString = Properties.Resources.DeviceConfigAssocCameraNone;
                        AssocDev ad = m_comboAssocDev.SelectedItem as AssocDev;
                        if (ad.IsDevice == false && ad.DisplayName == assocNoneString)
                            paramsToRemove.Add(assocParamType);
                        else if (ad.IsDevice)
                            paramsToSet.Add(new RCParam(assocParamType, ad.Device.DeviceID));
                        break;
                    // For cameras the combo is bound to the PTZ protocol list, so SelectedValue is
                    // a protocol Value. Choosing none clears this camera's slot on the container
                    // and removes the three PTZ parameters; any other choice enables the slot and
                    // stores the address and protocol.
                    case "PelviVel.Devices.Type.Camera":
                        if ((string)m_comboAssocDev.SelectedValue == BlankPtzProtocol)
                        {
                            outAssocCam = EnablePtz(false, outDev);
                            paramsToRemove.Add("PelviVel.Devices.Param.PtzAddress.Integer");
                            paramsToRemove.Add("PelviVel.Devices.Param.PtzProtocol.String");
                            paramsToRemove.Add("PelviVel.Devices.Param.AssociatedPtzUnit.String");
                        }
                        else
                        {
                            outAssocCam = EnablePtz(true, outDev);
                            // The address box is validated as a number within the PTZ address
                            // range before this runs.
                            paramsToSet.Add(new RCParam("PelviVel.Devices.Param.PtzAddress.Integer", (long)Convert.ToInt32(m_tbPtzAddress.Text)));
                            paramsToSet.Add(new RCParam("PelviVel.Devices.Param.PtzProtocol.String", m_comboAssocDev.SelectedValue));
                        }
                        // The container device changed by EnablePtz is sent to the server
                        // immediately, before the dialog returns and independent of what the
                        // caller does with the returned device.
                        DevClient.BeginUpdateDevice(outAssocCam, OnDeviceUpdated, null);
                        break;
                }
            }

            // Events are taken from the picker even when the events group is hidden.
            outDev.EventsToRaise = GetCheckedEvents();

            // Set the parameters for the new device
            foreach (RCParam param in paramsToSet)
                outDev[param.FullName] = param;

            // Remove any flagged parameters
            foreach (string name in paramsToRemove)
            {
                // Only names actually present are removed, so RemoveParam is never called for a
                // missing parameter.
                if (outDev[name] != null)
                    outDev.RemoveParam(name);
            }

            return outDev;
        }

        /// <summary>
        /// Completes the container update started in MakeDevice, after moving onto the UI thread
        /// the same way the query callbacks do.
        /// </summary>
        private void OnDeviceUpdated(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired == true)
            {
                BeginInvoke(new AsyncCallback(OnDeviceUpdated), asyncResult);
                return;
            }
            DevClient.EndUpdateDevice(asyncResult);
        }

        /// <summary>
        /// Fetches the container device synchronously and updates its PtzEnabledIndexes array at
        /// this device's Index parameter, which defaults to 0. For example, ["", "Enabled", ""]
        /// with index 2 and enable true becomes ["", "Enabled", "Enabled"], and with enable false
        /// the slot becomes "". The array is left alone when it is missing or shorter than the
        /// index. The container is returned either way.
        /// </summary>
        private RCDevice EnablePtz(bool enable, RCDevice dev)
        {
            RCDevice assoc = DevClient.GetDeviceInfo(dev.ContainerID);
            RCParam param = assoc.GetParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray");
            if (param != null)
            {
                List<string> enables = new List<string>(param.AsStringArray);
                // don't do any operations if no index has been stored yet
                if (dev.GetIntegerValue("PelviVel.Devices.Param.Index.Integer", 0) < enables.Count)
                {
                    enables[(int)dev.GetIntegerValue("PelviVel.Devices.Param.Index.Integer", 0)] = (enable ? "Enabled" : "");
                    assoc.SetParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray", enables);
                }
            }

            return assoc;
        }

        /// <summary>
        /// Shows or hides the PTZ address label and box together.
        /// </summary>
        private void PtzEnableDetails(bool enable)
        {
            m_lblPtzAddress.Visible = enable;
            m_tbPtzAddress.Visible = enable;
        }

        /// <summary>
        /// Both outputs start at "no value"; for a new device they stay that way, and in edit mode
        /// the same defaults apply when the original device lacks the parameter.
        /// </summary>
        private void GetPtzParameters(out string protocol, out int ptzAddress)
        {
            protocol = null;
            ptzAddress = BlankPtzAddress;

            if (m_origDevice == null)
                return;

            protocol = m_origDevice.GetStringValue("PelviVel.Devices.Param.PtzProtocol.String", null);
            ptzAddress = (int)m_origDevice.GetIntegerValue("PelviVel.Devices.Param.PtzAddress.Integer", BlankPtzAddress);
        }

        /// <summary>
        /// Handles every protocol selection change by clearing the address first. Choosing none
        /// disables the box and clears its error, so no range check applies; choosing a real
        /// protocol fills in the default address 1. Because of this reset, any stored address has
        /// to be written after the protocol is selected.
        /// </summary>
        private void OnPtzProtocolSelectedChanged(object sender, EventArgs e)
        {
            m_tbPtzAddress.Text = "";
            if ((string)m_comboAssocDev.SelectedValue == BlankPtzProtocol)
            {
                m_tbPtzAddress.Enabled = false;
                m_errorProvider.SetError(m_lblPtzAddress, string.Empty);
                return;
            }

            m_tbPtzAddress.Text = DefPtzAddress.ToString();
            m_tbPtzAddress.Enabled = true;
        }

        /// <summary>
        /// Loads the PTZ protocols that the edited device's container supports, plus a trailing
        /// "none" entry, and restores the stored protocol and address when this device's slot is
        /// marked "Enabled". It returns false when the container has no supported-protocol list or
        /// an empty one, and the caller then hides the group. If the device has no container,
        /// nothing is loaded and true is still returned.
        /// </summary>
        private bool PtzPopulateDetails()
        {
            RCDevice cam = null;
            RCDevPtzProtocolList ptzProtocols;
            bool ptzEnabled = false;
            int ptzIndex = 0;

            // get reference to the device
            if (!string.IsNullOrEmpty(m_origDevice.ContainerID))
                cam = DevClient.GetDeviceInfo(m_origDevice.ContainerID);

            if (cam != null)
            {
                RCParam param = cam.GetParam(RCDevConst.Params.PtzProtocolSupported);

                if (param != null)
                {
                    ptzProtocols = (RCDevPtzProtocolList)param.AsObject;
                    if (ptzProtocols != null && ptzProtocols.Count > 0)
                    {
                        // Copies the server's protocols so the "none" entry can be appended
                        // without changing the original list.
                        List<RCDevPtzProtocol> ptzList = new List<RCDevPtzProtocol>(ptzProtocols.Protocols);

                        ptzList.Add(new RCDevPtzProtocol(
                            Properties.Resources.DeviceConfigAssocPtzNone,
                            " ",
                            BlankPtzProtocol));

                        // The handler is attached before "none" is selected, so that first
                        // selection runs it and leaves the address box disabled and empty.
                        m_comboAssocDev.DataSource = ptzList.ToArray();
                        m_comboAssocDev.DisplayMember = "Display";
                        m_comboAssocDev.ValueMember = "Value";
                        m_comboAssocDev.SelectedIndexChanged += OnPtzProtocolSelectedChanged;
                        m_comboAssocDev.SelectedValue = BlankPtzProtocol;
                    }
                    else
                        return false;
                }
                else
                    return false;

                // The device's Index parameter picks its slot in the container's enabled array;
                // only a slot holding exactly "Enabled" turns PTZ on.
                ptzIndex = (int)m_origDevice.GetIntegerValue("PelviVel.Devices.Param.Index.Integer", 0);
                param = cam.GetParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray");

                if (param != null)
                {
                    IList<string> enables = param.AsObject as string[];
                    if (ptzIndex < enables.Count && enables[ptzIndex] == "Enabled")
                    {
                        ptzEnabled = true;
                    }
                }
            }

            // Restores the stored protocol first and the stored address second, because selecting
            // a protocol triggers the handler that resets the address text. A stored address of
            // BlankPtzAddress leaves the box empty. Any exception here is swallowed, leaving the
            // "none" selection in place.
            if (ptzEnabled)
            {
                // get current setting
                try
                {
                    string protocol;
                    int ptzAddress;
                    GetPtzParameters(out protocol, out ptzAddress);
                    if (string.IsNullOrEmpty(protocol))
                    {
                        m_comboAssocDev.SelectedValue = BlankPtzProtocol;
                    }
                    else
                    {
                        m_comboAssocDev.SelectedValue = protocol;
                    }

                    // get the current ptz address
                    if (ptzAddress == BlankPtzAddress)
                    {
                        m_tbPtzAddress.Text = null;
                    }
                    else
                    {
                        m_tbPtzAddress.Text = ptzAddress.ToString();
                    }
                }
                catch
                { }
            }
            return true;
        }

        private bool PtzSelectItemByProtocol(string ptzProtocol)
        {
            foreach (DeviceType dt in m_comboAssocDev.Items)
            {
                if (dt.PtzProtocol == ptzProtocol)
                {
                    m_comboAssocDev.SelectedItem = dt;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets up the associated-device group according to the kind of device being linked.
        /// PTZDevice, for cameras, loads protocols and shows the address fields, or hides the whole
        /// group if none are supported. Camera, for triggers, shows a placeholder and starts an
        /// async query for all cameras. Any other kind only hides the PTZ address fields.
        /// </summary>
        private void PopulateAssocDevice(string assocDevType)
        {
            switch (assocDevType)
            {
                case "PelviVel.Devices.Type.PTZDevice":
                    if (PtzPopulateDetails())
                    {
                        m_grpAssocDev.Text = Properties.Resources.DeviceConfigLabelAssocPtz;
                        m_toolTip.SetToolTip(m_comboAssocDev, Properties.Resources.DeviceConfigTooltipAssocPTZ);

                        PtzEnableDetails(true);
                        return;
                    }
                    m_grpAssocDev.Visible = false;
                    return;
                case "PelviVel.Devices.Type.Camera":
                    m_grpAssocDev.Text = Properties.Resources.DeviceConfigLabelAssocCamera;
                    m_toolTip.SetToolTip(m_comboAssocDev, Properties.Resources.DeviceConfigTooltipAssocCamera);
                    PtzEnableDetails(false);

                    m_comboAssocDev.DisplayMember = "DisplayName";
                    AddNoDevice(assocDevType);

                    RCDeviceQuery query = new RCDeviceQuery();
                    query.DeviceTypes = new string[] { assocDevType };
                    // The device type is passed as AsyncState and read back in
                    // OnQueryAssocDevicesComplete.
                    DevClient.BeginQueryDevices(query, OnQueryAssocDevicesComplete, assocDevType);
                    // Keeps the placeholder selected while the query is still running.
                    m_comboAssocDev.SelectedIndex = 0;
                    return;
            }

            PtzEnableDetails(false);
        }

        /// <summary>
        /// Runs after the async camera list arrives. Index 0 is always the "none" placeholder, so
        /// it is the default, and create mode stops there. Only the Camera kind reads a stored ID;
        /// other kinds leave it null and keep index 0. A linear scan compares device IDs and skips
        /// placeholders; when no entry matches, a "deleted" entry is appended and selected, which
        /// MakeDevice reads as "keep the stored link".
        /// </summary>
        private void SelectAssocDevice(string assocDevType)
        {
            // initialize the selection to index 0, always present
            m_comboAssocDev.SelectedIndex = 0;

            if (m_origDevice == null)
                return;

            // fetch the associated devices's ID for comparison
            string assDevId = null;
            switch (assocDevType)
            {
                case "PelviVel.Devices.Type.Camera":
                    assDevId = m_origDevice.GetStringValue("PelviVel.Devices.Param.AssociatedCamera.String", null);
                    break;
            }

            // Select the combobox item by comparing device IDs manually.
            // When the device cannot be found, a "deleted" entry is added instead.

            if (assDevId == null || assDevId == string.Empty)
                return;

            int index = -1;
            for (int i = 0; i < m_comboAssocDev.Items.Count; ++i)
            {
                AssocDev dev = m_comboAssocDev.Items[i] as AssocDev;
                if (dev.IsDevice == false)
                    continue;
                if (dev.Device.DeviceID == assDevId)
                {
                    // found it..
                    index = i;
                    break;
                }
            }

            // if we didn't find it, its not in a group we recognize and/or it
            // could have been deleted..
            if (index < 0)
                index = AddDeletedDevice(assocDevType, assDevId);

            m_comboAssocDev.SelectedIndex = index;
        }

        #endregion Assoc. Device List

        #region Validation

        /// <summary>
        /// Every validation handler does nothing unless m_doValidate is set, so leaving a box never
        /// blocks focus; they only act during OnButtonOKClick's ValidateChildren. An empty reason
        /// clears the error icon next to the label.
        /// </summary>
        private void OnFullNameValidating(object sender, CancelEventArgs e)
        {
            if (m_doValidate == false)
                return;
            string reason = "";
            if (!RCDevice.IsValidLocationString(m_txtFullName.Text))
            {
                reason = Properties.Resources.DeviceConfigInvalidFullName;
                e.Cancel = true;
            }
            m_errorProvider.SetError(m_labelFullName, reason);
        }

        /// <summary>
        /// Only types with an input range are checked, and the range is inclusive. For example,
        /// with 1..16 the text "0" gives the out-of-range message formatted with 1 and 16, while
        /// empty or non-numeric text makes int.Parse throw and gives the not-a-number message.
        /// Types without inputs always pass.
        /// </summary>
        private void OnInputIDValidating(object sender, CancelEventArgs e)
        {
            if (m_doValidate == false)
                return;
            string reason = "";
            try
            {
                DeviceType dt = m_comboDevType.SelectedItem as DeviceType;
                if (dt != null && dt.HasInputs == true)
                {
                    int i = int.Parse(m_txtInputID.Text);
                    if (i < dt.MinInput || i > dt.MaxInput)
                    {
                        reason = String.Format(Properties.Resources.DeviceConfigOutOfRangePattern, dt.MinInput, dt.MaxInput);

                        e.Cancel = true;
                    }
                }
            }
            catch
            {
                reason = Properties.Resources.DeviceConfigNotValidNumber;
                e.Cancel = true;
            }
            m_errorProvider.SetError(m_labelInput, reason);
        }

        /// <summary>
        /// Shared by both credential boxes: a password without a username marks the password label
        /// and blocks OK, while a username alone or both values are accepted.
        /// </summary>
        private void OnUserPassValidating(object sender, CancelEventArgs e)
        {
            if (m_doValidate == false)
                return;
            bool hasUser = (m_txtUsername.TextLength > 0);
            bool hasPass = (m_txtPassword.TextLength > 0);
            if (hasUser == false)
            {
                if (hasPass == true)
                {
                    m_errorProvider.SetError(m_labelPassword, Properties.Resources.DeviceConfigNoUsername);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Checked only while the box is enabled, that is, while a real protocol is chosen. The
        /// text must parse as an int within 0..255 inclusive: "255" passes, while "256" and ""
        /// fail.
        /// </summary>
        private void OnPtzAddressValidating(object sender, CancelEventArgs e)
        {
            if (m_doValidate == false)
                return;

            int ptzAddress;
            if (m_tbPtzAddress.Enabled == true
                && (!int.TryParse(m_tbPtzAddress.Text, out ptzAddress)
                    || ptzAddress < MinPtzAddress || ptzAddress > MaxPtzAddress))
            {
                m_errorProvider.SetError(m_lblPtzAddress, Properties.Resources.DeviceConfigMsgPtzAddressWrong);
                e.Cancel = true;
                return;
            }
            m_errorProvider.SetError(m_lblPtzAddress, string.Empty);
        }

        /// <summary>
        /// Only the port part after the first colon is checked. "cam:80" passes, "cam:http" fails,
        /// and a plain host with no colon passes; the host text itself is not checked.
        /// </summary>
        private void OnNetworkAddressValidating(object sender, CancelEventArgs e)
        {
            if (m_doValidate == false)
                return;
            string reason = "";
            string[] netSplit = m_txtNetworkAddress.Text.Split(':');
            int port;
            if (netSplit.Length > 1 && !int.TryParse(netSplit[1], out port))
            {
                reason = Properties.Resources.DeviceConfigNotValidNumber;
                e.Cancel = true;
            }
            m_errorProvider.SetError(m_labelNetworkAddress, reason);
        }

        #endregion Validation

        #region Initial Details 

        /// <summary>
        /// Rebuilds the codec and transport combos for the selected type from the configuration
        /// parameters that RCDevConfigAttribute gives for its complex id. Each combo that gets
        /// options selects the default value if there is one, or else the first option. The shared
        /// label becomes visible with whichever combo appears.
        /// </summary>
        private void OnSelectedDevTypeChanged(object sender, EventArgs e)
        {
            m_labelCodecTpt.Visible = false;
            m_codecCombo.Visible = false;
            m_transportCombo.Visible = false;

            if (m_comboDevType.SelectedIndex < 0)
                return;

            DeviceType dt = m_comboDevType.SelectedItem as DeviceType;

            RCDevConfParam[] cp = RCDevConfigAttribute.RCDevConfigParams(dt.ComplexDeviceType);

            // Clearing the bindings first means a type that lacks a codec or transport parameter
            // leaves that combo empty, so MakeDevice skips it because SelectedItem is null.
            m_codecCombo.DataSource = null;
            m_codecCombo.SelectedItem = null;

            m_transportCombo.DataSource = null;
            m_transportCombo.SelectedItem = null;

            foreach (RCDevConfParam devParam in cp)
            {
                if (devParam.DefaultParam.FullName == "PelviVel.Devices.Param.Codec.String")
                {
                    m_codecCombo.DataSource = devParam.Options;

                    if (devParam.DefaultParam.IsNull == false)
                        m_codecCombo.SelectedItem = devParam.DefaultParam.AsString;
                    else if (devParam.Options.Length > 0)
                        m_codecCombo.SelectedItem = devParam.Options[0];

                    m_codecCombo.Visible = m_labelCodecTpt.Visible = true;
                }
                else if (devParam.DefaultParam.FullName == "PelviVel.Devices.Param.Transport.String")
                {
                    m_transportCombo.DataSource = devParam.Options;

                    if (devParam.DefaultParam.IsNull == false)

                        m_transportCombo.SelectedItem = devParam.DefaultParam.AsString;
                    else if (devParam.Options.Length > 0)
                        m_transportCombo.SelectedItem = devParam.Options[0];
                    m_transportCombo.Visible = m_labelCodecTpt.Visible = true;
                }
            }
        }

        /// <summary>
        /// Switches the dialog to edit mode for an existing device. Selecting the type fires
        /// OnSelectedDevTypeChanged. Type, codec, transport, address and input are then locked,
        /// credentials are editable only for complex devices, and every group is hidden before
        /// being re-shown per device type. Stored values are loaded into the locked controls so
        /// that MakeDevice reads them back unchanged.
        /// </summary>
        private void ShowDeviceDetails(RCDevice device)
        {
            // Certain controls may need to be changed if editing an existing device

            // Disable these, since we don't want the user changing these on a pre-existing device
            SelectType(device);
            m_labelDevType.Enabled = false;
            m_comboDevType.Enabled = false; 
            m_codecCombo.Enabled = false;
            m_transportCombo.Enabled = false;
            m_labelNetworkAddress.Enabled = false;
            m_txtNetworkAddress.Enabled = false;
            // Cleared here and refilled from the device's parameters further down.
            m_txtNetworkAddress.Text = null;
            m_labelInput.Enabled = false;
            m_txtInputID.Enabled = false;
            m_txtInputID.Text = null;

            // The password field follows the username field's enabled state, so both are editable
            // only for complex devices.
            m_labelUsername.Enabled = m_txtUsername.Enabled = (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice");
            m_txtUsername.Text = null;
            m_labelPassword.Enabled = m_txtPassword.Enabled = m_labelUsername.Enabled;
            m_txtPassword.Text = null;

            m_grpAssocDev.Visible = false;
            m_grpEvents.Visible = false;
            m_grpSubDevices.Visible = false;

            m_txtInputID.Visible = false;
            m_labelInput.Visible = false;

            this.Text = Properties.Resources.CameraDlgCaptionUpdateDevice;

            m_btnOK.Text = Properties.Resources.CameraDlgLabelUpdateDevice;

            // Dynamic display of codec/transport options - allow all new ones but dont alow change of existing ones

            // Codec
            RCParam pcComplex = device.GetParam("PelviVel.Devices.Param.ComplexType.String");
            // Rebuilds the option lists from the stored complex id, preferring the stored value,
            // then the default, then the first option, so the disabled combos show what the device
            // actually uses.
            if (pcComplex != null && !string.IsNullOrEmpty(pcComplex.AsString))
            {
                RCDevConfParam[] cp = RCDevConfigAttribute.RCDevConfigParams(pcComplex.AsString);

                m_codecCombo.DataSource = null;
                m_codecCombo.SelectedItem = null;
                
                m_transportCombo.DataSource = null;
                m_transportCombo.SelectedItem = null;
                foreach (RCDevConfParam devParam in cp)
                {
                    if (devParam.DefaultParam.FullName == "PelviVel.Devices.Param.Codec.String")
                    {
                        m_codecCombo.DataSource = devParam.Options;
                        string s = device.GetStringValue("PelviVel.Devices.Param.Codec.String", null);
                        if (!string.IsNullOrEmpty(s))
                            m_codecCombo.SelectedItem = s;
                        else if (devParam.DefaultParam.IsNull == false)
                            m_codecCombo.SelectedItem = devParam.DefaultParam.AsString;
                        else if (devParam.Options.Length > 0)
                            m_codecCombo.SelectedItem = devParam.Options[0];
                    }
                    else if (devParam.DefaultParam.FullName == "PelviVel.Devices.Param.Transport.String")
                    {
                        m_transportCombo.DataSource = devParam.Options;
                        string s = device.GetStringValue("PelviVel.Devices.Param.Transport.String", null);
                        if (!string.IsNullOrEmpty(s))
                            m_transportCombo.SelectedItem = s;
                        else if (devParam.DefaultParam.IsNull == false)
                            m_transportCombo.SelectedItem = devParam.DefaultParam.AsString;
                        else if (devParam.Options.Length > 0)
                            m_transportCombo.SelectedItem = devParam.Options[0];
                    }
                }
            }
            m_txtFullName.Text = device.FullName;
            m_txtDescription.Text = device.Description;
            {
                // Puts address and port back into the "host:port" form that MakeDevice splits
                // again; for example, an address with port 554 becomes "address:554", and a
                // missing port (-1) leaves the address alone.
                string netAddress = device.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", "");

                long netPort = device.GetIntegerValue("PelviVel.Devices.Param.NetworkPort.Integer", -1);
                if (netPort != -1)
                    netAddress += ":" + netPort;
                m_txtNetworkAddress.Text = netAddress;

                // The input field appears only when a non-negative InputID is stored; it stays
                // disabled, so it is not validated.
                long inputID = device.GetIntegerValue("PelviVel.Devices.Param.InputID.Integer", -1);
                if (inputID >= 0)
                {
                    m_txtInputID.Text = inputID.ToString();
                    m_labelInput.Visible = true;
                    m_txtInputID.Visible = true;
                }

                string user = device.GetStringValue("PelviVel.Devices.Param.Username.String", null);
                m_txtUsername.Text = user;
                string pass = device.GetStringValue("PelviVel.Devices.Param.Password.String", null);
                m_txtPassword.Text = pass;

                // The group is shown only if the picker actually created entries; the lite filter
                // can leave none.
                if (device.HasEvents == true)
                {
                    PopulateEventList(device.RaisableEvents, device.EventsToRaise);
                    m_grpEvents.Visible = (m_evtPicker.Controls.Count > 0);
                }

                // Complex devices list their sub-devices, cameras offer a PTZ link, triggers offer
                // a camera link, and PTZ units and displays only change the OK button image and
                // the icon.
                switch (device.DeviceType)
                {
                    case "PelviVel.Devices.Type.ComplexDevice":
                        m_grpSubDevices.Visible = true;
                        PopulateSubDevices(device);
                        break;
                    case "PelviVel.Devices.Type.Camera":
                        m_btnOK.Image = Properties.Resources.devices_camera_edit;
                        this.Icon = Properties.Resources.icon_camera;
                        m_grpAssocDev.Visible = true;
                        PopulateAssocDevice("PelviVel.Devices.Type.PTZDevice");
                        break;
                    case "PelviVel.Devices.Type.Trigger":
                        m_btnOK.Image = Properties.Resources.devices_alarm_edit;
                        this.Icon = Properties.Resources.icon_alarm;
                        m_grpAssocDev.Visible = true;
                        PopulateAssocDevice("PelviVel.Devices.Type.Camera");
                        break;
                    case "PelviVel.Devices.Type.PTZDevice":
                        m_btnOK.Image = Properties.Resources.devices_ptz;
                        this.Icon = Properties.Resources.icon_device;
                        break;
                    case "PelviVel.Devices.Type.Display":
                        m_btnOK.Image = Properties.Resources.devices_monitor;
                        this.Icon = Properties.Resources.icon_device;
                        break;
                }
            }
        }

        /// <summary>
        /// Tries three ways in order and stops at the first match: a stored friendly or type-name
        /// parameter, then the complex id from the device or its parent, then the target recomputed
        /// from each basic type's pattern. With no match, a fallback "unknown" entry is added and
        /// selected. Returns whether a real entry matched.
        /// </summary>
        private bool SelectType(RCDevice device)
        {
            bool selDone = false;
            // First, attempt selection by names
            if (selDone == false)
            {
                string[] attrToTry = new string[] {
          "PelviVel.Devices.Param.ComplexFriendlyType.String",
          "PelviVel.Devices.Param.ContainerType.String",
          "JALRINEX.DraviVexSuite2.Devices.DeviceTypeName.String",
          CameraTypeNameParam
        };
                // The first parameter present ends the loop even if its name matches no entry;
                // later names are not tried, and the complex-id stage takes over.
                foreach (string attr in attrToTry)
                {
                    RCParam param = device[attr];
                    if (param != null)
                    {
                        selDone = SelectTypeByFriendly(param.AsString);
                        break;
                    }
                }
            }

            // Next, attempt selection by complex type
            if (selDone == false)
            {
                RCParam param = device["PelviVel.Devices.Param.ComplexType.String"];
                // Sub-devices may lack a complex id of their own, so the parent's id is used
                // instead.
                if (param == null && ParentDevice != null)
                    param = ParentDevice["PelviVel.Devices.Param.ComplexType.String"];
                if (param != null)
                {
                    selDone = SelectTypeByComplexType(param.AsString);
                }
            }

            // Finally, attempt selection by target
            if (selDone == false)
                selDone = SelectTypeByTarget(device);

            // If no selection made, force in an unknown entry
            if (selDone == false)
            {
                // The unknown entry is added to the sorted combo; in edit mode the combo is
                // disabled, so it only serves as a label.
                DeviceType dt = new DeviceType(Properties.Resources.DeviceConfigCameraTypeUnknown);
                m_comboDevType.Items.Add(dt);
                m_comboDevType.SelectedItem = dt;
            }

            return selDone;
        }

        /// <summary>
        /// Compares names without regard to case by lower-casing both; the first match in sorted
        /// order wins.
        /// </summary>
        private bool SelectTypeByFriendly(string friendlyName)
        {
            foreach (DeviceType dt in m_comboDevType.Items)
            {
                if (dt.DisplayName.ToLower() == friendlyName.ToLower())
                {
                    m_comboDevType.SelectedItem = dt;
                    return true;
                }
            }
            return false;
        }

        private bool SelectTypeByComplexType(string typeId)
        {
            foreach (DeviceType dt in m_comboDevType.Items)
            {
                if (dt.ComplexDeviceType == typeId)
                {
                    m_comboDevType.SelectedItem = dt;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds a target with each basic type's pattern from the stored address and input
        /// (input defaults to 0) and compares it with the device's target. An entry without a
        /// pattern gives null, which matches a device whose target is null.
        /// </summary>
        private bool SelectTypeByTarget(RCDevice device)
        {
            string netAddress = device.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", null);
            long inputID = device.GetIntegerValue("PelviVel.Devices.Param.InputID.Integer", 0);

            foreach (DeviceType dt in m_comboDevType.Items)
            {
                if (dt.IsComplex == false)
                {
                    string target = dt.Target(netAddress, inputID);
                    if (target == device.Target)
                    {
                        m_comboDevType.SelectedItem = dt;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The lite edition keeps only motion-detected, motion-stopped and trigger-alarm events,
        /// and drops every other event from both lists so that no hidden event stays checked. The
        /// loop walks the original array while removing from the copies.
        /// </summary>
        private void PopulateEventList(string[] allEvents, string[] checkedEvents)
        {
            List<string> allList = new List<string>(allEvents);
            List<string> checkedList = new List<string>(checkedEvents);

            // lite devices only support 3 events
            if (Program.IsDraviVexLite)
            {
                foreach (string s in allEvents)
                {
                    if (!s.Equals("PelviVel.Devices.Event.MotionDetection") &&
                        !s.Equals("PelviVel.Devices.Event.MotionStopped") &&
                        !s.Equals("PelviVel.Devices.Event.TriggerAlarm"))
                    {
                        allList.Remove(s);
                        if (checkedList.Contains(s))
                            checkedList.Remove(s);
                    }
                }
            }

            m_evtPicker.SetEvents(allList.ToArray(), checkedList.ToArray());
        }

        private string[] GetCheckedEvents()
        {
            return m_evtPicker.CheckedEvents;
        }

        /// <summary>
        /// Reuses the list's existing query or creates one, and limits it to children of the given
        /// device. Assigning DeviceQuery is what OnLoad checks before setting the client and
        /// refreshing the list.
        /// </summary>
        private void PopulateSubDevices(RCDevice parent)
        {
            RCDeviceQuery q = m_listSubDevices.DeviceQuery;
            if (q == null)
                q = new RCDeviceQuery(); 
            
            q.ContainerIDs = new string[] { parent.DeviceID };
            
            m_listSubDevices.DeviceQuery = q;            
        }

        #endregion Populate Details

        #region Dialog Buttons/Events 

        /// <summary>
        /// Validates only enabled and visible children, with m_doValidate on just for that call. A
        /// failure sets None, which keeps the dialog open. A null device from MakeDevice closes
        /// with Cancel, and OnClosing may then ask for confirmation; otherwise the device is
        /// collected and the button's OK result closes the dialog.
        /// </summary>
        private void OnButtonOKClick(object sender, EventArgs e)
        {
            m_doValidate = true;
            bool valid = this.ValidateChildren(ValidationConstraints.Enabled | ValidationConstraints.Visible);
            m_doValidate = false;
            if (valid == false)
            {
                DialogResult = DialogResult.None;
                return;
            }

            RCDevice dev = MakeDevice();
            if (dev == null)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            m_devices.Add(dev);
        }

        /// <summary>
        /// Opens a nested dialog for the double-clicked sub-device, with this dialog's edited
        /// device as its parent, and disables this form meanwhile; the finally block re-enables it
        /// even if the nested dialog throws. That dialog's devices are collected only when it
        /// closes with OK and has changes.
        /// </summary>
        private void OnSubDeviceDoubleClick(object sender, RCTargetEventArgs e)
        {
            this.Enabled = false;
            try
            {
                DeviceDlg dlg = new DeviceDlg(m_client);
                dlg.SetDevice((RCDevice)e.Target, m_origDevice);
                if (dlg.ShowDialog() == DialogResult.OK && dlg.HasDeviceChanges)
                {
                    m_devices.AddRange(dlg.Devices);
                }
            }
            finally
            {
                this.Enabled = true;
            }
        }

        private void OnSubDeviceListUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Completion of the parent lookup started in SetDevice; AsyncState is the device being
        /// edited. The first result becomes the parent, and any failure, including an empty result,
        /// leaves the parent null. The details are shown in every case.
        /// </summary>
        private void OnQueryParentComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired == true)
            {
                BeginInvoke(new AsyncCallback(OnQueryParentComplete), asyncResult);
                return;
            }

            RCDevice origDev = asyncResult.AsyncState as RCDevice;
            try
            {
                RCDevice[] devs = DevClient.EndQueryDevices(asyncResult);
                ParentDevice = devs[0];
            }
            catch
            {
                ParentDevice = null;
            }
            finally
            {
                ShowDeviceDetails(origDev);
            }
        }

        private RCDevice ParentDevice
        {
            get { return m_parentDev; }
            set { m_parentDev = value; }
        }

        #endregion Dialog Buttons/Events

        #region Public Interface 

        /// <summary>
        /// True once any device has been collected, from this dialog or from a nested one.
        /// </summary>
        public bool HasDeviceChanges
        {
            get { return (m_devices.Count > 0); }
        }

        /// <summary>
        /// Returns a new array, so changes to it do not affect the collected list.
        /// </summary>
        public RCDevice[] Devices
        {
            get { return m_devices.ToArray(); }
        }

        /// <summary>
        /// Puts the dialog into edit mode. When the device has no container or a parent is given,
        /// the details are shown at once. Otherwise the container is queried first and the details
        /// appear when the query completes, which may be after the dialog is already visible.
        /// </summary>
        public void SetDevice(RCDevice device, RCDevice parent)
        {
            m_origDevice = device;
            ParentDevice = parent;

            // Fetch additional details we'll need, such as the parent device details
            if (device.ContainerID == null || ParentDevice != null)
            {
                ShowDeviceDetails(device);
            }
            else
            {
                RCDeviceQuery q = new RCDeviceQuery(new string[] { device.ContainerID });
                DevClient.BeginQueryDevices(q, OnQueryParentComplete, device);
            }
        }

        #endregion Public Interface
        /// <summary>
        /// Off by default; OnButtonOKClick sets it only around ValidateChildren, and every
        /// Validating handler returns early while it is false.
        /// </summary>
        private bool m_doValidate;
    }
}
