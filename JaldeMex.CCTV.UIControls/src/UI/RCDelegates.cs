namespace JaldeMex.CCTV.UI
{
    /// <summary>Handler for errors raised by the asynchronous controls.</summary>
    public delegate void RCErrorHandler(object sender, RCErrorEventArgs e);

    /// <summary>Handler for events that occur on targets.</summary>
    public delegate void RCTargetEventHandler(object sender, RCTargetEventArgs e);

    /// <summary>Handler for snapshots taken by a viewer.</summary>
    public delegate void RCSnapshotHandler(object sender, RCSnapshotArgs e);

    /// <summary>Handler for the before-connect event, which may cancel the connection.</summary>
    public delegate void RCCancelConnectHandler(object sender, RCCancelConnectArgs e);

    /// <summary>Handler for alarm events.</summary>
    public delegate void RCAlarmEventHandler(object sender, RCAlarmEventArgs e);

    /// <summary>Handler for user and group events.</summary>
    public delegate void RCUserEventHandler(object sender, RCUserEventArgs e);

    /// <summary>Handler for mapset events.</summary>
    public delegate void RCMapEventHandler(object sender, RCMapEventArgs e);

    /// <summary>Handler for triggers raised from a map.</summary>
    public delegate void RCMapTriggerHandler(object sender, RCMapTriggerArgs e);

    /// <summary>Handler for alarm clicks on a map.</summary>
    public delegate void RCMapAlarmClickHandler(object sender, RCMapAlarmClickArgs e);

    /// <summary>Handler for view and view port events.</summary>
    public delegate void ViewPortEventHandler(object sender, ViewPortEventArgs e);

    /// <summary>Handler for recording events.</summary>
    public delegate void RCDevRecEventHandler(object sender, RCDevRecEventArgs e);

    /// <summary>Handler for the playback notifications a player passes on for synced playback.</summary>
    public delegate void SyncPlaybackHandler(object viewer, PlaybackInfoEventArgs e);

    /// <summary>Handler for operations a view cannot handle itself.</summary>
    public delegate void RCUnhandledOpHandler(object sender, RCOperationEventArgs e);

    /// <summary>Asks whether an action may be performed on an object; true allows it.</summary>
    public delegate bool AuthActionHandler(string action, object authObject);
}
