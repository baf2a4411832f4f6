namespace Galvoza.Core.Utilities {
    #region Delegates
    /// <summary>
    /// Receives both the key and the removed value, so the handler needs no further lookup.
    /// </summary>
    public delegate void ObjectRemovedCallback(Cache sender, object key, object value);
    #endregion
}
