/*
 * Registers command handlers for access paths under "/addiewell" that create and look up video
 * sources. A "start" on a camera path reads host, codec and camera number from the path, plus an
 * optional framerate and credentials from the command, and adds a live HTTP source. A "start" on a
 * file or multifile path builds a file-reading source instead. Both start handlers keep one source
 * per access target, because the existence check and AddSource run together under SyncRoot.
 * "startstream" only reports whether a source exists for the target, and "stop" returns a plain
 * response.
 */
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Utilities;

namespace Galvoza.Addiewell
{
    public sealed class AddiewellAccess : AccLayerBase
    {
        public AddiewellAccess()
            : base("/addiewell")
        {
        }

        #region Source Handlers

        /// <summary>
        /// Handles camera paths such as "/host/video/source/mjpeg/2", where segment 0 is the
        /// address, segment 3 the codec and segment 4 the camera number.
        /// </summary>
        [AccHandlerAttribute("start", "/*/video/source/mxpeg/*")]
        [AccHandlerAttribute("start", "/*/video/source/mjpeg/*")]
        [AccHandlerAttribute("stop", "/*/video/source/mxpeg/*")]
        [AccHandlerAttribute("stop", "/*/video/source/mjpeg/*")]
        AccResp HandleLiveStream(AccCmd cmd)
        {
            // A stop command gets a plain response; nothing is removed or closed here.
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            AddiewellMedSrc cClientSrc = null;

            lock (this.SyncRoot)
            {
                // Starting a target that already has a source gets a plain response and leaves the
                // existing source untouched, so repeated starts create only one source.
                if (GetSourceRef(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }


                ResPath accRef = new ResPath(cmd.AccessTarget);
                // Segments 1 and 2 must be the fixed words "video" and "source"; anything else is
                // rejected before the remaining segments are parsed.
                if (accRef[1] != "video" || accRef[2] != "source")
                {
                    return new AccResp(cmd, false, "Invalid path supplied");
                }

                bool fMXPEG = false;
                NetNode ndAddress = new NetNode(accRef[0]);
                // int.Parse throws on a non-numeric camera segment.
                int nCamera = int.Parse(accRef[4]);
                // The value -1 means no framerate was requested, and it is passed to the source
                // unchanged.
                double nFPS = -1;

                if (cmd.HasParam("framerate", typeof(double)))
                {
                    nFPS = (double)cmd["framerate"];
                }

                HTTP_TRANSFER_MODE tmTransferMode = HTTP_TRANSFER_MODE.SERVER_PUSH;

                // The codec check ignores case, so "MXPEG" and "mxpeg" both select MxPEG; any
                // other codec fails the command.
                switch (accRef[3].ToLower())
                {
                    case "mjpeg":
                        fMXPEG = false;
                        break;
                    case "mxpeg":
                        fMXPEG = true;
                        break;
                    default:
                        return new AccResp(cmd, false, "Invalid codec " + accRef[3]);
                }

                string strUsername = null;
                string strPassword = null;

                if (cmd.HasParam("username", typeof(string)))
                    strUsername = (string)cmd["username"];

                if (cmd.HasParam("password", typeof(string)))
                    strPassword = (string)cmd["password"];

                // Credentials are dropped only when both are empty strings; if one is empty and
                // the other is set, both are kept as given.
                if (strUsername == string.Empty && strPassword == string.Empty)
                {
                    strUsername = null;
                    strPassword = null;
                }

                //Quality is fixed at 15
                int nQuality = 15;

                
                // The transfer mode is always SERVER_PUSH here, so the channel-reuse flag passed
                // is always true.
                cClientSrc = new AddiewellMedSrc(cmd.CommandTarget,
                    tmTransferMode,
                    tmTransferMode == HTTP_TRANSFER_MODE.SERVER_PUSH,
                    ndAddress,
                    nCamera,
                    nFPS,
                    nQuality,
                    strUsername,
                    strPassword,
                    (fMXPEG == true) ? AddiewellMedSrc.CodecModes.MODE_MXPEG : AddiewellMedSrc.CodecModes.MODE_MJPEG);

                // Registering under the access target lets later start and startstream commands
                // for the same path find this source.
                AddSource(cmd.AccessTarget, cClientSrc);


            }

            return new AccResp(cmd, true);
        }

        /// <summary>
        /// File paths look like "/file/&lt;path&gt;/video/source/mxpeg/&lt;loc&gt;/&lt;mode&gt;":
        /// segment 0 selects file or multifile, segment 1 is the path, and segment 6 is the mode,
        /// either "once" or "repeat".
        /// </summary>
        [AccHandlerAttribute("start", "/file/*/video/source/mxpeg/*/*")]
        [AccHandlerAttribute("start", "/multifile/*/video/source/mxpeg/*/*")]
        [AccHandlerAttribute("stop", "/file/*/video/source/mxpeg/*/*")]
        [AccHandlerAttribute("stop", "/multifile/*/video/source/mxpeg/*/*")]
        AccResp HandleReadFiles(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            AddiewellFileSrc cClientSrc = null;

            lock (this.SyncRoot)
            {
                if (GetSourceRef(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }

                bool fMultiFile = false;
                string strPath = string.Empty;
                string strLoc = string.Empty;
                string strMode = string.Empty;
                string strFilter = "*.mxg";
                double fps = 25;

                ResPath accRef = new ResPath(cmd.AccessTarget);
                string function = accRef[0];
                strPath = accRef[1];
                strLoc = accRef[5];
                strMode = accRef[6];

                switch (function)
                {
                    case "file":
                        fMultiFile = false;
                        break;

                    case "multifile":
                        fMultiFile = true;
                        // For multifile, a wildcard splits the path into a directory and a filter.
                        // For example, "C:\clips\*.mxg" gives filter "*.mxg" and, after
                        // GetDirectoryName, path "C:\clips". Without a wildcard, the default
                        // "*.mxg" filter stays and only the directory part of the path is kept.
                        int index = strPath.IndexOf(@"*.");
                        if (index > 0)
                        {
                            strFilter = strPath.Substring(index);
                            strPath = strPath.Remove(index);
                        }
                        strPath = System.IO.Path.GetDirectoryName(strPath);
                        break;

                    default:
                        return new AccResp(cmd, false, "Failed to start source, source type of " + function + " not supported!");
                }

                string strUsername = null;
                string strPassword = null;

                if (cmd.HasParam("username", typeof(string)))
                    strUsername = (string)cmd["username"];

                if (cmd.HasParam("password", typeof(string)))
                    strPassword = (string)cmd["password"];

                if (strUsername == string.Empty && strPassword == string.Empty)
                {
                    strUsername = null;
                    strPassword = null;
                }

                if (cmd.HasParam("framerate", typeof(double)))
                {
                    fps = (double)cmd["framerate"];
                }

                // Any mode word other than "once" or "repeat" leaves SINGLE, even for a multifile
                // path.
                AddiewellFileSrc.ReadMode mode = AddiewellFileSrc.ReadMode.SINGLE;

                if (fMultiFile)
                {
                    switch (strMode)
                    {
                        case "once":
                            mode = AddiewellFileSrc.ReadMode.MULTI;
                            break;
                        case "repeat":
                            mode = AddiewellFileSrc.ReadMode.MULTI_REPEAT;
                            break;
                    }
                }
                else
                {
                    switch (strMode)
                    {
                        case "once":
                            mode = AddiewellFileSrc.ReadMode.SINGLE;
                            break;
                        case "repeat":
                            mode = AddiewellFileSrc.ReadMode.SINGLE_REPEAT;
                            break;
                    }
                }

                cClientSrc = new AddiewellFileSrc(cmd.CommandTarget, mode, fps, strUsername, strPassword, strPath, strFilter);

                AddSource(cmd.AccessTarget, cClientSrc);
            }

            return new AccResp(cmd, true);
        }

        /// <summary>
        /// Uses the same patterns as both start handlers; it only confirms that an earlier start
        /// created a source, and fails otherwise.
        /// </summary>
        [AccHandlerAttribute("startstream", "/*/video/source/mxpeg/*")]
        [AccHandlerAttribute("startstream", "/*/video/source/mjpeg/*")]
        [AccHandlerAttribute("startstream", "/file/*/video/source/mxpeg/*/*")]
        [AccHandlerAttribute("startstream", "/multifile/*/video/source/mxpeg/*/*")]
        AccResp HandleSourceStart(AccCmd cmd)
        {
            if (GetSourceRef(cmd.AccessTarget) == null)
            {
                return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
            }

            return new AccResp(cmd);
        }
        #endregion
    }
}
