/*
 * Handles start and stop commands for two kinds of video source, one pulling single JPEG snapshots
 * and one receiving a pushed MJPEG stream. On start, each handler checks under the layer's
 * SyncRoot whether a source is already registered for the target. If none is, it builds a
 * MivitroSrc from the target path and the optional credentials and registers it with AddSource.
 * The source is started after the lock is released, and a failed start yields an error response
 * and disposes the source. Stop commands get a success response without touching any source.
 */
using System;

using Galvoza.Core.Utilities;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Ptz;

namespace Galvoza.Mivitro
{
    /// <summary>
    /// The access layer is registered under "/mivitro". Each handler serves start and stop commands
    /// for one kind of video source.
    /// </summary>
    public class MivitroAccess : AccLayerBase
    {
        public MivitroAccess() : base("/mivitro") { }

        [AccHandler("start", "/*/video/source/jpeg/*")]
        [AccHandler("stop", "/*/video/source/jpeg/*")]
        AccResp HandlePullJPEGStream(AccCmd cmd)
        {
            // Stop is acknowledged as success and leaves any registered source in place.
            if (cmd.Name == "stop")
                return new AccResp(cmd);

            BaseMedSrc medSrc = null;
            // The lookup and AddSource share one lock, so two concurrent starts for the same
            // target cannot both create and register a source; the later one finds the existing
            // entry and just returns OK.
            lock (base.SyncRoot)
            {
                // If source exists, just respond with OK
                if (GetSourceRef(cmd.AccessTarget) != null)
                    return new AccResp(cmd);

                // Otherwise create new source
                ResPath regResPath = new ResPath(cmd.AccessTarget);
                // Segments 0 and 4 line up with the two wildcards in the handler pattern: the
                // device address and the camera identifier.
                NetNode device = new NetNode(regResPath[0]);
                string cameraInfo = regResPath[4];

                // Check for optional params
                string username = null;
                string password = null;
                if (cmd.HasParam("username", typeof(System.String)))
                    username = (string)cmd["username"];
                if (cmd.HasParam("password", typeof(System.String)))
                    password = (string)cmd["password"];

                // Credentials are cleared only when both are empty strings: "" and "" become null
                // and null, but "" with no password parameter stays "" with null.
                if (username == string.Empty && password == string.Empty)
                {
                    username = null;
                    password = null;
                }

                // The camera segment goes straight into the query string; for example, camera 2
                // gives /mpjg/snapshot.cgi?camera=2.
                string cgiString = string.Format("/mpjg/snapshot.cgi?camera={0}",
                                                   cameraInfo);
                // The source is named after cmd.CommandTarget but registered under
                // cmd.AccessTarget.
                medSrc = new MivitroSrc(cmd.CommandTarget,
                                            Core.Media.Http.HTTP_TRANSFER_MODE.CLIENT_PULL,
                                            true,
                                            device,
                                            -1,
                                            username,
                                            password,
                                            cgiString,
                                            cameraInfo);

                // Register
                base.AddSource(cmd.AccessTarget, medSrc);
            }

            // Start source
            if (!medSrc.Start())
            {
                // The failure response is built first, and then the finally block disposes the
                // source. Any exception from Dispose is swallowed, so the caller still gets the
                // failure response.
                try
                {
                    return new AccResp(cmd,
                                       false,
                                       "Failed to start source");
                }
                finally
                {
                    try { medSrc.Dispose(); }
                    catch { }
                }
            }

            return new AccResp(cmd);
        }

        /// <summary>
        /// Follows the same flow as the JPEG handler, except that it uses the video.cgi path and
        /// server-push mode, where one HTTP response carries successive frames.
        /// </summary>
        [AccHandler("start", "/*/video/source/mjpeg/*")]
        [AccHandler("stop", "/*/video/source/mjpeg/*")]
        AccResp HandleLiveMJPEGStream(AccCmd cmd)
        {
            if (cmd.Name == "stop")
                return new AccResp(cmd);

            BaseMedSrc medSrc = null;
            lock (base.SyncRoot)
            {
                // If source exists, just respond with OK
                if (GetSourceRef(cmd.AccessTarget) != null)
                    return new AccResp(cmd);

                // Otherwise create new source
                ResPath regResPath = new ResPath(cmd.AccessTarget);
                NetNode device = new NetNode(regResPath[0]);
                string cameraInfo = regResPath[4];

                // Check for optional params
                string username = null;
                string password = null;
                if (cmd.HasParam("username", typeof(System.String)))
                    username = (string)cmd["username"];
                if (cmd.HasParam("password", typeof(System.String)))
                    password = (string)cmd["password"];

                if (username == string.Empty && password == string.Empty)
                {
                    username = null;
                    password = null;
                }

                // For example, camera 2 gives /mpjg/video.cgi?camera=2.
                string cgiString = string.Format("/mpjg/video.cgi?camera={0}",
                                                   cameraInfo);
                medSrc = new MivitroSrc(cmd.CommandTarget,
                                            Core.Media.Http.HTTP_TRANSFER_MODE.SERVER_PUSH,
                                            true,
                                            device,
                                            -1,
                                            username,
                                            password,
                                            cgiString,
                                            cameraInfo);

                // Register
                base.AddSource(cmd.AccessTarget, medSrc);
            }

            // Start source
            if (!medSrc.Start())
            {
                try
                {
                    return new AccResp(cmd,
                                       false,
                                       "Failed to start source");
                }
                finally
                {
                    try
                    {
                        medSrc.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            return new AccResp(cmd);
        }
    }
}
