namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Possible location values within the RC control.
    /// </summary>
    public enum RCControlListRegion
    {
        /// <summary>
        /// Within the header portion of the control.
        /// </summary>
        header,
        /// <summary>
        /// Within the "client" portion the control.
        /// </summary>
        client,
        /// <summary>
        /// Within the non-client (border) portion the control.
        /// </summary>
        nonclient
    }
}
