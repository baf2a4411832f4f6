/*
 * Base contract that the broadcaster, device manager, device service manager, map, recorder and
 * user manager interfaces all extend: service info, named RCParam get and set, permission names
 * and progress lookup.
 */
namespace JaldeMex.CCTV {
    public interface IRCClientService {

        RCServiceInfo GetServiceInfo ();

        RCParam[] ListParams(string token);
        void SetParams(string token, RCParam[] values);
        RCParam[] GetParams(string token, string[] paramNames);
        string[] GetMinReqPerms(string token, string serviceType, string methodName);
        /// <summary>
        /// Unlike the other methods here, GetProgress takes no token, only a progressID string of
        /// the kind that export, import and upload calls elsewhere take as input.
        /// </summary>
        RCProgress GetProgress(string progressID);

    } // IRCClientService
} // namespace JaldeMex.CCTV
