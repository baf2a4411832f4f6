/*
 * Shows one alarm as a clickable, colour-coded button and turns pointer gestures into alarm
 * actions. Setting Alarm, DeviceRaisedAlarm or AssocCamera calls UpdateAppearance. It picks
 * colours and an icon from the alarm's status, then fills the text, count and tooltip through
 * FormatMainText and FormatToolTip. The inner panel, both labels and the picture box share one set
 * of mouse handlers. A left click there selects the alarm and then tries to acknowledge it, and a
 * left-button drag past a small threshold drags the associated camera. Acknowledge and close may
 * first ask for a comment in a dialog, which handlers of the raised events can read through
 * Comment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.Manager;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Clickable alarm indicator. Its colours, icon, count and tooltip follow the bound alarm's
    /// status. Acknowledge, close and select are raised as named events through CallEventAsync, and
    /// dragging starts a drag of the associated camera.
    /// </summary>
    public class AlarmButton : RCAsyncControl
    {
        /// <summary>
        /// These keys are passed both to AddHandler/RemoveHandler in the event accessors and to
        /// CallEventAsync when raising, so each event's key must be the same in both places.
        /// </summary>
        private const string AlarmAckEvent = "AlarmAckEvent";
        private const string AlarmCloseEvent = "AlarmCloseEvent";
        private const string AlarmSelectedEvent = "AlarmSelectedEvent";
        /// <summary>
        /// Pixels the pointer must move on either axis, with the left button held, before a drag
        /// starts; for example, moving from (5,5) to (16,5) starts a drag because 11 &gt; 10.
        /// </summary>
        private const int DragThreshold = 10;

        /// <summary>
        /// Holds the tooltip and is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The enabled state of both menu items is recomputed from the alarm status each time the
        /// menu pops up.
        /// </summary>
        private System.Windows.Forms.MenuItem menuAck;
        private System.Windows.Forms.MenuItem menuClose;
        private System.Windows.Forms.ContextMenu m_contextMenu;
        /// <summary>
        /// Its text is applied separately to each child through SetToolTip.
        /// </summary>
        private System.Windows.Forms.ToolTip m_toolTip;
        /// <summary>
        /// Third cell of the inner panel; it shows the alarm count only when the count is above 1.
        /// </summary>
        private System.Windows.Forms.Label m_countLabel;
        /// <summary>
        /// Outer panel whose back colour is exposed as BorderColor; the inner panel sits inside it.
        /// </summary>
        private System.Windows.Forms.Panel m_backPanel;
        /// <summary>
        /// Inner table with the icon in column 0, the main text in column 1 and the count in column
        /// 2; its back colour is what the BackColor setter changes.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel m_frontPanel;
        private System.Windows.Forms.Label m_mainLabel;
        private System.Windows.Forms.PictureBox m_picBox;

        /// <summary>
        /// False by default, so acknowledging raises AlarmAck at once without showing the comment
        /// dialog.
        /// </summary>
        private bool m_enforceAckUserData;
        /// <summary>
        /// Closing asks for a comment by default, while acknowledging does not.
        /// </summary>
        private bool m_enforceCloseUserData = true;
        /// <summary>
        /// The displayed alarm. When it is null, UpdateAppearance returns before FormatMainText and
        /// FormatToolTip, which both dereference it.
        /// </summary>
        private RCAlarm m_alarm;
        /// <summary>
        /// Device that raised the alarm. It is optional and feeds the complex-alarm text, the
        /// tooltip and the AssocCamera fallback.
        /// </summary>
        private RCDevice m_device;
        /// <summary>
        /// Explicitly assigned camera; AssocCamera falls back to m_device when this is null.
        /// </summary>
        private RCDevice m_assocCam;
        /// <summary>
        /// Comment entered in the dialog. It is reset to null at the start of every acknowledge or
        /// close attempt and stays null if no dialog is required or the dialog is cancelled.
        /// </summary>
        private string m_userData;
        /// <summary>
        /// True from a left-button press until its release or until the pointer leaves a child;
        /// drags can start only while it is set.
        /// </summary>
        private bool m_mouseDown;
        /// <summary>
        /// (-1,-1) means no press has been recorded yet; it is overwritten on every left-button
        /// press.
        /// </summary>
        private Point m_mouseDownPos = new Point(-1, -1);
        /// <summary>
        /// Border colours swapped in by the mouse enter and leave handlers.
        /// </summary>
        private Color m_mouseOverColor;
        private Color m_mouseLeaveColor;
        /// <summary>
        /// Per-status colours; UpdateAppearance chooses one pair by Alarm.Status.
        /// </summary>
        private Color m_unackBackColor;
        private Color m_ackBackColor;
        private Color m_closedBackColor;
        private Color m_unackForeColor;
        private Color m_ackForeColor;
        private Color m_closedForeColor;
        /// <summary>
        /// Per-status icons shown in the picture box.
        /// </summary>
        private Image m_unAckImage;
        private Image m_ackImage;
        private Image m_closedImage;

        /// <summary>
        /// Builds the child layout and applies localized layout values from resources. The inner
        /// panel, both labels and the picture box are wired to the same six mouse handlers, so the
        /// whole surface behaves as one button. The context menu is attached to the inner panel and
        /// both labels. The control also accepts drag-over feedback for device data.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmButton));
            this.m_contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuAck = new System.Windows.Forms.MenuItem();
            this.menuClose = new System.Windows.Forms.MenuItem();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_countLabel = new System.Windows.Forms.Label();
            this.m_backPanel = new System.Windows.Forms.Panel();
            this.m_frontPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_mainLabel = new System.Windows.Forms.Label();
            this.m_picBox = new System.Windows.Forms.PictureBox();
            this.m_backPanel.SuspendLayout();
            this.m_frontPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuAck,
                this.menuClose});
            this.m_contextMenu.Popup += new System.EventHandler(this.OnMenuPopup);
            // 
            // menuAck
            // 
            this.menuAck.DefaultItem = true;
            resources.ApplyResources(this.menuAck, "menuAck");
            this.menuAck.Index = 0;
            this.menuAck.Click += new System.EventHandler(this.OnAckAlarm);
            // 
            // menuClose
            // 
            resources.ApplyResources(this.menuClose, "menuClose");
            this.menuClose.Index = 1;
            this.menuClose.Click += new System.EventHandler(this.OnCloseAlarm);
            // 
            // m_toolTip
            // 
            this.m_toolTip.AutomaticDelay = 300;
            this.m_toolTip.AutoPopDelay = 5000;
            this.m_toolTip.InitialDelay = 300;
            this.m_toolTip.ReshowDelay = 60;
            // 
            // m_countLabel
            // 
            resources.ApplyResources(this.m_countLabel, "m_countLabel");
            this.m_countLabel.ContextMenu = this.m_contextMenu;
            this.m_countLabel.Name = "m_countLabel";
            this.m_countLabel.MouseLeave += new System.EventHandler(this.OnButtonMouseLeave);
            this.m_countLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseMove);
            this.m_countLabel.Click += new System.EventHandler(this.OnButtonClick);
            this.m_countLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseDown);
            this.m_countLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseUp);
            this.m_countLabel.MouseEnter += new System.EventHandler(this.OnButtonMouseEnter);
            // 
            // m_backPanel
            // 
            this.m_backPanel.Controls.Add(this.m_frontPanel);
            resources.ApplyResources(this.m_backPanel, "m_backPanel");
            this.m_backPanel.Name = "m_backPanel";
            // 
            // m_frontPanel
            // 
            resources.ApplyResources(this.m_frontPanel, "m_frontPanel");
            this.m_frontPanel.ContextMenu = this.m_contextMenu;
            this.m_frontPanel.Controls.Add(this.m_countLabel, 2, 0);
            this.m_frontPanel.Controls.Add(this.m_mainLabel, 1, 0);
            this.m_frontPanel.Controls.Add(this.m_picBox, 0, 0);
            this.m_frontPanel.Name = "m_frontPanel";
            this.m_frontPanel.MouseLeave += new System.EventHandler(this.OnButtonMouseLeave);
            this.m_frontPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseMove);
            this.m_frontPanel.Click += new System.EventHandler(this.OnButtonClick);
            this.m_frontPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseDown);
            this.m_frontPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseUp);
            this.m_frontPanel.MouseEnter += new System.EventHandler(this.OnButtonMouseEnter);
            // 
            // m_mainLabel
            // 
            resources.ApplyResources(this.m_mainLabel, "m_mainLabel");
            this.m_mainLabel.ContextMenu = this.m_contextMenu;
            this.m_mainLabel.Name = "m_mainLabel";
            this.m_mainLabel.MouseLeave += new System.EventHandler(this.OnButtonMouseLeave);
            this.m_mainLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseMove);
            this.m_mainLabel.Click += new System.EventHandler(this.OnButtonClick);
            this.m_mainLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseDown);
            this.m_mainLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseUp);
            this.m_mainLabel.MouseEnter += new System.EventHandler(this.OnButtonMouseEnter);
            // 
            // m_picBox
            // 
            resources.ApplyResources(this.m_picBox, "m_picBox");
            this.m_picBox.Image = Properties.Resources.alarm_new;
            this.m_picBox.Name = "m_picBox";
            this.m_picBox.TabStop = false;
            this.m_picBox.MouseLeave += new System.EventHandler(this.OnButtonMouseLeave);
            this.m_picBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseMove);
            this.m_picBox.Click += new System.EventHandler(this.OnButtonClick);
            this.m_picBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseDown);
            this.m_picBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnButtonMouseUp);
            this.m_picBox.MouseEnter += new System.EventHandler(this.OnButtonMouseEnter);
            // 
            // AlarmButton
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.m_backPanel);
            this.DoubleBuffered = true;
            this.Name = "AlarmButton";
            resources.ApplyResources(this, "$this");
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.m_backPanel.ResumeLayout(false);
            this.m_frontPanel.ResumeLayout(false);
            this.m_frontPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picBox)).EndInit();
            this.ResumeLayout(false);
        }

        public AlarmButton(IContainer container)
        {
            // Registering with the container lets the container dispose this control along with
            // its other components.
            container.Add(this);
            // Runs before SetupDefaults, because SetupDefaults writes colours into the panels
            // created here.
            InitializeComponent();

            SetupDefaults();
        }

        public AlarmButton()
        {
            // Same order as the other constructor: children first, then defaults.
            InitializeComponent();

            SetupDefaults();
        }

        // Properties.
        public Image UnacknowledgedImage
        {
            // Stored only; a new image shows up at the next UpdateAppearance for an unacknowledged
            // alarm.
            get
            {
                return m_unAckImage;
            }
            set
            {
                m_unAckImage = value;
            }
        }

        public Image AcknowledgedImage
        {
            get
            {
                return m_ackImage;
            }
            set
            {
                m_ackImage = value;
            }
        }

        public Image ClosedImage
        {
            get
            {
                return m_closedImage;
            }
            set
            {
                m_closedImage = value;
            }
        }

        /// <summary>
        /// Passes straight through to the base control; UpdateAppearance sets it from the status
        /// colours.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        /// <summary>
        /// The setter colours only the inner panel, so the getter does not return what was set. The
        /// outer panel stays visible around it as the border.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                m_frontPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Changed on every mouse enter and leave, so a value set here lasts only until the pointer
        /// next crosses a child.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return m_backPanel.BackColor;
            }
            set
            {
                m_backPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Read by OnButtonMouseEnter; a change takes effect on the next enter.
        /// </summary>
        public Color MouseOverBorderColor
        {
            get
            {
                return m_mouseOverColor;
            }
            set
            {
                m_mouseOverColor = value;
            }
        }

        public Color MouseLeaveBorderColor
        {
            get
            {
                return m_mouseLeaveColor;
            }
            set
            {
                m_mouseLeaveColor = value;
            }
        }

        /// <summary>
        /// Like the other status colours, this is only stored. It is applied by the next
        /// UpdateAppearance call or, for the unacknowledged pair, by SetupDefaults.
        /// </summary>
        public Color UnacknowledgedBackColor
        {
            get
            {
                return m_unackBackColor;
            }
            set
            {
                m_unackBackColor = value;
            }
        }

        public Color UnacknowledgedForeColor
        {
            get
            {
                return m_unackForeColor;
            }
            set
            {
                m_unackForeColor = value;
            }
        }

        public Color AcknowledgedBackColor
        {
            get
            {
                return m_ackBackColor;
            }
            set
            {
                m_ackBackColor = value;
            }
        }

        public Color AcknowledgedForeColor
        {
            get
            {
                return m_ackForeColor;
            }
            set
            {
                m_ackForeColor = value;
            }
        }

        public Color ClosedBackColor
        {
            get
            {
                return m_closedBackColor;
            }
            set
            {
                m_closedBackColor = value;
            }
        }

        public Color ClosedForeColor
        {
            get
            {
                return m_closedForeColor;
            }
            set
            {
                m_closedForeColor = value;
            }
        }

        /// <summary>
        /// The alarm whose status, count and event drive the whole display.
        /// </summary>
        public RCAlarm Alarm
        {
            get
            {
                return m_alarm;
            }
            set
            {
                m_alarm = value;
                // Every assignment refreshes the display; null shows the "no alarm" state.
                UpdateAppearance();
            }
        }

        [DefaultValue(null)]
        [Browsable(true)]
        public RCDevice DeviceRaisedAlarm
        {
            get
            {
                return m_device;
            }
            set
            {
                m_device = value;
                // Refresh is needed because the device name appears in the main text of complex
                // alarms and in the tooltip.
                UpdateAppearance();
            }
        }

        [Browsable(true)]
        [DefaultValue(null)]
        public RCDevice AssocCamera
        {
            get
            {
                // With no explicit camera, the raising device is used when it is itself a camera,
                // so camera alarms can be dragged without extra setup.
                if (m_assocCam == null)
                {
                    // The type comparison is exact and case-sensitive.
                    if ((m_device != null) && (m_device.DeviceType == "PelviVel.Devices.Type.Camera"))
                    {
                        return m_device;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return m_assocCam;
                }
            }
            set
            {
                // Assigning null throws NullReferenceException here rather than ArgumentException.
                if (value.DeviceType != "PelviVel.Devices.Type.Camera")
                {
                    throw new ArgumentException("Must be assigned to a camera device", "AssocCamera");
                }
                m_assocCam = value;
                // A changed camera alters the main text and tooltip through HasAssocCamera.
                UpdateAppearance();
            }
        }

        /// <summary>
        /// When true, acknowledging shows AlarmForm first, and cancelling it suppresses the
        /// AlarmAck event.
        /// </summary>
        public bool EnforceAckComment
        {
            get
            {
                return m_enforceAckUserData;
            }
            set
            {
                m_enforceAckUserData = value;
            }
        }

        /// <summary>
        /// When true, which is the default, closing shows AlarmForm first, and cancelling it
        /// suppresses the AlarmClose event.
        /// </summary>
        public bool EnforceCloseComment
        {
            get
            {
                return m_enforceCloseUserData;
            }
            set
            {
                m_enforceCloseUserData = value;
            }
        }

        /// <summary>
        /// Holds the comment from the most recent acknowledge or close attempt, for handlers of
        /// AlarmAck and AlarmClose to read.
        /// </summary>
        public string Comment
        {
            get
            {
                return m_userData;
            }
        }

        // Events.
        public event EventHandler AlarmAck
        {
            add
            {
                // OnAckAlarm raises this event with the same key once its checks, and any required
                // comment dialog, pass.
                AddHandler(AlarmAckEvent, value);
            }
            remove
            {
                RemoveHandler(AlarmAckEvent, value);
            }
        }

        public event EventHandler AlarmClose
        {
            add
            {
                AddHandler(AlarmCloseEvent, value);
            }
            remove
            {
                RemoveHandler(AlarmCloseEvent, value);
            }
        }

        public event EventHandler AlarmSelected
        {
            add
            {
                // Raised by every left click on the surface, whether or not an acknowledge
                // follows.
                AddHandler(AlarmSelectedEvent, value);
            }
            remove
            {
                RemoveHandler(AlarmSelectedEvent, value);
            }
        }

        /// <summary>
        /// Overrides painting only to suspend the inner panel's layout around the base paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Layout of the inner panel is deferred during base painting and redone afterwards.
            this.m_frontPanel.SuspendLayout();
            base.OnPaint(e);
            this.m_frontPanel.ResumeLayout(true);
        }

        /// <summary>
        /// Called by both constructors. Calling it again later resets all customised colours and
        /// images to these defaults.
        /// </summary>
        protected void SetupDefaults()
        {
            MouseOverBorderColor = Color.SkyBlue;
            MouseLeaveBorderColor = Color.Gray;

            UnacknowledgedBackColor = Color.Red;
            AcknowledgedBackColor = Color.Gold;
            ClosedBackColor = Color.YellowGreen;

            UnacknowledgedForeColor = Color.White;
            AcknowledgedForeColor = Color.Black;
            ClosedForeColor = Color.White;

            UnacknowledgedImage = Properties.Resources.alarm_new;
            AcknowledgedImage = Properties.Resources.alarm_acked;
            ClosedImage = Properties.Resources.alarm_closed;

            // This runs after InitializeComponent, so the starting look is the unacknowledged
            // style with the normal border.
            BackColor = UnacknowledgedBackColor;
            ForeColor = UnacknowledgedForeColor;
            BorderColor = MouseLeaveBorderColor;
        }

        /// <summary>
        /// Called from the Alarm, DeviceRaisedAlarm and AssocCamera setters. It reads the alarm's
        /// status strings, so a status change on an already bound alarm is not shown until one of
        /// these setters runs again.
        /// </summary>
        protected void UpdateAppearance()
        {
            // Check if we have valid current alarm.
            if (m_alarm == null)
            {
                // The count label and colours are left as they were for the previous alarm; only
                // the back colour, icon, text and tooltip are reset.
                this.BackColor = SystemColors.Control;
                m_picBox.Image = null;
                m_mainLabel.Text = Properties.Resources.AlarmButtonNoAlarmInfo;
                SetToolTip(null);

                return;
            }

            // A count of 1 or less leaves the count cell empty; for example, a count of 3 shows
            // "3".
            if (m_alarm.AlarmCount > 1)
            {
                // The count is written as plain digits, for example 12 gives "12".
                m_countLabel.Text = String.Format("{0}", m_alarm.AlarmCount);
            }
            else
            {
                m_countLabel.Text = null;
            }

            // Text and tooltip are built before the status switch and do not depend on the colour
            // branch taken.
            m_mainLabel.Text = FormatMainText();
            SetToolTip(FormatToolTip());

            switch (m_alarm.Status)
            {
                // These status strings must match what the alarm reports exactly. Any other value
                // falls back to system colours and no icon.
                case "Unacknowledged":
                    ForeColor = UnacknowledgedForeColor;
                    BackColor = UnacknowledgedBackColor; ;
                    m_picBox.Image = UnacknowledgedImage;
                    break;
                case "Acknowledged":
                    ForeColor = AcknowledgedForeColor;
                    BackColor = AcknowledgedBackColor;
                    m_picBox.Image = AcknowledgedImage;
                    break;
                case "Handled":
                    ForeColor = ClosedForeColor;
                    BackColor = ClosedBackColor;
                    m_picBox.Image = ClosedImage;
                    break;
                default:
                    ForeColor = SystemColors.ControlText;
                    BackColor = SystemColors.Control;
                    m_picBox.Image = null;
                    break;
            }
        }

        protected string FormatMainText()
        {
            // The event time is converted from UTC to this machine's local time, not taken as the
            // site's local time.
            DateTime timestamp = m_alarm.Event.Timestamp.UniversalTime.ToLocalTime();
            StringBuilder sb = new StringBuilder();

            // Appending a DateTime uses its default string form for the current culture.
            sb.Append(timestamp);
            // Complex alarms show the raising device's name in place of their event type.
            if (m_alarm.Event.EventType != RCConst.CoreEvents.CustomEventName("ComplexAlarm"))
            {
                // For example, with a camera assigned that is not the raising device, the text
                // reads as the time, the localized event type, then " / " and the camera name.
                sb.AppendFormat(" {0}", RCConstLookup.GetLocalized(m_alarm.Event.EventType));
            }
            else
            {
                // A complex alarm with no raising device shows only the time and, if present, the
                // camera.
                if (HasMainDevice)
                {
                    sb.AppendFormat(" {0}", m_device.Name);
                }
            }
            if (HasAssocCamera)
            {
                sb.AppendFormat(" / {0}", m_assocCam.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats in two passes. First, the full tooltip resource is filled with sub-pattern
        /// resources, using an empty string for each part with no value. The result is then used as
        /// the format string for seven values in a fixed order: event type, device, camera, status,
        /// acknowledging users, closing users and site time. The resource parts must therefore
        /// refer to those indices.
        /// </summary>
        protected string FormatToolTip()
        {
            string strEventType = RCConstLookup.GetLocalized(m_alarm.Event.EventType);
            string strStatusDisplayed = RCConstLookup.GetLocalized(m_alarm.Status);
            // The full name is used here, while the main text uses the short Name.
            string strExtra0 = HasMainDevice ? m_device.FullName : null;
            string strExtra1 = HasAssocCamera ? m_assocCam.FullName : null;
            string strExtra2 = null;
            string strExtra3 = null;
            string strExtra4 = null;

            // Only the list matching the current status is shown. A handled alarm shows who closed
            // it, not who acknowledged it.
            if (m_alarm.Status == "Acknowledged")
            {
                foreach(string user in m_alarm.UsersAcked)
                {
                    if(strExtra2 == null)
                    {
                        strExtra2 = user;
                    }
                    else
                    {
                        // Users are joined with the resource separator; for users A, B and C the
                        // result is A, separator, B, separator, C.
                        strExtra2 += Properties.Resources.AlarmButtonTooltipUserSeparator + user;
                    }
                }
            }
            if (m_alarm.Status == "Handled")
            {
                foreach (string user in m_alarm.UsersHandled)
                {
                    if (strExtra3 == null)
                    {
                        strExtra3 = user;
                    }
                    else
                    {
                        strExtra3 += Properties.Resources.AlarmButtonTooltipUserSeparator + user;
                    }
                }
            }

            // When the site's local time differs from this machine's conversion of the UTC time,
            // the site time is added to the tooltip. For example, UTC 10:00 shown here as 11:00
            // while the site reports 12:00 adds "12:00".
            DateTime timestampLocalSite = m_alarm.Event.Timestamp.LocalTime;
            DateTime timestampUtc = m_alarm.Event.Timestamp.UniversalTime;
            DateTime timestampUtcAsLocal = timestampUtc.ToLocalTime();
            // Equal times leave strExtra4 null, and its sub-pattern is then replaced by an empty
            // string.
            if (timestampLocalSite != timestampUtcAsLocal)
            {
                strExtra4 = String.Format("{0} {1}",
                    timestampLocalSite.ToShortDateString(),
                    timestampLocalSite.ToLongTimeString());
            }

            // Build the pattern from the parts that have a value.
            string pattern = String.Format(
                Properties.Resources.AlarmButtonTooltipPatternFull,
                Properties.Resources.AlarmButtonTooltipPattern0_EventType,
                strExtra0 != null ? Properties.Resources.AlarmButtonTooltipPattern1_DevName : "",
                strExtra1 != null ? Properties.Resources.AlarmButtonTooltipPattern2_AssocCam : "",
                Properties.Resources.AlarmButtonTooltipPattern3_AlarmState,
                strExtra2 != null ? Properties.Resources.AlarmButtonTooltipPattern4_AckedBy : "",
                strExtra3 != null ? Properties.Resources.AlarmButtonTooltipPattern5_ClosedBy : "",
                strExtra4 != null ? Properties.Resources.AlarmButtonTooltipPattern6_TimeAtSite : "");

            // Values whose sub-pattern was dropped are still passed, but nothing in the pattern
            // refers to them.
            string text = String.Format(
                pattern,
                strEventType,
                strExtra0,
                strExtra1,
                strStatusDisplayed,
                strExtra2,
                strExtra3,
                strExtra4);

            return text;
        }

        /// <summary>
        /// Passing null is how UpdateAppearance clears the tooltip when no alarm is bound.
        /// </summary>
        protected void SetToolTip(string text)
        {
            // The tooltip is set on every child control because the child controls cover the
            // control's whole surface.
            m_toolTip.SetToolTip(m_picBox, text);
            m_toolTip.SetToolTip(m_frontPanel, text);
            m_toolTip.SetToolTip(m_mainLabel, text);
            m_toolTip.SetToolTip(m_countLabel, text);
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base disposal.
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
        /// True whenever a raising device is set, whatever its type.
        /// </summary>
        private bool HasMainDevice
        {
            get
            {
                return m_device != null;
            }
        }

        /// <summary>
        /// Checks the m_assocCam field rather than the AssocCamera getter, so a camera that is only
        /// the raising device is not appended. For example, device ID 5 with assigned camera ID 5
        /// gives false, and camera ID 7 gives true.
        /// </summary>
        private bool HasAssocCamera
        {
            get
            {
                // A camera that is also the raising device is not shown a second time.
                return ((m_assocCam != null) && (!HasMainDevice || (m_device.DeviceID != m_assocCam.DeviceID)));
            }
        }

        /// <summary>
        /// Wired to the inner panel, both labels and the picture box. Right clicks do nothing here,
        /// and the context menu handles them instead.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            // The cast assumes every Click comes with MouseEventArgs; any other EventArgs gives
            // null and throws.
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                OnSelectAlarm(sender, e);
                // A left click selects the alarm and then tries to acknowledge it; the acknowledge
                // step does nothing unless the alarm is unacknowledged and the client may
                // acknowledge.
                OnAckAlarm(sender, e);
            }
        }

        /// <summary>
        /// With no alarm bound, the items also keep their enabled state from the last popup.
        /// </summary>
        private void OnMenuPopup(object sender, EventArgs e)
        {
            // For unknown statuses the menu items keep the enabled state from the last popup.
            if (m_alarm != null)
            {
                switch (m_alarm.Status)
                {
                    case "Unacknowledged":
                        // Permission is read from the shared alarm client at every popup, so a
                        // permission change shows on the next right click.
                        this.menuAck.Enabled = Program.AlarmClient.CanAckAlarm;
                        this.menuClose.Enabled = false;
                        break;
                    case "Acknowledged":
                        this.menuAck.Enabled = false;
                        this.menuClose.Enabled = Program.AlarmClient.CanCloseAlarm;
                        break;
                    case "Handled":
                        this.menuAck.Enabled = false;
                        this.menuClose.Enabled = false;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Raised without any check on the alarm or its status.
        /// </summary>
        private void OnSelectAlarm(object sender, EventArgs e)
        {
            CallEventAsync(AlarmSelectedEvent);
        }

        /// <summary>
        /// Reached from the menu, from a left click and after a drag whose drop accepted an effect.
        /// The same guards apply in all three cases.
        /// </summary>
        private void OnAckAlarm(object sender, EventArgs e)
        {
            if ((m_alarm == null)
                || (m_alarm.Status != "Unacknowledged")
                || (!Program.AlarmClient.CanAckAlarm))
            {
                return;
            }

            // Cleared before the dialog so a comment from an earlier attempt is never reported
            // with this one.
            m_userData = null;
            if (EnforceAckComment)
            {
                AlarmForm alarmForm = new AlarmForm();
                alarmForm.IsAckAlarm = true;
                alarmForm.StartPosition = FormStartPosition.Manual;
                // Opens the dialog at the control's position, converted into the parent form's
                // client coordinates.
                alarmForm.Location = ParentForm.PointToClient(Parent.PointToScreen(this.Location));
                // Any result other than OK abandons the acknowledge, leaves Comment null and
                // raises no event.
                if (alarmForm.ShowDialog(ParentForm) != DialogResult.OK)
                {
                    return;
                }
                m_userData = alarmForm.Comment;
            }

            CallEventAsync(AlarmAckEvent);
        }

        /// <summary>
        /// Mirrors OnAckAlarm, but uses the close flag and dialog mode and raises AlarmClose.
        /// </summary>
        private void OnCloseAlarm(object sender, EventArgs e)
        {
            // This is reached only from the menu, and the menu is enabled only for acknowledged
            // alarms the client may close. The status itself is not checked again here.
            m_userData = null;
            if (EnforceCloseComment)
            {
                AlarmForm alarmForm = new AlarmForm();
                alarmForm.IsCloseAlarm = true;
                alarmForm.StartPosition = FormStartPosition.Manual;
                alarmForm.Location = ParentForm.PointToClient(Parent.PointToScreen(this.Location));
                // Cancelling leaves Comment null and the alarm unclosed.
                if (alarmForm.ShowDialog(ParentForm) != DialogResult.OK)
                {
                    return;
                }
                m_userData = alarmForm.Comment;
            }

            CallEventAsync(AlarmCloseEvent);
        }

        /// <summary>
        /// Shows the offered effect only for data stored under the RCDevice type, the same key that
        /// OnButtonMouseMove uses. Other data keeps the default effect.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(RCDevice)))
            {
                e.Effect = e.AllowedEffect;
            }
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // Drops onto this control are shown as allowed by OnDragOver but are rejected on
            // release.
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Records the press in the coordinates of the child that raised it; OnButtonMouseMove
        /// measures movement from this point.
        /// </summary>
        private void OnButtonMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_mouseDown = true;
                m_mouseDownPos.X = e.X;
                m_mouseDownPos.Y = e.Y;
            }
        }

        /// <summary>
        /// Only the left button clears the press flag, matching the press that set it.
        /// </summary>
        private void OnButtonMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_mouseDown = false;
            }
        }

        /// <summary>
        /// Entering any of the four wired children highlights the border.
        /// </summary>
        private void OnButtonMouseEnter(object sender, EventArgs e)
        {
            this.BorderColor = MouseOverBorderColor;
        }

        private void OnButtonMouseLeave(object sender, EventArgs e)
        {
            // Leaving any child control clears the press, so a drag cannot start after the pointer
            // comes back in.
            m_mouseDown = false;
            this.BorderColor = MouseLeaveBorderColor;
        }

        /// <summary>
        /// Starts a camera drag once a held left press has moved more than DragThreshold pixels.
        /// The data carries the camera and a drag operation aimed at that camera at the alarm's UTC
        /// time. A drop that accepts one of the offered effects then triggers an acknowledge
        /// attempt.
        /// </summary>
        private void OnButtonMouseMove(object sender, MouseEventArgs e)
        {
            if (m_mouseDown == true)
            {
                if ((Math.Abs(e.X - m_mouseDownPos.X) > DragThreshold)
                    || (Math.Abs(e.Y - m_mouseDownPos.Y) > DragThreshold))
                {
                    // Start drag for Associated camera.
                    if (this.AssocCamera != null)
                    {
                        // Move is the only effect offered, unless it is cleared below when neither
                        // live nor playback is active.
                        DragDropEffects effects = DragDropEffects.Move;

                        // Format drag data.
                        DataObject dragDropData = new DataObject();
                        // Stored under the RCDevice type, so targets that check for that type,
                        // including this control's OnDragOver, can read the camera.
                        dragDropData.SetData(typeof(RCDevice), this.AssocCamera);

                        // Format associated drag operation.
                        RCDragOperation assocDrag = null;
                        // Live takes precedence over playback. With neither, the drag is still
                        // performed, but with no allowed effect.
                        if (Program.Client.AppState.HasLive())
                        {
                            assocDrag = new RCDragOperation(RCDragOperation.DragOp.Live);
                        }
                        else if (Program.Client.AppState.HasPlayback())
                        {
                            assocDrag = new RCDragOperation(RCDragOperation.DragOp.Playback);
                        }
                        else
                        {
                            assocDrag = new RCDragOperation(RCDragOperation.DragOp.None);
                            effects = DragDropEffects.None;
                        }

                        // The target carries the alarm's UTC time, which assumes Alarm is set
                        // whenever a camera is available.
                        assocDrag.AddTarget(new RCDragTarget(this.AssocCamera, this.Alarm.Event.Timestamp.UniversalTime));
                        // The operation is wrapped in an RCParam named for associated drags, and
                        // its AsObject form is stored under the RCDragOperation type key.
                        RCParam assocDragParam = new RCParam(RCDevConst.Params.AssociatedDragOperation, assocDrag);
                        dragDropData.SetData(typeof(RCDragOperation), assocDragParam.AsObject);

                        // Blocks until the drop completes or is cancelled, and returns the effect
                        // the target chose.
                        DragDropEffects effectResult = this.DoDragDrop(
                            dragDropData, effects);
                        // The alarm is acknowledged only if the drop accepted one of the offered
                        // effects.
                        if ((effectResult & effects) != DragDropEffects.None)
                        {
                            OnAckAlarm(sender, e);
                        }
                    }
                }
            }
        }
    }
}
