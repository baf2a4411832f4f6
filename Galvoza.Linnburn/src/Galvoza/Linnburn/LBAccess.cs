/*
 * Exposes a command layer at "/linnburn" whose handler answers start and stop commands for MJPEG
 * video source paths. Start registers a new LiveSource for an unknown access target under
 * SyncRoot, then starts it outside the lock and disposes it if it fails to start.
 */
namespace Galvoza.Linnburn {
    using Galvoza.Core.Access;
    using Galvoza.Core.Logging;
    using Galvoza.Core.Media;
    using Galvoza.Core.Utilities;
    using Galvoza.Linnburn.Sources;

    public sealed class LBAccess : AccLayerBase {
        public LBAccess() : base("/linnburn") {
        }

        #region accessors

        [AccHandler("stop", "/*/video/source/mjpeg/*")]
        [AccHandler("start", "/*/video/source/mjpeg/*")]
        private AccResp HandleLiveMJPEGStream(AccCmd cmd) {
            // Stop is acknowledged without looking up or touching any source.
            if(cmd.Name == "stop") {
                return new AccResp(cmd);
            }

            // controlling a video source
            LiveSource src = null;
            lock(SyncRoot) {
                IMediaSource vidSrc = GetSourceRef(cmd.AccessTarget);
                // An already registered target gets a success reply, so repeated starts do
                // nothing.
                if(vidSrc != null) {
                    return new AccResp(cmd);
                }

                // create a source
                ResPath path = new ResPath(cmd.AccessTarget);

                // The first path segment names the camera node; BaseSource sets port 80 when it
                // carries port 0.
                NetNode node = new NetNode(path[0]);

                src = new LiveSource(cmd.CommandTarget, node);

                AddSource(cmd.AccessTarget, src);
            }

            if(!src.Start()) {
                try {
                    return new AccResp(cmd, false, "Failed to start source");
                } finally {
                    try {
                        // Errors from Dispose are swallowed so the failure response built above is
                        // still returned.
                        src.Dispose();
                    } catch {
                        // squelch
                    }
                }
            } else {
                return new AccResp(cmd);
            }
        }

        #endregion
    }

}
