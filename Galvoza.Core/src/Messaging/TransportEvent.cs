/*
 * Byte codes for transport events: a network error or a delivered message.
 */
namespace Galvoza.Core.Messaging {
    public enum TransportEvent : byte {
        TE_NETWORK_ERROR = 1,
        TE_MSG_DELIVERED = 2,
    }
}
