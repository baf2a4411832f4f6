/*
 * Registered under "/westwood", this access layer prepares capture hardware when it is built and
 * answers start and stop commands for file-export sinks and video sources. Sinks and sources are
 * stored and looked up by the command's access target. A video start checks the path, copies the
 * command parameters into hints, picks a media description from the path, and then registers and
 * starts a WWoodMedSrc. Registry checks and changes are made under SyncRoot.
 */
using System;

using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Daldalia {
    public delegate void OnMediaFrame (MediaPacket mPacket);

    /// <summary>
    /// Summary description for WestwoodAccess.
    /// </summary>
    public class WestwoodAccess : AccLayerBase {

        #region API

        public WestwoodAccess () : base( "/westwood" )
        {
            Core.Logging.LOG.INFO_SDK( "Initialising capture hardware" );

            // A hardware failure here is only logged, so the constructor still completes.
            try {
                DSCapture.Initialise();
            }
            catch ( Exception ex ) {
                Core.Logging.LOG.ERROR_SDK( "Failed to initialise capture hardware: {0}", ex.Message );
            }
        }

        public int CaptureCount
        {
            get { return DSCapture.CaptureCount; }
        }

        #endregion

        #region UTILITY

        /// <summary>
        /// One handler serves both verbs, and cmd.Name picks the branch.
        /// </summary>
        [AccHandler("start", "/fileexport/sink/*/*/*")]
        [AccHandler("stop", "/fileexport/sink/*/*/*")]
        private AccResp OnStartFileExportSink ( AccCmd cmd )
        {
            ResPath resPath = new ResPath( cmd.AccessTarget );

            // Stop disposes and removes the entry only when the registered sink is a CSRecordSink;
            // in every case it returns the same "No action performed" response.
            if (cmd.Name.ToLower() == "stop") {
                IMediaSink mSink = this.GetSink( cmd.AccessTarget );
                CSRecordSink csRecSink = mSink as CSRecordSink;

                if (csRecSink != null) {
                    csRecSink.Dispose();
                    RemoveSink( cmd.AccessTarget );
                }

                return new AccResp(cmd, true, "No action performed");
            }

            // ELSE START

            if (resPath.HopCount < 4 ) {
                throw new ArgumentException("OnStartFileExportSink - Not enough arguments supplied");
            }

            // Segment 2 chooses the sink type and segment 3 carries the file name, which is
            // unescaped before use.
            string sType = resPath[2];
            string sFile = Uri.UnescapeDataString(resPath[3]);

            switch ( sType.ToLower() ) {
                case "csrec":
                    CSRecordSink csrSink = new CSRecordSink(
                        cmd.AccessTarget,
                        sFile,
                        cmd.Params
                        );

                    this.AddSink( csrSink.SinkName, csrSink );

                    break;
                default:
                    // An unknown type throws instead of returning a failed response.
                    throw new ArgumentException("OnStartFileExportSink - Invalid file type specified");
            }

            return new AccResp(cmd);
        }

        [AccHandler("stop", "/*/video/source/*/*")]
        private AccResp OnStopVideo ( AccCmd cmd ) {

			ResPath resPath = new ResPath( cmd.AccessTarget );

			bool force = false;

			// Force is read only when it is present as a Boolean. Without it, a running source is
			// left alone and the call still reports success.
			if (cmd.HasParam("force", typeof(Boolean))) {
				force = (Boolean)cmd["force"];
			}

			lock (this.SyncRoot) {
				WWoodMedSrc wwSrc = (WWoodMedSrc)GetSource( cmd.AccessTarget );
				
				if (wwSrc != null ) {
					if (force) {
						wwSrc.Dispose();
						RemoveSource( cmd.AccessTarget );
					}
				}
				else {
					return new AccResp(cmd);
				}
			}

			return new AccResp(cmd);
        }

		[AccHandler("start", "/*/video/source/*/*")]
        private AccResp OnStartVideo ( AccCmd cmd ) {
            ResPath resPath = new ResPath(cmd.AccessTarget);

			MediaDescription mDesc;

			// path/modulename/mediatype/decodertype
			if ( resPath[1] != "video" || resPath[2] != "source" ) {
				return new AccResp(cmd, false, "Invalid path supplied");
			}

			// A target that is already registered returns success at once, so a repeated start
			// does no work.
			lock ( this.SyncRoot ) {
				if (this.ContainsSource( cmd.AccessTarget ) ){
					return new AccResp(cmd);
				}
			}

			// Build NamedValues from the command
			NamedValue[] nvHints = null;
			// iCount fills nvHints in parameter order; nvHints stays null when the command has no
			// parameters.
			int iCount = 0;
			if (cmd.Params != null && cmd.Params.Count > 0 ) {
				nvHints = new NamedValue[ cmd.Params.Count ];

				foreach ( AccParam param in cmd.Params ) {
					nvHints[iCount++] = new NamedValue(param.Name, param.Value);
				}
			}

			// Set the MediaDescription from this path
			switch ( resPath[3].ToLower() ) {
				case "mjpeg":
					mDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_WESTWOOD, ProfileType.PFL_NONE);
					break;
				case "mpeg2":
					mDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2, MediaFamilyType.MFT_WESTWOOD, ProfileType.PFL_NONE);
					break;
                case "mpeg4":
                    mDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_WESTWOOD, ProfileType.PFL_NONE);
					break;
				case "h263":
					mDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H263, MediaFamilyType.MFT_WESTWOOD, ProfileType.PFL_NONE);
					break;
				case "h261":
					mDesc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H261, MediaFamilyType.MFT_WESTWOOD, ProfileType.PFL_NONE);
					break;
				default:
					throw new ArgumentException("Unsupported media type specified");
			}
			
			// Use the decoder type as the name of the source
			WWoodMedSrc wwoodSource = new WWoodMedSrc(
				cmd.CommandTarget,
				Convert.ToInt32(resPath[4]),
				mDesc,
				nvHints
				);

			// The target is checked again because another caller may have registered it since the
			// first check. In that case the new source is disposed and success is returned.
			lock ( this.SyncRoot ) {
				if (this.ContainsSource( cmd.AccessTarget )) {
					wwoodSource.Dispose();
					return new AccResp(cmd);
				} else {
					AddSource( cmd.AccessTarget, wwoodSource );
				}
			}

			// The failure response is built first. The finally block then unregisters and disposes
			// the source and swallows any dispose error, so that response is still returned.
			if (!wwoodSource.Start()) {
				try {
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally {
					lock ( this.SyncRoot ) {
						RemoveSource( cmd.AccessTarget );
					}
					try {
						wwoodSource.Dispose();
					}
					catch { }
				}
			}

            return new AccResp(cmd);
        }
        #endregion
    }
}
