/*
 * User and group administration contract derived from IRCClientService. It queries, adds, updates
 * and deletes users and groups, moves users and resources in and out of groups, and sets group
 * permissions as strings.
 */
namespace JaldeMex.CCTV {
    public interface IRCUserManager : IRCClientService {
        RCUser[] QueryUsers(string token, RCUserQuery query);

        RCGroup[] QueryGroups(string token, RCGroupQuery query);

        void DeleteUser(string token, string userID);

        void DeleteGroup(string token, string groupID);

        void SetPassword(string token, string userID, string oldPassCrypt, string newPassCrypt);

        RCUser AddUser(string token, RCUser user, string groupID);

        /// <summary>
        /// One makePrimary bool is passed for the whole userIDs batch, so it cannot differ per user
        /// in a single call.
        /// </summary>
        void AddUsersToGroup(string token, string[] userIDs, string groupID, bool makePrimary);

        void RemoveUsersFromGroup(string token, string[] userIDs, string groupID);

        void AddResourcesToGroup(string token, string[] resourceIDs, string groupID);

        void RemoveResourcesFromGroup(string token, string[] resourceIDs, string groupID);

        void SetGroupPermissions(string token, string[] permissions, string groupID);

        RCGroup AddGroup(string token, RCGroup group);

        RCUser UpdateUser(string token, RCUser updatedUser);

        RCGroup UpdateGroup(string token, RCGroup updatedGroup);

        RCGroup GetGroup(string token, string groupID);

        /// <summary>
        /// Unlike the other methods here, AuthenticateUser takes no token, only a username and a
        /// password.
        /// </summary>
        RCUserInfo AuthenticateUser(string username, string password);
    }
}
