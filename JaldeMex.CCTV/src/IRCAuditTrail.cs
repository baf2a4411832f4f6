namespace JaldeMex.CCTV {
    /// <summary>
    /// Read access to the audit trail, the log of audited events.
    /// </summary>
    public interface IRCAuditTrail : IRCClientService {
        bool CanQueryEntries(string token);
        RCEvent[] QueryEntries(string token, RCAuditQuery query);
    }

    /// <summary>
    /// The audit trail with paged queries, clearing, and audit profiles (parameter groups
    /// naming the events to audit).
    /// </summary>
    public interface IRCAuditTrail2 : IRCAuditTrail {
        bool CanGetQueryCount(string token);
        bool CanClearAuditTrail(string token);

        int GetQueryCount(string token, RCAuditQuery query);
        /// <summary>
        /// Returns up to count entries; the cookie carries on from the previous page.
        /// </summary>
        RCAuditQueryResult QueryAuditTrail(string token, RCAuditQuery query, string cookie, int count);
        string[] GetAuditableEvents(string token);
        int ClearAuditTrail(string token);

        RCParamGroup GetCurrentProfile(string token);
        void SetCurrentProfile(string token, string profileID);
        RCParamGroup[] ListProfiles(string token);
        string AddProfile(string token, RCParamGroup profile);
        void DeleteProfile(string token, string profileID);
        string UpdateProfile(string token, RCParamGroup profile);
    }
}
