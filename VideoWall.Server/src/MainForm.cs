/*
 * Runs a full-screen Windows Forms video wall and acts as the remotely callable module behind it.
 * The constructor reads layouts from XML in the branding resource, registers the form with the
 * system object for the ping, control, layout and device interfaces, and publishes that system
 * object over .NET Remoting. The current layout is kept in settings as a serialized string, and
 * LayoutViews fills the layout panel's positions with View controls, reusing views that
 * OnControlRemoved parks on a spare stack. Remote calls arrive off the UI thread, so queries are
 * marshalled with Invoke and commands with BeginInvoke. A slide-out menu built in OnLoad offers
 * cameras, layouts, device config pages and help, and a scheduler hides it after inactivity. One
 * timer samples CPU to allow or refuse new connections, and another, when automatic layout is on,
 * shrinks the layout while few views are in use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Data;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Remoting;
using Galvoza.Core.Utilities;
using Galvoza.WebServer;
using VideoWall.Server.Properties;
using JaldeMex.CCTV.Layout;

namespace VideoWall.Server
{
    /// <summary>
    /// One instance serves all five interfaces, and the constructor registers it as the handler for
    /// four of them: ping, control, layout and device.
    /// </summary>
    public class MainForm : Form, IMPDPing, IMPDLayout, IMPDControl, IMPDDevice, IMPDModule
    {
        /// <summary>
        /// Ping increments m_pingCount and queues GuiPing on the UI thread to reset it. If more
        /// than five pings arrive before the UI thread runs a reset, Ping throws.
        /// </summary>
        private const int MaxPingsBeforeFail = 5;
        /// <summary>
        /// Percent threshold for the averaged CPU load. The MaxCpuUtilisation setting overrides it
        /// when the performance counters can be created.
        /// </summary>
        private const float DefaultMaxCPUUtilisation = 80f;
        /// <summary>
        /// Holds only layouts whose view count is within Program.MaxViews after construction.
        /// Element 0 is the default when no current layout is stored, and SetLayouts can replace
        /// the whole array.
        /// </summary>
        private MPDLayout[] Layouts;
        /// <summary>
        /// OnControlRemoved pushes views that leave the layout panel, and LayoutViews pops them
        /// before it creates new ones.
        /// </summary>
        private Stack<View> m_spareViews = new Stack<View>();
        private SettingsStore m_settings;
        private DeviceStore m_devices;
        private int m_pingCount = 0;
        /// <summary>
        /// Counts consecutive layout-timer ticks in which the next smaller uniform layout could
        /// hold every active view. Any SetLayout call, or a tick where the condition fails, resets
        /// it to 0.
        /// </summary>
        private int m_layoutChangeIndicator = 0;
        /// <summary>
        /// Layout timer interval in milliseconds. At one tick per second, the default
        /// LayoutChangeTimeout of 60 means a change after the 61st qualifying tick.
        /// </summary>
        private const int DECISION_TIMER_DWELL = 1000;
        private MPDSystem m_mpdSys;
        /// <summary>
        /// Running average in which each new sample gets half the weight. Starting at 1, a first
        /// sample of 60 gives 30.5 and a second of 60 gives 45.25.
        /// </summary>
        private float m_averageCpu = 1f;
        private float m_maxCpu = DefaultMaxCPUUtilisation;
        /// <summary>
        /// Set on every monitor tick by comparing the average CPU with m_maxCpu. Connect refuses to
        /// connect while this is false.
        /// </summary>
        private bool m_allowConnection = true;
        private bool m_keepAspectRatio = false;
        private PerformanceCounter m_cpuCounter;
        private PerformanceCounter m_ramCounter;
        /// <summary>
        /// Connect sets the message and m_warnUser together. The next monitor tick only clears the
        /// flag, and the tick after that blanks the message, so a warning stays visible for at
        /// least one full monitor interval.
        /// </summary>
        private string m_warnMessage = "";
        private bool m_warnUser = false;
        /// <summary>
        /// Pixel insets read from the ScreenOffsets setting by GetScreenOffsets and subtracted from
        /// the window bounds in AdjustBounds.
        /// </summary>
        int m_offLeft = 0;
        int m_offRight = 0;
        int m_offTop = 0;
        int m_offBottom = 0;

        /// <summary>
        /// Index into m_layout.Controls, set when a view raises Selected. While it is -1, the
        /// camera and Stop View buttons do nothing.
        /// </summary>
        private int m_curSelView = -1; // current menu selected view
        private FlowMenu m_flow;
        private SlidePanel m_slideLayouts;
        private SlidePanel m_slideDevices;
        private SlidePanel m_slideHelp;
        private SlidePanel m_slideConfig;

        private CSScheduler m_sched = new CSScheduler(500);
        /// <summary>
        /// Handle of the single pending menu auto-hide. ExtendMenuPeriod cancels it before
        /// scheduling a replacement, so at most one is outstanding.
        /// </summary>
        private CSScheduleArgs m_clearMenu;
        /// <summary>
        /// Keeps Cursor.Hide and Cursor.Show calls paired, because each call changes a show count
        /// rather than setting a visibility flag.
        /// </summary>
        private bool m_cursorVisable = true;

        private IContainer components;
        private RCLayoutPanel m_layout;
        private System.Windows.Forms.Timer m_layoutTimer;
        private System.Windows.Forms.Timer m_monitorTimer;
        private Label m_warnLabel;
        private SplitContainer m_split;
        private SplitContainer m_menuSplit;

        /// <summary>
        /// The layouts are parsed before InitializeComponent, and that call must come before any
        /// control field is used. Remoting starts only after m_mpdSys is set and the interfaces are
        /// registered.
        /// </summary>
        public MainForm(MPDSystem mpdSys)
        {
            // Entry-level builds use the single-display layout set, and other builds use the wall
            // set.
            string lstr = Program.EntryLevel ? Program.Brand.GetString("DisplayLayouts") : Program.Brand.GetString("WallLayouts");

            if (string.IsNullOrEmpty(lstr))
                throw new Exception("No valid layouts file in branding resource dll");

            XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(MPDLayout[]));
            StringReader sr = new StringReader(lstr);

            Layouts = (MPDLayout[])xs.Deserialize(sr);

            List<MPDLayout> filtered = new List<MPDLayout>();

            // Drops layouts needing more views than allowed. For example, with MaxViews at 9 a
            // 16-view layout is removed, and if nothing remains the constructor throws.
            foreach (MPDLayout lay in Layouts)
                if (lay.Count <= Program.MaxViews)
                    filtered.Add(lay);

            if (filtered.Count <= 0)
                throw new Exception("No valid layouts were found! Can not continue.");

            Layouts = filtered.ToArray();

            m_settings = mpdSys.GetSettingsStore();
            m_devices = mpdSys.GetDeviceStore();

            if (m_settings != null)
                m_settings.SetValue("ProductType", Program.EntryLevel ? "Display" : "Wall");

            InitializeComponent();

            // The setting comparison is case-insensitive, so "True" and "TRUE" both turn on debug
            // mode.
            bool debug = Debugger.IsAttached
                || m_settings.GetValue("RunInDebugMode", "false").ToLower() == "true";

            // Debug mode keeps a resizable window. Otherwise the form becomes a borderless,
            // topmost window spanning the monitors, with the cursor hidden.
            if (debug == true)
                FormBorderStyle = FormBorderStyle.Sizable;
            else
            {
                AutoScaleBaseSize = new Size(5, 13);
                StartPosition = FormStartPosition.Manual;
                WindowState = FormWindowState.Normal;

                // find maximum working area of all monitors
                var screens = Screen.AllScreens;
                // Joins the bounds of the first Program.MaxMonitors screens. Two 1920x1080 screens
                // side by side give 3840x1080 at (0,0). Screen 0 seeds the union, so joining it
                // with itself changes nothing.
                Rectangle full = screens[0].Bounds;
                int c = 0;
                foreach (Screen s in screens)
                {
                    full = Rectangle.Union(full, s.Bounds);
                    if (++c >= Program.MaxMonitors)
                        break;
                }

                // Shrinks the joined area by the configured screen offsets before applying it as
                // the window bounds.
                DesktopBounds = AdjustBounds(full);

                ShowInTaskbar = false;
                TopMost = true;
                TopLevel = true;

                Cursor.Hide();
                m_cursorVisable = false;
            }

            // When StatusDisplay is on, the bottom panel holding m_warnLabel gets the last 20
            // pixels of height. Otherwise that panel is collapsed and warnings show only in
            // debug-mode window titles.
            if (m_settings.GetValue("StatusDisplay", "false").ToLower() == "true")
            {
                m_split.SplitterDistance = m_split.Height - 20; // 20 pixels for text
                m_split.Panel2Collapsed = false;
            }
            else
                m_split.Panel2Collapsed = true;

            // CompareViews ranks views showing a valid device ahead of empty ones whenever the
            // panel compares two controls.
            m_layout.Comparison = CompareViews;

            m_layoutTimer.Interval = DECISION_TIMER_DWELL;
            // The layout timer stays stopped unless AutomaticLayout is on, or until GetVacantView
            // enables it while growing the layout.
            m_layoutTimer.Stop();

            m_mpdSys = mpdSys;
            m_mpdSys.RegisterModuleType(typeof(IMPDPing), this);
            m_mpdSys.RegisterModuleType(typeof(IMPDControl), this);
            m_mpdSys.RegisterModuleType(typeof(IMPDLayout), this);
            m_mpdSys.RegisterModuleType(typeof(IMPDDevice), this);
            // Publishes m_mpdSys, so it must already be assigned and have these interface
            // registrations.
            StartRemoting();

            if (m_settings.GetValue("AutomaticLayout", "false").ToLower() == "true")
            {
                m_layoutTimer.Interval = DECISION_TIMER_DWELL;
                m_layoutTimer.Enabled = true;
            }

            // cpu stuff
            try
            {
                m_cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                m_ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                string smaxcpu = m_settings.GetValue("MaxCpuUtilisation", DefaultMaxCPUUtilisation.ToString());
                m_maxCpu = float.Parse(smaxcpu);
                m_monitorTimer.Start();
            }
            catch
            {
            }

            // Panel 2 of m_menuSplit is fixed, so setting SplitterDistance to the full width minus
            // the menu width keeps the menu's width when shown.
            m_flow = new FlowMenu();
            m_flow.Width = m_menuSplit.Panel2.Width;
            m_flow.Dock = DockStyle.Fill;
            m_menuSplit.SplitterDistance = m_menuSplit.Width - m_flow.Width;
            m_menuSplit.Panel2.Controls.Add(m_flow);

            // Static event shared by every View. The handler marshals to the UI thread because
            // views may raise it from other threads.
            View.Event += OnViewEvent;
        }

        private void OnMenuClicked(object sender, EventArgs e)
        {
            ExtendMenuPeriod();
        }

        /// <summary>
        /// Rebuilds the Help slide with a text label followed by Settings and Exit Application
        /// buttons. When called off the UI thread, it requeues itself with BeginInvoke.
        /// </summary>
        private void BuildHelpPanel()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BuildButtonsDelegate(BuildHelpPanel));
                return;
            }

            m_slideHelp.ClearControls();

            var label = new Label();
            var sb = new StringBuilder();

            sb.AppendLine();
            sb.Append("Welcome to ");
            sb.Append(Program.Brand.GetString("WallAppName"));
            sb.AppendLine("!");
            sb.AppendLine();
            sb.AppendLine("To display this menu either touch and hold");
            sb.AppendLine("or right hand click the screen.");
            sb.AppendLine();
            sb.AppendLine("Get started by adding IP Video devices");
            sb.AppendLine("using the configuration web pages at");
            sb.AppendLine();
            sb.AppendLine(Program.WebUrl);
            sb.AppendLine();
            sb.AppendLine("Note: Its best to access this web site");
            sb.AppendLine("from a remote computer.");
            sb.AppendLine();
            sb.AppendLine("Once you have added devices you can");
            sb.AppendLine("view video and change the screen layout");
            sb.AppendLine("using the sections \"Cameras\" and \"Layouts\"");
            sb.AppendLine("from above.");
            sb.AppendLine();
            sb.AppendLine("This menu will auto hide after 15 seconds");
            sb.AppendLine("of inactivity.");
            sb.AppendLine();

            label.Text = sb.ToString();
            label.TextAlign = ContentAlignment.TopLeft;
            label.ForeColor = Color.LightGray;
            label.Width = m_slideHelp.Width;
            label.AutoSize = true;

            m_slideHelp.AddControl(label);

            AddButton(m_slideHelp, "Settings", null, Resources.config, OnConfigClicked);
            AddButton(m_slideHelp, "Exit Application", null, Resources.close, OnExitClicked);
        }

        /// <summary>
        /// The button fills the panel width minus its own left and right margins and is 45 pixels
        /// tall. Its Tag carries the MPDDevice or MPDLayout that the click handler reads back.
        /// </summary>
        private void AddButton(SlidePanel panel, string text, object tag, Image img, EventHandler handler)
        {
            var button = new Button();
            button.ForeColor = Color.LightGray;
            button.FlatStyle = FlatStyle.Flat;
            button.Size = new Size(panel.Width - button.Margin.Left - button.Margin.Right, 45);
            button.Image = img;
            button.Text = text;
            button.TextAlign = ContentAlignment.MiddleCenter;
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.TextImageRelation = TextImageRelation.Overlay;
            button.Click += handler;
            button.Tag = tag;
            panel.AddControl(button);
        }

        /// <summary>
        /// Can be reached from remote AddDevice and RemoveDevice calls, so it requeues itself onto
        /// the UI thread before touching controls. Each build clears the panel and adds one camera
        /// button per stored device.
        /// </summary>
        private void BuildDeviceButtons()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BuildButtonsDelegate(BuildDeviceButtons));
                return;
            }

            m_slideDevices.ClearControls();
            foreach (MPDDevice dev in m_devices.Devices)
            {
                AddButton(m_slideDevices, dev.Name, dev, Resources.camera, OnDeviceClicked);
            }
            // Stop View is added only when the panel holds controls after the device loop, so a
            // panel with no devices gets no Stop View button.
            if (m_slideDevices.Controls.Count > 0)
            {
                AddButton(m_slideDevices, "Stop View", null, Resources.close, OnStopClicked);
            }
        }

        private void BuildConfigButtons()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BuildButtonsDelegate(BuildConfigButtons));
                return;
            }

            m_slideConfig.ClearControls();
            foreach (MPDDevice dev in m_devices.Devices)
            {
                AddButton(m_slideConfig, dev.Name, dev, Resources.config, OnDeviceConfigClick);
            }
        }

        /// <summary>
        /// Scans the device parameters by case-insensitive name, and a repeated name keeps its last
        /// value. With no configurl parameter the URL stays empty, and ShowBrowser shows a message
        /// instead of a browser.
        /// </summary>
        void OnDeviceConfigClick(object sender, EventArgs e)
        {
            Control c = sender as Control;
            if (c != null)
            {
                MPDDevice dev = (MPDDevice)c.Tag;
                string url = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                foreach (MPDParam p in dev.Params)
                {
                    switch (p.Name.ToLowerInvariant())
                    {
                        case "configurl":
                            url = p.Value;
                            break;
                        case "username":
                            username = p.Value;
                            break;
                        case "password":
                            password = p.Value;
                            break;
                    }
                }

                ShowBrowser(url, username, password);
            }
        }

        /// <summary>
        /// Builds one button per layout. Each icon is a 32x32 bitmap drawn from the layout's "raw"
        /// serialisation, the same form LayoutViews feeds to RCLayout.
        /// </summary>
        private void BuildLayoutButtons()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BuildButtonsDelegate(BuildLayoutButtons));
                return;
            }

            m_slideLayouts.ClearControls();

            foreach (MPDLayout layout in Layouts)
            {
                var img = new Bitmap(32, 32);
                var brush = new LinearGradientBrush(new Rectangle(0, 0, 49, 49), Color.White, Color.LightGray, 45);
                var pen = new Pen(Color.DarkGray, 2);
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;

                RCLayout rcl = RCLayout.FromString(layout.Serialise("raw"));

                RCLayoutImageCreator.DrawLayoutImage(rcl, img, pen, brush);

                AddButton(m_slideLayouts, layout.Name, layout, img, OnLayoutClicked);
            }
        }

        /// <summary>
        /// Goes through IMPDLayout.SetLayout, which ignores a layout equal to the current one and
        /// resets the automatic-layout counter.
        /// </summary>
        private void OnLayoutClicked(object sender, EventArgs e)
        {
            MPDLayout lay;
            lay = null;
            ExtendMenuPeriod();
            Control c = sender as Control;
            if (c != null)
            {
                lay = c.Tag as MPDLayout;
                if (lay != null)
                    (this as IMPDLayout).SetLayout(lay);
            }
        }

        /// <summary>
        /// Selected records which view was touched so later camera or Stop View buttons act on it,
        /// then shows the menu. A Clear event is the only path that hides the menu.
        /// </summary>
        private void OnViewEvent(object sender, ViewEventArgs args)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ViewEventDelegate(OnViewEvent), sender, args);
                return;
            }

            switch (args.Type)
            {
                case ViewEventType.Selected:
                    {
                        View v = sender as View;
                        if (v != null)
                        {
                            // IndexOf returns -1 when the view is not in the panel, which disables
                            // the per-view buttons.
                            m_curSelView = m_layout.Controls.IndexOf(v);
                        }
                        ShowMenu();
                        break;
                    }
                case ViewEventType.Menu:
                    ShowMenu();
                    break;
                case ViewEventType.Clear:
                    HideMenu();
                    break;
            }
        }

        /// <summary>
        /// The scheduler calls this when the inactivity period ends. It raises the shared
        /// View.Clear, and the resulting Clear view event reaches OnViewEvent, which hides the
        /// menu.
        /// </summary>
        private void OnClearMenu(CSScheduleArgs args)
        {
            View.Clear();
        }

        /// <summary>
        /// Most menu actions restart the auto-hide countdown at 10 seconds.
        /// </summary>
        private void ExtendMenuPeriod()
        {
            ExtendMenuPeriod(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Always cancels any pending hide, ignoring cancel errors, and the finally block still
        /// drops the handle. A zero or negative timeout stops there, which keeps the menu from
        /// being hidden while a modal dialog is open.
        /// </summary>
        private void ExtendMenuPeriod(TimeSpan timeout)
        {
            if (m_clearMenu != null)
            {
                try
                {
                    try
                    {
                        m_sched.Cancel(m_clearMenu);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    m_clearMenu = null;
                }
            }

            if (timeout > TimeSpan.Zero)
            {
                m_clearMenu = m_sched.Schedule(timeout, OnClearMenu, null);
            }
        }

        private void ShowBrowser(string url)
        {
            ShowBrowser(url, null, null);
        }

        /// <summary>
        /// Suspends auto-hide while the modal browser is shown. The finally block restores a
        /// 10-second countdown even if the dialog throws.
        /// </summary>
        private void ShowBrowser(string url, string user, string pass)
        {
            try
            {
                ExtendMenuPeriod(TimeSpan.Zero);
                if (string.IsNullOrEmpty(url))
                {
                    MessageBox.Show(this, "This device does not have a config web page!", "No Device Configuration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    Browser dialog = new Browser();
                    dialog.Username = user;
                    dialog.Password = pass;
                    dialog.Url = url;
                    dialog.ShowDialog(this);
                }
            }
            finally
            {
                ExtendMenuPeriod(TimeSpan.FromSeconds(10));
            }
        }

        private void OnConfigClicked(object sender, EventArgs e)
        {
            ShowBrowser(Program.WebUrl);
        }

        /// <summary>
        /// Suspends auto-hide during the confirmation box. Close runs only when the user answers
        /// OK.
        /// </summary>
        private void OnExitClicked(object sender, EventArgs e)
        {
            try
            {
                ExtendMenuPeriod(TimeSpan.Zero);
                if (DialogResult.OK == MessageBox.Show(this, "Do you want to close the application?", "Confirm Close", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
                    Close();
            }
            finally
            {
                ExtendMenuPeriod(TimeSpan.FromSeconds(10));
            }
        }

        private void OnStopClicked(object sender, EventArgs e)
        {
            ExtendMenuPeriod();
            if (m_curSelView >= 0)
            {
                (this as IMPDControl).Disconnect(m_curSelView);
            }
        }
        /// <summary>
        /// Only acts when a view has been selected. A device that is not valid is ignored, and a
        /// connection made here is requested with persist set.
        /// </summary>
        private void OnDeviceClicked(object sender, EventArgs e)
        {
            ExtendMenuPeriod();
            if (m_curSelView >= 0)
            {
                Control c = sender as Control;
                if (c != null)
                {
                    MPDDevice d = (MPDDevice)c.Tag;
                    if (d.IsValid)
                    {
                        (this as IMPDControl).Connect(m_curSelView, d, true);
                    }
                }
            }
        }

        /// <summary>
        /// ScreenOffsets is read as top,right,bottom,left. Any other number of fields is ignored. A
        /// parse error stops partway, so "10,x,0,0" sets only the top offset to 10 and leaves the
        /// rest at their earlier values.
        /// </summary>
        private void GetScreenOffsets()
        {
            try
            {
                string offsetStr = m_settings.GetValue("ScreenOffsets", "0,0,0,0");
                string[] offsets = offsetStr.Split(',');
                if (offsets.Length == 4)
                {
                    m_offTop = int.Parse(offsets[0]);
                    m_offRight = int.Parse(offsets[1]);
                    m_offBottom = int.Parse(offsets[2]);
                    m_offLeft = int.Parse(offsets[3]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For bounds 3840x1080 at (0,0) and offsets "10,0,20,5", the result is X=5, Y=10, width
        /// 3835 and height 1050.
        /// </summary>
        private Rectangle AdjustBounds(Rectangle max)
        {
            GetScreenOffsets();
            return new Rectangle(max.X + m_offLeft, max.Y + m_offTop, max.Width - m_offLeft - m_offRight, max.Height - m_offTop - m_offBottom);
        }

        /// <summary>
        /// The timer is disabled while the tick runs and re-enabled at the end, so slow counter
        /// reads cannot overlap. The default interval is 10000 ms.
        /// </summary>
        private void OnMonitorTimer(object sender, EventArgs e)
        {
            m_monitorTimer.Enabled = false;

            var cpu = m_cpuCounter.NextValue();

            if (m_averageCpu > 0)
                m_averageCpu = (m_averageCpu + cpu) / 2f;

            // Connections are allowed while the average is at or below the threshold. With the
            // default 80, an average of 80 still allows them and 80.5 refuses them.
            if (m_averageCpu <= m_maxCpu)
            {
                m_allowConnection = true;
                MPDLog.INFO("VideoWall", "Enabling new connections function");
            }
            else
            {
                m_allowConnection = false;
                MPDLog.INFO("VideoWall", "Disabling new connections function");
            }

            string acpu = m_averageCpu.ToString();
            string freemem = m_ramCounter.NextValue().ToString();

            MPDLog.INFO("VideoWall", "STATS: Average CPU = {0}%", acpu);
            MPDLog.INFO("VideoWall", "STATS: Free menory = {0}MB", freemem);

            if (m_warnUser == true)
                m_warnUser = false;
            else
                m_warnMessage = "";

            // A sizable border means debug mode, so the stats go in the window title. Otherwise
            // they go in the bottom warning label.
            if (FormBorderStyle == System.Windows.Forms.FormBorderStyle.Sizable)
                Text = "VideoWall STATS: " + m_warnMessage + " Average CPU = " + acpu + "% ; Free memory = " + freemem + "MB";
            else
                // display stats and warning
                m_warnLabel.Text = m_warnMessage + " " + "Average CPU = " + acpu + "% ; Free memory = " + freemem + "MB";

            m_monitorTimer.Enabled = true;
        }

        /// <summary>
        /// The setting stores the serialized layout, with layout 0 as the default. Each get builds
        /// a new MPDLayout, so SetLayout compares layouts with Equals rather than by reference.
        /// </summary>
        MPDLayout CurrentLayout
        {
            get
            {
                return new MPDLayout(m_settings.GetValue("currentLayout", Layouts[0].Serialise()));
            }

            set
            {
                m_settings.SetValue("currentLayout", value.Serialise());
            }
        }

        /// <summary>
        /// Applies the remoting settings from the application's config file, then publishes
        /// m_mpdSys as IMPDSystem under the AppName setting's URI.
        /// </summary>
        private void StartRemoting()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            RemotingConfiguration.Configure(config, false);
            RemotingServices.Marshal(m_mpdSys, Settings.Default.AppName, typeof(IMPDSystem));
        }

        /// <summary>
        /// Disconnects a view that leaves the layout panel, ignoring any error, and always parks it
        /// on the spare stack so LayoutViews can reuse it.
        /// </summary>
        private void OnControlRemoved(object sender, ControlEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ControlEventHandler(OnControlRemoved), sender, e);
                return;
            }

            View v = e.Control as View;

            if (v != null)
            {
                try
                {
                    try
                    {
                        v.Disconnect();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    m_spareViews.Push(v);
                    MPDLog.DEBUG("VideoWall", "Spare Views = {0}", m_spareViews.Count);
                }
            }
        }

        /// <summary>
        /// Applies the stored current layout to the panel, then fills each of the panel's positions
        /// that has no View. It reuses a spare view first and otherwise creates one backed by a
        /// ViewStore for that index. Every view then gets the layout's aspect-ratio flag. Layout is
        /// suspended around the whole change.
        /// </summary>
        private void LayoutViews()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ThreadStart(LayoutViews));
                return;
            }

            SuspendLayout();

            try
            {
                MPDLayout layout = CurrentLayout;

                m_layout.ControlLayout = RCLayout.FromString(layout.Serialise("raw"));
                m_keepAspectRatio = layout.KeepAspect;

                for (int i = 0; i < GetViewCount; i++)
                {
                    View v = m_layout.ControlAt(i) as View;

                    if (v == null)
                    {
                        if (m_spareViews.Count > 0)
                            v = m_spareViews.Pop();
                        else
                        {
                            ViewStore vs = new ViewStore(m_settings, i);
                            v = new View(vs);
                        }
                        m_layout.Insert(v, i, true);
                    }
                    v.SetAspect(m_keepAspectRatio);
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Orders views by whether they show a valid device. It returns -1 when only the first
        /// does, 1 when only the second does, and 0 when both or neither do. Both controls are cast
        /// to View without a null check.
        /// </summary>
        private int CompareViews(Control c1, Control c2)
        {
            View v1 = c1 as View;
            View v2 = c2 as View;

            MPDDevice d1 = v1.GetCurrentDevice();
            if (d1.IsValid)
            {
                MPDDevice d2 = v2.GetCurrentDevice();
                if (d2.IsValid)
                {
                    // both exist
                    return 0;
                }
            }

            MPDDevice d3 = v1.GetCurrentDevice();
            if (d3.IsValid)
            {
                return -1;
            }

            if (v2.GetCurrentDevice().IsValid)
                return 1;

            return 0;
        }

        #region Helper Methods

        /// <summary>
        /// Queues the counter reset on the UI thread. A reset only happens when the UI thread is
        /// processing messages.
        /// </summary>
        private void BeginGuiPing()
        {
            BeginInvoke(new ThreadStart(GuiPing));
        }

        private void GuiPing()
        {
            m_pingCount = 0;
        }
        #endregion

        /// <summary>
        /// Picks the uniform layout with the most views below the current count. With uniform
        /// layouts of 1, 4, 9 and 16 views and a current count of 9, it returns the 4-view layout.
        /// With nothing smaller, it returns the current layout.
        /// </summary>
        private MPDLayout NextSmallerLayout(MPDLayout current)
        {
            MPDLayout better = current;
            int best = int.MaxValue;

            foreach (MPDLayout layout in Layouts)
            {
                int diff = current.Count - layout.Count;
                if ((diff > 0) && (diff < best) && (layout.IsUniform == true))
                {
                    better = layout;
                    best = diff;
                }
            }

            return better;
        }

        /// <summary>
        /// Picks the uniform layout with the fewest views above the current count, so 4 leads to 9
        /// in the same set. With nothing bigger, it returns the current layout.
        /// </summary>
        private MPDLayout NextBiggerLayout(MPDLayout current)
        {
            MPDLayout better = current;
            int best = int.MaxValue;

            foreach (MPDLayout layout in Layouts)
            {
                int diff = layout.Count - current.Count;
                if ((diff > 0) && (diff < best) && (layout.IsUniform == true))
                {
                    better = layout;
                    best = diff;
                }
            }

            return better;
        }

        /// <summary>
        /// Stops itself once AutomaticLayout is "false". For example, with a 9-view layout and 3
        /// active views, the next smaller layout of 4 can hold them, so the counter grows each tick
        /// and the layout switches to 4 after the counter passes LayoutChangeTimeout. With 5 active
        /// views the counter resets. With no active views, or a 1-view layout, the tick leaves
        /// everything unchanged.
        /// </summary>
        private void OnLayoutTimerElapsed(object sender, EventArgs args)
        {
            if (m_settings.GetValue("AutomaticLayout", "false").ToLower() == "false")
            {
                m_layoutTimer.Enabled = false;
                return;
            }

            MPDLayout curLay = CurrentLayout;
            int av = (this as IMPDLayout).GetActiveViews();

            if (av <= 0)
                return;

            if (curLay.Count <= 1)
                return;

            MPDLayout newLay = NextSmallerLayout(curLay);
            // is less viewable than the next smaller one?
            if (newLay.Count >= av)
            {
                m_layoutChangeIndicator++;
                int layoutChangeTimeout = int.Parse(m_settings.GetValue("LayoutChangeTimeout", "60"));
                if (m_layoutChangeIndicator > layoutChangeTimeout)
                {
                    (this as IMPDLayout).SetLayout(newLay);
                    m_layoutChangeIndicator = 0;
                }
            }
            else
                m_layoutChangeIndicator = 0;
        }

        /// <summary>
        /// Returns null for indexes at or beyond the panel count. There is no lower-bound check, so
        /// a negative index goes straight to ControlAt.
        /// </summary>
        private View GetViewAt(int view)
        {
            if (view < m_layout.Count)
                return (View)m_layout.ControlAt(view);
            return null;
        }

        private int GetViewCount => m_layout.Count;

        /// <summary>
        /// Any size change, including setting the desktop bounds, re-runs LayoutViews so views
        /// match the new area.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutViews();
        }

        /// <summary>
        /// A null lease keeps this object alive for as long as the application domain, rather than
        /// letting the remoting lease expire.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        #region IMPDPing Members
        void IMPDPing.Ping()
        {
            m_pingCount++;

            if (m_pingCount > MaxPingsBeforeFail)
                throw new InvalidOperationException("Failed to ping MDP Server app");

            BeginGuiPing();
        }
        /// <summary>
        /// Reports only views with a valid device, each tagged with its index and optionally a
        /// capture. Any failure while gathering is rethrown as ArgumentException.
        /// </summary>
        MPDStatus IMPDPing.GetStatus(bool capture)
        {
            if (InvokeRequired)
            {
                // must do a synchronous invoke as the call gets disposed at return
                return (MPDStatus)Invoke(new GetStatusDelegate(((IMPDPing)this).GetStatus), new object[] { capture });
            }

            MPDStatus status;

            try
            {
                var vs = new List<MPDViewStatus>();

                for (int i = 0; i < GetViewCount; i++)
                {
                    var v = GetViewAt(i);
                    if (v.GetCurrentDevice().IsValid)
                    {
                        var s = v.GetStatus(i, capture);
                        vs.Add(s);
                    }
                }
                var cur = CurrentLayout;
                status = new MPDStatus(((IMPDModule)this).Name, ((IMPDModule)this).Description, cur, vs.ToArray());
            }
            catch
            {
                throw new ArgumentException("Unable to obtain status!");
            }

            return status;
        }

        #endregion

        #region IMPDLayout Members

        /// <summary>
        /// Reports raw bounds of at most Program.MaxMonitors screens, without the ScreenOffsets
        /// insets.
        /// </summary>
        Rectangle[] IMPDLayout.GetScreens()
        {
            var rects = new List<Rectangle>();
            foreach (Screen scr in Screen.AllScreens)
            {
                rects.Add(scr.Bounds);
                if (rects.Count >= Program.MaxMonitors)
                    break;
            }

            return rects.ToArray();
        }

        /// <summary>
        /// Refreshes each layout's KeepAspect from the "ControlLayoutAspectRatio:" key plus the
        /// layout name, then returns the stored array itself. A stored value other than true or
        /// false makes bool.Parse throw.
        /// </summary>
        MPDLayout[] IMPDLayout.GetLayouts()
        {
            foreach (MPDLayout lay in Layouts)
            {
                string key = "ControlLayoutAspectRatio:" + lay.Name;
                lay.KeepAspect = bool.Parse(m_settings.GetValue(key, "false"));
            }

            return Layouts;
        }

        /// <summary>
        /// Name lookups and automatic layout sizing use the new array from this point on.
        /// </summary>
        void IMPDLayout.SetLayouts(MPDLayout[] layouts)
        {
            Layouts = layouts;
        }

        /// <summary>
        /// Ignores a layout equal to the current one or needing more views than Program.MaxViews.
        /// Otherwise it stores the layout and rebuilds the views.
        /// </summary>
        void IMPDLayout.SetLayout(MPDLayout layout)
        {
            m_layoutChangeIndicator = 0;
            if (layout.Equals(CurrentLayout))
                return;

            if (layout.Count > Program.MaxViews)
                return;

            CurrentLayout = layout;
            LayoutViews();
        }

        /// <summary>
        /// An unknown name is ignored with no change. A known one goes through the layout overload,
        /// which repeats the size check.
        /// </summary>
        void IMPDLayout.SetLayout(string name)
        {
            m_layoutChangeIndicator = 0;
            MPDLayout layout = GetLayout(name);
            if (layout == null)
                return;

            if (layout.Count > Program.MaxViews)
                return;

            (this as IMPDLayout).SetLayout(layout);
        }

        /// <summary>
        /// Returns the first layout whose name matches exactly, with a case-sensitive comparison,
        /// or null.
        /// </summary>
        private MPDLayout GetLayout(string name)
        {
            foreach (MPDLayout lay in Layouts)
            {
                if (lay.Name == name)
                    return lay;
            }

            return null;
        }

        MPDLayout IMPDLayout.GetLayout() => CurrentLayout;
        MPDLayout IMPDLayout.GetLayout(string name) => GetLayout(name);

        #endregion

        #region IMPDControl Members

        /// <summary>
        /// An index outside the panel returns the default MPDDevice rather than throwing.
        /// </summary>
        public MPDDevice GetCurrentDevice(int view)
        {
            if (InvokeRequired)
                return (MPDDevice)Invoke(new GetCurrentDeviceDelegate(GetCurrentDevice), new object[] { view });

            try
            {
                MPDDevice result = default(MPDDevice);
                if ((view < 0) || (view >= GetViewCount))
                    return result;
                result = GetViewAt(view).GetCurrentDevice();
                return result;
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("No such view");
            }
        }
        /// <summary>
        /// Returns the first view without a valid device. When all are busy and AutomaticLayout is
        /// on, it enables the layout timer, grows to the next bigger uniform layout and searches
        /// again. If no bigger layout exists, SetLayout sees an equal layout and returns, so the
        /// result is -1.
        /// </summary>
        public int GetVacantView()
        {
            if (InvokeRequired)
                return (int)Invoke(new GetVacantViewDelegate(GetVacantView));
            for (int i = 0; i < GetViewCount; i++)
            {
                MPDDevice device = GetViewAt(i).GetCurrentDevice();
                if (!device.IsValid)
                {
                    return i;
                }
            }
            if (m_settings.GetValue("AutomaticLayout", "false").ToLower().ToLower() == "true")
            {
                m_layoutTimer.Enabled = true;
                (this as IMPDLayout).SetLayout(NextBiggerLayout(CurrentLayout));
                for (int j = 0; j < GetViewCount; j++)
                {
                    if (!GetViewAt(j).GetCurrentDevice().IsValid)
                    {
                        return j;
                    }
                }
            }
            return -1;
        }
        public int GetTotalViews()
        {
            if (InvokeRequired)
                return (int)Invoke(new GetTotalViewsDelegate(GetTotalViews));
            return GetViewCount;
        }
        public int GetActiveViews()
        {
            if (InvokeRequired)
                return (int)Invoke(new GetActiveViewsDelegate(GetActiveViews));
            int c = 0;
            for (int i = 0; i < GetViewCount; i++)
            {
                if (GetViewAt(i).GetCurrentDevice().IsValid)
                    c++;
            }
            return c;
        }
        public byte[] GetSnapshot(int view)
        {
            if (InvokeRequired)
                return (byte[])Invoke(new GetSnapShotDelegate(GetSnapshot), new object[] { view });
            try
            {
                return GetViewAt(view).GetSnapshot();
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("Invalid view specified");
            }
        }
        /// <summary>
        /// Compares devices with IsSame and returns the first matching view index, or -1.
        /// </summary>
        public int FindViewContaining(MPDDevice device)
        {
            if (InvokeRequired)
                return (int)Invoke(new FindViewContainingDelegate(FindViewContaining), new object[] { device });
            for (int i = 0; i < GetViewCount; i++)
            {
                if (GetViewAt(i).GetCurrentDevice().IsSame(device))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Queued asynchronously when called off the UI thread, so remote callers get no result. A
        /// negative view means "pick a vacant one". An index past the panel sets a No Space
        /// warning. If no vacant view exists, the view stays -1, and the thrown
        /// IndexOutOfRangeException is caught below, so the request is dropped silently.
        /// </summary>
        public void Connect(int view, MPDDevice dev, bool persist)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ConnectDelegate(Connect), new object[] { view, dev, persist });
                return;
            }

            View v = null;

            try
            {
                // A CPU overload only records a warning, which the monitor timer shows, and the
                // connection is refused.
                if (m_allowConnection == false)
                {
                    // can't connect handled by overload
                    m_warnMessage = "CPU Overload!";
                    m_warnUser = true;
                    return;
                }

                if (view < 0)
                    view = GetVacantView();

                if (view >= GetViewCount)
                {
                    m_warnMessage = "No Space!";
                    m_warnUser = true;

                    return;
                }

                if (view < 0)
                    throw new IndexOutOfRangeException();

                v = GetViewAt(view);
                v.Connect(dev, persist);
            }
            catch (IndexOutOfRangeException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Also queued when off the UI thread. An index outside the panel is ignored rather than
        /// reported.
        /// </summary>
        public void Disconnect(int view)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DisconnectDelegate(Disconnect), new object[] { view });
                return;
            }

            View v = null;

            try
            {
                if ((view < 0) || (view >= GetViewCount))
                    return;

                v = GetViewAt(view);
                v.Disconnect();
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("Invalid view specified");
            }
        }
        #endregion

        #region IMPDModule Members

        string IMPDModule.Name => "Multiplatform Decoder";
        string IMPDModule.Description => "Provides the base modules of control, layout and salvo.";
        /// <summary>
        /// Start and Stop do nothing, and Started always reports true.
        /// </summary>
        void IMPDModule.Start()
        {
        }

        void IMPDModule.Stop()
        {
        }

        bool IMPDModule.Started => true;
        #endregion

        #region IMPDDevice Members

        /// <summary>
        /// Stores the device, then rebuilds the Cameras and Device Config buttons. Those builders
        /// requeue themselves onto the UI thread for remote callers.
        /// </summary>
        void IMPDDevice.AddDevice(MPDDevice device)
        {
            m_devices.Add(device);
            BuildDeviceButtons();
            BuildConfigButtons();
        }

        void IMPDDevice.RemoveDevice(string id)
        {
            m_devices.Remove(id);
            BuildDeviceButtons();
            BuildConfigButtons();
        }

        /// <summary>
        /// Builds a new list, so adding or removing entries in it leaves the store's collection
        /// unchanged.
        /// </summary>
        List<MPDDevice> IMPDDevice.ListDevices()
        {
            List<MPDDevice> list = new List<MPDDevice>();

            foreach (MPDDevice dev in m_devices.Devices)
                list.Add(dev);

            return list;
        }

        /// <summary>
        /// Matches Target exactly and returns the first hit, or the default MPDDevice when nothing
        /// matches.
        /// </summary>
        MPDDevice IMPDDevice.GetDevice(string target)
        {
            foreach (MPDDevice dev in m_devices.Devices)
            {
                if (dev.Target == target)
                    return dev;
            }

            return default(MPDDevice);
        }

        MPDDevice IMPDDevice.GetDeviceFromID(string id) => m_devices.GetDevice(id);
        #endregion

        /// <summary>
        /// Shows the menu panel, makes the cursor visible for mouse users, and restarts the
        /// 10-second auto-hide.
        /// </summary>
        private void ShowMenu()
        {
            m_menuSplit.Panel2Collapsed = false;

            // in case someone turns up the mouse!
            if (m_cursorVisable == false)
            {
                Cursor.Show();
                m_cursorVisable = true;
            }

            ExtendMenuPeriod();
        }

        private void HideMenu()
        {
            m_menuSplit.Panel2Collapsed = true;

            if (m_cursorVisable == true)
            {
                Cursor.Hide();
                m_cursorVisable = false;
            }
        }

        /// <summary>
        /// Builds the Cameras, Layouts, Device Config and Help slides in that order, with layout
        /// suspended. The form starts with the Help slide expanded and the menu shown.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            m_menuSplit.Panel2.SuspendLayout();
            m_slideDevices = new SlidePanel();
            m_slideDevices.Width = m_flow.Width;
            m_slideDevices.Dock = DockStyle.Fill;
            m_slideDevices.Text = "Cameras";
            m_slideDevices.OnClicked += OnMenuClicked;
            BuildDeviceButtons();
            m_flow.AddSlidePanel(m_slideDevices);

            m_slideLayouts = new SlidePanel();
            m_slideLayouts.WrapContents = true;
            m_slideLayouts.FlowDirection = FlowDirection.LeftToRight;
            m_slideLayouts.Width = m_flow.Width;
            m_slideLayouts.Dock = DockStyle.Fill;
            m_slideLayouts.Text = "Layouts";
            m_slideLayouts.OnClicked += OnMenuClicked;
            BuildLayoutButtons();
            m_flow.AddSlidePanel(m_slideLayouts);

            m_slideConfig = new SlidePanel();
            m_slideConfig.Width = m_flow.Width;
            m_slideConfig.Dock = DockStyle.Fill;
            m_slideConfig.Text = "Device Config";
            m_slideConfig.OnClicked += OnMenuClicked;
            BuildConfigButtons();
            m_flow.AddSlidePanel(m_slideConfig);

            m_slideHelp = new SlidePanel();
            m_flow.AddSlidePanel(m_slideHelp);
            m_slideHelp.FlowDirection = FlowDirection.TopDown;
            m_slideHelp.Width = m_flow.Width;
            m_slideHelp.Dock = DockStyle.Fill;
            m_slideHelp.Text = "Help";
            m_slideHelp.OnClicked += OnMenuClicked;
            m_slideHelp.WrapContents = true;
            BuildHelpPanel();
            m_menuSplit.Panel2.ResumeLayout();

            m_slideHelp.Expanded = true;

            ShowMenu();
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
        /// m_split stacks m_menuSplit above the 20-pixel warning label. m_menuSplit puts the layout
        /// panel on the left and the collapsed menu panel on the right. Removing a view from
        /// m_layout triggers OnControlRemoved, and the timers are wired to their tick handlers
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            m_layout = new RCLayoutPanel();
            m_layoutTimer = new System.Windows.Forms.Timer(components);
            m_monitorTimer = new System.Windows.Forms.Timer(components);
            m_warnLabel = new Label();
            m_split = new SplitContainer();
            m_menuSplit = new SplitContainer();
            m_split.Panel1.SuspendLayout();
            m_split.Panel2.SuspendLayout();
            m_split.SuspendLayout();
            m_menuSplit.Panel1.SuspendLayout();
            m_menuSplit.SuspendLayout();
            SuspendLayout();
            //
            // m_layout
            //
            m_layout.BackColor = Color.Black;
            m_layout.Dock = DockStyle.Fill;
            m_layout.Location = new Point(0, 0);
            m_layout.Name = "m_layout";
            m_layout.Size = new Size(800, 667);
            m_layout.TabIndex = 0;
            m_layout.ControlRemoved += new ControlEventHandler(OnControlRemoved);
            //
            // m_layoutTimer
            //
            m_layoutTimer.Interval = DECISION_TIMER_DWELL;
            m_layoutTimer.Tick += new EventHandler(OnLayoutTimerElapsed);
            //
            // m_monitorTimer
            //
            m_monitorTimer.Interval = 10000;
            m_monitorTimer.Tick += new EventHandler(OnMonitorTimer);
            //
            // m_warnLabel
            //
            m_warnLabel.Dock = DockStyle.Bottom;
            m_warnLabel.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Point, 0);
            m_warnLabel.ForeColor = Color.Red;
            m_warnLabel.Location = new Point(0, 12);
            m_warnLabel.Name = "m_warnLabel";
            m_warnLabel.Size = new Size(800, 20);
            m_warnLabel.TabIndex = 1;
            m_warnLabel.Text = "Please Wait!";
            //
            // m_split
            //
            m_split.Dock = DockStyle.Fill;
            m_split.Location = new Point(0, 0);
            m_split.Name = "m_split";
            m_split.Orientation = Orientation.Horizontal;
            m_split.Panel1.Controls.Add(m_menuSplit);
            m_split.Panel2.Controls.Add(m_warnLabel);
            m_split.Panel2MinSize = 20;
            m_split.Size = new Size(800, 700);
            m_split.SplitterDistance = 667;
            m_split.SplitterWidth = 1;
            m_split.TabIndex = 2;
            //
            // m_menuSplit
            //
            m_menuSplit.Dock = DockStyle.Fill;
            m_menuSplit.FixedPanel = FixedPanel.Panel2;
            m_menuSplit.IsSplitterFixed = true;
            m_menuSplit.Location = new Point(0, 0);
            m_menuSplit.Name = "m_menuSplit";
            m_menuSplit.Panel1.Controls.Add(m_layout);
            m_menuSplit.Panel2Collapsed = true;
            m_menuSplit.Size = new Size(800, 667);
            m_menuSplit.SplitterDistance = 450;
            m_menuSplit.SplitterWidth = 1;
            m_menuSplit.TabIndex = 1;
            //
            // MainForm
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            ClientSize = new Size(800, 700);
            Controls.Add(m_split);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            Name = "MainForm";
            StartPosition = FormStartPosition.Manual;
            Text = "VideoWall";
            Load += new EventHandler(OnLoad);
            m_split.Panel1.ResumeLayout(false);
            m_split.Panel2.ResumeLayout(false);
            m_split.ResumeLayout(false);
            m_menuSplit.Panel1.ResumeLayout(false);
            m_menuSplit.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Delegate types for marshalling remote calls and view events onto the UI thread with
        /// Invoke or BeginInvoke.
        /// </summary>
        private delegate void ConnectDelegate(int view, MPDDevice dev, bool persist);
        private delegate void DisconnectDelegate(int view);
        private delegate int FindViewContainingDelegate(MPDDevice device);
        private delegate int GetActiveViewsDelegate();
        private delegate MPDDevice GetCurrentDeviceDelegate(int view);
        private delegate byte[] GetSnapShotDelegate(int view);
        private delegate MPDStatus GetStatusDelegate(bool capture);
        private delegate int GetTotalViewsDelegate();
        private delegate void SpotDelegate(int view);
        private delegate int GetVacantViewDelegate();
        private delegate void BuildButtonsDelegate();
    }
}
