/*
 * Callbacks for an arriving BinaryMessage and for an error tied to an IPEndPoint.
 */
using System.Net;

namespace Galvoza.Core.Messaging {
    public interface IMessageHandler {
        void OnMessage(BinaryMessage msg);
        void OnError(IPEndPoint endPoint);
    }
}
