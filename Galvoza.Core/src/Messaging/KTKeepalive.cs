/*
 * Defines the keepalive message, which carries no body, and an empty reply type.
 */
namespace Galvoza.Core.Messaging {
    public class KTKeepalive : KTMessage {

        public KTKeepalive() : base() {
            m_nMsgType = KTMsgType.KEEPALIVE_MESSAGE;
        }

    }

    public class KTKeepaliveReply  {
    }

}
