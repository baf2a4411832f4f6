namespace JaldeMex.CCTV {

    /// <summary>
    /// Receives pushed events; the server sends only the types listed in HandledEvents.
    /// </summary>
    public interface IRCServerEventSink {
        // the list of events (types) that this sink is interested in listening to
        string[] HandledEvents { get; }

        // method called by the server that "handles" sending the events to this client
        void SendEvent(RCEvent evt);
    }
}
