namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A three-state flag whose default value, NotSet, means no choice.
    /// </summary>
    public enum NullableBoolean
    {
        NotSet,
        True,
        False,
    }
}
