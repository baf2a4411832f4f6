/*
 * Event arguments carrying one RCAlarm, fixed at construction and exposed read-only through Alarm.
 */
using System;

namespace JaldeMex.CCTV.UI
{
    public class RCAlarmEventArgs : EventArgs
    {
        //Alarm Event Args
        private RCAlarm m_alarm;

        public RCAlarmEventArgs(RCAlarm alarm)
        {
            m_alarm = alarm;
        }

        public RCAlarm Alarm { get { return m_alarm; } }
    }
}
