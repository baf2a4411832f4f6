/*
 * Declares authentication contracts: IRCAuthentication covers login, logout, auth info lookup,
 * token authentication returning an IDisposable, and access, permission, parameter and privilege
 * queries keyed by user ID, while IRCAuthUser, exposed through AuthUser, offers the same queries
 * for one user. Two internal delegates describe parameter getter and setter callbacks.
 */
using System;

using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.Server
{
  internal delegate RCParam GetParamHandler(string name);
  internal delegate void SetParamHandler(RCParam param);

  public interface IRCAuthUser
  {
    bool CanAccess(string resourceID);
    bool HasPermission(string permission);

    RCParam GetParam(string paramName);
    void SetParam(RCParam param);

    RCUserInfo User { get; }
    int UserPrivilege { get; }
  }

  public interface IRCAuthentication
  {
    RCAuthInfo GetAuthInfo(string username, string sessionID);

    RCUserInfo Login(RCLogin login);
    void Logout(string token);

    IDisposable Authenticate(string token, string[] permissions);

    IRCAuthUser AuthUser { get; }

    bool CanAccess(string userID, string resourceID);
    bool HasPermission(string userID, string permission);
    RCParam GetUserParam(string userID, string paramName);
    void SetUserParam(string userID, RCParam param);
    int GetUserPrivilege(string userID);
  }
}
