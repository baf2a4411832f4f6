namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Prototype for handling HTTP events through MessageTransport.
    /// When clients listen to events from a MessageTransport, it listens to events typed as 
    /// Galvoza.Core.Messaging.OnMessage. If MessageTransport is transporting Galvoza.Core.Messaging.WebMessage, then
    /// it is forwarding 1 message event through Galvoza.Core.Messaging.OnMessage and 3 events
    /// through Galvoza.Core.Messaging.OnHttpEvent.
    /// </summary>
    /// <param name="httpTransport">The MessageTransport which dispatched the event.</param>
    /// <param name="httpMsg">The HTTP event.</param>
    public delegate void OnHttpEvent(MessageTransport httpTransport, TransportEvent httpEv, WebMessage httpMsg);
}
