/*
 * Receives video packets from one registered media source and drives a decoder session through
 * CodecManager that draws into a window handle. RegisterSource either builds the decoder at once
 * from the source description or sets m_fCreateOnMedia, so that SendMedia builds it from the first
 * video packet's description. Each packet then passes through ProcessWatermark, which holds it
 * back by one packet while hashing timestamp groups, and then through ProcessMedia, which drops
 * packets until a key frame arrives and then calls DecodeEncodedData and copies the returned
 * counters into the stats handlers. ControlSink turns source events into decoder time resets,
 * resyncs and window clears, and raises the play, speed and source-closed events. Decoder creation
 * and teardown, OSD and watermark bitmaps, zoom and the source reference are changed under
 * m_decLock, and DestroyDecoderSession hands the decoder handle to a thread-pool item for
 * disposal.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using Galvoza.Shared;
using Galvoza.Core.Media;
using Galvoza.Core.Codecs;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;


namespace Galvoza.SDKs.NMClientSDK
{
    internal sealed class VideoControl : IMediaSink, IDisposable
    {
        /// <summary>
        /// Serves two purposes: the number of non-key packets skipped before another key frame is
        /// requested (with key-frame capability, the tenth skipped packet triggers RequestIFrame
        /// and resets the count), and the x and y offset of the watermark indicator from the
        /// top-right anchor.
        /// </summary>
        private const int REQUEST_THRESHOLD = 10;
        
        /// <summary>
        /// -1 means no decoder session; CreateNewDecodeSession treats any negative result from
        /// decoder creation as failure, and DestroyDecoderSession sets the handle back to -1.
        /// </summary>
        private int m_decHandle = -1;        
        /// <summary>
        /// Initial video width and height passed to decoder creation; ResolutionChanged does not
        /// update them, so later size changes reach callers only through the OnResolutionChanged
        /// event.
        /// </summary>
        private int m_width = 352;
        private int m_height = 288;
        /// <summary>
        /// Shared by every instance and advanced with Interlocked, so each control gets a distinct
        /// sink name even when several are constructed at once.
        /// </summary>
        private static int sm_clientIndex = 0;
        /// <summary>
        /// While true, ProcessMedia drops packets until a key frame appears at a new timestamp or
        /// frame start; PAUSED and UnregisterSource set it back to true.
        /// </summary>
        private bool m_fWaitForIFrame = true;
        /// <summary>
        /// When set, the next packet sent to the decoder gets the ForceDecode flag; the
        /// RequestKeyFrame control also uses it to ignore further requests until that forced packet
        /// has gone through.
        /// </summary>
        private bool m_fForceDecoderIFrame = true;

        /// <summary>
        /// When true, the next packet seen while waiting for a key frame becomes the baseline in
        /// m_startTimestamp; UnregisterSource sets it again so a new source's timestamps replace
        /// the old baseline.
        /// </summary>
        private bool m_fResync = true;

        /// <summary>
        /// Guards the decoder handle, the OSD and watermark bitmaps, the zoom and the source.
        /// Monitor locks are re-entrant, so methods that call each other while holding it do not
        /// block.
        /// </summary>
        private object m_decLock = new object();
        private IntPtr m_hWnd = IntPtr.Zero;
        
        /// <summary>
        /// Media family and minor type of the current decoder; CreateDecoder skips creation when a
        /// description matches both, and DestroyDecoderSession resets them to unknown.
        /// </summary>
        private MediaMinorType m_medMinor = MediaMinorType.MMT_UNKNOWN;
        private MediaFamilyType m_medFam = MediaFamilyType.MFT_UNKNOWN;
        private ProfileType m_pktProfile = ProfileType.PFL_NONE;
        /// <summary>
        /// m_bmpOSD is the control's own copy of the caller's image, checked to be 32 bits per
        /// pixel; m_imgOSD keeps the caller's image so that CreateDecoder can apply it again to a
        /// new decoder.
        /// </summary>
        private Bitmap m_bmpOSD = null;
        private Image m_imgOSD = null;
        private Rectangle m_zoomRectangle = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Placement of the last OSD bitmap the decoder accepted, reused by CreateDecoder when it
        /// applies the image again.
        /// </summary>
        private AnchorPoint m_nAnchorPoint = AnchorPoint.ANCHPT_TOPLEFT;
        private Point m_ptOffsetOSD = new Point(0, 0);
        private bool m_fScaleOSD = false;
        private Color m_background = Color.Black;
        /// <summary>
        /// Passed to decoder creation and checked before ResetTime calls in ControlSink; a
        /// "StreamThrottle" format parameter in the media description overwrites it.
        /// </summary>
        private bool m_fThrottle = false;
        private bool m_disposed = false;
        /// <summary>
        /// Bitmap handle the decoder last accepted for the OSD; SetOSDBitmap passes it as the
        /// previous handle when a new image replaces it.
        /// </summary>
        private IntPtr     m_hOSDBitmap = IntPtr.Zero;
        /// <summary>
        /// Starts at MinValue, so the first stats update that has valid counters always refreshes
        /// the handlers.
        /// </summary>
        private DateTime   m_lastUpdate = DateTime.MinValue;
        private DecoderStats m_decSTATS = null;
        private RenderStats  m_renderSTATS = null;
        /// <summary>
        /// Holds this control's decoder and render stats first, followed by any handlers the source
        /// provides; DestroyDecoderSession clears it.
        /// </summary>
        private System.Collections.ArrayList m_aStatHandlers = new System.Collections.ArrayList();
        private IMediaSource m_mediaSource = null;
        /// <summary>
        /// Timestamp of the packet currently taken as the baseline while waiting for a key frame;
        /// packets with this same timestamp and no start flag are passed over without being
        /// counted.
        /// </summary>
        private ulong m_startTimestamp = 0;
        private uint  m_nFrameSkipCount = 0;
        /// <summary>
        /// Whether the source accepted key-frame requests at registration; only then do skipped
        /// packets count toward REQUEST_THRESHOLD.
        /// </summary>
        private bool  m_fIFrameCapabale = false;
        /// <summary>
        /// Set when the decoder cannot be built at registration; SendMedia then builds it from the
        /// first video packet's description and clears the flag.
        /// </summary>
        private bool m_fCreateOnMedia = false;
        private string m_name = null;
        /// <summary>
        /// The same delegate instance is passed to every decoder creation and stays referenced by
        /// this object for its lifetime.
        /// </summary>
        private OnResolutionChange m_pfnResolution = null;
        /// <summary>
        /// While true, packets without PKT_RESYNC are dropped in both decode paths of ProcessMedia.
        /// </summary>
        private bool m_fWaitForResyncPacket = false;
        /// <summary>
        /// A non-null, non-empty value turns watermark checking on (see Watermarking).
        /// </summary>
        private string m_watermarkpw = null;
        /// <summary>
        /// Hashes the payloads of the current timestamp group; ProcessWatermark creates a new one
        /// at each group start, keyed with the password.
        /// </summary>
        private DataHasher m_hasher = null;
        /// <summary>
        /// Bitmap handles for the pass and fail indicators, created from m_wmPass and m_wmFail the
        /// first time FlagWatermarkFail needs them and reused after that.
        /// </summary>
        private IntPtr m_hWmFail = IntPtr.Zero;
        private IntPtr m_hWmPass = IntPtr.Zero;
        private Bitmap m_wmPass = null;
        private Bitmap m_wmFail = null;
        /// <summary>
        /// Read only at decoder creation, where any mode other than Direct3D adds a creation flag;
        /// a change takes effect with the next decoder session.
        /// </summary>
        private RenderMode m_renderMode;

        public VideoControl(IntPtr hWnd)
        {
            // Initialise stores the handle only while none is set yet, and CreateDecoder refuses
            // to build a decoder while the handle is zero.
            this.Initialise(hWnd);

            // Interlocked.Increment returns the incremented value, so the first instance is named
            // "localClient1".
            m_name = "localClient" + Interlocked.Increment(ref sm_clientIndex);
            m_pfnResolution = new OnResolutionChange(this.ResolutionChanged);
        }
        
        ~VideoControl()
        {
            // InternalDispose(false) releases nothing, because all of its release work sits inside
            // the fDisposing branch.
            this.InternalDispose(false);
        }
        
        public void Dispose()
        {
            // Suppressing finalization first means the finalizer will not run InternalDispose
            // again after this call.
            GC.SuppressFinalize(this);
            this.InternalDispose(true);
        }

        /// <summary>
        /// Shows one of two indicators at the top-right corner, offset by REQUEST_THRESHOLD in x
        /// and y: the pass bitmap when failed is false, the fail bitmap otherwise, after clearing
        /// the other one. Does nothing without a decoder, and shows nothing when
        /// SetWatermarkPassword has not created the bitmaps.
        /// </summary>
        private void FlagWatermarkFail(bool failed)
        {
            if (m_decHandle < 0)
            {
                return;
            }

            if (false == failed)
            {
                if (m_hWmFail != IntPtr.Zero)
                {
                    CodecManager.ClearOSDBitmap(m_decHandle, m_hWmFail);
                }

                if (null != m_wmPass)
                {
                    // Bitmap handles are created once and kept until InternalDispose deletes them
                    // or DestroyDecoderSession forgets them.
                    if (m_hWmPass == IntPtr.Zero)
                    {
                        m_hWmPass = m_wmPass.GetHbitmap();
                    }

                    CodecManager.SetOSDBitmap(m_decHandle, m_hWmPass, IntPtr.Zero, (int)AnchorPoint.ANCHPT_TOPRIGHT, new UMPOINT( REQUEST_THRESHOLD, REQUEST_THRESHOLD ), false);
                }
            }
            else
            {
                if (m_hWmPass != IntPtr.Zero)
                {
                    CodecManager.ClearOSDBitmap(m_decHandle, m_hWmPass);
                }

                if (null != m_wmFail)
                {
                    if (m_hWmFail == IntPtr.Zero)
                    {
                        m_hWmFail = m_wmFail.GetHbitmap();
                    }

                    CodecManager.SetOSDBitmap(m_decHandle, m_hWmFail, IntPtr.Zero, (int)AnchorPoint.ANCHPT_TOPRIGHT, new UMPOINT( REQUEST_THRESHOLD, REQUEST_THRESHOLD ), false);
                }
            }

        }

        /// <summary>
        /// Resolution callback given to the decoder at creation. It builds the arguments from the
        /// coded and display sizes and raises the event on a thread-pool thread, so handlers do not
        /// run on the thread that reported the change. Nothing is queued when no handler is
        /// subscribed.
        /// </summary>
        private void ResolutionChanged(int nWidth, int nHeight, int nDisplayWidth, int nDisplayHeight)
        {
            if (m_evResChanged != null)
            {
                ResChangeArgs resArgs = new ResChangeArgs(new System.Drawing.Size(nWidth, nHeight), new System.Drawing.Size(nDisplayWidth, nDisplayHeight));
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnResolutionChangedEvent), resArgs);                
            }
        }

        private void OnResolutionChangedEvent(object resArgs)
        {
            ResChangeArgs args = resArgs as ResChangeArgs;
            // The field is read again here, on the pool thread, so the handlers called are the
            // ones subscribed at that moment.
            this.m_evResChanged(this, args);
        }

        
        /// <summary>
        /// WaitCallback-shaped wrapper so RequestIFrame can be queued on the thread pool; the state
        /// argument is ignored.
        /// </summary>
        private void RequestIFrame(object objState)
        {
            this.RequestIFrame();
        }

        /// <summary>
        /// Asks the registered source for a key frame. It returns quietly when there is no source
        /// or no source control, or when the control lacks CAN_REQUEST_KEYFRAME, and it logs an
        /// exception from KeyFrame as a warning without passing it on.
        /// </summary>
        private void RequestIFrame()
        {
            if (null == m_mediaSource)
            {
                return;
            }

            IMediaSourceControl mediaSrcControl = m_mediaSource.SourceControl;
            if ((null == mediaSrcControl) || (false == mediaSrcControl.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME)))
            {
                return;
            }

            try
            {
                mediaSrcControl.KeyFrame();
            }
            catch (Exception err)
            {
                LOG.WARN("Failed to request key frame", err);
            }
        }

        /// <summary>
        /// Runs under m_decLock and only once, because m_disposed is set at the end. The watermark
        /// bitmap handles are deleted through CodecManager with the current decoder handle before
        /// DestroyDecoderSession sets that handle to -1.
        /// </summary>
        private void InternalDispose(bool fDisposing)
        {
            lock (m_decLock)
            {
                if (!m_disposed)
                {
                    if (fDisposing)
                    {
                        if (null != m_bmpOSD)
                        {
                            m_bmpOSD.Dispose();
                            m_bmpOSD = null;
                            m_imgOSD = null;
                        }
                        // The OSD handle is only forgotten here; DestroyDecoderSession, called
                        // below, does the same.
                        m_hOSDBitmap = IntPtr.Zero;

                        if (m_hWmPass != IntPtr.Zero)
                        {
                            CodecManager.DeleteBitmap(m_decHandle, m_hWmPass);
                            m_hWmPass = IntPtr.Zero;
                        }
                        
                        if (null != m_wmPass)
                        {
                            m_wmPass.Dispose();
                            m_wmPass = null;
                        }

                        if (m_hWmFail != IntPtr.Zero)
                        {
                            CodecManager.DeleteBitmap(m_decHandle, m_hWmFail);
                            m_hWmFail = IntPtr.Zero;
                        }
                        
                        if (null != m_wmFail)
                        {
                            m_wmFail.Dispose();
                            m_wmFail = null;
                        }

                        this.DestroyDecoderSession();

                        m_disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the password and, the first time, builds the two 20x20 indicator bitmaps: solid
        /// red for fail and green-yellow for pass. Passing null or an empty string switches
        /// watermark checking off but keeps the bitmaps.
        /// </summary>
        public void SetWatermarkPassword(string pw)
        {
            lock (m_decLock)
            {
                m_watermarkpw = pw;

                if (m_wmFail == null)
                {
                    m_wmFail = new Bitmap(20, 20);
                    using (Graphics graphics = Graphics.FromImage(m_wmFail))
                    {
                        graphics.FillRectangle(Brushes.Red, new Rectangle(0, 0, 20, 20));
                    }

                    m_wmPass = new Bitmap(20, 20);
                    using (Graphics graphics = Graphics.FromImage(m_wmPass))
                    {
                        graphics.FillRectangle(Brushes.GreenYellow, new Rectangle(0, 0, 20, 20));
                    }
                }

            }
        }

        /// <summary>
        /// Returns true after asking the decoder to redraw, and false when no decoder session
        /// exists.
        /// </summary>
        public bool RepaintWindow()
        {
            lock (m_decLock)
            {
                if (m_decHandle != -1)
                {
                    CodecManager.OnRedraw(m_decHandle);
                    return true;
                }
            }
            return false;
        }
               
        public IMediaSource VideoMediaSource 
        {
            get 
            {
                return m_mediaSource;
            }
        }

        #region VideoControl Public Methods
        public Color BackColor 
        { 
            get{ return m_background; }
            set { m_background = value;}
        }


        /// <summary>
        /// Only the first non-zero handle sticks; later calls are ignored. A call with IntPtr.Zero
        /// leaves the control able to accept a handle later.
        /// </summary>
        public void Initialise(IntPtr hWnd)
        {
            lock(m_decLock)
            {
                if ( m_hWnd != IntPtr.Zero )
                {
                    return;
                }
                m_hWnd = hWnd;
            }
        }
        
        public RenderMode RenderMode
        {
            get         { return m_renderMode; }
            set         { m_renderMode = value; }
        }

        /// <summary>
        /// Returns a copy of the decoder's current picture, or null when there is no decoder, no
        /// window, or CaptureScreen returns a zero handle. The clone is made before the temporary
        /// bitmap is disposed, so the caller owns an independent image.
        /// </summary>
        public Image ScreenCapture
        {
            get 
            {
                lock(m_decLock)
                {
                    if ( (m_decHandle != -1) && (m_hWnd != IntPtr.Zero) )
                    {
                        IntPtr screenCaptureHandle = CodecManager.CaptureScreen(m_decHandle);
                        if (screenCaptureHandle != IntPtr.Zero)
                        {
                            using (Bitmap screenImage = Image.FromHbitmap(screenCaptureHandle))
                            {
                                return screenImage.Clone() as Bitmap;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Read at decoder creation and by ControlSink; a change does not alter a decoder that
        /// already exists.
        /// </summary>
        public bool TimeThrottle
        {
            get { return m_fThrottle; }
            set { m_fThrottle = value; }
        }
        
        /// <summary>
        /// The getter returns the caller's original image, not the 32-bit copy passed to the
        /// decoder.
        /// </summary>
        public Image OSDBitmap 
        { 
            get 
            {
                Image osdImage;
                lock(m_decLock)
                {
                    osdImage = m_imgOSD;
                }
                return osdImage;
            }

            set
            {
                // The setter always uses the top-left anchor, a zero offset and no scaling.
                this.SetOSDBitmap(value, AnchorPoint.ANCHPT_TOPLEFT, new Point(0, 0), false);
            }
        }
        
        /// <summary>
        /// With null, the current OSD is removed from the decoder and released. Otherwise the image
        /// is copied, checked to be 32bpp ARGB or RGB, and sent to the decoder when one exists;
        /// with no decoder it is only stored, and CreateDecoder applies it later. Anchor, offset
        /// and scale are stored only after the decoder accepts the bitmap, so an image set before
        /// any decoder exists is applied later with the previously stored placement.
        /// </summary>
        public void SetOSDBitmap(Image osdImage, AnchorPoint anchorPoint, Point ptOffset, bool fScaleOSD)
        {
            lock(m_decLock)
            {
                if (osdImage == null)
                {
                    // Clearing an image that was never set does nothing.
                    if (null != m_bmpOSD)
                    {
                        if (m_decHandle != -1)
                        {
                            CodecManager.DeleteBitmap(m_decHandle, m_hOSDBitmap);
                        }
                        m_bmpOSD.Dispose();
                        m_bmpOSD = null;
                        m_hOSDBitmap = IntPtr.Zero;
                        m_imgOSD = null;
                    }
                }
                else
                {
                    // Check if called to update this.. replace internal image with new one..
                    if (null != m_bmpOSD)
                    {
                        m_bmpOSD.Dispose();
                        m_bmpOSD = null;
                        m_imgOSD = null;
                    }

                    try
                    {
                        m_imgOSD = osdImage;
                        // The copy is what gets turned into a bitmap handle; the caller's image is
                        // kept only for re-application and for the getter.
                        m_bmpOSD      = new Bitmap(m_imgOSD);
                        // Check we are using 32bbp ARGB/RGB as that is the format we will deal with the decoder in

                        if ( (m_bmpOSD.PixelFormat != PixelFormat.Format32bppArgb) && (m_bmpOSD.PixelFormat != PixelFormat.Format32bppRgb) )
                        {
                            // Thrown into the catch below, which releases the copy and rethrows,
                            // leaving no OSD image set.
                            throw new ArgumentException("Not a 32-bit image format");
                        }
                    }
                    catch
                    {
                        m_bmpOSD.Dispose();
                        m_bmpOSD = null;
                        m_imgOSD = null;
                        throw;
                    }

                    UMPOINT offsetPoint = new UMPOINT(ptOffset.X, ptOffset.Y);
                    IntPtr hOSDBitmap = IntPtr.Zero;
                    if (m_decHandle != -1)
                    {
                        // The previous handle in m_hOSDBitmap is passed along, so the decoder can
                        // replace the old bitmap with the new one.
                        hOSDBitmap = m_bmpOSD.GetHbitmap();
                        if (CodecManager.SetOSDBitmap(m_decHandle, hOSDBitmap, m_hOSDBitmap, (int)anchorPoint, offsetPoint, fScaleOSD))
                        {
                            m_hOSDBitmap       = hOSDBitmap;
                            m_ptOffsetOSD = ptOffset;
                            m_fScaleOSD   = fScaleOSD;
                            m_nAnchorPoint     = anchorPoint;
                        }
                        else
                        {
                            // On rejection the copy and the stored image are dropped, while
                            // m_hOSDBitmap and the stored placement keep their earlier values.
                            if (null != m_bmpOSD)
                            {
                                m_bmpOSD.Dispose();
                                m_bmpOSD = null;
                                m_imgOSD = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter stores the rectangle even without a decoder, but only an existing decoder
        /// receives it; CreateDecoder does not push it to a new session.
        /// </summary>
        public Rectangle ZoomRectangle
        {
            get
            {
                return this.m_zoomRectangle;
            }

            set
            {
                lock(m_decLock)
                {
                    m_zoomRectangle = value;

                    if (m_decHandle != -1)
                    {
                        CodecManager.VideoRegionZoom(m_decHandle, m_zoomRectangle);
                    }
                }               
            }
        }

        /// <summary>
        /// Resets only the decoder's zoom; m_zoomRectangle keeps its value, so the getter still
        /// returns the last rectangle set.
        /// </summary>
        public void ClearZoomRectangle()
        {
            lock(m_decLock)
            {
                if (m_decHandle != -1)
                {
                    CodecManager.ClearVideoRegionZoom(m_decHandle);
                }                    
            }
        }
        #endregion

        #region IMediaSink members

        /// <summary>
        /// True only for a non-null, non-empty password; ProcessWatermark passes every packet
        /// straight through while it is false.
        /// </summary>
        private bool Watermarking
        {
            get
            {
                return (null != m_watermarkpw) && (m_watermarkpw != string.Empty);
            }
        }

        IStatHandler[] IMediaSink.StatHandlers
        {
            get
            {
                if (m_aStatHandlers == null)
                {
                    return null;
                }

                // Returns a new array on each call, so callers get a snapshot that later Add or
                // Clear calls do not change.
                return (IStatHandler[]) m_aStatHandlers.ToArray(typeof(IStatHandler));
            }
        }

       String IMediaSink.SinkName 
        {
            get{ return m_name; }
        }

        Boolean IMediaSink.CanHandle(MediaDescription desc)
        {
            // Accepts every video description regardless of minor type; CreateDecoder rejects an
            // unknown minor type later.
            return (desc.MajorType == MediaMajorType.MMT_VIDEO);
        }

        IMediaSource IMediaSink.Source
        {
            get {return m_mediaSource; }
        }

        /// <summary>
        /// Translates source control events into decoder actions and events. Exceptions from most
        /// decoder calls are swallowed so that a failing call does not reach the source; the PAUSED
        /// and SOURCE_SHUTDOWN decoder calls and the speed and source-closed handlers are not
        /// wrapped.
        /// </summary>
        void IMediaSink.ControlSink(MediaSnkCtrl ctrl, Object data)
        {
            switch (ctrl)
            {
                case MediaSnkCtrl.POSITION_CHANGED:
                    // Media flow has been reset, reset the decoder time
                    if (m_decHandle > 0)
                    {
                        // Time is reset only for a throttled decoder.
                        try
                        {
                            if (m_fThrottle)
                            {
                                CodecManager.ResetTime(m_decHandle);
                            }
                        }
                        catch{}
                    }
                    break;
                case MediaSnkCtrl.Flush:
                    break;
                case MediaSnkCtrl.SPEED_CHANGED:
                    // Speed has changed, for the moment we reset the decoder
                    if (m_decHandle > 0)
                    {
                        try
                        {
                            if (m_fThrottle)
                            {
                                CodecManager.ResetTime(m_decHandle);
                            }
                        }
                        catch{}
                    }

                    // Raised even when no decoder exists, after any time reset.
                    if (this.m_evSpeedChange != null)
                    {
                        this.m_evSpeedChange(this, new EventArgs());
                    }

                    break;

                case MediaSnkCtrl.RESYNC:
                    // Resync the player (reset active timers)
                    if (m_decHandle > 0)
                    {
                        try
                        {
                            CodecManager.Resync(m_decHandle);
                        }
                        catch{}
                    }
                    break;

                // Only one key-frame request is outstanding at a time: m_fForceDecoderIFrame stays
                // set until ProcessMedia sends a packet with ForceDecode, and further requests are
                // ignored until then.
                case MediaSnkCtrl.RequestKeyFrame:
                    if (m_decHandle > 0)
                    {
                        if (!m_fForceDecoderIFrame)
                        {
                            m_fForceDecoderIFrame = true;
                            try
                            {
                                CodecManager.Resync(m_decHandle);
                                // The source request runs on the thread pool so that KeyFrame does
                                // not block the source's control call.
                                ThreadPool.QueueUserWorkItem(new WaitCallback(this.RequestIFrame), this);
                            }
                            catch{}
                        }
                    }
                    break;

                case MediaSnkCtrl.STARTED:
                    // The ResetTime call here is reached only when a play-start handler is
                    // subscribed, and it does not check whether a decoder exists.
                    if (this.m_evPlayStart != null)
                    {
                        try
                        {
                            if (m_fThrottle)
                            {
                                CodecManager.ResetTime(m_decHandle);
                            }

                            this.m_evPlayStart(this, new EventArgs());
                        }
                        catch{}
                    }

                    break;

                case MediaSnkCtrl.PAUSED:
                    // Resync and clear the window
                    if (m_decHandle > 0)
                    {
                        // Resyncs and clears the picture so the paused window shows no frame.
                        CodecManager.Resync(m_decHandle);
                        CodecManager.ClearWindow(m_decHandle);
                    }

                    if (this.m_evPlayStop != null)
                    {
                        try
                        {                        
                            this.m_evPlayStop(this, new EventArgs());
                        } 
                        catch{}
                    }

                    // After a pause, decoding resumes only from a key frame, and that frame is
                    // forced through the decoder.
                    m_fWaitForIFrame     = true;
                    m_fForceDecoderIFrame = true;
                    break;

                case MediaSnkCtrl.SOURCE_SHUTDOWN:
                    // Ok, we are closing..
                    if (m_decHandle > 0)
                    {
                        CodecManager.Resync(m_decHandle);
                        CodecManager.ClearWindow(m_decHandle);
                    }

                    if (this.m_evSourceClosed != null)
                    {
                        // An empty name is passed when no source is registered.
                        this.m_evSourceClosed(this, new SourceEventArgs(m_mediaSource != null ? m_mediaSource.SourceName : ""));
                    }
                    break;
            }
        }

        /// <summary>
        /// Rejects a source whose description is not video, and rejects a second source while a
        /// decoder exists and the control is not disposed. Building the decoder is put off until
        /// the first packet when the description is missing, its minor type is unknown, or it has a
        /// "CreateOnMedia" parameter; otherwise the decoder is built now.
        /// </summary>
        void IMediaSink.RegisterSource(IMediaSource src)
        {
            lock (m_decLock)
            {
                if (src.Description != null && src.Description.MajorType != MediaMajorType.MMT_VIDEO)
                {
                    throw new ArgumentException("Cannot attach non-video data");
                }
                if ((m_decHandle > 0) && !m_disposed )
                {
                    throw new ArgumentException("Source already attached to VideoClient!");
                }

                m_mediaSource = src;
                // Cached once; a source with no control counts as unable to supply key frames.
                m_fIFrameCapabale = m_mediaSource.SourceControl == null ? false : m_mediaSource.SourceControl.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME);

                if ( m_mediaSource.Description != null )
                {
                    // For example, a description with MMT_UNKNOWN as its minor type sets
                    // m_fCreateOnMedia, and the first video packet's description then supplies the
                    // type.
                    if (m_mediaSource.Description.MinorType == MediaMinorType.MMT_UNKNOWN)
                    {
                        // Don't know profile information here, we create the profile when the media data is being delivered
                        m_fCreateOnMedia = true;
                    }
                    else if (m_mediaSource.Description.HasParameter("CreateOnMedia"))
                    {
                        m_fCreateOnMedia = true;                        
                    }
                    else
                    {
                        // CreateDecoder's result is ignored here; a failed creation leaves
                        // m_decHandle at -1.
                        this.CreateDecoder(m_mediaSource.Description);
                    }
                }
                else
                {
                    m_fCreateOnMedia = true; // Have to wait for more information..
                    // do nothing for the moment, create the profile when the media data is being delivered
                }
            }
        }

        /// <summary>
        /// Only the registered source may be removed, and any other source throws. The decoder
        /// session is torn down and the key-frame wait, timestamp resync and forced decode are set
        /// up again, so a later source starts cleanly.
        /// </summary>
        void IMediaSink.UnregisterSource(IMediaSource src)
        {
            lock (m_decLock)
            {
                if ( m_mediaSource == src )
                {
                    m_mediaSource = null;
                    this.DestroyDecoderSession();

                    m_fWaitForIFrame     = true;
                    m_fResync     = true;
                    m_fForceDecoderIFrame = true;
                }
                else
                {
                    throw new ArgumentException("Not the registered source");
                }
            }
        }

        /// <summary>
        /// Builds the decoder for the current family and minor type, starts it and sets up its
        /// stats handlers. It returns false when creation throws or returns a negative handle, when
        /// Start fails or throws, and true otherwise. It needs m_mediaSource, because the stats
        /// name is built from the source name.
        /// </summary>
        private bool CreateNewDecodeSession(SessionParamBuilder streamParams)
        {
            lock(m_decLock)
            {
                try
                {
                    //Create a decoder session
                    UInt32 nCreateFlags = 0;
                    // Fill in hardware decode flags
                    try
                    {
                        // Any mode other than Direct3D adds this creation flag, and so does an
                        // exception while reading the mode.
                        if (m_renderMode != RenderMode.Direct3D)
                        {
                            nCreateFlags |= 0x10000u;
                        }
                    }
                    catch
                    {
                        nCreateFlags |= 0x10000u;
                    }

                    if (null != streamParams)
                    {
                        // The stream parameters are passed as an array together with their count;
                        // the fixed 1 and the other arguments are the same as in the CreateDecoder
                        // call below.
                        this.m_decHandle = CodecManager.CreateDecoderEx(
                            (int)this.m_medFam, 
                            (int)this.m_medMinor, 
                            1,
                            m_width,                                        // nVideoWidth
                            m_height,                                       // nVideoHeight
                            (uint)m_background.ToArgb(),                    // dwBackgroundColour
                            this.m_pfnResolution,                            // pfn
                            m_hWnd,                                         // hWnd
                            streamParams.DecoderParameters.ToArray(),
                            (uint)(streamParams.DecoderParameters.Count),
                            m_fThrottle,                                    // fThrottle
                            nCreateFlags);
                    }
                    else
                    {
                        this.m_decHandle = CodecManager.CreateDecoder(
                            (int)this.m_medFam, 
                            (int)this.m_medMinor, 
                            1,
                            m_width,                                        // nVideoWidth
                            m_height,                                       // nVideoHeight
                            (uint)m_background.ToArgb(),                    // dwBackgroundColour
                            this.m_pfnResolution,                            // pfn
                            m_hWnd,                                         // hWnd
                            m_fThrottle,                                    // fThrottle
                            nCreateFlags);
                    }
                }
                catch (Exception err)
                {
                    LOG.ERROR("Failed to create decoder for this packet", err);
                    return false;
                }


                IntPtr formatHeader = IntPtr.Zero;
                int formatHeaderLength = 0;

                Boolean fSuccess = false;
                try
                {
                    // Start the decoder..
                    if ( m_decHandle >=0 )
                    {
                        // Start also returns a format header pointer and length, which nothing
                        // later in this class reads.
                        fSuccess = CodecManager.Start(m_decHandle, 0, out formatHeader, out formatHeaderLength);
                        if ( !fSuccess )
                        {
                            LOG.WARN("Failed to start the decoder");
                            return false;
                        }
                    }
                    else
                    {
                        LOG.WARN("Failed to create the decoder");
                        return false;
                    }
                }
                catch
                { 
                    return false;
                }

                // Stats are named "<source name>/<decoder handle>", for example "cam1/3", which
                // keeps each session's counters apart.
                String handleName = m_mediaSource.SourceName + "/" + m_decHandle.ToString();
                m_decSTATS = new DecoderStats(handleName, true);
                m_renderSTATS  = new RenderStats(handleName, true);
                m_aStatHandlers.Add(m_decSTATS);
                m_aStatHandlers.Add(m_renderSTATS);

                // The source's own handlers follow this control's two, so StatHandlers reports
                // decoder, render, then source stats.
                if (m_mediaSource.StatHandlers != null)
                {
                    m_aStatHandlers.AddRange(m_mediaSource.StatHandlers);
                }
            }

            return  true;
        }

        /// <summary>
        /// Thread-pool callback that receives the boxed decoder handle and disposes the decoder
        /// node; a failure is logged and not passed on.
        /// </summary>
        private void AsyncKillDecoder(object state)
        {
            int hDec = (int)state;
            try
            {
                CodecManager.DisposeMediaNode(hDec);
            }
            catch (Exception err)
            {
                LOG.ERROR("Failed to shutdown native decoder", err);
            }
        }

        /// <summary>
        /// Does nothing without a decoder. Otherwise it releases the OSD copy and the caller's
        /// image, so the OSD is not applied to a later decoder, disposes the stats and clears the
        /// handler list. It then resets the type fields so the next CreateDecoder call is not
        /// skipped as a match.
        /// </summary>
        private void DestroyDecoderSession()
        {
            lock (m_decLock)
            {
                if (m_decHandle >= 0)
                {
                    if (null != m_bmpOSD)
                    {
                        m_bmpOSD.Dispose();
                        m_bmpOSD = null;
                        m_imgOSD = null;
                    }

                    if (m_decSTATS != null)
                    {
                        m_decSTATS.Dispose();
                        m_decSTATS = null;
                    }

                    if (null != m_renderSTATS)
                    {
                        m_renderSTATS.Dispose();
                        m_renderSTATS = null;
                    }

                    if (m_aStatHandlers != null)
                    {
                        m_aStatHandlers.Clear();
                    }
                    
                    // The OSD and watermark handles are only forgotten; InternalDispose deletes
                    // the watermark handles before it calls this method.
                    m_hOSDBitmap = IntPtr.Zero;

                    // Destroy the decoder
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.AsyncKillDecoder), m_decHandle);

                    // The handle has already gone to the pool item, so it is set to -1 at once and
                    // other callers see no decoder while the node is disposed in the background.
                    m_decHandle = -1;
                    m_medMinor  = MediaMinorType.MMT_UNKNOWN;
                    m_medFam    = MediaFamilyType.MFT_UNKNOWN;
                    m_fCreateOnMedia = false;

                    m_hWmPass = IntPtr.Zero;
                    m_hWmFail = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns false when disposed, with no window, for non-video data or for an unknown minor
        /// type. It returns true at once when the current family and minor type already match.
        /// Otherwise it records the type, reads the throttle setting, builds the session, and on
        /// success asks the source for a key frame and applies the stored OSD image again.
        /// </summary>
        private bool CreateDecoder(MediaDescription medDes)
        {
            lock (m_decLock)
            {
                if (m_disposed || m_hWnd == IntPtr.Zero)
                {
                    return false;
                }

                // A description with the same family and minor type reuses the existing decoder,
                // even if other format parameters differ.
                if (m_medFam == medDes.MediaFamily && m_medMinor == medDes.MinorType)
                {
                    return true;
                }
                 
                if (medDes.MajorType != MediaMajorType.MMT_VIDEO)
                {
                    LOG.WARN("Cannot process non-video data");
                    return false;
                }

                if (medDes.MinorType == MediaMinorType.MMT_UNKNOWN)
                {
                    LOG.WARN("VideoControl::CreateDecoder - Invalid or unkown media minor type specified !\n");                    
                    return false;
                }

                // The type is recorded before creation is tried, so a failed creation still leaves
                // these fields set to the new type.
                m_medMinor       = medDes.MinorType;
                m_medFam         = medDes.MediaFamily;
                m_pktProfile     = medDes.Profile;

                // The format parameter takes precedence over the TimeThrottle value the caller
                // set.
                object oThrottle = medDes.GetFormatParameter("StreamThrottle");                
                if (oThrottle != null)
                {
                    m_fThrottle = (bool)oThrottle;
                }
                
                using (SessionParamBuilder streamParamBuilder = new SessionParamBuilder())
                {
                    streamParamBuilder.AddMediaSpecificDecodeParams(medDes, medDes.FormatParameters);
                    
                    bool fSuccess = this.CreateNewDecodeSession(streamParamBuilder);
                    if (fSuccess)
                    {
                        // A fresh decoder needs a key frame to start from, and ProcessMedia keeps
                        // waiting for one while m_fWaitForIFrame is set.
                        this.RequestIFrame();

                        if (null != m_imgOSD)
                        {
                            // Passes the stored placement from the last successful SetOSDBitmap.
                            this.SetOSDBitmap(this.OSDBitmap, m_nAnchorPoint, m_ptOffsetOSD, m_fScaleOSD);
                        }
                    }
                    return fSuccess;
                }
            }
        }

        /// <summary>
        /// Returns each packet one call late, and returns null for the first one. Packets are
        /// grouped by timestamp, and a group also starts at a start-of-frame or Begin flag. When a
        /// group starts, the hash of the previous group's payloads is compared with the Watermark
        /// of that group's last packet, and the indicator shows the result.
        /// </summary>
        private MediaPacket ProcessWatermark(MediaPacket pkt)
        {
            if (false == this.Watermarking)
            {
                // Not watermarking this stream..
                return pkt;
            }

            // Example: A and B both at timestamp 100, then C at 200. A returns null; B returns A;
            // C starts a group, compares hash(A+B) with B.Watermark, and returns B.
            bool bNewTSGroup = ( 0 != (pkt.ProfileInformation.Timestamp - m_currentTS) )
                || (0 < (PacketType.PKT_STARTOFFRAME & pkt.Type)) 
                || (0 != (PacketType.Begin & pkt.Type));                

            if (bNewTSGroup)
            {                
                // No comparison is made before the first group has been hashed.
                if ( (null != m_lastPacket) && (null != m_hasher) )
                {
                    FlagWatermarkFail(false == DataHasher.Compare(m_hasher.Complete(), m_lastPacket.Watermark));                    
                }

                // The hasher is keyed with the password, so the comparison fails if the password
                // differs from the one used to build the watermark.
                m_hasher = new DataHasher("MD5", m_watermarkpw);
            }

            // m_currentTS starts at 0, so a first packet at timestamp 0 with no start or Begin
            // flag does not start a group and is not hashed.
            m_currentTS = pkt.ProfileInformation.Timestamp;

            if (m_hasher != null)
            {
                m_hasher.AddData(pkt.MediaData, (int)pkt.PayloadOffset, (int)pkt.PayLoadLength);
            }

            // We are one packet behind, checking the encrpytion..
            MediaPacket pktLast = m_lastPacket;
            // The packet being held is the one whose Watermark is compared once its group ends.
            m_lastPacket = pkt;
            return pktLast;
        }

        /// <summary>
        /// Drops FormatChange packets, then builds decode parameters from the description and the
        /// packet and picks a playback speed. While waiting for a key frame it sends only a key
        /// frame that arrives at a new timestamp or with a start or Begin flag. After that it sends
        /// each packet, adding ForceDecode once when one is pending, and copies the returned
        /// counters into the stats.
        /// </summary>
        private void ProcessMedia(MediaPacket mPacket)
        {
            double    dSpeed       = 1;
            IntPtr    statsRender  = IntPtr.Zero;
            IntPtr    statsDecode  = IntPtr.Zero;

            if ((PacketType.FormatChange & mPacket.Type) != 0)
            {
                // Don't care for now..
                return;
            }

            using (SessionParamBuilder decodeParams = new SessionParamBuilder())
            {
                // Description parameters are added before packet parameters, in that order.
                decodeParams.AddMediaDecodeParams(mPacket.ProfileInformation.Description.FormatParameters);
                decodeParams.AddMediaDecodeParams(mPacket.MediaParameters);

                // A packet "speed" parameter wins; otherwise the source control's speed is used,
                // and with no source control the speed stays 1. Without a registered source the
                // packet is dropped.
                if (mPacket.MediaParameters["speed"] != null)
                {
                    dSpeed = (double)mPacket.MediaParameters["speed"];
                }
                else
                { 
                    IMediaSource ms = m_mediaSource;
                    if (null == ms)
                    {
                        return;
                    }

                    if (ms.SourceControl != null)
                    {
                        dSpeed = m_mediaSource.SourceControl.Speed;
                    }
                }

                Boolean fStart = ((mPacket.Type & PacketType.PKT_STARTOFFRAME) == PacketType.PKT_STARTOFFRAME);
                Boolean fEnd   = ((mPacket.Type & PacketType.PKT_ENDOFFRAME) == PacketType.PKT_ENDOFFRAME);
                Boolean fFrame = ((mPacket.Type & PacketType.PKT_WHOLEFRAME) == PacketType.PKT_WHOLEFRAME);
                Boolean fBegin = ((mPacket.Type & PacketType.Begin) == PacketType.Begin);

                // Ok, send normal data...
                if (m_fWaitForIFrame)
                {
                    // Example: on the first packet after registration or a pause (timestamp 5000)
                    // the baseline becomes 5000; packets at 5000 without a start or Begin flag are
                    // then passed over without being counted.
                    if (true == m_fResync)
                    {
                        // Resync start timestamp with the timestamp of the first packet
                        // The new source may have lower or higher timestamps
                        m_startTimestamp = mPacket.ProfileInformation.Timestamp;
                        m_fResync = false;
                    }


                    // Only a packet that begins a new timestamp or frame can start decoding, so
                    // decoding never begins partway into a frame.
                    if ((m_startTimestamp != mPacket.ProfileInformation.Timestamp) || fStart || fBegin)
                    {                        
                        // The wait ends on this key frame, and the skip count restarts.
                        if ((mPacket.Type & PacketType.PKT_KEYFRAME) != 0)
                        {
                            this.m_fWaitForIFrame = false;
                            this.m_nFrameSkipCount = 0;
                            
                            // The key-frame wait has already been cleared, so a packet dropped
                            // here is followed by packets on the non-waiting path.
                            if (m_fWaitForResyncPacket)
                            {
                                if ( 0 != (mPacket.Type & PacketType.PKT_RESYNC))
                                {
                                    m_fWaitForResyncPacket = false;
                                }
                                else
                                {
                                    return;
                                }                            
                            }

                            if ( m_fForceDecoderIFrame )
                            {
                                // If we requested a decoder keyframe flag inorder to be safe
                                // to need this since the IMediaSourceControl::Keyframe function cannot gauruntee the 
                                // timing of the Iframe..

                                // to cope with this I insure that when I am told I should wait for an IFrame that
                                // I get one and I get to render one.

                                mPacket.Type          |= PacketType.ForceDecode;
                                // Adding PKT_RESYNC also makes the resync argument of
                                // DecodeEncodedData, which is taken from the type flags, true for
                                // this frame.
                                mPacket.Type          |= PacketType.PKT_RESYNC;

                                m_fForceDecoderIFrame  = false;
                            }

                            // Decoder and render counters come back through the two out pointers
                            // and go to UpdateDecodeStats.
                            CodecManager.DecodeEncodedData(
                                m_decHandle, 
                                mPacket.MediaData,
                                (int)mPacket.PayloadOffset,
                                (int)mPacket.PayLoadLength,
                                mPacket.ProfileInformation.Timestamp,
                                (uint)mPacket.Type,
                                (float)dSpeed,
                                (0 != (mPacket.Type & PacketType.PKT_RESYNC)),
                                decodeParams.DecoderParameters.ToArray(),
                                decodeParams.DecoderParameters.Count,
                                out statsRender,
                                out statsDecode);
                        } 
                        else
                        {
                            if (m_fIFrameCapabale)
                            {
                                // Counting happens only for sources able to supply key frames.
                                // Example: ten non-key packets at new timestamps trigger one
                                // request and reset the count to 0.
                                if (++m_nFrameSkipCount >= REQUEST_THRESHOLD)
                                {
                                    // Discard frame - it's clearly out of sequence,
                                    // check if we need to request another key frame
                                    // otherwise the output will look "odd" until an update occurs
                                    this.RequestIFrame();
                                    m_nFrameSkipCount = 0;
                                }
                                // Moving the baseline means the next packet at this same timestamp
                                // without a start flag is passed over rather than counted again.
                                m_startTimestamp = mPacket.ProfileInformation.Timestamp;
                            }
                        }
                    }
                } 
                else
                {
                    // worry that m_decHandle could be NULL..
                    if (m_decHandle < 0)
                    {
                        // Once the key-frame wait is over, every packet must have a decoder.
                        throw new InvalidOperationException("VideoControl::ProcessMedia - Cannot send media data NO Decoder exists to process it");
                    }

                    if (m_fWaitForResyncPacket)
                    {
                        if ( 0 != (mPacket.Type & PacketType.PKT_RESYNC))
                        {
                            m_fWaitForResyncPacket = false;
                        }
                        else
                        {
                            return;
                        }                            
                    }

                    // The non-waiting path adds only ForceDecode, not PKT_RESYNC, so the resync
                    // argument follows the packet's own flags.
                    if ( m_fForceDecoderIFrame )
                    {
                        mPacket.Type          |= PacketType.ForceDecode;
                               m_fForceDecoderIFrame  = false;
                    }


                    CodecManager.DecodeEncodedData(
                        m_decHandle, 
                        mPacket.MediaData,
                        (int)mPacket.PayloadOffset,
                        (int)mPacket.PayLoadLength,
                        mPacket.ProfileInformation.Timestamp,
                        (uint)mPacket.Type,
                        (float)dSpeed,
                        (0 != (mPacket.Type & PacketType.PKT_RESYNC)),
                        decodeParams.DecoderParameters.ToArray(),
                        decodeParams.DecoderParameters.Count,
                        out statsRender,
                        out statsDecode);
                }

                this.UpdateDecodeStats(statsRender, statsDecode);
            }
        }

        /// <summary>
        /// Copies decoder and render counters from the memory the decoder returned into the stats
        /// handlers, and refreshes the handlers at most once per STAT_UPDATE_TIME milliseconds. Any
        /// exception is logged at info level and not passed on.
        /// </summary>
        private void UpdateDecodeStats(IntPtr pRenderStats, IntPtr pDecoderStats)
        {
            try
            {
                // The fields are copied to locals first, so a DestroyDecoderSession that nulls
                // them meanwhile cannot leave null references in the middle of the update.
                DecoderStats decoderStats = m_decSTATS;
                RenderStats  renderStats  = m_renderSTATS;

                double statVal = 0;
                // Updates only when a decoder exists and both pointers and both handlers are
                // present.
                if (m_decHandle >= 0 && pRenderStats != IntPtr.Zero && renderStats != null && pDecoderStats != IntPtr.Zero && decoderStats != null)
                {
                    // Decoder counters are six 64-bit values at byte offsets 0 to 40; render
                    // counters are three values at offsets 0, 8 and 16.
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_PACKETS_FOR_PROCESSING.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 0), out statVal);
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_PACKETS_DISCARDED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 8), out statVal);
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_PACKETS_PROCESSED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 16), out statVal);
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_PACKETS_REPAIRED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 24), out statVal);
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_BYTES_RECEIVED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 32), out statVal);
                    decoderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_BYTES_DISCARDED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pDecoderStats, 40), out statVal);
                    renderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_RENDER_FRAMES_READY.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pRenderStats, 0), out statVal);
                    renderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_RENDER_FRAMES_DROPPED.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pRenderStats, 8), out statVal);
                    renderStats.UpdateStat(STAT_COUNTER_TYPE.STAT_RENDERED_FRAMES_PER_SECOND.ToString(), System.Runtime.InteropServices.Marshal.ReadInt64(pRenderStats, 16), out statVal);

                    // Example: with an interval of 1000 ms, updates arriving every 40 ms refresh
                    // the handlers about every 25th call; the first call always refreshes because
                    // m_lastUpdate starts at MinValue.
                    TimeSpan elapsedTimeSpan = DateTime.UtcNow.Subtract(m_lastUpdate);
                    if(elapsedTimeSpan.TotalMilliseconds >= MediaStatsHandler.STAT_UPDATE_TIME)
                    {
                        decoderStats.RefreshStats();
                        renderStats.RefreshStats();
                        m_lastUpdate = DateTime.UtcNow;
                    }

                }

            }
            catch
            {
                LOG.INFO_SDK("Problem updating stats");
            }
        }

        /// <summary>
        /// Packets are ignored after Dispose. Packets marked PKT_DATALOSS and packets whose major
        /// type is not MMT_VIDEO are dropped here.
        /// </summary>
        void IMediaSink.SendMedia(MediaPacket mp)
        {
            if (!this.m_disposed)
            {
                if (0 != (mp.Type & PacketType.PKT_DATALOSS))
                {
                    // Don't care for now                    
                    return;
                }

                if (mp.ProfileInformation.Description.MajorType != MediaMajorType.MMT_VIDEO)
                {
                    return;
                }

                // The flag is cleared whether creation succeeds or not, so a failed creation is
                // not tried again for later packets.
                if ( m_fCreateOnMedia )
                {
                    CreateDecoder(mp.ProfileInformation.Description);
                    m_fCreateOnMedia = false;
                }

                mp = this.ProcessWatermark(mp);
                // Null means the watermark step is still holding this packet, which is always the
                // case for the first one.
                if (null != mp)
                {
                    ProcessMedia(mp);
                }
            }
        }

        #endregion

        #region IMediaSink Events
        /// <summary>
        /// Backing fields for the events below; ControlSink and ResolutionChanged raise them after
        /// checking for null.
        /// </summary>
        private System.EventHandler                                  m_evPlayStop;
        private System.EventHandler                                  m_evPlayStart;
        private System.EventHandler                                  m_evSpeedChange;
        private Galvoza.Shared.SourceEventHandler                  m_evSourceClosed;
        private Galvoza.SDKs.NMClientSDK.ResChangeHandler          m_evResChanged;

        /// <summary>
        /// Watermark state: the packet held back one step, and the timestamp of the group being
        /// hashed.
        /// </summary>
        private MediaPacket m_lastPacket = null;
        private ulong m_currentTS = 0;

        /// <summary>
        /// Raised from ControlSink on PAUSED, after the decoder is resynced and the window cleared.
        /// </summary>
        internal event System.EventHandler OnPlayStopEvent
        {
            add
            {
                this.m_evPlayStop += new System.EventHandler(value);
            }
            remove
            {
                this.m_evPlayStop -= new System.EventHandler(value);
            }
        }

        /// <summary>
        /// Raised on SOURCE_SHUTDOWN with the registered source's name, or an empty name when no
        /// source is registered.
        /// </summary>
        internal event Galvoza.Shared.SourceEventHandler OnSrcClosed
        {
            add
            {
                this.m_evSourceClosed += new Galvoza.Shared.SourceEventHandler(value);
            }
            remove
            {
                this.m_evSourceClosed -= new Galvoza.Shared.SourceEventHandler(value);
            }
        }

        /// <summary>
        /// This event occurs whenever the media resolution changes
        /// </summary>
        internal event ResChangeHandler OnResolutionChanged
        {
            // Handlers run on a thread-pool thread that ResolutionChanged queues, not on the
            // decoder's callback thread.
            add
            {
                this.m_evResChanged += new ResChangeHandler(value);
            }
            remove
            {
                this.m_evResChanged -= new ResChangeHandler(value);
            }
        }

        /// <summary>
        /// PlayStart
        /// </summary>
        /// <remarks>
        /// This event occurs when playback has been started.
        /// </remarks>
        internal event System.EventHandler OnPlayStartEvent
        {
            // Raised on STARTED; subscribing also enables the decoder time reset done in that
            // case.
            add
            {
                this.m_evPlayStart += new System.EventHandler(value);
            }
            remove
            {
                this.m_evPlayStart -= new System.EventHandler(value);
            }
        }

		/// <summary>
        /// SpeedChange
        /// </summary>
        /// <remarks>
        /// This event occurs when the speed has been changed and the control has completed
        /// its duties with respsect to changing it.
        /// </remarks>
        internal event System.EventHandler OnSpeedChanged
        {
            // Raised on SPEED_CHANGED after any time reset, whether or not a decoder exists.
            add
            {
                this.m_evSpeedChange += new System.EventHandler(value);
            }
            remove
            {
                this.m_evSpeedChange -= new System.EventHandler(value);
            }
        }
        #endregion
    }


}
