/*
 * Shows alarms as a vertical stack of buttons inside a panel, kept sorted by alarm status. A
 * raised alarm first passes an event-type filter, then either updates its existing button or gets
 * a new one. Buttons are tracked in an ordered list, which sets display order, and in a table
 * keyed by alarm ID; the insert and remove helpers keep both, plus the panel's controls, in step
 * and re-lay out every button afterwards. Ack and close clicks go back to the base control's alarm
 * calls. For each new alarm, an asynchronous device lookup, chained at most once more, attaches
 * the raising device and its associated camera to the button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public class AlarmStack :
        RCAlarmControl
    {
        // Nested Types

        //------------------------------------------------------------------
        #region Private Class ButtonList

        private class ButtonList :
            List<AlarmButton>
        {

            // Constructors

            //--------------------------------------------------------------
            #region Public Constructor

            public
            ButtonList()
                : base()
            {
            }

            #endregion

            //--------------------------------------------------------------
            #region Public Constructor

            public
            ButtonList(IEnumerable<AlarmButton> collection)
                : base(collection)
            {
            }

            #endregion
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Class ButtonTable

        private class ButtonTable :
            Dictionary<string, AlarmButton>
        {

            // Methods

            //--------------------------------------------------------------
            #region Public Method ToButtonList

            public ButtonList
            ToButtonList()
            {
                // Copies the values into a new list, so the result does not change when the table
                // changes later; the order of dictionary values is unspecified.
                return new ButtonList(this.Values);
            }

            #endregion
        }

        #endregion

        // Constants

        private const int BUTTON_PADDING = 5;
        /// <summary>
        /// Sixty thousand milliseconds, handed to the base control's MaximumAge in the constructor.
        /// </summary>
        private const int CLEANUP_MAX_AGE = 60 * 1000; // 1 min

        // Fields

        private ButtonTable m_buttonsById = new ButtonTable();
        /// <summary>
        /// Display order, top to bottom: grouped by status priority, with the newest button first
        /// within each group. AdjustButtonsPos positions buttons from this list, and it must always
        /// hold the same buttons as m_buttonsById.
        /// </summary>
        private ButtonList m_buttonList = new ButtonList();
        private Panel m_panel;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Event types accepted when running as the full edition; any other type is dropped in
        /// OnAlarmRaised.
        /// </summary>
        private System.Collections.Generic.List<string> m_astrEventstoAdd = new System.Collections.Generic.List<string>();
        private string m_currViewingAlarmId = string.Empty;

        //------------------------------------------------------------------
        #region Public Constructor

        public
        AlarmStack()
            : base()
        {
            InitializeComponent();

            MaximumAge = TimeSpan.FromMilliseconds(CLEANUP_MAX_AGE);

            // dravivex alarms only
            m_astrEventstoAdd.AddRange(new string[] { RCConst.CoreEvents.CustomEventName("ComplexAlarm"),
                "PelviVel.Recording.Event.DiskSpaceCritical",
                "PelviVel.Recording.Event.DiskSpaceLow" });
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Properties DevClient

        private RCDeviceClient
        DevClient
        {
            get
            {
                // Looked up again on every access and may be null, so callers check it before
                // starting a lookup.
                return (Client.GetServiceClient(typeof(IRCDeviceManager))
                    as RCDeviceClient);
            }
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods AddAlarm

        private void
        AddAlarm(RCAlarm alarm)
        {
            // OnAlarmRaised already sends known IDs to ModifyAlarm, so this only throws if
            // AddAlarm is reached some other way.
            if (m_buttonsById.ContainsKey(alarm.AlarmID))
            {
                throw (new ArgumentException("Cannot add alarm as it is already added", "alarm"));
            }

            AlarmButton button = new AlarmButton();
            button.Width = CalcButtonWidth();
            button.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);

            button.Alarm = alarm;
            button.AlarmAck += new EventHandler(OnAlarmButtonAck);
            // Ack needs no comment, since OnAlarmButtonAck passes null, but close does, since
            // OnAlarmButtonClose passes button.Comment.
            button.EnforceAckComment = false;
            button.AlarmClose += new EventHandler(OnAlarmButtonClose);
            button.EnforceCloseComment = true;
            button.AlarmSelected += new EventHandler(OnAlarmButtonSelect);

            string deviceId = null;
            // The device ID comes from the event's DeviceID parameter if present; otherwise it
            // comes from the event's ResourceID, unless that is the generic "UniversalResource",
            // in which case no lookup starts.
            RCParam param = button.Alarm.Event["PelviVel.Devices.Event.Param.DeviceID.String"];

            if (param != null)
            {
                deviceId = param.AsString;
            }
            else if (button.Alarm.Event.ResourceID != "UniversalResource")
            {
                deviceId = button.Alarm.Event.ResourceID;
            }

            if ((deviceId != null) && (DevClient != null))
            {
                // The button is passed as async state, so the callback knows which button to fill
                // in. The button is inserted right away and does not wait for this result.
                DevClient.BeginGetDeviceInfo(deviceId, OnGetDeviceInfoComplete, button);
            }

            InsertButton(DetermineButtonPos(alarm.Status), button);
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods ModifyAlarm

        private void
        ModifyAlarm(RCAlarm alarm)
        {
            if (!m_buttonsById.ContainsKey(alarm.AlarmID))
            {
                throw (new ArgumentException("Cannot modify unknown alarm", "alarm"));
            }

            AlarmButton button = m_buttonsById[alarm.AlarmID];
            string oldStatus = button.Alarm.Status;

            button.Alarm = alarm;
            // Position depends only on status, so the button moves only when its status changes;
            // otherwise only its content is updated.
            if (alarm.Status != oldStatus)
            {
                MoveButton(alarm.Status, button);
            }
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods AdjustButtonsPos

        private void
        AdjustButtonsPos()
        {
            int button_count = m_buttonList.Count;
            // AutoScrollPosition is zero or negative when the panel is scrolled, so adding it
            // keeps the positions right relative to the current scroll offset.
            Point nextButtonPos = new Point(
                m_panel.AutoScrollPosition.X + BUTTON_PADDING,
                m_panel.AutoScrollPosition.Y + BUTTON_PADDING);

            for (int i = 0; i < button_count; i++)
            {
                AlarmButton button = m_buttonList[i];

                button.Width = CalcButtonWidth();
                button.Location = nextButtonPos;
                // Each button is followed by a gap of two paddings. With 40-pixel-high buttons and
                // no scroll, the tops land at 5, 55 and 105.
                nextButtonPos.Y += (button.Size.Height + BUTTON_PADDING + BUTTON_PADDING);
            }
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods DetermineButtonPos

        private int
        DetermineButtonPos(string alarmState)
        {
            int i;
            int statePriority = GetPriority(alarmState);
            int button_count = m_buttonList.Count;

            // Finds the first button whose priority is equal to or greater than the new state's,
            // so a new button goes above existing buttons of the same status. With statuses
            // [Unacknowledged, Acknowledged, Handled] and a new Acknowledged alarm, the loop stops
            // at index 1. If no button matches, it returns the count, which appends the button.
            for (i = 0; i < button_count; i++)
            {
                AlarmButton button = m_buttonList[i];

                if ((button != null)
                    && (GetPriority(button.Alarm.Status) >= statePriority))
                {
                    break;
                }
            }

            return i;
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods GetPriority

        private int
        GetPriority(string state)
        {
            switch (state)
            {
                case "Unacknowledged":
                    return 1;

                case "Acknowledged":
                    return 2;

                case "Handled":
                    return 3;
            }

            // Unknown statuses rank 0, below Unacknowledged, so their buttons go to the top of the
            // stack.
            return 0;
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods CalcButtonWidth

        private int
        CalcButtonWidth()
        {
            // Leaves one padding on each side; a 300-pixel-wide client area gives 290-pixel
            // buttons.
            return (m_panel.ClientSize.Width - BUTTON_PADDING - BUTTON_PADDING);
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods InsertButton

        private void
        InsertButton(int index, AlarmButton button)
        {
            m_panel.SuspendLayout();
            // The work is kept in DoInsertButton so that MoveButton can run a removal and an
            // insertion under a single SuspendLayout.
            DoInsertButton(index, button);
            m_panel.ResumeLayout();
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods DoInsertButton

        private void
        DoInsertButton(int index, AlarmButton button)
        {
            // The dictionary Add runs first and throws on a duplicate ID before the panel or the
            // list is touched.
            m_buttonsById.Add(button.Alarm.AlarmID, button);
            m_panel.Controls.Add(button);
            m_buttonList.Insert(index, button);

            // Repositions all buttons, because an insert shifts everything below it.
            AdjustButtonsPos();
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods RemoveButtons

        private bool
        RemoveButtons(ButtonList buttons, bool stopVideo)
        {
            int removed = 0;

            m_panel.SuspendLayout();
            foreach (AlarmButton button in buttons)
            {
                // Only buttons that were actually in the stack are disposed and counted; null or
                // unknown entries are skipped. The result is true if at least one button was
                // removed.
                if (DoRemoveButton(button, stopVideo))
                {
                    removed++;
                    button.Dispose();
                }
            }
            m_panel.ResumeLayout();

            return (removed > 0);
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods DoRemoveButton

        private bool
        DoRemoveButton(AlarmButton button, bool stopVideo)
        {
            if (button == null)
            {
                return false;
            }

            // Matches by reference. A button that is not in the list returns false and leaves the
            // table and panel unchanged.
            int pos = m_buttonList.IndexOf(button);
            if (pos < 0)
            {
                return false;
            }

            string id = button.Alarm.AlarmID;

            m_buttonsById.Remove(id);
            m_panel.Controls.Remove(button);
            m_buttonList.RemoveAt(pos);

            AdjustButtonsPos();

            return true;
        }

        #endregion

        //------------------------------------------------------------------
        #region Private Methods MoveButton

        private void
        MoveButton(string alarmStatus, AlarmButton button)
        {
            if (button == null)
            {
                return;
            }

            m_panel.SuspendLayout();
            if (DoRemoveButton(button, false))
            {
                // The new index is computed after the removal, so the button's old slot does not
                // affect where it lands. If the removal fails, the button is not reinserted.
                DoInsertButton(DetermineButtonPos(alarmStatus), button);
            }

            m_panel.ResumeLayout();
        }

        #endregion

        #region --> OVERRIDED METHODS <--

        //==================================================================
        #region OnLogin

        protected override void
        OnLoggedIn(EventArgs e)
        {
            base.OnLoggedIn(e);
        }

        #endregion

        //==================================================================
        #region OnResize

        protected override void
        OnResize(EventArgs e)
        {
            if (m_panel != null) m_panel.SuspendLayout();

            base.OnResize(e);

            if (m_panel != null) m_panel.ResumeLayout();
        }

        #endregion

        //==================================================================
        #region OnalarmRaised
        
        protected override void
        OnAlarmRaised(RCAlarmEventArgs args)
        {
            if(IsDisposed)
                return;

            // Lite mode drops ComplexAlarm events, and full mode keeps only the types in
            // m_astrEventstoAdd. When neither flag is set, every event passes.
            if ((Program.IsDraviVexLite && args.Alarm.Event.EventType == RCConst.CoreEvents.CustomEventName("ComplexAlarm"))
                || (Program.IsDraviVexFull && !m_astrEventstoAdd.Contains(args.Alarm.Event.EventType)))
            {
                return;
            }

            if (m_buttonsById.ContainsKey(args.Alarm.AlarmID))
            {
                ModifyAlarm(args.Alarm);
            }
            else
            {
                AddAlarm(args.Alarm);
            }

            base.OnAlarmRaised(args);
        }

        #endregion

        //==================================================================
        #region OnAlarmButtonAck

        protected void
        OnAlarmButtonAck(object sender, EventArgs e)
        {
            AlarmButton button = (sender as AlarmButton);
            if (button == null)
            {
                return;
            }

            RCAlarm alarm = button.Alarm;
            // A click only acts on the status it can advance: ack only from Unacknowledged, and
            // close only from Acknowledged. Clicks in any other status are ignored.
            if (alarm.Status == "Unacknowledged")
            {
                AckAlarm(alarm, null);
            }
        }

        protected void
        OnAlarmButtonClose(object sender, EventArgs e)
        {
            AlarmButton button = (sender as AlarmButton);
            if (button == null)
            {
                return;
            }

            RCAlarm alarm = button.Alarm;
            if (alarm.Status == "Acknowledged")
            {
                CloseAlarm(alarm, button.Comment);
            }
        }

        #endregion

        //==================================================================
        #region OnAlarmButtonSelect

        protected void
        OnAlarmButtonSelect(object sender, EventArgs e)
        {
            AlarmButton button = (sender as AlarmButton);
            if (button == null)
            {
                return;
            }
        }

        #endregion

        //==================================================================
        #region OnGetDeviceInfoComplete

        private void
        OnGetDeviceInfoComplete(
            IAsyncResult asyncResult)
        {
            // The lookup completes on a thread that need not be the UI thread, so the call
            // re-enters itself through BeginInvoke before it touches the button controls.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnGetDeviceInfoComplete), new object[] { asyncResult });
            }
            else
            {
                AlarmButton button = (asyncResult.AsyncState as AlarmButton);
                if (button == null)
                {
                    return;
                }

                try
                {
                    bool isSecondRecursion = false;
                    RCDevice dev = DevClient.EndGetDeviceInfo(asyncResult);
                    if (dev == null)
                    {
                        return;
                    }

                    // On the first callback for a button, DeviceRaisedAlarm is still empty and
                    // receives the device, which sets the flag. On a chained second callback it is
                    // already set, so the flag stays false.
                    if (button.DeviceRaisedAlarm == null)
                    {
                        button.DeviceRaisedAlarm = dev;
                        isSecondRecursion = true;
                    }

                    // If the raising device is itself a camera, it also becomes the associated
                    // camera and no further lookup starts.
                    if (dev.DeviceType == "PelviVel.Devices.Type.Camera")
                    {
                        button.AssocCamera = dev;
                    }
                    else
                    {
                        if (!isSecondRecursion)
                        {
                            // If the chained lookup returns a device that is not a camera, this
                            // throws, and the catch below logs it. This stops the chain after two
                            // lookups.
                            throw new InvalidOperationException("Second recursion attempt");
                        }

                        RCParam param = dev["PelviVel.Devices.Param.AssociatedCamera.String"];

                        if (param == null || string.IsNullOrEmpty(param.AsString))
                        {
                            return;
                        }

                        // Reuses this same callback with the same button, so the result arrives as
                        // the second pass described above.
                        DevClient.BeginGetDeviceInfo(param.AsString, OnGetDeviceInfoComplete, button);
                    }
                }
                catch (Exception e)
                {
                    while (e.InnerException != null) e = e.InnerException;
                    // Logs the innermost exception, unwrapped in the loop above, with the alarm
                    // ID. A failed lookup leaves the button as it is.
                    RCLog.WARN("AlarmStack", "Failed to get associated device info for alarm '{0}'\n{1}", button.Alarm.AlarmID, e);
                }
            }
        }

        #endregion

        //==================================================================
        #region OnAlarmClosed

        protected override void
        OnAlarmClosed(RCAlarmEventArgs args)
        {
            base.OnAlarmClosed(args);
        }

        #endregion

        //==================================================================
        #region OnAlarmsChanged

        protected override void
        OnAlarmsChanged(EventArgs e)
        {
            ButtonTable original = new ButtonTable();

            // Handled buttons sit at the bottom, so the scan starts at the first button whose
            // priority is Handled or greater. For example, with statuses [Unacknowledged,
            // Acknowledged, Handled, Handled] it starts at index 2.
            for (int i = DetermineButtonPos("Handled"); i < m_buttonList.Count; i++)
            {
                AlarmButton button = m_buttonList[i];
                if (button.Alarm.Status == "Handled")
                {
                    original.Add(button.Alarm.AlarmID, button);
                }
            }

            // Handled buttons whose alarm is still present in Alarms are kept; only buttons for
            // alarms that have left the collection remain in original.
            foreach (RCAlarm alarm in Alarms)
            {
                if (original.ContainsKey(alarm.AlarmID))
                {
                    original.Remove(alarm.AlarmID);
                }
            }

            if (original.Count > 0)
            {
                // The removal iterates over a separate copy, so m_buttonsById can change during
                // the loop without disturbing the iteration.
                RemoveButtons(original.ToButtonList(), true);
            }
        }

        #endregion

        //==================================================================
        #region Dispose

        protected override void
        Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (m_buttonsById != null) m_buttonsById.Clear();
                    if (m_buttonList != null) m_buttonList.Clear();
                    if (components != null) components.Dispose();
                }
            }
            finally
            {
                // In the finally block, the base disposal still runs if clearing the collections
                // throws.
                base.Dispose(disposing);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Creates the panel that holds the buttons and applies its layout and the control's own
        /// layout from the resource file. Double buffering is turned on for the control.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmStack));
            this.m_panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // m_panel
            // 
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.m_panel.Name = "m_panel";
            // 
            // AlarmStack
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_panel);
            this.DoubleBuffered = true;
            this.Name = "AlarmStack";
            this.ResumeLayout(false);
        }
    }
}
