/*
 * Shows recordings as a stack of flat buttons in a context menu form. Add creates one button per
 * recording and stores the recording in its Tag. Clicking a button raises RecSelected with that
 * recording and then hides the menu. RecSelectedEventArgs carries the chosen recording to
 * subscribers.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.UI.Elements;
using JaldeMex.CCTV;
using System.Resources;

namespace JALRINEX.DraviVexSuite.ClientUI
{
    public class RecMenu : RCContextMenuForm
    {
        #region Construction / Destruction
        public RecMenu()
        {
            InitializeComponent();
        }
        #endregion // Construction / Destruction


        #region RecSelected Event
        /// <summary>
        /// Backing delegate for RecSelected, so OnRecordingClicked can test it for null and invoke
        /// it directly.
        /// </summary>
        RecSelectedEventHandler m_recSelected;
        public event RecSelectedEventHandler RecSelected
        {
            add { m_recSelected += value; }
            remove { m_recSelected -= value; }
        }
        #endregion


        #region Implementation
        // Default Container
        IContainer components = null;

        void OnRecordingClicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;

            // With no subscriber, or a sender that is not a Button, no event fires, but the menu
            // still hides below.
            if (m_recSelected != null && btn != null)
            {
                // Tag holds the recording set by Add. If Tag is not an RCDevRec, rec is null and
                // the event still fires with a null Recording.
                RCDevRec rec = btn.Tag as RCDevRec;
                m_recSelected(this, new RecSelectedEventArgs(rec));
            }

            // Hides after every click, whether or not an event was raised.
            Hide();
        }

        /// <summary>
        /// Add
        /// Add a recording to menu and add callback
        /// </summary>
        /// <param name="rec">
        /// Recording Object Reference
        /// </param>
        public void Add(RCDevRec rec, string strName)
        {
            // Each call adds a new button, so adding the same recording twice gives two buttons.
            // DockStyle.Top stretches each one across the full width.
            Button btn = new Button();
            btn.Text = strName;
            btn.FlatStyle = FlatStyle.Flat;
            btn.Tag = rec;
            btn.Click += new EventHandler(OnRecordingClicked);
            btn.Dock = DockStyle.Top;
            this.Controls.Add(btn);
        }
        #endregion // Implementation

        #region Cleanup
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
        #endregion

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RecMenu));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(71, 81, 91);
            this.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.Name = "RecMenu";
            this.ResumeLayout(false);

        }
        #endregion
    }
    public delegate void RecSelectedEventHandler(object sender, RecSelectedEventArgs e);

    public class RecSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, because Recording exposes no setter.
        /// </summary>
        RCDevRec m_rec;
        public RCDevRec Recording
        {
            get
            {
                return m_rec;
            }
        }

        public RecSelectedEventArgs(RCDevRec rec)
            : base()
        {
            m_rec = rec;
        }
    }
}
