/*
 * Builds a one-row editor for a device parameter: a prompt label in column 0 of a table layout
 * and, in column 1, an input control that is picked by the parameter's type string and named
 * "value". GetValueAsString, Clear and Param later find that input by this name and read or reset
 * it, so the name is the only link between construction and reading. Param pairs the current text
 * with the default parameter's FullName through RCParam.FromStringPair. Two constructors build
 * their configuration from a prompt and a default parameter, with NullDevice as the device; one of
 * them wraps a caller-supplied control instead of choosing one by type.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Represents a configuration option validator/UI control for a device parameter.
    /// </summary>
    public class RCDevParamConfigCtrl : UserControl
    {
        /// <summary>
        /// The "Null" device which has no parameter configuration.
        /// </summary>
        public const string NullDevice = "NULL";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Table holding the prompt label at cell (0, 0) and the input at cell (1, 0).
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel m_tlpConfigParam;

        /// <summary>
        /// Supplies the prompt, type, default value, options and required flag; every later read
        /// depends on its Type matching the input that was created.
        /// </summary>
        private RCDevConfParam m_configParam;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDevParamConfigCtrl));
            this.m_tlpConfigParam = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // m_tlpConfigParam
            // 
            resources.ApplyResources(this.m_tlpConfigParam, "m_tlpConfigParam");
            this.m_tlpConfigParam.Name = "m_tlpConfigParam";
            // 
            // RCDevParamConfigCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tlpConfigParam);
            this.Name = "RCDevParamConfigCtrl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Builds a new parameter configuration control for the specified RCParameter.
        /// </summary>
        /// <param name="prompt">The text to provide near the data entry control</param>
        /// <param name="param">The parameter that defines the defaults for this control.</param>
        public RCDevParamConfigCtrl(String prompt, RCParam param)
            : this(new RCDevConfParam(RCDevParamConfigCtrl.NullDevice, prompt, 0, true, param, null))
        {
        }

        /// <summary>
        /// Builds a new parameter configuration control for the  specified device paramter configuration.
        /// </summary>
        /// <param name="configParam">The configuration information for this control.</param>
        public RCDevParamConfigCtrl(RCDevConfParam configParam)
        {
            InitializeComponent();
            m_configParam = configParam;

            Label lblPrompt = new Label();
            lblPrompt.AutoSize = true;
            lblPrompt.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // Required parameters get an asterisk after the prompt, e.g. "Port" becomes "Port*".
            if (m_configParam.Required)
            {
                lblPrompt.Text = m_configParam.Prompt + "*";
            }
            else
            {
                lblPrompt.Text = m_configParam.Prompt;
            }
            m_tlpConfigParam.Controls.Add(lblPrompt, 0, 0);

            // The type string chooses the input; the listed not-yet-supported types and any other
            // string throw ArgumentException, so construction fails for them.
            switch (m_configParam.Type)
            {
                case "Bool":

                    CheckBox chkParam = new CheckBox();
                    chkParam.Name = "value";
                    // A null default leaves the box unchecked.
                    if (m_configParam.DefaultParam.IsNull)
                    {
                        chkParam.Checked = false;
                    }
                    else
                    {
                        chkParam.Checked = m_configParam.DefaultParam.AsBoolean;
                    }

                    m_tlpConfigParam.Controls.Add(chkParam, 1, 0);
                    break;

                case "Integer":
                    TextBox txtParamInt = new TextBox();
                    txtParamInt.Name = "value";
                    // A null default gives an empty box; otherwise the Int64 value is shown as
                    // text.
                    if (m_configParam.DefaultParam.IsNull)
                    {
                        txtParamInt.Text = "";
                    }
                    else
                    {
                        txtParamInt.Text = m_configParam.DefaultParam.AsInt64.ToString();
                    }
                    // Integer inputs keep a fixed 100-pixel width, while string inputs fill their
                    // cell.
                    txtParamInt.Width = 100;

                    m_tlpConfigParam.Controls.Add(txtParamInt, 1, 0);
                    break;

                case "String":
                    // Without an options list the string is free text; with one, a combo box
                    // offers the options.
                    if (configParam.Options == null)
                    {
                        TextBox txtParamStr = new TextBox();
                        txtParamStr.Name = "value";
                        txtParamStr.Text = m_configParam.DefaultParam.AsString;
                        txtParamStr.Dock = DockStyle.Fill;

                        m_tlpConfigParam.Controls.Add(txtParamStr, 1, 0);
                        break;
                    }
                    else
                    {
                        ComboBox cmbParamOpts = new ComboBox();
                        cmbParamOpts.Name = "value";
                        cmbParamOpts.SelectedText = m_configParam.DefaultParam.AsString;
                        cmbParamOpts.SelectedValue = m_configParam.DefaultParam.AsString;
                        cmbParamOpts.Items.AddRange(configParam.Options);
                        cmbParamOpts.Dock = DockStyle.Fill;

                        m_tlpConfigParam.Controls.Add(cmbParamOpts, 1, 0);
                        break;
                    }

                case "StringPath":
                    RCBrowseCtrl cmbParamPath = new RCBrowseCtrl();
                    // The browse control's Text carries the default path and is read back through
                    // Text in GetValueAsString.
                    cmbParamPath.Text = m_configParam.DefaultParam.AsString;
                    cmbParamPath.Name = "value";
                    cmbParamPath.Dock = DockStyle.Fill;
                    m_tlpConfigParam.Controls.Add(cmbParamPath, 1, 0);
                    break;

                default:
                    throw new ArgumentException("Unknown type");

                case "DateTime":
                case "Days":
                case "Double":
                case "ByteArray":
                case "StringArray":
                case "TimeSpan":
                    throw new ArgumentException("Type not supported yet");
            }

        }


        /// <summary>
        /// Builds a simple parameter configuration control for the specified image control.
        /// </summary>
        /// <param name="prompt">The text to provide near the data entry control</param>
        /// <param name="param">The parameter that defines the defaults for this control.</param>
        /// <param name="ctrl">The control to wrap.</param>
        public RCDevParamConfigCtrl(String prompt, RCParam param, Control ctrl)
        {
            // Unlike the other constructors, this one adds no asterisk for Required and does not
            // auto-size the label.
            InitializeComponent();
            m_configParam = new RCDevConfParam(RCDevParamConfigCtrl.NullDevice, prompt, 0, true, param, null);
            Label lblPrompt = new Label();
            lblPrompt.Text = m_configParam.Prompt;
            m_tlpConfigParam.Controls.Add(lblPrompt, 0, 0);
            // Renaming the wrapped control to "value" lets the lookups find it; GetValueAsString
            // then needs a CheckBox for a Bool parameter, or a TextBox, ComboBox or RCBrowseCtrl
            // for Integer, String or StringPath, and otherwise fails with a cast error or
            // ArgumentException.
            ctrl.Name="value";
            m_tlpConfigParam.Controls.Add(ctrl, 1, 0);

            }

        /// <summary>
        /// Reads the "value" control according to the parameter type and returns its text as
        /// entered, without parsing or trimming, so an Integer box holding "abc" yields "abc".
        /// </summary>
        private string GetValueAsString()
        {
            String ret = null;

            switch (m_configParam.Type)
            {
                // Booleans come back as lowercase "true" or "false".
                case "Bool":
                    CheckBox chkParam = (CheckBox)m_tlpConfigParam.Controls["value"];
                    if (chkParam.Checked)
                    {
                        ret = "true";
                    }
                    else
                    {
                        ret = "false";
                    }

                    break;

                case "Integer":
                case "String":
                case "StringPath":
                    Control ctrl = m_tlpConfigParam.Controls["value"];
                    // Any of the three text-bearing control kinds is accepted for any of the three
                    // text types, since only Text is read.
                    if (ctrl is TextBox || ctrl is ComboBox || ctrl is RCBrowseCtrl)
                    {
                        ret = ctrl.Text;
                    }
                    else
                    {
                        throw new ArgumentException("Could not extract string from control type");
                    }

                    break;

                default:
                    throw new ArgumentException("Unknown type");

                case "DateTime":
                case "Days":
                case "Double":
                case "ByteArray":
                case "StringArray":
                case "TimeSpan":
                    throw new ArgumentException("Type not supported yet");
            }
            return ret;

        }

        /// <summary>
        /// Clears this configuration control.
        /// </summary>
        public void Clear()
        {
            // Resets by the actual control type rather than the parameter type, so a wrapped
            // control of another kind is left as it is.
            Control ctrl = m_tlpConfigParam.Controls["value"];

            if (ctrl is CheckBox)
            {
                CheckBox chkParam = (CheckBox)ctrl;
                chkParam.Checked = false;

            }
            else if (ctrl is TextBox)
            {
                TextBox txtParamInt = (TextBox)ctrl;
                txtParamInt.Text = "";
            }
            else if (ctrl is ComboBox)
            {
                ComboBox cmbParamOpts = (ComboBox)ctrl;
                // Setting the selected item to null removes the combo box selection; the option
                // list itself is kept.
                cmbParamOpts.SelectedItem = null;
            }
            else if (ctrl is RCBrowseCtrl)
            {
                RCBrowseCtrl cmbParamPath = (RCBrowseCtrl)ctrl;
                cmbParamPath.Text = "";
            }

        }

        /// <summary>
        /// Generates the RCParameter value entered in this control.
        /// </summary>
        public RCParam Param
        {
            get
            {
                // Each read builds a new RCParam from the current input, named after the default
                // parameter's FullName; for unsupported types it throws the same
                // ArgumentExceptions as GetValueAsString.
                RCParam param = RCParam.FromStringPair(m_configParam.DefaultParam.FullName, GetValueAsString());
                return param;
            }
        }

        /// <summary>
        /// Determines if a valid value is required for this control.
        /// </summary>
        public bool Required
        {
            get
            {
                return m_configParam.Required;
            }
        }
    }
}
