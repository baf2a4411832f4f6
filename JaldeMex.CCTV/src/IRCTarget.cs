/*
 * A resource that also carries a Target string and an RCParam array.
 */
namespace JaldeMex.CCTV {
    public interface IRCTarget : IRCResource {
        string Target { get; }

        RCParam[] Parameters { get; }
    }
}
