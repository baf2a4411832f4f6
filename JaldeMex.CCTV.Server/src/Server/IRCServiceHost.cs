/*
 * Internal host contract offering token authentication returning an IDisposable, device lookup, a
 * named parameter store with prefix queries, event raising and type listing, the current user, the
 * root directory, and lookup of client services by type.
 */
using System;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Server
{
  internal interface IRCServiceHost
  {
    IDisposable Authenticate(string token);

    RCDevice GetDevice(string deviceID);

    RCParam[] ListParams();
    void SetParam(RCParam param);
    bool IsValidParam(string paramName);
    RCParam GetParam(string paramName);
    RCParam[] QueryParams(string prefix);
    void RemoveParam(string paramName);

    RCServerInfo HostInfo { get; }

    void RaiseEvent(string eventType, string source, string username, string resourceID, RCParam[] eventParams);
    string[] GetEventTypes(RCEventQuery query);

    IRCAuthUser CurrentUser { get; }
    string RootDirectory { get; }

    IRCClientService GetService(Type type);
  }
}
