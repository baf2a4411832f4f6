/*
 * Media sources and a pan-tilt-zoom bridge sit on top of an IxravelSession and a source table.
 * IxravelBaseSrc and IxravelLvSrc are live camera sources. Each counts its attached sinks, starts
 * the session camera when streaming begins, and on disposal unregisters from both the session and
 * the table. IxravelExportSrc asks the session which recorded blocks overlap a time window, then
 * replays them one by one on a worker thread as timestamped packets. IxravelPtzControl opens a
 * proxy media source through AccRouter and sends raw PTZ messages to it. Its nested source and
 * sink keep the control alive through reference counting.
 */
using System;
using System.Collections.Generic;
using Galvoza.Core.Media;
using System.Threading;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx;
using System.Net;
using Galvoza.Core.Access;

namespace Galvoza.Ixravel
{
    /// <summary>
    /// Base for live camera sources. The lifetime is tied to the number of attached sinks, and
    /// disposal removes the camera from the shared session and the source table.
    /// </summary>
    internal abstract class IxravelBaseSrc : BaseMedSrc, IRefCounter
    {
        /// <summary>
        /// Number of attached sinks, changed only through Interlocked. When it falls to zero or
        /// below, the object disposes itself.
        /// </summary>
        private int m_refCount;
        /// <summary>
        /// Written by StartStreaming and read under SyncRoot by IsStarted. It is never reset.
        /// </summary>
        private bool m_fIsStarted;
        protected string m_strCamID;
        protected IxravelSession m_session;
        protected ISourceTable m_srcTable;

        public IxravelBaseSrc(MediaDescription medDesc, string strSourceID, string strCamID, IxravelSession session, ISourceTable srcTable)
            : base(strSourceID, medDesc)
        {
            // Sets InitTimeout to -1 and CleanUp to false, the same values as the other sources in
            // this document, before session, table and camera ID are stored.
            InitTimeout = -1;
            CleanUp = false;
            m_session = session;
            m_srcTable = srcTable;
            m_strCamID = strCamID;
        }

        protected override bool IsStarted
        {
            get 
            {
                bool fStarted;
                // Reads the flag under SyncRoot so callers see a consistent value while Dispose
                // may hold the same lock.
                lock (SyncRoot)
                {
                    fStarted = m_fIsStarted;
                }
                return fStarted;
            }
        }

        /// <summary>
        /// Forwards a sink control unchanged to every attached sink. Subclasses may override it to
        /// intercept controls.
        /// </summary>
        internal virtual void SendSnkCtrl(MediaSnkCtrl snkctrl, Object objState)
        {
            ControlSinks(snkctrl, objState);
        }

        public void Addref()
        {
            Interlocked.Increment(ref m_refCount);
        }

        public void Release()
        {
            // Disposes when the count drops to zero or below. For example, one attach followed by
            // two detaches reaches -1 and still disposes, and the disposed check in Dispose(bool)
            // stops the second call from repeating cleanup.
            if (Interlocked.Decrement(ref m_refCount) <= 0)
            {
                Dispose();
            }
        }

        protected override void OnSinkAttach()
        {
            // Each attach adds a reference before the base class handles the sink, so the source
            // outlives every sink it feeds.
            Addref();
            base.OnSinkAttach();
        }

        protected override void OnSinkDetach()
        {
            // Each detach gives its reference back. The last detach disposes the source through
            // Release.
            Release();
            base.OnSinkDetach();
        }

        protected override void StartStreaming()
        {
            try
            {
                // Asks the session to start this camera. The finally block sets the started flag
                // whether or not this call throws.
                m_session.Start(m_strCamID);
            }
            finally
            {
                m_fIsStarted = true;
            }
        }

        public virtual void SendMediaPacket(MediaPacket mPacket, System.DateTime rcvTime)
        {
            // Packets received for this camera are pushed straight to every sink. The receive time
            // is not used here.
            SendMediaToSinks(mPacket);
        }

        /// <summary>
        /// Runs on a thread-pool thread, queued from Dispose, so that removing the source from the
        /// table happens outside the SyncRoot lock held during disposal.
        /// </summary>
        void RemoveAccessLayerSrc(Object objState)
        {
            m_srcTable.RemoveSource(SourceName);
        }

        protected override void Dispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                try
                {
                    // Cleanup runs once. A repeat call, or one from a finalizer (fDisposing
                    // false), goes straight to base.Dispose.
                    if (!IsDisposed)
                    {
                        if (fDisposing)
                        {
                            // Removal from the source table is queued for a thread-pool thread,
                            // while removal from the session happens here under the lock.
                            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);
                            m_session.RemoveSource(m_strCamID);
                        }
                    }
                }
                finally
                {
                    // Base disposal runs even if the session call throws, so the object is always
                    // marked disposed.
                    base.Dispose(fDisposing);
                }
            }
        }
    }

    /// IxravelPtzControl

    internal class IxravelPtzControl : IDisposable
    {
        /// <summary>
        /// Port used when the device NetNode arrives with port 0.
        /// </summary>
        protected static readonly int COM_PORT = 1024;
        /// <summary>
        /// Format of the proxy target, where {0} is the proxy part and {1} is the rewritten device
        /// part.
        /// </summary>
        private const string PTZ_ProxyStringTargetFormat = "{0}/ptz.cgi?target={1}";
        SafeLock m_lock = new SafeLock();
        internal SafeLock SyncRoot { get { return m_lock; } }
        NetNode m_dest;
        IxravelPtzSource m_source;
        IxravelPtzSink m_sink;
        /// <summary>
        /// Sink with no behavior, attached to the proxy source so that the proxy has a consumer for
        /// as long as this control holds it.
        /// </summary>
        NullMediaSink   m_dummySink;
        bool m_disposed;
        /// <summary>
        /// Shared reference count for the nested source and sink. It changes only under SyncRoot,
        /// and Dispose runs once it reaches zero or below.
        /// </summary>
        int m_refCount;
        int m_nCameraNbr;
        /// <summary>
        /// Proxy media source, created on first use by GetMediaSrcProxy and cached until
        /// CtrlSessionDispose detaches it and clears the field.
        /// </summary>
        IMediaSource m_mediaSrcPxy;
        internal IMediaSource Source { get { return m_source; } }
        internal IMediaSink Sink { get { return m_sink; } }

        void AddRef() { using (SyncRoot.Enter()) { ++m_refCount; } }

        void ReleaseRef()
        {
            using (SyncRoot.Enter())
            {
                // Dispose is called while SyncRoot is still held, and InternalDispose enters the
                // same lock again.
                --m_refCount;
                if (m_refCount <= 0)
                {
                    Dispose();
                }
            }
        }

        internal IxravelPtzControl(string sourceName, string sinkName, NetNode device, int nCam)
            : this(sourceName, sinkName, device, null, nCam)
        {
        }

        internal IxravelPtzControl(
            string sourceName,
            string sinkName,
            NetNode device,
            MessageTransport conn,
            int nCamNbr)
        {
            m_dest = device;
            // A port of 0 is replaced with COM_PORT. The NetNode passed in is modified in place.
            if(0 == m_dest.Port)
            {
                m_dest.Port = COM_PORT;
            }
            try
            {
                // Construction order matters. The source must exist first, because the proxy
                // target is built from its SourceName when CtrlSessionInit reads GetMediaSrcProxy.
                m_source = new IxravelPtzSource(sourceName, this);
                m_sink = new IxravelPtzSink(sinkName, this);
                m_dummySink = new NullMediaSink ();
                m_nCameraNbr = nCamNbr;
                CtrlSessionInit(conn);
                CtrlSessionInitCamera(nCamNbr);
            }
            catch (Exception e)
            {
                // Any failure disposes whatever was already created, such as the source, the sink
                // or the proxy attachment, before the exception is thrown again.
                Dispose();
                throw e;
            }
        }

        void CtrlSessionInit(MessageTransport conn)
        {
            // Reading the property forces the proxy to be created and started. Failures normally
            // surface as exceptions from the getter, and the null check covers a getter that
            // returns nothing.
            IMediaSource IPxyMedSrc = GetMediaSrcProxy;
            if (null == IPxyMedSrc)
            {
                throw new Exception("Could not initialize the connection");
            }
        }

        void CtrlSessionInitCamera(int cameraNumber)
        {
            // Sends one PTZ message carrying only the camera number, which selects the camera on
            // the proxy. The byte cast keeps only the low 8 bits of cameraNumber.
            KTPTZMessage defaultPTZ = new KTPTZMessage();
            defaultPTZ.CameraNumber = (byte)cameraNumber;

            TxPtzMsg(defaultPTZ);
            defaultPTZ.Dispose();
        }

        /// <summary>
        /// Sends the message and reports true unless TxPtzMsg throws. TxPtzData logs and absorbs
        /// errors from the proxy, so those errors do not reach this catch. The handler and
        /// message-type arguments are not used.
        /// </summary>
        bool CtrlSessionSendCtrlMsg(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID)
        {
            bool fResult = false;
            try
            {
                TxPtzMsg(ctrlMsg);
                fResult = true;
            }
            catch (Exception)
            {
                fResult = false;
            }
            return fResult;
        }

        /// <summary>
        /// Detaches the dummy sink from the proxy and clears the cached reference. Errors are
        /// logged rather than thrown, so disposal continues.
        /// </summary>
        void CtrlSessionDispose() {
            try
            {
                if (null != m_mediaSrcPxy)
                {
                    m_mediaSrcPxy.DetachMediaSink(m_dummySink);
                    m_mediaSrcPxy = null;
                }
            }
            catch (Exception e)
            {
                LOG.ERROR("Error disposing of the PTZ Proxy", e);
            }
        }

        bool ExtractTargetStrings(string targetString, ref string devTarget, ref string pxyTarget)
        {
            bool fResult = false;
            // Both outputs are reset first, so a caller that ignores the false result sees empty
            // strings rather than stale values.
            devTarget = string.Empty;
            pxyTarget=string.Empty;

            ResPath rp = new ResPath(targetString);
            try
            {
                int nEscapeCount = 5;
                // Splits the target path using ResPath and takes the first two parts as the device
                // and proxy targets. If the split yields fewer than two parts, the index throws
                // and the method returns false.
                string[] topDirList = rp.Split(nEscapeCount);
                devTarget = topDirList[0]; 
                pxyTarget = topDirList[1];
                fResult = true;
            }
            catch (Exception) {
                fResult = false;
             }  
            return fResult;
        }

        string CreatePtzProxyDeviceTarget(string pxyString, string devString)
        {
            // Every occurrence of "ptz" in the device string is rewritten. For example, proxy "P"
            // and device "x/ptz/1" give "P/ptz.cgi?target=x/ptzProxy/1".
            string modDevString = devString.Replace("ptz", "ptzProxy");
            string strPtzProxyTarget = string.Format(PTZ_ProxyStringTargetFormat, pxyString, modDevString);
            return strPtzProxyTarget;
        }

        string GetRTSP_PTZProxyTarget()
        {
            // The proxy target comes from the PTZ source's own name, so this throws if the source
            // has not been created or has already been disposed.
            if (null != m_source)
            {
                string devTarget = "";
                string pxyTarget = "";
                if (false == ExtractTargetStrings(m_source.SourceName, ref devTarget, ref pxyTarget))
                {
                    throw new System.Exception("Could not extract the Target strings");
                }
                return CreatePtzProxyDeviceTarget(pxyTarget, devTarget);
            }
            else
                throw new System.Exception("Null Source target string");
        }


        /// <summary>
        /// Creates the proxy lazily on first read. It sends a "start" command for the target
        /// through AccRouter and, if that succeeds, fetches the media source and attaches the dummy
        /// sink to it. Later reads return the cached instance until it is cleared.
        /// </summary>
        IMediaSource GetMediaSrcProxy
        {
            get
            {
                if (null == m_mediaSrcPxy)
                {
                    // Holds "Unknown" until the target is built, so the wrapped exception still
                    // names something if building the target fails.
                    String target = "Unknown";
                    try
                    {
                        target = GetRTSP_PTZProxyTarget();

                        AccCmd cmd = new AccCmd("start", target);
                        AccResp resp = AccRouter.GetInstance().SendCommand(cmd);
                        if (true == resp.Success)
                        {
                            m_mediaSrcPxy = AccRouter.GetInstance().GetMediaSource(target);
                            m_mediaSrcPxy.AttachMediaSink(m_dummySink);
                        }
                        else
                        {
                            string strError = String.Format("Error intantiating the PTZ Proxy:{0}", resp.Message);
                            LOG.ERROR(strError);
                            throw new System.Exception(strError);
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure, including the explicit one above, is logged and wrapped
                        // in a new exception that names the target, with the original kept as the
                        // inner exception.
                        LOG.ERROR("Error getting getting the PTZ Proxy", e);
                        throw new Exception(string.Format("Could not get Get Proxy for target: {0}", target), e);
                    }
                }
                return m_mediaSrcPxy;
            }
        }

        void TxPtzMsg(KTMessage msg)
        {
            // Serialises the message, passing true, and hands the bytes to the proxy.
            TxPtzData(msg.Serialise(true));
        }

        void TxPtzData(byte[] abData)
        {
            try
            {
                // The bytes go to the proxy as a "ptzRawData" source control. Reading
                // GetMediaSrcProxy here creates the proxy again if the cached one has been
                // cleared.
                GetMediaSrcProxy.SourceControl.Control("ptzRawData", abData);
            }
            catch (Exception e)
            {
                LOG.ERROR("Error sending Ptz Data", e);
            }
        }

        bool SendControlMessage(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID)
        {
            return CtrlSessionSendCtrlMsg(ctrlMsg, rspHandler, ctrlMsgID);
        }

        bool RequestConnection()
        {
            // Sends a medium-priority connection request and returns true only if a reply of type
            // KTConnectionRequestReply is present and its result is ACCEPTED. The handler is
            // disposed on every path.
            using (SyncRoot.Enter())
            {
                MsgRspHandler msgRsp = new MsgRspHandler();
                KTConnectionRequest ctrlMsg = new KTConnectionRequest();
                ctrlMsg.ConnectionType = KTConnectionType.NORMAL_TYPE_MEDIUM_PRIORITY;
                try
                {
                    if (!SendControlMessage(ctrlMsg, msgRsp, KTMsgType.CONNECTION_REQUEST_REPLY))
                    {
                        return false;
                    }
                    KTConnectionRequestReply conReply = msgRsp.ResponseMessage as KTConnectionRequestReply;
                    if (null == conReply)
                    {
                        return false;
                    }
                    if (KTConnectionResult.ACCEPTED != conReply.ConnectionResult)
                    {
                        return false;
                    }
                }
                finally
                {
                    msgRsp.Dispose();
                }
                return true;
            }
        }
    
        /// <summary>
        /// The finalizer only marks the object disposed. Managed members are released only through
        /// Dispose.
        /// </summary>
        ~IxravelPtzControl()
        {
            InternalDispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Suppresses finalization before cleanup, so the finalizer never runs after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        protected void InternalDispose(bool disposing)
        {
            using (SyncRoot.Enter())
            {
                // Cleanup runs once. Both ReleaseRef and the constructor's error path may call
                // Dispose again, and those calls do nothing.
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        if (null != m_sink)
                        {
                            // Each field is set to null in a finally block, so even if a Dispose
                            // throws, the control never keeps a reference to a half-disposed
                            // member.
                            try { m_sink.Dispose(); }
                            finally { m_sink = null; }
                        }
                        if (null != m_source)
                        {
                            try { m_source.Dispose(); }
                            finally { m_source = null; }
                        }
                        CtrlSessionDispose();
                    }
                    m_disposed = true;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Entry point used by the nested sink for each packet. Any exception is logged, so a bad
        /// packet never propagates back into the media pipeline.
        /// </summary>
        private void SendPtzData(byte[] abData)
        {
            try
            {
                TxPtzData(abData);
            }
            catch (Exception e)
            {
                LOG.ERROR("Error processing Ixravel PTZ command!", e);
            }
        }

    /// <summary>
    /// Data source exposed by the control. Attaching sinks adds references to the shared control
    /// count, and detaching sinks releases them.
    /// </summary>
    private sealed class IxravelPtzSource : BaseMedSrc
    {
        IxravelPtzControl m_control;
        internal IxravelPtzControl PTZControl { get { return m_control; } }

        public IxravelPtzSource(string strName, IxravelPtzControl ctrl)
            : base(strName, new MediaDescription(MediaMajorType.MMT_DATA, 
                                                 MediaMinorType.MMT_UNKNOWN, 
                                                 MediaFamilyType.MFT_IXRAVEL, 
                                                 ProfileType.PFL_NONE))
        {
            m_control = ctrl;
            // RxTimeout and InitTimeout are set to -1 and CleanUp to false, as in the other
            // sources here.
            RxTimeout = -1;
            CleanUp   = false;
            InitTimeout = -1;
        }

        protected override void OnSinkAttach()
        {
            m_control.AddRef();
            base.OnSinkAttach();
        }

        protected override void OnSinkDetach()
        {
            m_control.ReleaseRef();
            base.OnSinkDetach();
        }

        /// <summary>
        /// Wraps a slice of the buffer in a data packet and sends it to every sink. The timestamp
        /// is the current millisecond time passed through MediaTime.ConvertTime with 1000 and
        /// 90000.
        /// </summary>
        public void SendPtzData(byte[] data, int nOffset, int nSize)
        {
            ulong timestamp = MediaTime.ConvertTime(MediaTime.GetTimestampMS(), 1000, 90000);
            SrcProfInfo profInfo = new SrcProfInfo(Description, timestamp, 0);
            MediaPacket mPacket = new MediaPacket(profInfo, data, (uint)nOffset, (uint)nSize);

            SendMediaToSinks(mPacket);
        }
    }
    /// <summary>
    /// Sink that takes data packets from a registered source and forwards each payload to the proxy
    /// through the owning control.
    /// </summary>
    internal class IxravelPtzSink : BaseMedSink
    {
        IxravelPtzControl m_control;
        internal IxravelPtzControl PTZControl { get { return m_control; } }

        internal IxravelPtzSink(string strName, IxravelPtzControl ctrl)
            : base(strName)
        {
            m_control = ctrl;
        }

        /// <summary>
        /// Registering a source adds a reference to the control, so the control stays alive while
        /// the sink is fed.
        /// </summary>
        protected override void OnSourceRegister()
        {
            m_control.AddRef();
            base.OnSourceRegister();
        }

        protected override void OnSourceUnregister()
        {
            // The base unregister runs before the release. Releasing the last reference disposes
            // the control, which in turn disposes this sink.
            base.OnSourceUnregister(); ;
            m_control.ReleaseRef();
        }

        protected override bool ImplCanHandle(MediaDescription desc)
        {
            // Accepts any data stream, whatever its minor type or family.
            return (desc.MajorType == MediaMajorType.MMT_DATA);
        }

        /// <summary>
        /// Sink controls are accepted and ignored.
        /// </summary>
        protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
        {
        }


        protected override void ImplSendMedia(MediaPacket mPacket)
        {
            // Sends a copy of the payload, so the packet's buffer is not handed on.
            m_control.SendPtzData(mPacket.PayLoadDataCopy);
        }
    }                
    }


    /// IxravelExportSrc
    internal class IxravelExportSrc : BaseMedSrc, IRefCounter
    {
        /// <summary>
        /// Requested window, with both ends inclusive. QueryDiskVolumes may shift it so that it
        /// overlaps the recordings.
        /// </summary>
        private DateTime m_startExportTime;
        private DateTime m_endExportTime;
        private List<RecordVolumeInformation> m_aVolumeInfo;
        /// <summary>
        /// Blocks chosen for export, keyed and ordered by their recorded start time. Two blocks
        /// with the same start time make Add throw an ArgumentException.
        /// </summary>
        private SortedList<DateTime, BlockInfo> m_aDiskBlocks = new SortedList<DateTime, BlockInfo>();
        /// <summary>
        /// Index of the block being sent. It starts at -1 because the request loop increments it
        /// before each check.
        /// </summary>
        private int m_nBlockIndex = -1;
        /// <summary>
        /// Running packet timestamp, which starts at 0 and grows by each block's offset in
        /// RequestBlock.
        /// </summary>
        private ulong  m_nCurTimestamp;
        private int m_refCount;
        private ISourceTable m_srcTable;
        private IxravelSession m_session;
        private string m_strExportID;
        private bool m_fIsStarted;
        private Thread m_reqThread;
        /// <summary>
        /// Cleared by Dispose to stop the request loop before it reaches the next block.
        /// </summary>
        private bool m_fActive = true;
        /// <summary>
        /// Handler of the block request in flight, kept so that Dispose can Complete it. It is set
        /// to null again after each request.
        /// </summary>
        private MsgRspHandler m_curBlockRequest;

        public IxravelExportSrc(
            string strSourceID, 
            string strExportID, 
            IxravelSession session, 
            DateTime startTime, 
            DateTime endTime, 
            ISourceTable srcTable):
            base(strSourceID, new MediaDescription(MediaMajorType.MMT_VIDEO, 
                                                   MediaMinorType.MMT_MULTI_MPEG_TS,
                                                   MediaFamilyType.MFT_IXRAVEL,
                                                   ProfileType.PFL_NONE))
        {
            InitTimeout = -1;
            CleanUp = false;
            m_startExportTime = startTime;
            m_endExportTime = endTime;
            m_srcTable = srcTable;
            m_strExportID = strExportID;
            m_session = session;
            // Attaches a BaseLiveSrcCtrl as the control interface, as the live source does.
            SetControlInterface(new BaseLiveSrcCtrl(null));
        }

        protected override bool IsStarted
        {
            get 
            {
                bool fStarted;
                lock (SyncRoot)
                {
                    fStarted = m_fIsStarted;
                }
                return fStarted;
            }
        }

        void RemoveAccessLayerSrc(Object objState)
        {
            // Runs on a thread-pool thread, queued from Dispose, to remove this export from the
            // source table.
            m_srcTable.RemoveSource(SourceName);
        }

        /// <summary>
        /// Worker loop that requests the blocks in start-time order. The result of RequestBlock is
        /// ignored, so one failed block does not stop the blocks after it.
        /// </summary>
        protected void BlockRequestThread()
        {
            try
            {
                // m_nBlockIndex starts at -1 and is pre-incremented before the first test, so the
                // first block requested is index 0. The loop also stops as soon as Dispose clears
                // m_fActive.
                while ((++m_nBlockIndex < m_aDiskBlocks.Count) && m_fActive)
                {
                    RequestBlock();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // Whether the loop finishes or is aborted, disposal is queued on the thread pool,
                // so the export tears itself down after the last block.
                ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDispose));
            }
        }

        protected override void StartStreaming()
        {
            try
            {
                // A second start is rejected. Block discovery must succeed and find at least one
                // block before the worker thread is created.
                if (IsStarted)
                {
                    throw new InvalidOperationException("Source has already been started");
                }
                if (!QueryBlocks())
                {
                    throw new InvalidOperationException(String.Format("ExportSource - cannot be started {0}", SourceName));
                }
                if (0 == m_aDiskBlocks.Count)
                {
                    throw new InvalidOperationException(String.Format("ExportSource - cannot be started - No valid data within range {0}", SourceName));
                }
                m_reqThread = new Thread(new ThreadStart(BlockRequestThread));
                m_reqThread.Priority = ThreadPriority.AboveNormal;
                // The flag is set before the thread starts, so IsStarted is already true when the
                // first block goes out.
                m_fIsStarted = true;
                m_reqThread.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Addref()
        {
            Interlocked.Increment(ref m_refCount);
        }

        public void Release()
        {
            // Disposes once the last reference is released. The disposed check in Dispose(bool)
            // makes repeat calls harmless.
            if (Interlocked.Decrement(ref m_refCount) <= 0)
            {
                Dispose();
            }
        }

        protected override void OnSinkAttach()
        {
            Addref();
            base.OnSinkAttach();
        }

        protected override void OnSinkDetach()
        {
            Release();
            base.OnSinkDetach();
        }

        protected bool QueryBlocks()
        {
            // Holds SyncRoot across the volume-info request and the block scan, so no other locked
            // member runs while m_aDiskBlocks is filled.
            lock (SyncRoot)
            {
                MsgRspHandler msgRsp = new MsgRspHandler();
                KTMultiVolumeInfoRequest cntrlMsg = new KTMultiVolumeInfoRequest();
                try
                {
                    // Asks the session for the list of disk volumes. A failed send or a reply of
                    // another type means no export.
                    if (!m_session.SendControlMessage(cntrlMsg, msgRsp, (int)KTMsgType.MULTI_VOLUME_INFO_REPLY))
                    {
                        return false;
                    }
                    KTMultiVolumeInformationReply volInfoReply = msgRsp.ResponseMessage as KTMultiVolumeInformationReply;
                    if (null == volInfoReply)
                    {
                        return false;
                    }
                    m_aVolumeInfo = volInfoReply.DiskVolumes;
                }
                finally
                {
                    msgRsp.Dispose();
                }
                if (!QueryDiskVolumes())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Collects into m_aDiskBlocks every block that overlaps the export window. It first picks
        /// the volumes that overlap, then asks each one for its block headers.
        /// </summary>
        private bool QueryDiskVolumes()
        {
            if (null == m_aVolumeInfo)
            {
                return false;
            }
            List<int> dvList = new List<int>();

            do
            {
                for (int i = 0; i < m_aVolumeInfo.Count; ++i)
                {
                    // A volume counts as overlapping when it starts no later than the window ends
                    // and ends no earlier than the window starts, so touching boundaries count.
                    if ((m_endExportTime >= m_aVolumeInfo[i].StartTime.ActualDateTime) &&
                        m_startExportTime <= m_aVolumeInfo[i].EndTime.ActualDateTime)
                    {
                        dvList.Add(i);
                    }
                }
                if (0 == dvList.Count)
                {
                    // Establish the boundary limits of the recordings
                    DateTime startMin = DateTime.MaxValue;
                    DateTime endMax = DateTime.MinValue;
                    // The window length is kept when the window is shifted. For example,
                    // recordings spanning 08:00–09:00 and a request for 10:00–10:30 give a window
                    // of 08:30–09:00, which the next pass of the loop accepts.
                    TimeSpan offset = m_endExportTime - m_startExportTime;

                    for (int i = 0; i < m_aVolumeInfo.Count; ++i)
                    {
                        if (m_aVolumeInfo[i].StartTime.ActualDateTime < startMin)
                        {
                            startMin = m_aVolumeInfo[i].StartTime.ActualDateTime;
                        }
                        // Volume end times are also checked against the minimum and start times
                        // against the maximum, so startMin and endMax bound every recorded
                        // instant.
                        if (m_aVolumeInfo[i].EndTime.ActualDateTime < startMin)
                        {
                            startMin = m_aVolumeInfo[i].EndTime.ActualDateTime;
                        }
                        if (m_aVolumeInfo[i].StartTime.ActualDateTime > endMax)
                        {
                            endMax = m_aVolumeInfo[i].StartTime.ActualDateTime;
                        }
                        if (m_aVolumeInfo[i].EndTime.ActualDateTime > endMax)
                        {
                            endMax = m_aVolumeInfo[i].EndTime.ActualDateTime;
                        }
                    }
                    // A window lying wholly after the recordings is moved to end at the latest
                    // recorded time.
                    if (m_startExportTime > endMax)
                    {
                        m_startExportTime = endMax - offset;
                        m_endExportTime = endMax;
                    }
                    // A window lying wholly before the recordings is moved to begin at the
                    // earliest recorded time.
                    if (m_endExportTime < startMin)
                    {
                        m_startExportTime = startMin;
                        m_endExportTime = m_startExportTime + offset;
                    }
                }
            } while (0 == dvList.Count);

            for (int n = 0; n < dvList.Count; ++n)
            {
                KTMultiVolumeMiniHeaderRequest reqMsg = new KTMultiVolumeMiniHeaderRequest();
                // The volume index from the list is sent as a byte and recorded with each block,
                // so RequestBlock can address the same volume later.
                reqMsg.DiskVolume = (byte)dvList[n];
                MsgRspHandler msgRsp = new MsgRspHandler();
                try
                {
                    if (!m_session.SendControlMessage(reqMsg, msgRsp, (int)KTMsgType.MULTI_VOLUME_MINIHEADER_REPLY))
                    {
                        return false;
                    }
                    KTMiniHeaderBlockDataReply hdrReply = msgRsp.ResponseMessage as KTMiniHeaderBlockDataReply;
                    if (null == hdrReply)
                    {
                        return false;
                    }
                    if (null != hdrReply.VolumeMiniHeaders)
                    {
                        for (int i = 0; i < hdrReply.VolumeMiniHeaders.Count; ++i)
                        {
                            // The same inclusive overlap test as for volumes, applied to each
                            // block's recorded start and end times.
                            if ((m_endExportTime >= hdrReply.VolumeMiniHeaders[i].StartRecordTime.ActualDateTime) &&
                                (m_startExportTime <= hdrReply.VolumeMiniHeaders[i].EndRecordTime.ActualDateTime))
                            {
                                BlockInfo blockInf = new BlockInfo();
                                blockInf.nBlockNumber = hdrReply.VolumeMiniHeaders[i].BlockNumber;
                                blockInf.nDiskVolume = reqMsg.DiskVolume;
                                m_aDiskBlocks.Add(hdrReply.VolumeMiniHeaders[i].StartRecordTime.ActualDateTime, blockInf);
                            }
                        }
                    }
                }
                finally
                {
                    msgRsp.Dispose();
                }
            }
            return true;
        }

        protected void AsyncDispose(Object objState)
        {
            // Waits five seconds after the worker finishes before disposing the export.
            Thread.Sleep(5000);
            Dispose();
        }

        protected override void Dispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (fDisposing)
                        {
                            // Clearing m_fActive stops the request loop at its next check. The
                            // abort and the call to Complete deal with a worker blocked inside a
                            // request.
                            m_fActive = false;
                            if (null != m_reqThread)
                            {
                                m_reqThread.Abort();
                                m_reqThread = null;
                            }
                            if (null != m_curBlockRequest)
                            {
                                m_curBlockRequest.Complete();
                                m_curBlockRequest = null;
                            }
                            // Removes the export from the session at once. Removal from the source
                            // table is queued for a thread-pool thread.
                            m_session.RemoveSource(m_strExportID);
                            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);
                        }
                    }
                }
                finally
                {
                    base.Dispose(fDisposing);
                }
            }
        }

        protected bool RequestBlock()
        {
            MsgRspHandler msgRsp = new MsgRspHandler();

            // The block is read by position, so m_nBlockIndex must already be in range, which the
            // request loop checks before calling.
            BlockInfo blockInf = m_aDiskBlocks.Values[m_nBlockIndex];

            KTMultiVolumeSend2MBBlock reqMsg = new KTMultiVolumeSend2MBBlock();
            reqMsg.BlockNumber = blockInf.nBlockNumber;
            reqMsg.VolumeIndex = blockInf.nDiskVolume;
            try
            {
                // The handler is published before sending, so a Dispose that runs while this call
                // is waiting can Complete it.
                m_curBlockRequest = msgRsp;
                if (!m_session.SendControlMessage(reqMsg, msgRsp, (int)KTMsgType.MULTI_VOLUME_DATA_2MB))
                {
                    return false;
                }
                KTMultiVolume2MBMessage massStorReply = msgRsp.ResponseMessage as KTMultiVolume2MBMessage;
                if (null == massStorReply)
                {
                    return false;
                }
                TimeSpan blockAge = TimeSpan.Zero;

                // The first block advances the timestamp by 1. Each later block advances it by the
                // gap between its start key and the previous one. For example, keys at 10:00:00
                // and 10:00:02 give a blockAge of 2000 ms, which is passed through
                // MediaTime.ConvertTime with 1000 and 90000.
                ulong nTimeOffset = 1;
                if (m_nBlockIndex > 0)
                {
                    blockAge = m_aDiskBlocks.Keys[m_nBlockIndex] - m_aDiskBlocks.Keys[m_nBlockIndex - 1];
                    nTimeOffset = MediaTime.ConvertTime((ulong)blockAge.TotalMilliseconds, 1000, 90000);
                }
                m_nCurTimestamp += nTimeOffset;
                // The packet wraps the block data returned by the device, using the offset and
                // length given in the reply.
                MediaPacket mPacket = new MediaPacket(
                    new SrcProfInfo(Description, m_nCurTimestamp, 0, 0), 
                    massStorReply.BlockData, 
                    (uint)massStorReply.BlockDataOffset, 
                    (uint)massStorReply.BlockDataLen,
                    null);
                mPacket.Type = PacketType.PKT_DEFAULT;
                SendMediaToSinks(mPacket);
            }
            finally
            {
                // The handler is disposed and cleared on every path, so Dispose never completes a
                // finished request.
                msgRsp.Dispose();
                m_curBlockRequest = null;
            }
            return true;
        }
    }


    /// IxravelLvSrc
    internal class IxravelLvSrc : IxravelBaseSrc
    {
        /// <summary>
        /// Live camera source. It adds only a BaseLiveSrcCtrl control interface to the shared
        /// behavior of the base class.
        /// </summary>
        public IxravelLvSrc(MediaDescription medDesc, string strSourceID, string strCameraID, IxravelSession session, ISourceTable srcTable)
            : base(medDesc, strSourceID, strCameraID, session, srcTable)
        {
            SetControlInterface(new BaseLiveSrcCtrl(null));
        }
    }
}
