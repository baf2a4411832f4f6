/*
 * Wraps an internal stream client and a media sink so callers get one object for connecting to a
 * media target, controlling playback and receiving frames. The constructor picks the sink once,
 * either a JPEG-transcoding sink or a plain video sink, and attaches it to the internal client;
 * FrameReceived subscriptions are forwarded to that sink. Connection, playback and parameter
 * members pass straight through to the internal client. Disconnecting raises SourceClosed on a
 * thread-pool thread, and disposal detaches and disposes the sink, then the client, and then
 * unregisters from the library's list of media controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Core = Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.AccessLoader;
using Galvoza.Core.Codecs;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Data; 
using Galvoza.Core.SDK;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// Holds one internal client and one sink for its whole lifetime; neither field is reassigned
	/// after construction.
	/// </summary>
	public sealed class StreamClient : Core.BaseDisposable, IMediaClient, IMediaControl
	{
        private InternalClient m_client;
        private IMediaSink m_sink;

        /// <summary>
        /// Fixed at construction; decides which sink type exists and whether SetMediaType has any
        /// effect.
        /// </summary>
        private bool m_transcode; 

        /// <summary>
        /// Backing delegates for the public events below, whose add and remove accessors just
        /// combine or remove handlers.
        /// </summary>
        private event EventHandler m_playStopEvent;
        private event SourceEventHandler m_srcShutEvt;
        private event EventHandler m_resChangeEvt;
        private event EventHandler m_playStartEvent;
        private event EventHandler m_speedChanged;

		/// <summary>
		/// options only reach the sink when transcode is true; the plain video sink is created
		/// without them.
		/// </summary>
		public StreamClient(NamedValue[] options, bool transcode)
		{
            LOG.INFO_SDK("Constructing new StreamClient");
            
            m_transcode = transcode;
            m_client = new InternalClient(SyncRoot);

            if (m_transcode)
            {
                m_sink = new FrameTranscodeSink("StreamClient:FrameTranscodeSink", System.Drawing.Imaging.ImageFormat.Jpeg, options);
            }
            else
            {
                m_sink = new VideoSink();
            }

            // The sink is attached here, once it exists, and Dispose later calls UnsetSink with
            // this same instance.
            m_client.SetSink(m_sink);
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by Disconnect; state is the target string read
		/// before disconnecting, wrapped into the event arguments.
		/// </summary>
		private void FireSourceClosed (Object state)
		{
			Shared.SourceEventArgs e = new Shared.SourceEventArgs ((state as String));
			
			if (m_srcShutEvt != null)
				m_srcShutEvt (this, e);
		}

        #region Dispose
		
		/// <summary>
		/// True when the component is running inside a designer host rather than at runtime.
		/// </summary>
		private bool IsInDesign
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        /// <summary>
        /// The sink is detached from the client before it is disposed, and the client is disposed
        /// afterwards. The last call removes this control from the library registry, which returns
        /// without removing anything while the library is shutting down or uninitialised.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_sink != null)
                {
                    m_client.UnsetSink(m_sink);
                    ((IDisposable)m_sink).Dispose();
                }

                if (m_client != null)
                    m_client.Dispose(); 

                NMAccessLib.RemoveMediaControl(this);
            }
        }

        /// <summary>
        /// Public entry point that delegates to BaseDispose from the base class.
        /// </summary>
        public void Dispose()
        {
            BaseDispose();
        }

        #endregion

        #region StreamClient specific

        /// <summary>
        /// Only the non-transcoding VideoSink accepts a media type; in transcoding mode the
        /// description is ignored.
        /// </summary>
        public void SetMediaType (MediaDescription desc)
        {
            if (!m_transcode)
            {
                (m_sink as VideoSink).SetMediaType(desc);
            }
        }

        #endregion

        #region Sink Events
        
        /// <summary>
        /// Handlers are attached to the sink itself rather than stored here, so frames are
        /// delivered by whichever sink the constructor created.
        /// </summary>
        public event FrameReceivedHandler FrameReceived
        {
            add 
            {
                if (m_sink != null)
                {
                    (m_sink as IFrameReceive).FrameReceived += new FrameReceivedHandler(value);
                }
            }

            remove 
            {
                if (m_sink != null)
                {
                    (m_sink as IFrameReceive).FrameReceived -= new FrameReceivedHandler(value);
                }
            }
        }

        #endregion

        #region MediaClient interface

        /// <summary>
        /// No longer supported
        /// </summary>
        /// <param name="pw"></param>
        public void SetWatermarkPW(String pw)
        {
        }

        public event EventHandler PlayStarted
        {
            add { m_playStartEvent += value; }
            remove { m_playStartEvent -= value; }
        }

        public event EventHandler ResolutionChanged
        {
            add { m_resChangeEvt += value; }
            remove { m_resChangeEvt -= value; }
        }

        public event EventHandler PlayStopped
        {
            add { m_playStopEvent += value; }
            remove { m_playStopEvent -= value; }
        }

        public event EventHandler PlaySpeedChanged
        {
            add { m_speedChanged += value; }
            remove { m_speedChanged -= value; }
        }

        public event SourceEventHandler SourceClosed
        {
            add { m_srcShutEvt += value; }
            remove { m_srcShutEvt -= value; }
        }

        public Size SourceResolution
        {
            get
            {
                CheckDisposed(); 
                return Size.Empty; 
            }
        }

        public Size ScaledResolution
        {
            get
            {
                CheckDisposed(); 
                return Size.Empty; 
            }
        }

        public Size VideoResolution
        {
            get
            {
                CheckDisposed(); 
                return Size.Empty; 
            }
        }
		
        /// <summary>
        /// The asynchronous connect pair follows the IAsyncResult pattern: EndConnect must receive
        /// the result returned by BeginConnect.
        /// </summary>
        public IAsyncResult BeginConnect (String target, NamedValue[] options, 
            AsyncCallback callback, Object asyncState)
        {
            return m_client.BeginConnect(target, options, callback, asyncState);
        }

        public void EndConnect (IAsyncResult result)
        {
            m_client.EndConnect(result);
        }

        [Browsable(false)]
        public bool IsConnecting
        {
            get { return m_client.IsConnecting; }
        }

        [Browsable (false)]
		public String Target
        {
            get { return m_client.Target; }
        }
		
        public void Connect(String target)
        {
            m_client.Connect(target); 
        }

        public void Connect (String target, params NamedValue[] options)
        {
            m_client.Connect(target, options); 
        }

        [Browsable (false)]
        public bool IsConnected
        {
            get { return m_client.IsConnected; }
        }

        /// <summary>
        /// Target is read before disconnecting so the closed event names the source that was
        /// connected. SourceClosed is queued only when a target existed and fires on a thread-pool
        /// thread, so handlers may run after Disconnect returns.
        /// </summary>
        public void Disconnect()
        {
            String s = Target;
            m_client.Disconnect();

            if (s != null)
            {
                ThreadPool.QueueUserWorkItem (new WaitCallback (FireSourceClosed), s);
            }
        }

        /// <summary>
        /// Capability flags come from the internal client and tell the caller which of the playback
        /// controls below can be used.
        /// </summary>
        [Browsable(false)]
        public bool CanStartAndStop
        {
            get { return m_client.CanStartAndStop; }
        }

        [Browsable(false)]
        public bool CanPauseAndResume
        {
            get { return m_client.CanPauseAndResume; }
        }

        [Browsable(false)]
        public bool CanAdjustPosition
        {
            get { return m_client.CanAdjustPosition; }
        }

        [Browsable(false)]
        public bool CanAdjustSpeed
        {
            get { return m_client.CanAdjustSpeed; }
        }
 
        [Browsable(false)]
        public bool CanRequestKeyFrame
        {
            get { return m_client.CanRequestKeyFrame; }
        }
 
        [Browsable(false)]
        public double MinSpeed
        {
            get { return m_client.MinSpeed; }
        }

        [Browsable(false)]
        public double MaxSpeed
        {
            get { return m_client.MaxSpeed; }
        }

        [Browsable(false)]
        public bool IsStarted
        {
            get { return m_client.IsStarted; }
        }

        [Browsable(false)]
        public bool IsPaused
        {
            get { return m_client.IsPaused; }
        }

        /// <summary>
        /// Position and Speed are read and written straight through to the internal client;
        /// MinSpeed and MaxSpeed report its speed bounds.
        /// </summary>
        [Browsable(false)]
        public double Position
        {
            get { return m_client.Position; }
            set { m_client.Position = value; }
        }

        [Browsable(false)]
        public double Length
        {
            get { return m_client.Length; }
        }

        [Browsable(false)]
        public double Speed
        {
            get { return m_client.Speed; }
            set { m_client.Speed = value; }
        }

        public void Resume()
        {
            m_client.Resume();  
        }

        public void Start()
        {
            m_client.Start(); 
        }

        public void Stop()
        {
            m_client.Stop(); 
        }

        public void RequestKeyFrame()
        {
            m_client.RequestKeyFrame();  
        }
		
        public void Pause()
        {
            m_client.Pause(); 
        }

        /// <summary>
        /// Parameter and generic control calls pass names and data through unchanged; the
        /// IsSupported queries let callers check a name first.
        /// </summary>
        public object GetParameter(string strParamName)
        {
            return m_client.GetParameter(strParamName);
        }

        public bool IsParameterQuerySupported(string strParamName)
        {
            return m_client.IsParameterQuerySupported(strParamName);
        }

        public object GenericControl(string controlName, object controlData)
        {
            return m_client.GenericControl(controlName, controlData);
        }

        public bool IsGenericControlSupported(string controlName)
        {
            return m_client.IsGenericControlSupported(controlName);
        }
        #endregion
	}
}
