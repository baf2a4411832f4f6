/*
 * Requests multi-volume information; the message is sent with no body.
 */
namespace Galvoza.Core.Messaging {
    public class KTMultiVolumeInfoRequest : KTMessage {

        public KTMultiVolumeInfoRequest() : base() {
            m_nMsgType = KTMsgType.MULTI_VOLUME_INFO_REQ;
        }

    }

}
