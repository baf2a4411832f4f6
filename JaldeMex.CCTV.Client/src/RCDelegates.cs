namespace JaldeMex.CCTV
{
    /// <summary>Handler for device object events.</summary>
    public delegate void RCDevObjEventHandler(object sender, RCDevObjEventArgs e);
}

namespace JaldeMex.CCTV.Client
{
    /// <summary>Handler for alarm client events.</summary>
    public delegate void RCAlarmClientHandler(object sender, RCAlarmClientArgs args);

    /// <summary>Handler for audit profile events.</summary>
    public delegate void RCAuditProfileEventHandler(object sender, RCAuditProfileEventArgs args);

    /// <summary>Handler for device client events.</summary>
    public delegate void RCDevClientEventHandler(object sender, RCDevClientEventArgs e);

    /// <summary>Handler for recorder disk space events.</summary>
    public delegate void RCDiskSpaceEventHandler(object sender, RCDiskSpaceEventArgs e);

    /// <summary>Handler for group client events.</summary>
    public delegate void RCGroupClientHandler(object sender, RCGroupClientEventArgs e);

    /// <summary>Handler for group membership events.</summary>
    public delegate void RCGroupMembersHandler(object sender, RCGroupMembersEventArgs e);

    /// <summary>Handler called when a lease is lost.</summary>
    public delegate void RCLeaseLostHandler(string leaseID, IRCResource resource);

    /// <summary>Handler called to decide whether a lease is renewed.</summary>
    public delegate bool RCLeaseRenewHandler(string leaseID, IRCResource resource);

    /// <summary>Handler for map client events.</summary>
    public delegate void RCMapClientEventHandler(object sender, RCMapClientEventArgs e);

    /// <summary>Handler for recorder events.</summary>
    public delegate void RCRecEventHandler(object sender, RCRecEventArgs e);

    /// <summary>Handler for user client events.</summary>
    public delegate void RCUserClientHandler(object sender, RCUserClientEventArgs e);
}
