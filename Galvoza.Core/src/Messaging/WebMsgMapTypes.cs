namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Map Types (i.e. only 1 of these per MapLink)
    /// </summary>
    public enum WebMsgMapTypes : uint {
        /// <summary>
        /// Values are exclusive kinds (0 to 2), not combinable flags.
        /// </summary>
        MT_METHOD = 0,
        MT_FIELD = 1,
        MT_STATUS = 2
    }
}
