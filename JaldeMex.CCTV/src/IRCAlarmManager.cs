namespace JaldeMex.CCTV {
    /// <summary>
    /// Alarms raised from the events the alarm filters match: polling, acknowledging and
    /// closing them, and choosing which events raise alarms.
    /// </summary>
    public interface IRCAlarmManager : IRCClientService {
        /// <summary>
        /// Cookie is passed by ref so each poll carries on from where the last poll stopped.
        /// </summary>
        RCAlarm[] PollAlarms(string token, ref string cookie);

        void AckAlarm(string token, string alarmID, string userData);
        void CloseAlarm(string token, string alarmID, string userData);

        string[] GetAlarmableEvents(string token);
        string[] GetAlarmsToRaise(string token);
        void SetAlarmsToRaise(string token, string[] alarmsToRaise);
    }
}
