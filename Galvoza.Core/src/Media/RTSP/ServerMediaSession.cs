/*
 * Manages one RTSP presentation: a shared media source plus a table of MediaStream objects keyed
 * by request URI. Streams are added with RegisterMediaStream. Play, pause, seek, speed and
 * camera-control requests then become calls on the source's SourceControl, each gated by the
 * capability flags that control reports. PlayFromPositionToPosition seeks the source, flushes
 * stream buffers and builds the RTP-Info text from every stream's sequence number and RTP time.
 * The stream table has its own SyncRoot lock, while a separate lock object guards the disposed
 * flag that many public methods check first.
 */
using System;
using System.Collections;
using System.Globalization;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.RTSP
{
    public class ServerMediaSession : IDisposable
    {
        /// <summary>
        /// Source shared by the whole session; start, stop and the capability-gated methods check
        /// it for null before use.
        /// </summary>
        protected IMediaSource m_mdiaSource;
        /// <summary>
        /// Guards only m_fDisposed; the stream table is locked through its own Hashtable.SyncRoot.
        /// </summary>
        object m_objSyncRoot = new object();
        /// <summary>
        /// Maps request-URI string to MediaStream; every read and write of it in this class takes
        /// its SyncRoot.
        /// </summary>
        Hashtable m_tblStreams = new Hashtable();
        /// <summary>
        /// Passed unchanged to every MediaStream created by RegisterMediaStream.
        /// </summary>
        bool m_fCSRTPExt;
        bool m_fDisposed;
        /// <summary>
        /// Base URI that PlayFromPositionToPosition puts before each track name in the RTP-Info
        /// text.
        /// </summary>
        string m_strRequestURI;

        public ServerMediaSession(IMediaSource medSrc, bool fRTPExt, string strRequestURI)
        {
            m_fCSRTPExt = fRTPExt;
            m_mdiaSource = medSrc;
            m_strRequestURI = strRequestURI;
        }

        public object SyncRoot
        {
            get { return m_objSyncRoot; }
        }

        public IMediaSource TransportSource
        {
            get { return m_mdiaSource; }
        }

        public int StreamCount
        {
            get
            {
                lock (this.m_tblStreams.SyncRoot)
                {
                    return m_tblStreams.Count;
                }
            }
        }

        /// <summary>
        /// Exact key lookup: unlike GetMediaStream, a single registered stream does not match any
        /// other URI here.
        /// </summary>
        public bool IsValidMediaStream(string strURI)
        {
            lock (this.m_tblStreams.SyncRoot)
            {
                return m_tblStreams[strURI] != null;
            }
        }

        /// <summary>
        /// With exactly one registered stream, that stream is returned whatever strURI is;
        /// otherwise a missing key yields null, and so does an empty table.
        /// </summary>
        public MediaStream GetMediaStream(string strURI)
        {
            lock (this.m_tblStreams.SyncRoot)
            {
                if (m_tblStreams.Count == 1)
                {
                    // Returns on the first and only entry.
                    foreach (DictionaryEntry de in m_tblStreams)
                    {
                        return de.Value as MediaStream;
                    }
                }

                return (MediaStream)m_tblStreams[strURI];
            }
        }

        /// <summary>
        /// Creates and stores a MediaStream only when strURI is not yet registered; a duplicate URI
        /// is ignored without error and the first stream stays. Only strURI and medSrc are checked
        /// for null here.
        /// </summary>
        public void RegisterMediaStream(string strURI, IMediaSource medSrc,
            SessionDescription sd, RtspServerSession ctrlConn)
        {
            MediaStream ms;

            if (strURI == null || medSrc == null)
            {
                throw new System.ArgumentException(
                    "RegisterMediaStream: Invalid source information!");
            }

            lock (this.m_tblStreams.SyncRoot)
            {
                ms = null;

                if (!m_tblStreams.Contains(strURI))
                {
                    ms = new MediaStream(medSrc, sd, m_fCSRTPExt, strURI,
                        ctrlConn);
                    m_tblStreams.Add(strURI, ms);
                }
            }
        }

        /// <summary>
        /// Calls ResetMediaStream on every stream with the same teardown flag, then also resets the
        /// source when it is a MultiSession. All of this runs under the table lock, so registration
        /// cannot interleave with it.
        /// </summary>
        public void ResetSession(bool fTeardown)
        {
            ICollection vColl;
            CheckDisposed();

            lock (this.m_tblStreams.SyncRoot)
            {
                vColl = m_tblStreams.Values;

                foreach (MediaStream vStream in vColl)
                {
                    vStream.ResetMediaStream(fTeardown);
                }

                if (m_mdiaSource is MultiSession)
                {
                    (m_mdiaSource as MultiSession).ResetSession();
                }
            }
        }

        /// <summary>
        /// Returns true whenever the start path runs without throwing, even when no call was needed
        /// because the source is already running and not paused. Any exception gives false, as does
        /// a missing source or control.
        /// </summary>
        public bool StartMediaSession()
        {
            CheckDisposed();

            if (m_mdiaSource != null && m_mdiaSource.SourceControl != null)
            {
                try
                {
                    // A startable source is started if it is not running, or unpaused if it is
                    // running and paused.
                    if (m_mdiaSource.SourceControl.IsCapable(MedSrcCaps.CAN_START))
                    {
                        if (!m_mdiaSource.SourceControl.Running)
                        {
                            m_mdiaSource.SourceControl.Start();
                        }
                        else if(m_mdiaSource.SourceControl.Paused)
                        {
                            m_mdiaSource.SourceControl.Paused = false;
                        }
                    }
                    else
                    {
                        // Without CAN_START, the source is still unpaused when CAN_UNPAUSE is
                        // reported, and a container source is started anyway.
                        if (m_mdiaSource.SourceControl.IsCapable(MedSrcCaps.CAN_UNPAUSE))
                        {
                            m_mdiaSource.SourceControl.Paused = false;
                        }

                        if (m_mdiaSource is IMediaContainer)
                        {
                            m_mdiaSource.SourceControl.Start();
                        }
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the source reports CAN_STOP and Stop returns normally; a throwing Stop is
        /// logged and reported as false.
        /// </summary>
        public bool StopMediaSession()
        {
            CheckDisposed();

            if (m_mdiaSource != null && m_mdiaSource.SourceControl != null)
            {
                try
                {
                    if (m_mdiaSource.SourceControl.IsCapable(MedSrcCaps.CAN_STOP))
                    {
                        m_mdiaSource.SourceControl.Stop();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LOG.WARN("Failed to stop source", ex);
                }
            }
   
            return false;
        }

        /// <summary>
        /// Forwards raw PTZ bytes through the generic control channel. Unlike most commands it does
        /// not check disposal, and it sends nothing unless the source is running.
        /// </summary>
        public void SendPtz(byte[] data)
        {
            // IsSupported already proves SourceControl non-null, so reading Running after it
            // cannot dereference null.
            if (IsSupported(MedSrcCaps.CAN_USE_GENERIC_CONTROL) &&
                m_mdiaSource != null && m_mdiaSource.SourceControl.Running)
            {
                m_mdiaSource.SourceControl.Control("ptzRawData", data);
            }
        }

        /// <summary>
        /// Applies the speed only when it lies within MinSpeed..MaxSpeed inclusive. For example,
        /// with limits 0.5 and 4.0, a request of 8 returns false and leaves the speed unchanged,
        /// while 4.0 is accepted.
        /// </summary>
        public bool SetPlaybackSpeed(double nSpeed)
        {
            CheckDisposed();

            if (IsSupported(MedSrcCaps.CAN_SET_SPEED) && 
                m_mdiaSource.SourceControl.Running)
            {
                if (nSpeed < m_mdiaSource.SourceControl.MinSpeed ||
                    nSpeed > m_mdiaSource.SourceControl.MaxSpeed)
                {
                    return false;
                }

                m_mdiaSource.SourceControl.Speed = nSpeed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called just before the source is repositioned in PlayFromPositionToPosition.
        /// </summary>
        private void FlushStreams()
        {
            lock (m_tblStreams.SyncRoot)
            {
                foreach (MediaStream ms in m_tblStreams.Values)
                {
                    ms.FlushBuffer();
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException once InternalDispose has run; reading the flag under
        /// SyncRoot makes it see a value set by another thread.
        /// </summary>
        public void CheckDisposed()
        {
            lock (SyncRoot)
            {
                if (m_fDisposed)
                {
                    throw new InvalidOperationException("Stream has been disposed");
                }
            }
        }

        /// <summary>
        /// Seeks the source for an RTSP PLAY range and returns through strRTPInfo the RTP-Info
        /// value for all streams. Only NPT ranges act: UTC and SMPTE throw, and any other unit
        /// returns early with strRTPInfo null. rangeInfo is written back, as RangeStart for
        /// seekable sources and as RangeNow plus InfiniteEnd for live ones.
        /// </summary>
        public void PlayFromPositionToPosition(Range rangeInfo, out string strRTPInfo)
        {
            TimeSpan vStart;
            TimeSpan vMin = new TimeSpan(0);
            string fmt1 = "url={0};seq={1};rtptime={2}";
            string fmt2 = "url={0};seq={1}";
            strRTPInfo = null;
            CheckDisposed();

            switch(rangeInfo.RangeUnits)
            {
                default:
                    return;
                case RangeType.RT_NPT:
                    // Seekable branch: a non-null control that is not a BaseLiveSrcCtrl. A null
                    // control falls to the live branch.
                    if (m_mdiaSource.SourceControl != null && !(m_mdiaSource.SourceControl is BaseLiveSrcCtrl))
                    {
                        if (rangeInfo.RangeNow)
                        {
                            // On a seekable source, "now" maps to the end of the media.
                            vStart = m_mdiaSource.SourceControl.TotalLength;
                        }
                        else
                        {
                            // We do not get microseconds in a long sec.fraction so the Parse
                            // does not work so we do it the hard way
                            if (rangeInfo.RangeStart.IndexOf(':') < 0)
                            {
                                // With no colon the text is plain seconds read in the invariant
                                // culture, so "12.5" gives 12.5 s. With a colon it is parsed as a
                                // clock value, so "00:01:30" gives 90 s.
                                vStart = TimeSpan.FromSeconds(
                                    Convert.ToDouble(rangeInfo.RangeStart,
                                    CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                vStart = TimeSpan.Parse(rangeInfo.RangeStart);
                            }
                        }

                        // Clamps starts past the end: with 600 s of media, a request for 700 s
                        // seeks to 600 s.
                        if (vStart > m_mdiaSource.SourceControl.TotalLength)
                        {
                            vStart = m_mdiaSource.SourceControl.TotalLength;
                        }

                        // Buffers are flushed before the position changes.
                        FlushStreams();
                        m_mdiaSource.SourceControl.AbsPosition = vStart;

                        // We need to get the actual time, as it will rarely be
                        // exactly what we requested and the client *must* use
                        // the RTP info headers seq. number and rtp timestamp info
                        // together to synch both audio and video
                        vMin = m_mdiaSource.SourceControl.AbsPosition;
                        // Sends the actual position back with five decimals, so 12.48 s becomes
                        // "12.48000".
                        rangeInfo.RangeStart = vMin.TotalSeconds.ToString("f5", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Live Sources Only return what is "Live" and therefore
                        // ignore the start position...
                        if (rangeInfo.RangeNow)
                        {
                            vStart = new TimeSpan(0);
                        }
                        else
                        {
                            // We do not get microseconds in a long sec.fraction so the Parse
                            // does not work so we do it the hard way
                            if (rangeInfo.RangeStart.IndexOf(':') < 0)
                            {
                                vStart = TimeSpan.FromSeconds(
                                    Convert.ToDouble(rangeInfo.RangeStart,
                                    CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                vStart = TimeSpan.Parse(rangeInfo.RangeStart);
                            }
                        }

                        // Live sources rewrite the range as now to an open end, while vMin keeps
                        // the parsed start for the per-stream RTP info lookup.
                        rangeInfo.RangeNow = true;
                        rangeInfo.InfiniteEnd = true;
                        vMin = vStart;
                    }
                break;
                case RangeType.RT_UTC:
                case RangeType.RT_SMPTE:
                    throw new System.InvalidOperationException("MediaTransport: PlayFromPositionToPosition - Unsupported time format");
            }

            UInt16 nSeq;
            string strRTrack;
            UInt32 nRTPTime;

            // Builds one comma-separated entry per stream in Hashtable enumeration order; with no
            // streams strRTPInfo stays null.
            lock(m_tblStreams.SyncRoot)
            {
                foreach (MediaStream ms in m_tblStreams.Values)
                {
                    if (strRTPInfo != null)
                    {
                        strRTPInfo += ",";
                    }

                    nSeq = 0x00;
                    strRTrack = null;
                    nRTPTime = 0;

                    // Each stream supplies its track name, sequence number and RTP time for
                    // position vMin.
                    ms.GetRTPMediaInfo(vMin, out strRTrack, out nSeq, out nRTPTime);
                    // An RTP time of 0 leaves out the rtptime field. With two streams and request
                    // URI U, the result could be "url=U/t1;seq=100;rtptime=9000,url=U/t2;seq=7".
                    if (nRTPTime > 0)
                    {
                        strRTPInfo += String.Format(fmt1,
                             m_strRequestURI + "/" + strRTrack, nSeq, nRTPTime);
                    }
                    else
                    {
                        strRTPInfo += String.Format(fmt2,
                            m_strRequestURI + "/" + strRTrack, nSeq);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a key frame only when the source reports CAN_REQUEST_KEYFRAME and is running;
        /// otherwise it does nothing.
        /// </summary>
        public void RequestIFrame()
        {
            CheckDisposed();

            if(IsSupported(MedSrcCaps.CAN_REQUEST_KEYFRAME) &&
                m_mdiaSource != null && m_mdiaSource.SourceControl.Running)
            {
                m_mdiaSource.SourceControl.KeyFrame();
            }
        }

        /// <summary>
        /// Both frame-step methods send a named command through the generic control channel, and
        /// they do nothing unless the source is running.
        /// </summary>
        public void StepFwdFrame()
        {
            CheckDisposed();

            if (IsSupported(MedSrcCaps.CAN_USE_GENERIC_CONTROL) &&
                m_mdiaSource != null && m_mdiaSource.SourceControl.Running)
            {
                m_mdiaSource.SourceControl.Control("playSkipOneFrameFW", null);
            }
        }

        public void StepBackFrame()
        {
            CheckDisposed();

            if (IsSupported(MedSrcCaps.CAN_USE_GENERIC_CONTROL) &&
                m_mdiaSource != null && m_mdiaSource.SourceControl.Running)
            {
                m_mdiaSource.SourceControl.Control("playSkipOneIFrameBW", null);
            }
        }

        /// <summary>
        /// Bit test against the control's capability flags: if srcCap combines several flags, any
        /// one present gives true. No source or no control gives false.
        /// </summary>
        private bool IsSupported(MedSrcCaps srcCap)
        {
            if (m_mdiaSource != null && m_mdiaSource.SourceControl != null)
            {
                MedSrcCaps caps = m_mdiaSource.SourceControl.GetCapabilities();
                if ((caps & srcCap) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Toggles pause, so the same call both pauses and resumes. It needs CAN_PAUSE, CAN_UNPAUSE
        /// and a running source, and returns false otherwise.
        /// </summary>
        public bool PauseStream()
        {
            CheckDisposed();			

            if (IsSupported(MedSrcCaps.CAN_PAUSE) &&
                IsSupported(MedSrcCaps.CAN_UNPAUSE))
            {
                if (m_mdiaSource.SourceControl != null &&
                    m_mdiaSource.SourceControl.Running)
                {
                    // A live control reports success without changing state.
                    if (!(m_mdiaSource.SourceControl is BaseLiveSrcCtrl))
                    {
                        m_mdiaSource.SourceControl.Paused = !m_mdiaSource.SourceControl.Paused;
                    }

                    return true;
                }
            }

            return false;
        }

        #region IDisposable members
        /// <summary>
        /// The finalizer path only sets the disposed flag; managed streams are not touched during
        /// finalization.
        /// </summary>
        ~ServerMediaSession()
        {
            InternalDispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// Takes SyncRoot, then the table lock; any code that nests these two locks must keep this
        /// order. A second call finds m_fDisposed already set and does nothing.
        /// </summary>
        void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                if (!m_fDisposed)
                {
                    if (fDisposing)
                    {
                        lock (m_tblStreams.SyncRoot)
                        {
                            foreach (MediaStream vMS in m_tblStreams.Values)
                            {
                                vMS.Dispose();
                            }

                            m_tblStreams.Clear();
                        }
                    }

                    m_fDisposed = true;
                }
            }
        }
        #endregion
    }
}
