/*
 * Hosts one menu control in a borderless form with no taskbar entry, so the menu can be given
 * bounds and placed next to a parent control. SetMenuControl sizes the form to the menu, and Show
 * positions the form using that size, so the menu should be set first. The form hides itself when
 * it loses activation or focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI.Elements
{
    /// <summary>
    /// This borderless form is used to set the bounds on the RCContextMenu
    /// as there is not a way to do that on the Menu.
    /// </summary>
    public class RCContextMenuForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public RCContextMenuForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCContextMenuForm));
            this.SuspendLayout();
            // 
            // RCContextMenuForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RCContextMenuForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Deactivate += new System.EventHandler(this.OnHide);
            this.Leave += new System.EventHandler(this.OnHide);
            this.ResumeLayout(false);
        }

        Control m_parent;

        public void Show(Control parent, DockStyle dock)
        {
            // Must be set before FindPosition runs, because that method reads the parent's size.
            this.m_parent = parent;
            // FindPosition returns a point relative to the parent's client area, and this line
            // converts it to screen coordinates.
            this.Location = parent.PointToScreen(FindPosition(dock));            
            base.Show();
        }

        /// <summary>
        /// Replaces the content of the form with the menu control
        /// and sizes the form to it.
        /// </summary>
        /// <param name="menu">The control shown as the menu.</param>
        public void SetMenuControl(Control menu)
        {            
            this.Controls.Clear();
            // The size is copied before Dock is set to Fill, so the menu's own size decides the
            // form's size and the menu then follows the form.
            this.Height = menu.Height;
            this.Width = menu.Width;
            menu.Dock = DockStyle.Fill;
            this.Controls.Add(menu);
        }

        Point FindPosition(DockStyle dock)
        {
            Point p = new Point(0, 0);
            switch (dock)
            {
                case DockStyle.Top:
                    p.Y -= this.Height;
                    break;
                case DockStyle.Left:
                    p.X -= this.Width;
                    break;
                case DockStyle.Right:
                    p.X += m_parent.Width;
                    break;
                case DockStyle.Fill:
                    // Centres the form on the parent. For example, a 200x100 parent and an 80x40
                    // form give (60, 30).
                    p.X = (m_parent.Width - this.Width) / 2;
                    p.Y = (m_parent.Height - this.Height) / 2;
                    break;
                case DockStyle.None:
					break;
                default:
                    // Bottom lands here, placing the form just under the parent.
                    p.Y = m_parent.Height;
                    break;
            }
            return p;
        }

        void OnHide(object sender, EventArgs e)
        {
            // The form is hidden rather than closed, so the same form can be shown again.
            this.Hide();
        }
    }
}
