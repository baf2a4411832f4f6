/*
 * Message that only sets its type to LEAVE_LIVELOOKIN_MODE; it adds no fields or serialising of
 * its own.
 */
namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTLeaveLookInMode
    /// </summary>
    public class KTLeaveLookInMode : KTMessage
    {
        public KTLeaveLookInMode()
        {
            m_nMsgType = KTMsgType.LEAVE_LIVELOOKIN_MODE;
        }
    }
}
