/*
 * Shows a fixed-size, always-on-top dialog that asks for a line of text under a given caption and
 * prompt. The caller can preset UserText before showing it and read it afterwards. Enter or OK
 * gives DialogResult.OK, while Escape or Cancel gives DialogResult.Cancel.
 */
using System.Windows.Forms;
using System.Drawing;

///////////////////////////////////////////////////////////////////////////////
// TextQueryForm.cs

namespace JALRINEX.DraviVexSuite.ClientUI
{
	public class TextQueryForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextQueryForm));
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_labelPrompt = new System.Windows.Forms.Label();
			this.m_textUserText = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// m_btnOK
			// 
			resources.ApplyResources(this.m_btnOK, "m_btnOK");
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this.OnOKClicked);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// m_labelPrompt
			// 
			resources.ApplyResources(this.m_labelPrompt, "m_labelPrompt");
			this.m_labelPrompt.Name = "m_labelPrompt";
			// 
			// m_textUserText
			// 
			resources.ApplyResources(this.m_textUserText, "m_textUserText");
			this.m_textUserText.Name = "m_textUserText";
			// 
			// TextQueryForm
			// 
			this.AcceptButton = this.m_btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnCancel;
			this.ControlBox = false;
			this.Controls.Add(this.m_textUserText);
			this.Controls.Add(this.m_labelPrompt);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TextQueryForm";
			this.ShowIcon = false;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private Button m_btnOK;
		private Button m_btnCancel;
		private Label m_labelPrompt;
		private TextBox m_textUserText;

		public TextQueryForm(string strCaption, string strPrompt)
		{
			InitializeComponent();

			// Init prompt window
			Text = strCaption;
			m_labelPrompt.Text = strPrompt;

			// Select all text in user text control
			m_textUserText.SelectAll();
		}

		public string UserText
		{
			get { return m_textUserText.Text; }
			set { m_textUserText.Text = value; }
		}

		// Handle "OK" button click
		private void OnOKClicked(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the form when it was opened with ShowDialog.
			DialogResult = DialogResult.OK;
		}

	} // End of TextQueryForm class
} // End of namespace
