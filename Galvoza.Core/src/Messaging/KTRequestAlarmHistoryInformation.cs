/*
 * Message that only sets its type to REQUEST_ALARM_HISTORY and adds no fields or serialising.
 */
namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTRequestAlarmHistoryInformation
    /// </summary>
    public class KTRequestAlarmHistoryInformation : KTMessage
    {
        public KTRequestAlarmHistoryInformation()
        {
            m_nMsgType = KTMsgType.REQUEST_ALARM_HISTORY;
        }
    }
}
