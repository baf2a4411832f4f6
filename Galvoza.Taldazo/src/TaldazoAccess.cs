/*
 * Routes access commands for PTZ sinks and MJPEG video sources to handlers that create, find and
 * register these objects in the base layer's sink and source tables. Most handlers parse the
 * access target into path segments. Under SyncRoot they then check whether an object already
 * exists for that exact target before making one, so a repeated start reuses the registered
 * object. Live sources are built from the unit address and camera number. Recorded sources also
 * need a start time and an optional end time, and they are started only after they are registered.
 * Stop commands for sources are acknowledged without changing anything.
 */
using System;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;

namespace Galvoza.Taldazo
{
    /// <summary>
    /// Handles access commands under "/taldazo". In a path, segment 0 is the unit address, 4 is
    /// the camera number, 5 is the recording start time and 6 is the optional end time.
    /// </summary>
    public class TaldazoAccess : AccLayerBase
    {
		#region Constructors
        /// <summary>
        /// Passes the "/taldazo" root to the base layer; the handler attributes below bind command
        /// names and path patterns to methods.
        /// </summary>
        public TaldazoAccess() : base("/taldazo")
        {
        }
        #endregion

        #region Command Handlers
        [Galvoza.Core.Access.AccHandler("start", "/*/ptz/sink/*")]
        AccResp OnStartPtz(AccCmd cmd)
        {
            ResPath resPath = new ResPath(cmd.AccessTarget);
            NetNode remoteAddr = new NetNode(resPath[0]);

            // The existence check and the add share one lock, so two concurrent start commands for
            // the same target cannot both create a sink; the second one just gets a plain response
            // built from the command.
            lock (this.SyncRoot)
            {
                if (this.ContainsSink(cmd.AccessTarget))
                {
                    return new AccResp(cmd);
                }

                LGRPtzSink ptzSink = new LGRPtzSink(cmd.CommandTarget, remoteAddr);
                this.AddSink(cmd.AccessTarget, ptzSink);
            }

            return new AccResp(cmd, true, "Start command sucessful.");
        }

        [Galvoza.Core.Access.AccHandler("stop", "/*/ptz/sink/*")]
        AccResp OnStopPtz(AccCmd cmd)
        {
            ResPath resPath = new ResPath(cmd.AccessTarget);
            NetNode remoteAddr = new NetNode(resPath[0]);

            lock (this.SyncRoot)
            {
                LGRPtzSink ptzSink = null;

                // The sink is disposed before it leaves the table, and both steps happen under the
                // lock, so no other locked handler can fetch it in between. A stop for a target
                // with no sink reports failure.
                if (this.ContainsSink(cmd.AccessTarget))
                {
                    ptzSink = (LGRPtzSink)this.GetSink(cmd.AccessTarget);
                    ptzSink.Dispose();

                    this.RemoveSink(cmd.AccessTarget);
                }
                else
                {
                    return new AccResp(cmd, false, "Stop command failed.");
                }
            }

            return new AccResp(cmd, true, "Stop command sucessful.");
        }


        [Galvoza.Core.Access.AccHandler("startstream", "/*/video/source/mjpeg/*")]
        AccResp HandleSourceStart(AccCmd cmd)
        {
            // Only checks that a source is registered for the target; nothing is created or
            // started here, and no lock is taken.
            if(GetSourceRef(cmd.AccessTarget) == null)
            {
                return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
            }

            return(new AccResp(cmd));
        }

        [Galvoza.Core.Access.AccHandler("start", "/*/video/source/mjpeg/*")]
        [Galvoza.Core.Access.AccHandler("stop", "/*/video/source/mjpeg/*")]
        AccResp HandleLiveSource(AccCmd cmd)
        {
            // A stop is acknowledged at once and leaves any registered source in place.
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            lock (this.SyncRoot)
            {
                // Is source alread setup and configured for required resource type
                if (GetSourceRef(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }

                ResPath resPath = new ResPath(cmd.AccessTarget);
                string strUser = "admin";
                string strPassword = "";

                // Each credential parameter replaces its default only when it is present with a
                // string type.
                if (cmd.HasParam("username", typeof(string)))
                {
                    strUser = (string)cmd["username"];
                }

                if (cmd.HasParam("password", typeof(string)))
                {
                    strPassword = (string)cmd["password"];
                }

                TaldazoLiveSrc ldgLiveSource;

                // Any exception from this line becomes a "Failed to connect" response and nothing
                // is registered, including Convert.ToInt32 failing on a non-numeric camera
                // segment.
                try
                {
                    ldgLiveSource = new TaldazoLiveSrc(cmd.CommandTarget, new NetNode(resPath[0]), Convert.ToInt32(resPath[4]), strUser, strPassword);
                }
                catch 
                {
                    return(new AccResp(cmd, false, string.Format("Failed to connect to unit: {0}", cmd.AccessTarget)));
                }

                // Registering while still inside the lock keeps a concurrent start for the same
                // target from creating a second source.
                this.AddSource(cmd.AccessTarget, ldgLiveSource);
            }

            return (new AccResp(cmd, true));
        }

        [Galvoza.Core.Access.AccHandler("start", "/*/video/source/mjpeg/*/*/*")]
        [Galvoza.Core.Access.AccHandler("stop", "/*/video/source/mjpeg/*/*/*")]
        AccResp HandleRecordSource(AccCmd cmd)
        {
            if (cmd.Name == "stop")
            {
                return new AccResp(cmd);
            }

            TaldazoRecSrc ldgRecSource = null;

            lock (this.SyncRoot)
            {
                // Is source alread setup and configured for required resource type
                if (GetSourceRef(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }

                ResPath resPath = new ResPath(cmd.AccessTarget);
                string strUser = "admin";
                string strPassword = "";

                if (cmd.HasParam("username", typeof(string)))
                {
                    strUser = (string)cmd["username"];
                }

                if (cmd.HasParam("password", typeof(string)))
                {
                    strPassword = (string)cmd["password"];
                }

                double dFrameRate = 0;

                if (cmd.HasParam("framerate"))
                {
                    dFrameRate = Convert.ToDouble(cmd["framerate"]);
                }

                NetNode nnRemoteAddress = new NetNode(resPath[0]);
                // A non-numeric camera segment makes int.Parse throw here rather than produce a
                // failure response.
                int nCameraNumber = int.Parse(resPath[4]);
                string strStartDateTime = resPath[5];
                DateTime dtStartDateTime  = DateTime.MinValue;
                DateTime dtEndDateTime = DateTime.MaxValue;

                // GetDateTime returns false for a string it cannot read, and the response then
                // names the two accepted forms.
                if (!this.GetDateTime(strStartDateTime, out dtStartDateTime))
                {
                    return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                }

                // The end time is read from segment 6 only when the path has more than seven hops;
                // otherwise it stays DateTime.MaxValue, which leaves the range open-ended.
                if (resPath.HopCount > 7)
                {
                    string strEndDateTime = resPath[6];

                    if (!this.GetDateTime(strEndDateTime, out dtEndDateTime))
                    {
                        return new AccResp(cmd, false, "Invalid time specified, use YYYY:MM:DD:HH:mm:SS:FFF or DateTime ticks");
                    }
                }

                ldgRecSource = new TaldazoRecSrc(cmd.CommandTarget, nnRemoteAddress, nCameraNumber, dtStartDateTime, dtEndDateTime, strUser, strPassword, dFrameRate);

                this.AddSource(cmd.AccessTarget, ldgRecSource);
            }

            // Start runs outside the lock, so SyncRoot is not held while the source starts; the
            // source is already registered at this point.
            if (!ldgRecSource.Start())  
            {
                // The failure response is built first, and the finally block then disposes the
                // source, swallowing any disposal error so the response is still returned.
                try
                {
                    return new AccResp(cmd, false, "Failed to start source");
                }
                finally
                {
                    try 
                    { 
                        ldgRecSource.Dispose(); 
                    }
                    catch
                    { }
                }
            }

            return (new AccResp(cmd)); 
        }
        #endregion
    }
}
