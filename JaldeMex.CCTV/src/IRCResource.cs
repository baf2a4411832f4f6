/*
 * Minimal resource shape: a string ID and name, plus an int MaxLeaseCount and a RequiresLease
 * flag.
 */
namespace JaldeMex.CCTV {
    public interface IRCResource {
        string ResourceID { get; }

        string Name { get; }

        int MaxLeaseCount { get; }

        bool RequiresLease { get; }
    }
}
