/*
 * A playback is both a target and a resource, with a string PlayID and an IRCClip. IRCTarget
 * already extends IRCResource, so naming IRCResource here adds no members.
 */
namespace JaldeMex.CCTV {
    public interface IRCPlayback : IRCTarget, IRCResource {
        string PlayID { get; }

        IRCClip Clip { get; }
    }
}
