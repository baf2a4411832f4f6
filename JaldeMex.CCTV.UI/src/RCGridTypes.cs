namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// How to determining when grid lines are drawn (based on existance of items under)
    /// </summary>
    public enum RCGridTypes
    {
        gridNormal,
        gridOnExists
    }
}
