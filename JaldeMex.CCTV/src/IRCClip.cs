/*
 * Read-only view of a clip: a string ClipID and a start and end DateTime, each exposed only
 * through a getter.
 */
using System;

namespace JaldeMex.CCTV {
    public interface IRCClip {
        string ClipID {
            get;
        }

        DateTime StartUtc {
            get;
        }

        DateTime EndUtc {
            get;
        }
    } // IRCClip
} // namespace JaldeMex.CCTV
