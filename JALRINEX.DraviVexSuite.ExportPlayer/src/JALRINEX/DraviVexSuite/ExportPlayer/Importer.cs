/*
 * Wraps an in-process recording server and a logged-in client so that a media file can be imported
 * as a playable clip, either directly or through the Begin/End pair. The constructor builds the
 * server around a config store that points at the recording directory, then attaches the client
 * and logs it in. ImportClip asks the recorder service client to do the import, relays its
 * progress to the caller's handler, and caches each result by file path. Dispose logs out and
 * shuts down the client before the server.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using JaldeMex.CCTV.Client;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.ExportPlayer {
    internal class Importer : RCAsyncControl {
        private const string DefaultUsername = "admin";
        private const string DefaultPassword = "password";

        private RCServerBase	            m_server;
        private RCServerClient              m_client;
        /// <summary>
        /// Holds each imported clip under both its clip ID and its source file path, but ImportClip
        /// only looks entries up by path.
        /// </summary>
        private Dictionary<string, RCRecClip>	m_knownClips;

        public Importer(string recordingDir) {
            m_knownClips = new Dictionary<string,RCRecClip>();

            // Validate the recording dir to see if we can create the importing temp folder
            // inside the folder.
            ParamCheck.CanCreateWritableDirectory(recordingDir);

            // configure the server core storage objects
            RCRecorder recorder = new RCRecorder();
            RCMemConfigStore configStore = new RCMemConfigStore();
            ((IRCConfigStore)configStore).SetParam(RCRecConst.Params.SdkConfigFile,
                Path.Combine(recordingDir, "RecordSDKConfig.xml"));
            ((IRCConfigStore)configStore).SetParam(RCRecConst.Params.RecordingDirectory,
                recordingDir);
            RCDeviceManager devManager = new RCDeviceManager(new RCMemDeviceStore());

            // create the server base and client objects
            m_server = new RCServerBase(configStore, recorder, devManager);
            m_client = new RCServerClient("JALRINEX.DraviVexSuite.ExportPlayer");
            // Login runs after SetServer, once the client has a server to talk to.
            m_client.SetServer(m_server);
            m_client.Login(DefaultUsername, DefaultPassword);
        }

        private RCRecorderClient RecClient {
            get { return Client.GetServiceClient(typeof(IRCRecorder)) as RCRecorderClient; }
        }

        /// <summary>
        /// Does nothing when no handler was supplied; otherwise raises the handler with a new
        /// progress object and the caller's own parameter.
        /// </summary>
        private void UpdateProgress(int percentComplete, RCProgressHandler handler, object userParam) {
            if (handler == null)
                return;

            RCProgress progress = new RCProgress(0d);
            handler(this, new RCProgressEventArgs(progress, userParam));
        }

        /// <summary>
        /// Unpacks the two-element array that ImportClip passes as UserParam: slot 0 is the
        /// caller's handler and slot 1 is the caller's parameter, which is handed back in place of
        /// the array.
        /// </summary>
        private void OnClientProgress(object sender, RCProgressEventArgs args) {
            if (InvokeRequired) {
                RCProgressHandler beginner = new RCProgressHandler(OnClientProgress);
                BeginInvoke(beginner, new object[] { sender, args });
                return;
            }

            object[] userParams = args.UserParam as object[];
            RCProgressHandler handler = userParams[0] as RCProgressHandler;
            object realParams = userParams[1];

            if (handler != null)
                handler(this, new RCProgressEventArgs(args.Progress, realParams));
        }

        protected override void Dispose(bool isDisposing) {
            if (isDisposing) {
                // The client is logged out and shut down before the server it is attached to.
                m_client.Logout();
                m_client.Shutdown();
                m_server.Shutdown();
            }
            base.Dispose(isDisposing);
        }

        public RCServerClient Client {
            get { return m_client; }
        }

        public IAsyncResult BeginImportClip(string fileToImport,
                                            RCProgressHandler progressHandler,
                                            object progressParam,
                                            AsyncCallback callback,
                                            object asyncState) {
            // EndImportClip passes this same operation name to DoEndInvoke, and the argument array
            // lists ImportClip's parameters in their order.
            return DoBeginInvoke("ImportClip",
                                new object[] { fileToImport, progressHandler, progressParam },
                                callback, asyncState);
        }

        public RCRecClip ImportClip(string fileToImport, RCProgressHandler progressHandler, object progressParam) {
            // Returns null without importing when the recorder reports that it cannot import, so
            // EndImportClip then yields null as well.
            if (!RecClient.CanImportClip)
                return null;

            if (m_knownClips.ContainsKey(fileToImport)) {
                UpdateProgress(100, progressHandler, progressParam);
                return m_knownClips[fileToImport];
            }

            string newClipId = RecClient.ImportClip(
                fileToImport,
                new RCProgressHandler(OnClientProgress),
                new object[] {progressHandler, progressParam});

            RCRecClip importedClip = RecClient.GetClipInfo(newClipId);
            // Keying by path as well as by ID means that choosing the same file a second time
            // skips the import at the check above.
            m_knownClips[importedClip.ClipID] = importedClip;
            m_knownClips[fileToImport] = importedClip;

            UpdateProgress(100, progressHandler, progressParam);

            return importedClip;
        }

        public RCRecClip EndImportClip(IAsyncResult asyncResult) {
            return DoEndInvoke("ImportClip", asyncResult) as RCRecClip;
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // Importer
            // 
            this.Name = "Importer";
            this.ResumeLayout(false);

        }
    }
}
