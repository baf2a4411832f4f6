/*
 * Top-level server contract: login and logout, IRCClientService lookup by type string, event
 * polling, user params, and resource leases taken, renewed and dropped by string IDs.
 */
namespace JaldeMex.CCTV {
    public interface IRCServer {
        RCServerInfo GetServerInfo();
        string[] ListServices(string token);
        IRCClientService GetService(string token, string type);
        RCAuthInfo GetAuthInfo(string username, string sessionID);
        RCUserInfo Login(RCLogin login);
        void Logout(string token);
        /// <summary>
        /// cookie is ref, so the caller must pass an assigned string and may get a different one
        /// back. serverTime is out, so every implementation must assign it before returning.
        /// </summary>
        RCEvent[] PollEvents(string token, ref string cookie, 
                                        out RCTimestamp serverTime);
        bool CanAccessResource(string token, string resourceID);
        RCParam GetUserParam(string token, string paramName);
        void SetUserParam(string token, RCParam param);

        RCLease GetResourceLease(string token, string resourceID);
        RCLease RenewLease(string token, string leaseID);
        void DropResourceLease(string token, string leaseID);
    }
}
