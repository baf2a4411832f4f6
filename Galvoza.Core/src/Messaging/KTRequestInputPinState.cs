/*
 * Message that only sets its type to REQUEST_INPUT_PINS and adds no fields or serialising.
 */
namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// KTRequestInputPinState
    /// </summary>
    public class KTRequestInputPinState : KTMessage
    {
        public KTRequestInputPinState()
        {
            m_nMsgType = KTMsgType.REQUEST_INPUT_PINS;
        }
    }
}
