/*
 * Keeps a page control's enabled state in step with the main form's login status and meets the
 * IRCView contract with mostly fixed or empty members. Outside the designer, the constructor
 * subscribes to the main form's login, logout and device-tree selection events. Login enables the
 * page as CanUsePage allows, and logout disables it. OnLoad runs the login path itself when the
 * client already reports a login, which covers pages created after login. Subclasses override
 * OnLoggedIn, OnLoggedOut, OnDeviceChanged, CanUsePage and ViewType to add behaviour.
 */
using System;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager
{
    public class BasePage : JaldeMex.CCTV.UI.RCAsyncControl, JaldeMex.CCTV.UI.IRCView
    {
        /// <summary>
        /// Keys under which the explicit IRCView event accessors store handlers in the base
        /// control's handler list.
        /// </summary>
        private const string UnhandledOperationEvent = "UnhandledOperationEvent";
        private const string SelectedEvent = "SelectedEvent";

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set once per instance, so each page reports its own ViewID.
        /// </summary>
        private System.Guid m_id = System.Guid.NewGuid();
        private bool m_isPageVisible;

        public  BasePage()
        {
            InitializeComponent();

            // In the designer, MainForm.Instance is not touched and no event subscriptions are
            // made.
            if (!base.IsInDesign)
            {
                MainForm.Instance.LoggedIn += new EventHandler(OnMainFormLoggedIn);
                MainForm.Instance.LoggedOut += new EventHandler(OnMainFormLoggedOut);

                MainForm.Instance.DeviceTreeSelectionChanged += new DeviceTreeSelectionHandler(OnDeviceChanged);
            }

            // Records Visible only at construction; afterwards IsPageVisible changes only through
            // its setter, not when Visible changes.
            this.m_isPageVisible = this.Visible;
        }

        private void OnMainFormLoggedIn(object sender, System.EventArgs args)
        {
            OnLoggedIn(new EventArgs());
        }

        private void OnMainFormLoggedOut(object sender, System.EventArgs args)
        {
            OnLoggedOut(new EventArgs());
        }

        protected override void OnLoad(EventArgs e)
        {
            // Client returns null when Program.Client throws, and then the login path is skipped
            // here.
            if (Client != null)
            {
                if (Client.IsLoggedIn)
                {
                    OnLoggedIn(new EventArgs());
                }
            }

            base.OnLoad(e);
        }

        protected virtual void OnLoggedIn(EventArgs args)
        {
            // Because CanUsePage is true unless overridden, a plain page is enabled on every
            // login.
            this.Enabled = CanUsePage;
        }

        protected virtual void OnLoggedOut(EventArgs args)
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Empty by default; subclasses override it to react to device tree selection.
        /// </summary>
        protected virtual void OnDeviceChanged(object sender, DeviceTreeSelectionArgs args)
        {
          
        }

        protected JaldeMex.CCTV.Client.RCServerClient Client
        {
            get
            {
                // Any exception from Program.Client becomes null, so callers must check for null.
                try
                {
                    return Program.Client;
                }
                catch
                {
                    return null;
                }
            }
        }

        public virtual bool CanUsePage 
        { 
            get
            {
                return true;
            }
        }

        public virtual bool IsPageVisible
        {
            get
            {
                return this.m_isPageVisible;
            }
            set
            {
                this.m_isPageVisible = value;
            }
        }

        /// <summary>
        /// Always reads false, and writes are discarded.
        /// </summary>
        bool IRCView.ControlAspect
        {
            get { return false; }
            set { }
        }

        void IRCView.Hide()
        {
            this.Hide();
        }

        void IRCView.Highlight(IRCView view)
        {
        }

        bool IRCView.IsAvailable
        {
            get { return true; }
        }

        string IRCView.CurrentResourceID
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Only stores or removes handlers under the key; nothing in this class raises the event.
        /// </summary>
        event System.EventHandler IRCView.Selected
        {
            add { base.AddHandler(SelectedEvent, value); }
            remove { base.RemoveHandler(SelectedEvent, value); }
        }

        event JaldeMex.CCTV.UI.RCUnhandledOpHandler IRCView.UnhandledOperation
        {
            add { base.AddHandler(UnhandledOperationEvent, value); }
            remove { base.RemoveHandler(UnhandledOperationEvent, value); }
        }

        /// <summary>
        /// Setter discards the handler it is given.
        /// </summary>
        JaldeMex.CCTV.UI.AuthActionHandler IRCView.AuthAction
        {
            set { }
        }

        public virtual void Show()
        {
            base.Show();
        }

        void IRCView.Standdown()
        {
        }

        System.Guid IRCView.ViewID
        {
            get { return this.m_id; }
        }

        string IRCView.Name
        {
            get { return this.Name; }
        }

        private Guid m_groupID;
        System.Guid IRCView.GroupID
        {
            get { return this.m_groupID; }
            set { this.m_groupID = value; }
        }

        public virtual string ViewType
        {
            get
            {
                return "PelviVel.Views.Type.Unknown";
            }
        }

        void IRCView.Process(JaldeMex.CCTV.UI.RCOperationEventArgs e)
        {
        }

        /// <summary>
        /// Declines every operation and reports that no visual is required.
        /// </summary>
        bool IRCView.CanProcess(JaldeMex.CCTV.UI.RCOperationEventArgs e, out bool visualRequired)
        {
            visualRequired = false;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies the "$this" resources before setting AutoScaleMode, BackColor and Name, with
        /// layout suspended for the changes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasePage));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Name = "BasePage";
            this.ResumeLayout(false);
        }
    }
}
