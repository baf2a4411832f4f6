/*
 * Runs the configuration screen. A row of hover buttons picks one of seven settings pages, and all
 * seven are children of one panel that a viewport shows through the shared view controller. The
 * constructor registers that viewport under a key, and OnLoad docks it at runtime with the device
 * page in it. Each page button calls ChangetoPage to flag and show its page, then
 * UpdateButtonState to uncheck the other buttons. The return button docks two main form viewports
 * instead and calls a static callback set through MainFormInform, and Register adds this view type
 * to the controller.
 */
namespace JALRINEX.DraviVexSuite.Manager.Views
{
    using JALRINEX.DraviVexSuite.ClientUI;
    using JALRINEX.DraviVexSuite.Manager.Controls;
    using JALRINEX.DraviVexSuite.Manager.Dialogs;
    using JaldeMex.CCTV.UI;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Derives from BasePage, which supplies IsPageVisible, CanUsePage, IsInRuntime and the login
    /// and logout handlers used here.
    /// </summary>
    public class ConfigView : BasePage
    {
        private AlarmConfig m_alarmConfig;
        private AuditConfig m_auditConfig;
        private RCHoverButton m_btnAudit;
        private RCHoverButton m_btnDevice;
        private RCHoverButton m_btnEvents;
        private RCHoverButton m_btnMap;
        private RCHoverButton m_btnReturn;
        private RCHoverButton m_btnSched;
        private RCHoverButton m_btnSystem;
        private RCHoverButton m_btnUser;
        private IContainer components;
        private Panel m_configDisplay;
        /// <summary>
        /// Registered with the controller together with m_configDisplay under the key
        /// ConfigView.ViewPort. SetView(0, page) places a page in slot 0.
        /// </summary>
        private IRCViewPort m_configView;
        private DeviceConfig m_deviceConfig;
        private ImageList m_imageList;
        private MapsetConfig m_mapConfig;
        /// <summary>
        /// Holds the callback that OnReturnClick invokes after docking the main form viewports.
        /// </summary>
        private static MainFormInformDelegate m_mainFormInform;
        private RecordSchedule m_recSchedule;
        private SystemConfig m_systemConfig;
        /// <summary>
        /// Shared controller from RCViewController.GetInstance, used for registering and docking
        /// viewports.
        /// </summary>
        private RCViewController m_viewCtrl;
        private UserGroupConfig m_userGroupConfig;
        private TableLayoutPanel tableLayoutPanel1;
        private const string VIEW_TYPE = "PelviVel.Views.Type.Custom.Config";

        public ConfigView()
        {
            this.InitializeComponent();
            this.m_viewCtrl = RCViewController.GetInstance();
            // Created with the unknown view type. Its page is set later by OnLoad and
            // ChangetoPage.
            this.m_configView = new RCViewPort("PelviVel.Views.Type.Unknown") { Name = "configRCViewPort" };
            this.m_viewCtrl.RegisterViewPort("ConfigView.ViewPort", this.m_configView, this.m_configDisplay);
            // Unchecks every button except the device button, matching the device page that OnLoad
            // shows first.
            this.UpdateButtonState(this.m_btnDevice);
        }

        private void ChangetoPage(BasePage page)
        {
            // Exactly one page gets IsPageVisible true. A page not in this list leaves all seven
            // false.
            this.m_deviceConfig.IsPageVisible = page == this.m_deviceConfig;
            this.m_systemConfig.IsPageVisible = page == this.m_systemConfig;
            this.m_userGroupConfig.IsPageVisible = page == this.m_userGroupConfig;
            this.m_alarmConfig.IsPageVisible = page == this.m_alarmConfig;
            this.m_mapConfig.IsPageVisible = page == this.m_mapConfig;
            this.m_auditConfig.IsPageVisible = page == this.m_auditConfig;
            this.m_recSchedule.IsPageVisible = page == this.m_recSchedule;
            // The page goes into slot 0 only after all seven flags are set.
            this.m_configView.SetView(0, page);
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the image list that was created with it, so disposing the
            // container frees that list.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, sets most sizes, texts and positions from the resource file, and
        /// wires each button's Click to its handler. Layout stays suspended from before the first
        /// property is set until the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigView));
            this.m_auditConfig = new AuditConfig();
            this.m_mapConfig = new MapsetConfig();
            this.m_deviceConfig = new DeviceConfig();
            this.m_recSchedule = new RecordSchedule();
            this.m_imageList = new ImageList(this.components);
            this.m_configDisplay = new Panel();
            this.m_systemConfig = new SystemConfig();
            this.m_alarmConfig = new AlarmConfig();
            this.m_userGroupConfig = new UserGroupConfig();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.m_btnDevice = new RCHoverButton();
            this.m_btnSystem = new RCHoverButton();
            this.m_btnAudit = new RCHoverButton();
            this.m_btnUser = new RCHoverButton();
            this.m_btnMap = new RCHoverButton();
            this.m_btnEvents = new RCHoverButton();
            this.m_btnSched = new RCHoverButton();
            this.m_btnReturn = new RCHoverButton();
            this.m_configDisplay.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            base.SuspendLayout();
            this.m_auditConfig.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_auditConfig.IsPageVisible = true;
            resources.ApplyResources(this.m_auditConfig, "m_auditConfig");
            this.m_auditConfig.Name = "m_auditConfig";
            this.m_auditConfig.Tag = "";
            resources.ApplyResources(this.m_mapConfig, "m_mapConfig");
            this.m_mapConfig.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_mapConfig.IsPageVisible = true;
            this.m_mapConfig.Name = "m_mapConfig";
            resources.ApplyResources(this.m_deviceConfig, "m_deviceConfig");
            this.m_deviceConfig.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_deviceConfig.IsPageVisible = true;
            this.m_deviceConfig.Name = "m_deviceConfig";
            resources.ApplyResources(this.m_recSchedule, "m_recSchedule");
            this.m_recSchedule.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_recSchedule.IsPageVisible = true;
            this.m_recSchedule.Name = "m_recSchedule";
            this.m_imageList.Images.AddStrip((System.Drawing.Image)resources.GetObject("m_imageList.ImageStream"));
            this.m_imageList.TransparentColor = Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "devices");
            this.m_imageList.Images.SetKeyName(1, "maps");
            this.m_imageList.Images.SetKeyName(2, "groups");
            this.m_imageList.Images.SetKeyName(3, "users");
            this.m_imageList.Images.SetKeyName(4, "audit");
            this.m_imageList.Images.SetKeyName(5, "schedule");
            this.m_imageList.Images.SetKeyName(6, "recordings");
            resources.ApplyResources(this.m_configDisplay, "m_configDisplay");
            this.m_configDisplay.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_configDisplay.Controls.Add(this.m_systemConfig);
            this.m_configDisplay.Controls.Add(this.m_alarmConfig);
            this.m_configDisplay.Controls.Add(this.m_userGroupConfig);
            this.m_configDisplay.Controls.Add(this.m_auditConfig);
            this.m_configDisplay.Controls.Add(this.m_mapConfig);
            this.m_configDisplay.Controls.Add(this.m_deviceConfig);
            this.m_configDisplay.Controls.Add(this.m_recSchedule);
            this.m_configDisplay.Name = "m_configDisplay";
            resources.ApplyResources(this.m_systemConfig, "m_systemConfig");
            this.m_systemConfig.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_systemConfig.IsPageVisible = true;
            this.m_systemConfig.MinimumSize = new Size(0x1db, 400);
            this.m_systemConfig.Name = "m_systemConfig";
            this.m_alarmConfig.BackColor = Color.FromArgb(0xad, 0xb7, 0xc2);
            this.m_alarmConfig.IsPageVisible = true;
            resources.ApplyResources(this.m_alarmConfig, "m_alarmConfig");
            this.m_alarmConfig.Name = "m_alarmConfig";
            this.m_userGroupConfig.BackColor = Color.FromArgb(0x23, 40, 0x2d);
            this.m_userGroupConfig.IsPageVisible = true;
            resources.ApplyResources(this.m_userGroupConfig, "m_userGroupConfig");
            this.m_userGroupConfig.Name = "m_userGroupConfig";
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackColor = Color.FromArgb(0x47, 0x51, 0x5b);
            this.tableLayoutPanel1.Controls.Add(this.m_btnDevice, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnSystem, 8, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnAudit, 7, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnUser, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnMap, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnEvents, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnSched, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_btnReturn, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.m_btnDevice.BackColor = Color.FromArgb(0x47, 0x51, 0x5b);
            resources.ApplyResources(this.m_btnDevice, "m_btnDevice");
            this.m_btnDevice.ImageDisable = (Image) resources.GetObject("m_btnDevice.ImageDisable");
            this.m_btnDevice.ImageHover = (Image) resources.GetObject("m_btnDevice.ImageHover");
            this.m_btnDevice.ImageLayout = ImageLayout.Center;
            this.m_btnDevice.ImageMultiple = Properties.Resources.set_icon_add;
            this.m_btnDevice.ImageNormal = (Image) resources.GetObject("m_btnDevice.ImageNormal");
            this.m_btnDevice.ImageSelected = (Image) resources.GetObject("m_btnDevice.ImageSelected");
            this.m_btnDevice.MultiClipSpacer = 1;
            this.m_btnDevice.Name = "m_btnDevice";
            this.m_btnDevice.Tag = "m_deviceConfig";
            this.m_btnDevice.Click += new EventHandler(this.OnDevicesClick);
            this.m_btnSystem.BackColor = Color.FromArgb(0x47, 0x51, 0x5b);
            resources.ApplyResources(this.m_btnSystem, "m_btnSystem");
            this.m_btnSystem.ImageDisable = (Image) resources.GetObject("m_btnSystem.ImageDisable");
            this.m_btnSystem.ImageHover = (Image) resources.GetObject("m_btnSystem.ImageHover");
            this.m_btnSystem.ImageLayout = ImageLayout.Center;
            this.m_btnSystem.ImageMultiple = Properties.Resources.set_icon_sys;
            this.m_btnSystem.ImageNormal = (Image) resources.GetObject("m_btnSystem.ImageNormal");
            this.m_btnSystem.ImageSelected = (Image) resources.GetObject("m_btnSystem.ImageSelected");
            this.m_btnSystem.MultiClipSpacer = 1;
            this.m_btnSystem.Name = "m_btnSystem";
            this.m_btnSystem.Click += new EventHandler(this.OnSystemClick);
            resources.ApplyResources(this.m_btnAudit, "m_btnAudit");
            this.m_btnAudit.ImageDisable = (Image) resources.GetObject("m_btnAudit.ImageDisable");
            this.m_btnAudit.ImageHover = (Image) resources.GetObject("m_btnAudit.ImageHover");
            this.m_btnAudit.ImageLayout = ImageLayout.None;
            this.m_btnAudit.ImageMultiple = Properties.Resources.set_icon_audit;
            this.m_btnAudit.ImageNormal = (Image) resources.GetObject("m_btnAudit.ImageNormal");
            this.m_btnAudit.ImageSelected = (Image) resources.GetObject("m_btnAudit.ImageSelected");
            this.m_btnAudit.MultiClipSpacer = 1;
            this.m_btnAudit.Name = "m_btnAudit";
            this.m_btnAudit.Click += new EventHandler(this.OnAuditClick);
            resources.ApplyResources(this.m_btnUser, "m_btnUser");
            this.m_btnUser.ImageDisable = (Image) resources.GetObject("m_btnUser.ImageDisable");
            this.m_btnUser.ImageHover = (Image) resources.GetObject("m_btnUser.ImageHover");
            this.m_btnUser.ImageLayout = ImageLayout.Center;
            this.m_btnUser.ImageMultiple = Properties.Resources.set_icon_users;
            this.m_btnUser.ImageNormal = (Image) resources.GetObject("m_btnUser.ImageNormal");
            this.m_btnUser.ImageSelected = (Image) resources.GetObject("m_btnUser.ImageSelected");
            this.m_btnUser.MultiClipSpacer = 1;
            this.m_btnUser.Name = "m_btnUser";
            this.m_btnUser.Tag = "m_userConfig";
            this.m_btnUser.Click += new EventHandler(this.OnUsersClick);
            resources.ApplyResources(this.m_btnMap, "m_btnMap");
            this.m_btnMap.Cursor = Cursors.Default;
            this.m_btnMap.ImageDisable = (Image) resources.GetObject("m_btnMap.ImageDisable");
            this.m_btnMap.ImageHover = (Image) resources.GetObject("m_btnMap.ImageHover");
            this.m_btnMap.ImageLayout = ImageLayout.Center;
            this.m_btnMap.ImageMultiple = Properties.Resources.set_conf_maps;
            this.m_btnMap.ImageNormal = (Image) resources.GetObject("m_btnMap.ImageNormal");
            this.m_btnMap.ImageSelected = (Image) resources.GetObject("m_btnMap.ImageSelected");
            this.m_btnMap.MultiClipSpacer = 1;
            this.m_btnMap.Name = "m_btnMap";
            this.m_btnMap.Click += new EventHandler(this.OnMapsClick);
            this.m_btnEvents.BackColor = Color.FromArgb(0x47, 0x51, 0x5b);
            resources.ApplyResources(this.m_btnEvents, "m_btnEvents");
            this.m_btnEvents.ImageDisable = (Image) resources.GetObject("m_btnEvents.ImageDisable");
            this.m_btnEvents.ImageHover = (Image) resources.GetObject("m_btnEvents.ImageHover");
            this.m_btnEvents.ImageLayout = ImageLayout.Center;
            this.m_btnEvents.ImageMultiple = Properties.Resources.set_icon_evt;
            this.m_btnEvents.ImageNormal = (Image) resources.GetObject("m_btnEvents.ImageNormal");
            this.m_btnEvents.ImageSelected = (Image) resources.GetObject("m_btnEvents.ImageSelected");
            this.m_btnEvents.MultiClipSpacer = 1;
            this.m_btnEvents.Name = "m_btnEvents";
            this.m_btnEvents.Click += new EventHandler(this.OnAlarmsClick);
            this.m_btnSched.BackColor = Color.FromArgb(0x47, 0x51, 0x5b);
            resources.ApplyResources(this.m_btnSched, "m_btnSched");
            this.m_btnSched.ImageDisable = (Image) resources.GetObject("m_btnSched.ImageDisable");
            this.m_btnSched.ImageHover = (Image) resources.GetObject("m_btnSched.ImageHover");
            this.m_btnSched.ImageLayout = ImageLayout.Center;
            this.m_btnSched.ImageMultiple = Properties.Resources.set_icon_res;
            this.m_btnSched.ImageNormal = (Image) resources.GetObject("m_btnSched.ImageNormal");
            this.m_btnSched.ImageSelected = (Image) resources.GetObject("m_btnSched.ImageSelected");
            this.m_btnSched.MultiClipSpacer = 1;
            this.m_btnSched.Name = "m_btnSched";
            this.m_btnSched.Click += new EventHandler(this.OnSchedClick);
            resources.ApplyResources(this.m_btnReturn, "m_btnReturn");
            this.m_btnReturn.ImageDisable = (Image) resources.GetObject("m_btnReturn.ImageDisable");
            this.m_btnReturn.ImageHover = (Image) resources.GetObject("m_btnReturn.ImageHover");
            this.m_btnReturn.ImageLayout = ImageLayout.Center;
            this.m_btnReturn.ImageMultiple = Properties.Resources.conf_return;
            this.m_btnReturn.ImageNormal = (Image) resources.GetObject("m_btnReturn.ImageNormal");
            this.m_btnReturn.ImageSelected = (Image) resources.GetObject("m_btnReturn.ImageSelected");
            this.m_btnReturn.MultiClipSpacer = 1;
            this.m_btnReturn.Name = "m_btnReturn";
            this.m_btnReturn.Click += new EventHandler(this.OnReturnClick);
            resources.ApplyResources(this, "$this");
            this.BackColor = Color.FromArgb(0x23, 40, 0x2d);
            base.Controls.Add(this.tableLayoutPanel1);
            base.Controls.Add(this.m_configDisplay);
            base.Name = "ConfigView";
            this.m_configDisplay.ResumeLayout(false);
            this.m_configDisplay.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// The events button is wired here, so it opens the alarm page.
        /// </summary>
        private void OnAlarmsClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_alarmConfig);
            this.UpdateButtonState(sender);
        }

        private void OnAuditClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_auditConfig);
            // The audit list is refreshed each time the page is opened, after it has been made
            // visible.
            this.m_auditConfig.RefreshAuditList();
            this.UpdateButtonState(sender);
        }

        /// <summary>
        /// The device button is wired here. It is also the button selected by the constructor and
        /// by Show.
        /// </summary>
        private void OnDevicesClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_deviceConfig);
            this.UpdateButtonState(sender);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Viewport docking and the edition checks run only at runtime, not in the designer.
            if (base.IsInRuntime)
            {
                // The device page is placed before docking, so it is the first page shown.
                this.m_configView.SetView(0, this.m_deviceConfig);
                // This key must match the one registered in the constructor.
                this.m_viewCtrl.DockViewPort("ConfigView.ViewPort");
                // The lite edition disables alarms, audit, maps and users. Devices, schedules,
                // system and return stay enabled.
                if (Program.IsDraviVexLite)
                {
                    this.m_btnEvents.Enabled = false;
                    this.m_btnAudit.Enabled = false;
                    this.m_btnMap.Enabled = false;
                    this.m_btnUser.Enabled = false;
                }
            }
            // The base load runs last, after the viewport is docked and the edition checks are
            // done.
            base.OnLoad(e);
        }

        protected override void OnLoggedIn(EventArgs args)
        {
            base.OnLoggedIn(args);
            // CanUsePage, read after the base handler has run, drives both visibility flags.
            base.Visible = base.CanUsePage;
            base.IsPageVisible = base.CanUsePage;
        }

        protected override void OnLoggedOut(EventArgs args)
        {
            base.OnLoggedOut(args);
            // Whatever the base handler left, the view ends up enabled after logout.
            base.Enabled = true;
        }

        private void OnMapsClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_mapConfig);
            this.UpdateButtonState(sender);
        }

        private void OnReturnClick(object sender, EventArgs e)
        {
            // This docks the main form viewports back, which hides this configuration viewport.
            this.m_viewCtrl.DockViewPort("MainForm.ControlsViewPort");
            this.m_viewCtrl.DockViewPort("MainForm.SpotViewPort");
            // Passing the return button unchecks every other button, including all page buttons.
            this.UpdateButtonState(this.m_btnReturn);
            // MainFormInform must have been set before the return button is clicked, or this call
            // throws.
            m_mainFormInform.Invoke();
        }

        private void OnSchedClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_recSchedule);
            this.UpdateButtonState(sender);
        }

        private void OnSystemClick(object sender, EventArgs e)
        {
            // The system page opens only in the full edition.
            if (Program.IsDraviVexFull)
            {
                this.ChangetoPage(this.m_systemConfig);
                this.UpdateButtonState(sender);
            }
            else
            {
                // The dialog is modal. Afterwards the system button is unchecked, because without
                // the full edition no system page is shown for it.
                new AboutDlg().ShowDialog();
                (sender as RCHoverButton).Checked = false;
            }
        }

        private void OnUsersClick(object sender, EventArgs e)
        {
            this.ChangetoPage(this.m_userGroupConfig);
            this.UpdateButtonState(sender);
        }

        public static void Register()
        {
            // The type key must match ViewType, so that the controller can create this view.
            RCViewController.GetInstance().RegisterViewType("PelviVel.Views.Type.Custom.Config", typeof(ConfigView), true);
        }

        /// <summary>
        /// Each time the view is shown, every button except devices is unchecked. The page in the
        /// viewport is not changed here.
        /// </summary>
        public override void Show()
        {
            this.UpdateButtonState(this.m_btnDevice);
            base.Show();
        }

        private void UpdateButtonState(object sender)
        {
            // A sender that is not an RCHoverButton leaves every button unchanged. Only the other
            // buttons are cleared; the sender's own Checked state is not touched here.
            RCHoverButton item = sender as RCHoverButton;
            if (item != null)
            {
                // Only the buttons in the top row are scanned. The pages in m_configDisplay are
                // not touched.
                foreach (Control control in this.tableLayoutPanel1.Controls)
                {
                    RCHoverButton button2 = control as RCHoverButton;
                    // The sender is compared by reference, so only that one button keeps its
                    // Checked state.
                    if ((button2 != null) && (button2 != item))
                    {
                        button2.Checked = false;
                    }
                }
            }
        }

        public static MainFormInformDelegate MainFormInform
        {
            set
            {
                // The delegate is static, so every instance shares the last value set. Wrapping
                // value.Invoke makes a null value fail here, at assignment.
                m_mainFormInform = new MainFormInformDelegate(value.Invoke);
            }
        }

        public override string ViewType
        {
            get
            {
                return "PelviVel.Views.Type.Custom.Config";
            }
        }

        /// <summary>
        /// Takes no arguments. MainFormInform stores it, and clicking the return button invokes it.
        /// </summary>
        public delegate void MainFormInformDelegate();
    }
}
