/*
 * Wraps an INmrServer in a MarshalByRefObject so it can be handed across remoting boundaries,
 * passing every server and property call unchanged to the wrapped instance. The caller sets the
 * remoting lifetime through the object that InitializeLifetimeService returns.
 */
using System;

using Galvoza.Core;
using Galvoza.Core.Events;
using Galvoza.Core.Data;

namespace Galvoza.SDKs.NMRecordSDK
{
  public sealed class NmrProxy : MarshalByRefObject, INmrServer, IPropContainer
  {
    #region Private Members
    /// <summary>
    /// Receives every forwarded call; the constructor guarantees it is never null.
    /// </summary>
    private INmrServer m_remote;
    private Object     m_lfService;
    #endregion

    #region Constructor
    public NmrProxy(INmrServer remote, Object lifeTimeService)
    {
      // Rejecting null here lets the forwarding members skip their own checks.
      if (remote == null)
      {
        throw new ArgumentNullException();
      }
      m_remote    = remote;
      m_lfService = lifeTimeService;
    }

    /// <summary>
    /// Passes null as the lifetime object, which remoting treats as an infinite lease.
    /// </summary>
    public NmrProxy(INmrServer remote) : this(remote,null)
    {
    }
    #endregion

    #region MarshalByRefObject
    public override Object InitializeLifetimeService()
    {
      return m_lfService;
    }
    #endregion

    #region INmrServer Members

    /// <summary>
    /// These are explicit implementations, so callers reach them only through an INmrServer or
    /// IPropContainer reference.
    /// </summary>
    INmrRecorder INmrServer.GetRecorder()
    {
      return m_remote.GetRecorder();
    }

    INmrPlayer INmrServer.GetPlayer()
    {
      return m_remote.GetPlayer();
    }

    INmrDatabase INmrServer.GetDatabase()
    {
      return m_remote.GetDatabase();
    }

    NmrEvent[] INmrServer.PollEvents(DateTime since)
    {
      return m_remote.PollEvents(since);
    }

    void INmrServer.RegisterEventSink(INmrEventSink sink)
    {
      m_remote.RegisterEventSink(sink);
    }

    void INmrServer.UnregisterEventSink(INmrEventSink sink)
    {
      m_remote.UnregisterEventSink(sink);
    }
    #endregion

    #region IPropContainer Members

    /// <summary>
    /// Property calls go to the wrapped server too, so the proxy keeps no property state of its
    /// own.
    /// </summary>
    void IPropContainer.DeleteProp(string name)
    {
      m_remote.DeleteProp(name);
    }

    NamedValue[] IPropContainer.ListProps()
    {
      return m_remote.ListProps();
    }

    void IPropContainer.SetProps(NamedValue[] props)
    {
      m_remote.SetProps(props);
    }

    NamedValue[] IPropContainer.GetProps(string[] names)
    {
      return m_remote.GetProps(names);
    }
    #endregion
  }
}
