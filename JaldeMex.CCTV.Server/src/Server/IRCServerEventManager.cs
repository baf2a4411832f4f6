/*
 * Event manager contract that is also a server store: registers event specs, raises events from
 * fields or a built RCEvent, adds sinks, lists event types, and serves client polls through a ref
 * cookie.
 */
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
  public delegate void RCDeviceServerEventHandler(object sender, RCDeviceServerEventArgs e);
  public interface IRCServerEventManager : IRCServerStore
  {
    void RegisterEvents(RCEventSpec[] events);

    RCEvent[] ClientPoll(ref string eventCookie);

    void RaiseEvent(string eventType, string source, string location, 
      string username, string resourceID, RCParam[] eventParams);

    void RaiseEvent(RCEvent evt);

    void AddSink(IRCServerEventSink sink);
    string[] GetEventTypes(RCEventQuery query);
  }
}
