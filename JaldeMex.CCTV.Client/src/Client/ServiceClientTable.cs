using System.Collections.Generic;

namespace JaldeMex.CCTV.Client
{
    //==================================================================================================================
    internal sealed class ServiceClientTable : Dictionary<string, RCServiceClient>
    {
    }
}
