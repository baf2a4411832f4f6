/*
 * Message that only sets its type to ENTER_LIVELOOKIN_MODE; it adds no fields or serialising of
 * its own.
 */
namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTEnterLookInMode
    /// </summary>
    public class KTEnterLookInMode : KTMessage
    {
        public KTEnterLookInMode()
        {
            m_nMsgType = KTMsgType.ENTER_LIVELOOKIN_MODE;
        }
    }
}
