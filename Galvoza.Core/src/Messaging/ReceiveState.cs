namespace Galvoza.Core.Messaging {
    /// <summary>
    /// The current state of a remote endpoint
    /// </summary>
    public enum ReceiveState : int {
        /// <summary>
        /// RS_CONTENTSEARCH has the highest value even though it is not a later stage than
        /// RS_CLOSING; never compare these states by magnitude.
        /// </summary>
        RS_HEADER = 0, //Waiting for head
        RS_CONTENT = 1, //Waiting for content
        RS_CLOSING = 2,
        RS_CONTENTSEARCH = 3
    }
}
