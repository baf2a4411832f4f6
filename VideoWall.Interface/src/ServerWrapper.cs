using System;

namespace VideoWall
{
  /// <summary>
  /// Provides access to the running MPD service.
  /// </summary>
  public class ServerWrapper
  {
    private static object sm_lock = new Object();
    private static IMPDSystem sm_remote = null;

    /// <summary>
    /// Gets the remote MPD system, creating the proxy on first use.
    /// </summary>
    public static IMPDSystem Instance
    {
      get
      {
        // The lock keeps threads that read Instance at the same moment from each building their
        // own proxy.
        lock (sm_lock)
        {
          if (ServerWrapper.sm_remote == null)
          {
            // Activator.GetObject only builds a .NET Remoting proxy and makes no connection, so a
            // stopped service shows up only on the first call through the proxy. The proxy is
            // cached for the life of the process.
            ServerWrapper.sm_remote = Activator.GetObject(typeof(IMPDSystem), "tcp://localhost:30213/mpdservice") as IMPDSystem;
          }
        }
        return ServerWrapper.sm_remote;
      }
    }
  }
}
