using System.Data.Common;

namespace JaldeMex.CCTV.Server.Store
{
    //! Public Interfaces

    public interface IRCAuditStore : IRCServerStore
    {
        /// <summary>
        /// Returns true if audit entries may be queried, otherwise their may only
        /// be raw sql queries executed.
        /// </summary>
        bool CanQueryEntries { get; }
        /// <summary>
        /// No summary is given for this member. Its name suggests it pairs with GetQueryCount.
        /// </summary>
        bool CanGetQueryCount { get; }
        /// <summary>
        /// Returns true if methods to clear the entire table are available.
        /// </summary>
        bool CanClearTable { get; }

        /// <summary>
        /// Gets the number of entries which match a query.
        /// </summary>
        /// <param name="query"></param>
        int GetQueryCount(RCAuditQuery query);


        // Query audit entries.
        RCEvent[] QueryEntries(RCAuditQuery query, ref string cookie, int count);

        /// <summary>
        /// Records a single event in the audit store.
        /// </summary>
        void AddEntry(RCEvent entry);

        /// <summary>
        /// Clears the entire audit table, for example, to start work from scratch.
        /// Not all stores support this, so it is an option you can opt out of.
        /// Returns the number of rows affected.
        /// </summary>
        int ClearTable();
    }
}
