/*
 * Holds an alarm and, optionally, the device it came from, as event data; both are set only in the
 * internal constructors and exposed read-only.
 */
using System;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Devices;

namespace JaldeMex.CCTV.Client
{
    public class RCAlarmClientArgs : EventArgs
    {
        RCAlarm m_alarm;
        RCDevice m_device = null;
        /// <summary>
        /// Device stays null when only the alarm is known.
        /// </summary>
        internal RCAlarmClientArgs(RCAlarm alarm)
            : this(alarm, null)
        {
        }

        internal RCAlarmClientArgs(RCAlarm alarm, RCDevice device)
        {
            m_alarm = alarm;
            m_device = device;
        }

        public RCAlarm Alarm
        {
            get { return m_alarm; }
        }

        public RCDevice Device
        {
            get { return m_device; }
        }
    }
}
