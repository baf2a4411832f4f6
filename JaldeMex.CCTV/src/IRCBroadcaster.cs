/*
 * Declares the broadcasting service contract on top of IRCClientService, so an implementer also
 * supplies that interface's info, parameter, permission and progress methods. Each method takes a
 * string token first. A broadcast is created from an IRCTarget plus RCParam options, and the close
 * and info calls take a string broadcastID.
 */
namespace JaldeMex.CCTV {

    public interface IRCBroadcaster : IRCClientService {

        /// <summary>
        /// Any IRCTarget is accepted here, including an IRCPlayback, since that interface extends
        /// IRCTarget.
        /// </summary>
        RCBroadcast CreateBroadcast (
                                string        token,
                                string        name,
                                string        description,
                                IRCTarget     target, 
                                RCParam[]     options);
        RCBroadcast[] QueryBroadcasts (
                                string       token,
                                RCBroadcastQuery        query);
        void CloseBroadcast (
                                string            token,
                                string            broadcastID);
        RCBroadcast GetBroadcastInfo (
                                string       token,
                                string       broadcastID);
        RCBroadStatus GetStatus( string token );
    } // IRCBroadcaster
} // namespace JaldeMex.CCTV
