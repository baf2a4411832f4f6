/*
 * A reusable WinForms control that pairs a path text box with a small "…" button in a two-column
 * layout. Text, EditableText and BrowseType all act on the inner text box: BrowseType picks its
 * autocomplete source, and EditableText inverts its ReadOnly flag. For the Path type, clicking the
 * button opens a folder dialog that starts from the current text and is captioned by Prompt, then
 * writes the chosen folder back. InitializeComponent must run in the constructor before any of
 * these properties is used, because they reach through the value field, which is null until then.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    public class RCBrowseCtrl : UserControl
    {
        /// <summary>
        /// The constructor never sets BrowseType, so the text box keeps the designer's folder-only
        /// autocomplete until BrowseType is assigned.
        /// </summary>
        BrowseCtrlType m_browseType;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox value;
        private System.Windows.Forms.Button browse;

        [Category("Misc"), Browsable(true)]
        public BrowseCtrlType BrowseType
        {
            get { return m_browseType; }
            set 
            {
                m_browseType = value;
                // Save and Load suggest files while typing, and Path suggests only folders.
                switch (m_browseType)
                {
                    case BrowseCtrlType.Save:
                    case BrowseCtrlType.Load:
                        this.value.AutoCompleteSource = AutoCompleteSource.FileSystem;
                        break;

                    case BrowseCtrlType.Path:
                        this.value.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
                        break;

                    default:
                        throw new ArgumentException("Browse type not supported.");
                }
            }
        }

        /// <summary>
        /// Prompt starts empty and is read only by browse_Click, which passes it as the folder
        /// dialog's Description.
        /// </summary>
        private string m_prompt = "";
        [Category("Misc"), Browsable(true)]
        public string Prompt
        {
            get { return m_prompt; }
            set { m_prompt = value; }
        }

        /// <summary>
        /// Text reads and writes the inner text box, so the control's own Text value is never used.
        /// </summary>
        public override string Text
        {
            get { return this.value.Text; }
            set { this.value.Text = value; }
        }
        
        [Category("Misc"), Browsable(true)]
        public bool EditableText
        {
            // True lets the user type. False makes the box read-only, but the browse button can
            // still replace its text, because browse_Click sets Text directly.
            get { return !this.value.ReadOnly; }
            set { this.value.ReadOnly = !value; }
        }

        public RCBrowseCtrl()
        {
            InitializeComponent();
        }

        private void browse_Click(object sender, EventArgs e)
        {
            switch (m_browseType)
            {
                case BrowseCtrlType.Path:
                    {
                        FolderBrowserDialog bd = new FolderBrowserDialog();
                        bd.RootFolder = Environment.SpecialFolder.Desktop;
                        // The dialog opens on the folder already typed and is rooted at the
                        // desktop.
                        bd.SelectedPath = this.value.Text;
                        bd.ShowNewFolderButton = true;
                        bd.Description = m_prompt;
                        // The text changes only when the user confirms. Cancelling leaves it as it
                        // was.
                        if (bd.ShowDialog() == DialogResult.OK)
                        {
                            this.value.Text = bd.SelectedPath;
                        }
                    }
                    break;

                case BrowseCtrlType.Save:
                case BrowseCtrlType.Load:
                default:
                    throw new ArgumentException("Browse type not supported.");
            }

        }

        protected override void Dispose(bool disposing)
        {
            // components is non-null only when components are added to it. Child controls are
            // disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one row with two columns: a fixed 32-pixel column for the 20x20 button, and a
        /// percent column that takes the rest. At the default 369-pixel width the first column is
        /// 337 pixels, and the docked text box, less its 3-pixel margin on each side, is 331.
        /// Layout is suspended while the children are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.value = new System.Windows.Forms.TextBox();
            this.browse = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Controls.Add(this.value, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.browse, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(369, 32);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // value
            // 
            this.value.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.value.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.value.Dock = System.Windows.Forms.DockStyle.Fill;
            this.value.Location = new System.Drawing.Point(3, 3);
            this.value.Name = "value";
            this.value.Size = new System.Drawing.Size(331, 20);
            this.value.TabIndex = 0;
            // 
            // browse
            // 
            this.browse.Location = new System.Drawing.Point(340, 3);
            this.browse.Name = "browse";
            this.browse.Size = new System.Drawing.Size(20, 20);
            this.browse.TabIndex = 1;
            this.browse.Text = "…";
            this.browse.UseVisualStyleBackColor = true;
            this.browse.Click += new System.EventHandler(this.browse_Click);
            // 
            // RCBrowseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "RCBrowseCtrl";
            this.Size = new System.Drawing.Size(369, 32);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
