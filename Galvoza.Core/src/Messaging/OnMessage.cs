namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Prototype for handling simple messages through MessageTransport.
    /// </summary>
    /// <param name="msg">A reference to the received message</param>
    public delegate void OnMessage(IMessage msg);
}
