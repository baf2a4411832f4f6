/*
 * A two-button pop-up menu raises ItemSelected with a command name when a button is clicked, and
 * then hides itself. The constructor calls InitializeComponent, which loads each button's text,
 * images and layout from the form's resource file. It also wires each button's Click to its own
 * handler. The change-password button sends "ChangePassword" and the exit button sends "Exit".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JALRINEX.DraviVexSuite.ClientUI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public class UserMenu : JaldeMex.CCTV.UI.Elements.RCContextMenuForm
    {
        /// <summary>
        /// This backing delegate is invoked directly by both click handlers instead of going
        /// through the public event.
        /// </summary>
        private event UserMenuEventHander m_itemSelected;
        private IContainer components;
        private RCHoverButton rcHoverButton1;
        private RCHoverButton rcHoverButton2;

        public UserMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit accessors forward to the private delegate, which stays null until a handler is
        /// added.
        /// </summary>
        public event UserMenuEventHander ItemSelected
        {
            add { m_itemSelected += value; }
            remove { m_itemSelected -= value; }
        }

        /// <summary>
        /// Hide runs even with no subscribers or a null sender, so the menu always closes;
        /// listeners are raised first and see it still visible.
        /// </summary>
        private void OnExitClicked(object sender, EventArgs e)
        {
            if (m_itemSelected != null && sender != null)
            {
                // Listeners match on the exact command text "Exit" or "ChangePassword"; renaming
                // either breaks them.
                m_itemSelected(this, new UserMenuEventArgs("Exit", ""));
            }

            this.Hide();
        }

        /// <summary>
        /// This follows the same order as OnExitClicked: listeners are notified first, then the
        /// menu hides.
        /// </summary>
        private void OnChangePasswordClicked(object sender, EventArgs e)
        {
            if (m_itemSelected != null && sender != null)
            {
                m_itemSelected(this, new UserMenuEventArgs("ChangePassword", ""));
            }

            this.Hide();
        }

        /// <summary>
        /// The designer components are released only on explicit disposal, not when this is called
        /// from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the buttons are configured, so that adding them to Controls
        /// does not trigger repeated layout passes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserMenu));
            this.rcHoverButton1 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton2 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.SuspendLayout();
            // 
            // rcHoverButton1
            // 
            resources.ApplyResources(this.rcHoverButton1, "rcHoverButton1");
            this.rcHoverButton1.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageDisable")));
            this.rcHoverButton1.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageHover")));
            this.rcHoverButton1.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.rcHoverButton1.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_user_change_pw;
            this.rcHoverButton1.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageNormal")));
            this.rcHoverButton1.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageSelected")));
            this.rcHoverButton1.MultiClipSpacer = 1;
            this.rcHoverButton1.Name = "rcHoverButton1";
            this.rcHoverButton1.Click += new System.EventHandler(this.OnChangePasswordClicked);
            // 
            // rcHoverButton2
            // 
            resources.ApplyResources(this.rcHoverButton2, "rcHoverButton2");
            this.rcHoverButton2.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageDisable")));
            this.rcHoverButton2.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageHover")));
            this.rcHoverButton2.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.rcHoverButton2.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_user_exit;
            this.rcHoverButton2.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageNormal")));
            this.rcHoverButton2.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageSelected")));
            this.rcHoverButton2.MultiClipSpacer = 1;
            this.rcHoverButton2.Name = "rcHoverButton2";
            this.rcHoverButton2.Click += new System.EventHandler(this.OnExitClicked);
            // 
            // UserMenu
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((byte)(71)), ((byte)(81)), ((byte)(91)));
            this.Controls.Add(this.rcHoverButton2);
            this.Controls.Add(this.rcHoverButton1);
            this.Name = "UserMenu";
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// The second constructor argument is stored but has no public getter, so listeners can only
    /// read Command.
    /// </summary>
    public class UserMenuEventArgs : EventArgs
    {
        private string m_cmd;
        private string m_prm;

        public string Command { get { return m_cmd; } }

        /// <summary>
        /// Both values are stored as given; the click handlers always pass an empty string as the
        /// second one.
        /// </summary>
        public UserMenuEventArgs(string cmd, string prm)
        {
            m_cmd = cmd;
            m_prm = prm;
        }
    }
}
