/*
 * Declares the server store contracts, each extending IRCServerStore: users and groups with
 * membership, passwords, per-user access, permissions, parameters and privilege; login cookies and
 * security tokens keyed by user and session; configuration parameters with defaults; and devices.
 */
using System;

using JaldeMex.CCTV.Server;

namespace JaldeMex.CCTV.Server.Store
{
  public interface IRCUserStore : IRCServerStore
  {
    RCUser GetUserFromUsername(string username);
    
    int GetUserCount();
    int GetGroupCount();

    void AddUser(RCUser user);
    void AddGroup(RCGroup group);

    void AddUsersToGroup(string[] userIDs, string groupID, bool makePrimary);
    void RemoveUsersFromGroup(string[] userIDs, string groupID);

    void UpdateUser(RCUser user);
    void UpdateGroup(RCGroup group);

    void SetPassword(string userID, string passHash);
    string GetPassword(string userID);

    void DeleteUser(string userID);
    void DeleteGroup(string groupID);

    RCUser GetUser(string userID);
    RCGroup GetGroup(string groupID);
    RCUser[] QueryUsers(RCUserQuery query);
    RCGroup[] QueryGroups(RCGroupQuery query);

    bool UserCanAccess(string userID, string resourceID);
    bool UserHasPerm(string userID, string permission);
    RCParam GetUserParam(string userID, string paramName);
    void SetUserParam(string userID, RCParam param);
    string[] GetUserPerms(string userID);

    int GetUserPrivilege(string userID);
  }

  public interface IRCLoginStore : IRCServerStore
  {
    void SetLoginCookie(string userID, string sessionID, string cookie, DateTime expiry);
    /// <summary>
    /// Cookie and expiry both come back through out parameters for the given user and session pair.
    /// </summary>
    void GetLoginCookie(string userID, string sessionID, out string cookie, out DateTime expiry);
    void RemoveLoginCookie(string userID, string sessionID);
    void SetSecurityToken(string userID, string sessionID, string token);
    /// <summary>
    /// Reverse lookup of a token, returning the user ID and session ID through out parameters.
    /// </summary>
    void GetIDsFromToken(string token, out string userID, out string sessionID);
    void RemoveSecurityToken(string token);
  }

  public interface IRCConfigStore : IRCServerStore
  {
    RCParam[] ListParams(string section);
    void SetParam(RCParam param);
    /// <summary>
    /// Overloads accept either a whole RCParam or a name with a raw object value.
    /// </summary>
    void SetParam(string name, object value);
    RCParam GetParam(string param);
    void RemoveParam(string name);

    void SetDefault(RCParam param);
    /// <summary>
    /// Same two shapes as SetParam: a whole RCParam or a name with a raw object value.
    /// </summary>
    void SetDefault(string name, object value);
  }

  public interface IRCDeviceStore : IRCServerStore
  {
    RCDevice GetDevice(string deviceID);
    RCDevice[] QueryDevices(RCDeviceQuery query);
    void RemoveDevice(string deviceID);
    /// <summary>
    /// Add and update both return a string, while lookup, removal and existence checks take a
    /// device ID.
    /// </summary>
    string UpdateDevice(RCDevice device);
    string AddDevice(RCDevice device);
    bool DeviceExists(string deviceID);
  }
}
