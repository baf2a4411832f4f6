using System.Data.Common;

namespace JaldeMex.CCTV.Server.Store
{
    //! Public Interfaces

    public interface IRCServerStore
    {
        /// <summary>
        /// Returns true if the server needs to close the store, this allows temporary
        /// usage of stores, for example... reopening only when needed.
        /// </summary>
        bool RequiresClose { get; }

        /// <summary>
        /// Closes the store, SHOULD BE SAFE TO CALL MULTIPLE TIMES.
        /// </summary>
        void Close();
    }
}
