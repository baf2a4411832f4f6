using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Bool Table Class
    /// </summary>
    internal sealed class BoolTable : Dictionary<string, bool>
    {
    }
}
