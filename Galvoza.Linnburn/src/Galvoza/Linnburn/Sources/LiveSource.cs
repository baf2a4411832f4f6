/*
 * Streams a camera's MJPEG feed: StartStreaming requests the push URL under SyncRoot, requires
 * status 200, and starts a background thread that reads frames with ReadJpeg while m_running is
 * true. m_running is shared by that thread, StartStreaming, IsStarted and Dispose; the thread
 * clears it and closes the response when it exits for any reason.
 */
namespace Galvoza.Linnburn.Sources {
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    using Galvoza.Core.Logging;
    using Galvoza.Core.Media;
    using Galvoza.Core.Utilities;

    internal sealed class LiveSource : BaseSource {

        public LiveSource(string name, NetNode remAddr) 
          : base(name, remAddr) {
        }

        #region parsing image stream

        private void VideoStreamProc() {
            // Works on the response captured when the thread starts, which is closed in the
            // finally.
            HttpWebResponse rsp = this.m_rsp;
            try {
                // get the stream and the boundary bytes

                // read MP boundary
                Stream str;
                // Without a multipart boundary no frames can be found, so the thread ends at once.
                byte[] boundaryBytes = ReadHeaderAndBoundary(rsp, out str);
                if(boundaryBytes == null) {
                    LOG.WARN_SDK("Linnburn: Failed to read header and boundary");
                    return;
                }

                // loop reading JPEGs
                while(this.m_running) {
                    try {
                        // read in JPEGs
                        if(!ReadJpeg(str, boundaryBytes)) {
                            LOG.WARN_SDK("Linnburn: Failed to parse JPEG from stream");
                        }
                    } catch(Exception ex) {
                        LOG.ERROR("Exception while parsing JPEG", ex);
                        LOG.WARN_SDK("Linnburn: Caught exception whilst parsing JPEG stream: {0}", ex.Message);
                        // Any exception, such as EndOfStreamException when the camera closes the
                        // stream, stops reading.
                        break;
                    }
                }
            } catch(ThreadAbortException) {
                // expected exit
                LOG.INFO_SDK("Linnburn: Thread is being aborted");
            } catch(Exception ex) {
                LOG.WARN_SDK("Linnburn: Exception in image parsing thread: {0}", ex.Message);
            } finally {
                LOG.INFO_SDK("Linnburn: Image parsing thread is exiting");
                lock(SyncRoot) {
                    this.m_running = false;
                }
                rsp.Close();
            }
        }

        #endregion

        #region BaseMedSrc impl

        /// <summary>
        /// Dispose only clears the flag; the reader thread sees it at its next loop check, after
        /// the current ReadJpeg returns.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                this.m_running = false;
            }
            base.Dispose(disposing);
        }

        protected override bool IsStarted {
            get {
                lock(SyncRoot) {
                    return this.m_running;
                }
            }
        }

        protected override void StartStreaming() {
            lock(SyncRoot) {
                LOG.INFO_SDK("Linnburn: Starting a live stream");

                // A second start while the reader runs is ignored.
                if(this.m_running) {
                    return;
                }

                string url = string.Format("http://{0}/now.jpg?snap=spush", RemAddr.ToString());
                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
                req.Timeout = HTTP_TIMEOUT;

                // send request
                try {
                    LOG.INFO_SDK("Sending request '{0}'", url);
                    this.m_rsp = (HttpWebResponse) req.GetResponse();

                    // A status other than 200 throws and is logged and rethrown by the catch
                    // below, so the caller sees the failure.
                    if(this.m_rsp.StatusCode != HttpStatusCode.OK) {
                        LOG.INFO_SDK("Invalid status code: {0}", this.m_rsp.StatusDescription);
                        throw new ApplicationException("Failed to start stream: " + this.m_rsp.StatusCode);
                    }

                    // create a thread to start up
                    LOG.INFO_SDK("Starting JPEG parse thread");
                    this.m_thread = new Thread(new ThreadStart(VideoStreamProc));
                    this.m_thread.Name = string.Format("LinnB:{0}", RemAddr.ToString());
                    // Background, so a reader still blocked on the socket does not keep the
                    // process alive.
                    this.m_thread.IsBackground = true;

                    // Set before Start so the new thread's loop condition is already true.
                    this.m_running = true;
                    this.m_thread.Start();
                } catch(Exception ex) {
                    LOG.ERROR_SDK("Linnburn: Failed to connect to {0} [{1}]", url, ex.Message);
                    throw;
                }
            }
        }

        #endregion

        #region fields

        private HttpWebResponse m_rsp;
        private Thread m_thread;
        private bool m_running;

        #endregion
    }
}
