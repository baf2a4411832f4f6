namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Interface for objects that want to use a MessagingTransport.
    /// </summary>
    public interface ITransportUser {

        /// <summary>
        /// Handling a transport message
        /// </summary>
        void OnTransportMessage(MessageTransport msgTransport, IMessage msg);

        /// <summary>
        /// Handling a transport event
        /// </summary>
        void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport);

        /// <summary>
        /// Factory for messages
        /// </summary>
        /// <returns>A compatible message.</returns>
        IMessage CreateMessage();
    }
}
