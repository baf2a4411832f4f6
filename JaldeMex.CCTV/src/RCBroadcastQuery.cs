using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Query for IRCBroadcaster.QueryBroadcasts; it has no criteria, so every broadcast matches.
    /// </summary>
    [Serializable]
    public class RCBroadcastQuery : RCObject
    {
    }
}
