using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Summary description for Capture.
    /// </summary>
    internal partial class DSCapture : ISampleGrabberCB, IDisposable {
        #region Member variables

        // Private member vars

        private IFilterGraph2		m_graphBuilder = null;
        private IMediaControl		m_mediaCtrl = null;
        private DsROTEntry			m_rot = null;
        private ManualResetEvent    m_PictureReady;

        /// <summary>
        /// Volatile because it is read on the grabber's streaming thread. Once it is true, BufferCB
        /// counts every frame as dropped instead of encoding it.
        /// </summary>
        private volatile bool       m_bGotOne;
        private bool                m_bRunning;
        private int                 m_videoWidth;
        private int                 m_videoHeight;
        /// <summary>
        /// Bytes per row, with no padding. For example, 320 wide at 24 bits gives 960; a 12-bit
        /// format gives 320 because 12 / 8 truncates to 1.
        /// </summary>
        private int                 m_stride;
        /// <summary>
        /// Incremented only by BufferCB, for frames that arrive after m_bGotOne is set.
        /// </summary>
        public int					m_Dropped = 0;
        private bool                m_fDisposed;
        private DSEncoder           m_encoder;

        private IntPtr              m_handle = IntPtr.Zero;
        private uint                m_colourSpace = Core.Media.MAKEFOURCC.MakeFourCC( 'I', '4', '2', '0' );

        private static int          sm_numDevices = 0;
		/// <summary>
		/// These defaults are passed to SetConfigParms only when configuring the requested format
		/// fails.
		/// </summary>
		private static int			FRAMERATE = 0;
		private static int			VIDEOWIDTH = 320;
		private static int			VIDEOHEIGHT = 240;

		private static ArrayList	m_Resolutions = new ArrayList();

        #endregion

        #region API

        /// <summary>
        /// Constructor
		/// </summary>
		/// <param name="iDeviceNum">Index of the video capture device to use</param>
		/// <param name="iFrameRate">Frame rate (in fps) to capture at</param>
        /// <param name="iWidth">Desired capture width</param>
        /// <param name="iHeight">Desired capture height</param>
        public DSCapture () {
            // Every constructor funnels into _Capture; omitted values are passed as 0, and device
            // 0 is the first enumerated video input.
            _Capture(0, 0, 0, 0 );
        }
        public DSCapture (int iDeviceNum) {
            _Capture(iDeviceNum, 0, 0, 0 );
        }
        public DSCapture (int iDeviceNum, int iFrameRate) {
            _Capture(iDeviceNum, iFrameRate, 0, 0 );
        }
        public DSCapture (int iDeviceNum, int iFrameRate, int iWidth, int iHeight) {
            _Capture(iDeviceNum, iFrameRate, iWidth, iHeight );
        }

        /// <summary>
    /// Closes the ManualResetEvent
    /// </summary>
    public void Dispose () {
      // The finalizer is suppressed before cleanup, so it cannot run again once Dispose has
      // started.
      GC.SuppressFinalize(this);
      InternalDispose(true);
    }

    /// <summary>
    /// Releases VideoCapture 
    /// </summary>
    /// <param name="fIsDispose">True if explicitly disposing, false if disposing for the garbage collector</param>
    private void InternalDispose(bool fIsDispose) {
      // The lock and m_fDisposed make disposal run once; later calls do nothing.
      lock(this) {
        if (!m_fDisposed) {
          // The finalizer path only sets the flag. COM objects and the event are released only
          // through Dispose.
          if (fIsDispose) { // Only clean up unmanaged stuff if explicitly disposing
            if (m_encoder != null ) {
                // This drops the reference so later callbacks stop feeding frames; the encoder
                // itself is not disposed here.
                m_encoder = null;
            }
            // The graph is stopped before the event is closed, because the sample callback signals
            // that event.
            CloseInterfaces();
            
            // Release managed resources
            if (m_PictureReady != null) {
              m_PictureReady.Close();
              m_PictureReady = null;
            }            
          }
  
          m_fDisposed = true;
        }
      }
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~DSCapture() {
			InternalDispose(false);
		}

        /// <summary>
        /// Return the colour space of the generated frames
        /// </summary>
        public uint ColourSpaceFormat {
            get { return m_colourSpace; }
        }

        /// <summary>
        /// Width of the video capture
        /// </summary>
        public int Width {
            get { return m_videoWidth; }
        }

        /// <summary>
        /// Height of the video capture
        /// </summary>
        public int Height {
            get { return m_videoHeight; }
        }
        
        /// <summary>
        /// Stride of the video capture
        /// </summary>
        public int Stride {
            get { return m_stride; }
        }
        
        /// <summary>
        /// Start the capture and link to callback
        /// </summary>
        public void Start (DSEncoder dsEnc) {

            // While the graph is running this is a no-op, so a second call does not replace the
            // encoder.
            if (!m_bRunning)
            {
                // The encoder is set before Run so the first BufferCB after start can already see
                // it.
                m_encoder = dsEnc;

                int hr = m_mediaCtrl.Run();
                DsError.ThrowExceptionForHR(hr);
                // This is set only after Run succeeds. On failure the exception propagates and the
                // flag stays false.
                m_bRunning = true;
            }
        }

        /// <summary>
        /// Stop the capture
        /// </summary>
        public void Pause()
        {
            // This pauses rather than stops the graph; a later Start resumes it with Run.
            if (m_bRunning)
            {
                int hr = m_mediaCtrl.Pause();
                DsError.ThrowExceptionForHR(hr);
                m_bRunning = false;
            }
        }

        /// <summary>
        /// The number of capture devices available!
        /// </summary>
        public static int CaptureCount {
            get { return sm_numDevices; }
        }

        #endregion
        #region Utility

        private void _Capture (int iDeviceNum, int iFrameRate, int iWidth, int iHeight) {

            DsDevice [] capDevices;

            // Get the collection of video devices
            capDevices = DsDevice.GetDevicesOfCat( FilterCategory.VideoInputDevice );

            // Rejects indexes at or beyond the device count; with no devices at all, even index 0
            // fails here.
            if (iDeviceNum + 1 > capDevices.Length) {
                throw new Exception("No video capture devices found at that index!");
            }

            // If setup fails, Dispose releases whatever part of the graph was built, then the
            // original exception is rethrown.
            try {
                SetupGraph( capDevices[iDeviceNum], iFrameRate, iWidth, iHeight );
                // The event is created only after the graph is complete, so a failed setup leaves
                // it null for Dispose.
                m_PictureReady = new ManualResetEvent(false);
                m_bRunning = false;
            }
            catch {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Create the interfaces for video capture
        /// </summary>
        private void SetupGraph (DsDevice dev, int iFrameRate, int iWidth, int iHeight) {

            int hr = 0;

            ISampleGrabber sampGrabber = null;
            IBaseFilter capFilter = null;
            ICaptureGraphBuilder2 capGraph = null;
            IBaseFilter crossbar = null;
            IBaseFilter vde = null;

            // Make a new filter graph
            m_graphBuilder = (IFilterGraph2) new FilterGraph();

            // Get the media control so we can start/stop the graph
            m_mediaCtrl = m_graphBuilder as IMediaControl;

            // The finally below releases only these local references. Filters added to the graph
            // stay alive through the graph's own references.
            try {
                // Get the Capture Graph Builder
                capGraph = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();

                // Get the SampleGrabber interface
                sampGrabber = (ISampleGrabber) new SampleGrabber();

                // Associate the capGraph with the FilterGraph
                hr = capGraph.SetFiltergraph( m_graphBuilder );
                DsError.ThrowExceptionForHR( hr );

                // Add the video device
                hr = m_graphBuilder.AddSourceFilterForMoniker( dev.Mon, null, "Video input", out capFilter );
                DsError.ThrowExceptionForHR( hr );

                // Add the final filters. There has to be a better way!

                IBaseFilter baseGrabFlt = sampGrabber as IBaseFilter;
                // The grabber must be in the graph before RenderStream can connect the capture pin
                // to it.
                hr = m_graphBuilder.AddFilter( baseGrabFlt, "Ds.NET Grabber" );
                DsError.ThrowExceptionForHR( hr );

                AMMediaType media = null;

				try {

					# region We don't want subtype RGB24 !!!

					// Try to set the config params of the capFilter

					try {

						// The returned media type is applied to the grabber and then freed in the
						// outer finally.
						media = SetConfigParms( capGraph, capFilter, iFrameRate, iWidth, iHeight );
                        // Copy the media structure into the sample grabber
                        ConfigureSampleGrabber( sampGrabber, media );

						// Render the stream
						hr = capGraph.RenderStream(
							PinCategory.Capture,
							MediaType.Video,
							capFilter,
							null,
							baseGrabFlt
							);

						DsError.ThrowExceptionForHR( hr );

					}
					catch ( Exception e ) {
                        // Retries once with the static default format. A failure here propagates,
                        // and _Capture then disposes the object.
                        Core.Logging.LOG.ERROR_EX("Failed to start rendering: {0}", e.ToString() );

						// Default to known video format
						SetConfigParms( capGraph, capFilter, FRAMERATE, VIDEOWIDTH, VIDEOHEIGHT );

						// Route frames to BufferCB on this path as well
						hr = sampGrabber.SetCallback( this, 1 );
						DsError.ThrowExceptionForHR( hr );

						// Render the stream
						hr = capGraph.RenderStream(
							PinCategory.Capture,
							MediaType.Video,
							capFilter,
							null,
							baseGrabFlt
							);

						DsError.ThrowExceptionForHR( hr );

					}
					# endregion

				}
				finally {
					// Frees the media type's format block on both the success and fallback paths.
					if (media != null) {
						DsUtils.FreeAMMediaType( media );
						media = null;
					}
				}

				// Add our ROT entry
                m_rot = new DsROTEntry( m_graphBuilder );

                // Find out if the the card supports a crossbar.  This is commonly found on tuner cards.
                Object o;

                // With category and type null, FindInterface searches filters both upstream and
                // downstream of the capture filter.
                hr = capGraph.FindInterface(
                    null, // Ignore category, may return filters other than crossbars
                    null, // Ignore type, may also return other filters
                    capFilter,
                    typeof(IAMCrossbar).GUID,
                    out o
                    );

                // Non-negative HRESULTs mean success; when no crossbar exists, nothing is routed.
                if (hr >= 0)  {
                    crossbar = (IBaseFilter)o;

                    // Connect pin 0 (video out) to pin 0 (video in)
                    IAMCrossbar xbar = crossbar as IAMCrossbar;
                    xbar.Route( 0, 0 );
                }
                    
                // Find out if this is a video decoder card that supports analog video decoding
                hr = capGraph.FindInterface(
                    null, // Ignore category, may return filters other than video decoders
                    null, // Ignore type, may also return other filters
                    capFilter,
                    typeof(IAMAnalogVideoDecoder).GUID,
                    out o
                    );

                if (hr >= 0) {
                    vde = (IBaseFilter) o;

                    IAMAnalogVideoDecoder vdec = vde as IAMAnalogVideoDecoder;

                    // Disable video output (for video decoder cards which have VideoPort WDM Streaming Capture pin)
                    // NOTE: Need to do this before changing video standard, else we might not get video
                    vdec.put_OutputEnable( false );

                    int iStandardLines;
                    vdec.get_NumberOfLines( out iStandardLines );
                    // The line count picks the standard. For example, a 525-line decoder gets
                    // NTSC_M and a 625-line one gets PAL_B; SECAM sources also get PAL_B.
                    if (iStandardLines < 600)
                    {// NTSC
                        vdec.put_TVFormat( AnalogVideoStandard.NTSC_M ); // NTSC standard
                    }
                    else
                    {// PAL or SECAM
                        vdec.put_TVFormat( AnalogVideoStandard.PAL_B );
                    }

                }

                // Get the media description for the callback handler
                SaveSizeInfo( sampGrabber );

            }

            finally {
                if (vde != null) {
                    Marshal.ReleaseComObject( vde );
                    vde = null;
                }
                if (crossbar != null) {
                    Marshal.ReleaseComObject( crossbar );
                    crossbar = null;
                }
    			if (capGraph != null) {
					Marshal.ReleaseComObject( capGraph );
					capGraph = null;
				}
                if (sampGrabber != null) {
					Marshal.ReleaseComObject( sampGrabber );
                    sampGrabber = null;
                }
                if (capFilter != null) {
                    Marshal.ReleaseComObject( capFilter );
                    capFilter = null;
                }
            }
        }

        /// <summary>
        /// Read and store the properties
        /// </summary>
        private void SaveSizeInfo ( ISampleGrabber sampGrabber )
        {
            int hr;

            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            try
            {
                // The connected type is only available after RenderStream has connected the
                // grabber.
                hr = sampGrabber.GetConnectedMediaType( media );
                DsError.ThrowExceptionForHR( hr );

                // Only VideoInfo format blocks are accepted; any other format type throws here.
                if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
                {
                    throw new NotSupportedException( "Unknown Grabber Media Format" );
                }

                // Grab the size info
                VideoInfoHeader videoInfoHeader = (VideoInfoHeader) Marshal.PtrToStructure( media.formatPtr, typeof(VideoInfoHeader) );
                m_videoWidth = videoInfoHeader.BmiHeader.Width;
                // Stored exactly as reported; a top-down bitmap format gives a negative height.
                m_videoHeight = videoInfoHeader.BmiHeader.Height;
                m_stride = m_videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);

            }
            finally
            {
                if (media != null)
                {
                    DsUtils.FreeAMMediaType( media );
                    media = null;
                }
            }
        }
        /// <summary>
        /// Set up the sample grabber
        /// </summary>
        private void ConfigureSampleGrabber ( ISampleGrabber sampGrabber, AMMediaType media )
        {
            // Setting the type before RenderStream constrains the connection that gets negotiated.
            int hr = sampGrabber.SetMediaType( media );
			DsError.ThrowExceptionForHR( hr );

            // The value 1 selects BufferCB; SampleCB is invoked only when 0 is passed.
            hr = sampGrabber.SetCallback( this, 1 );
            DsError.ThrowExceptionForHR( hr );
        }
        /// <summary>
        /// Shut down capture
        /// </summary>
        private void CloseInterfaces ()
        {
            // Stop the graph and remove it from the Running Object Table
            try {
                // m_mediaCtrl is the graph object itself, so releasing m_graphBuilder below also
                // covers it.
                if (m_mediaCtrl != null) {
                    m_mediaCtrl.Stop();
                    m_bRunning = false;
                }

                if( m_rot != null ) {
                    m_rot.Dispose();
                    m_rot = null;
                }
            }
            catch( Exception ) { }

			// This runs even if stopping threw, because those errors are swallowed above.
			if (m_graphBuilder != null) {
				Marshal.ReleaseComObject( m_graphBuilder );
				m_graphBuilder = null;
			}

		}

        #endregion

        #region ISampleGrabberCB

        /// <summary>
        /// callback during frame capture
        /// </summary>
		int ISampleGrabberCB.SampleCB ( double SampleTime, IMediaSample pSample )
        {
            // Only the first sample is copied. m_handle must point to at least stride × height
            // bytes.
            if (!m_bGotOne) {
                m_bGotOne = true;
                // Get Pointer
                IntPtr ptr;
                pSample.GetPointer( out ptr );

                // Save The Buffer
                if ((pSample.GetSize() > (m_stride * m_videoHeight))) {
					throw new Exception("Buffer is wrong size");
				}
                // Copies exactly stride × height bytes; samples larger than that are rejected
                // above.
                CopyMemory( m_handle, ptr, ( m_stride * m_videoHeight ) );
				m_PictureReady.Set();

            }

            // Releases this callback's reference to the sample.
            Marshal.ReleaseComObject( pSample );
            return 0;
        }

        /// <summary>
        /// callback during frame capture - passes data directly to the encoder
        /// </summary>
        int ISampleGrabberCB.BufferCB ( double SampleTime, IntPtr pBuffer, int nBufferLen )
        {
            if (!m_bGotOne) {
                // Passes the dimensions captured in SaveSizeInfo along with the actual buffer
                // length for this frame.
                if (m_encoder != null) m_encoder.EncodeSampleData(pBuffer, 0, m_videoWidth, m_videoHeight, m_stride, nBufferLen, 0 );
            }
			else {
				m_Dropped++;
			}

            return 0;
        }
		/// <summary>
		/// Copies through a managed buffer, so overlapping source and destination ranges are also handled.
		/// </summary>
		private static void CopyMemory (IntPtr Destination, IntPtr Source, int Length) {
			byte[] abData = new byte[Length];
			Marshal.Copy( Source, abData, 0, Length );
			Marshal.Copy( abData, 0, Destination, Length );
		}

        #endregion
    }
}
