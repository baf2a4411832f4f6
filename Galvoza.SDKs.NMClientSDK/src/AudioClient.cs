#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.SDK;
using Galvoza.Shared;

#endregion //"Using Directives"

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Component that connects to an audio source and plays it.
	/// </summary>
	public sealed class AudioClient
		: BaseSDKComponent, IAudioClient, ISupportInitialize
	{
		public AudioClient()
			: this(null)
		{
		}


		public AudioClient(IContainer container)
			: base(container)
		{
			// The inner client shares this component's SyncRoot, so both lock the same object.
			m_client = new InternalClient(SyncRoot);
		}


		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				// The IsDisposed check makes a second Dispose a no-op for owned resources.
				// base.Dispose still always runs.
				if (disposing && !IsDisposed)
				{
					LOG.INFO_SDK("Disposing AudioClient");

					if (m_client != null)
					{
						m_client.Dispose();
						m_client = null;
					}

					if (m_sink != null)
					{
						m_sink.Dispose();
						m_sink = null;
					}
				}
			}

			base.Dispose(disposing);
		}



		#region Private Members


		private AudioSink		m_sink = null;
		private InternalClient	m_client = null;
		private Control			m_audioOwner = null;
		private IMediaSink		m_iSink = null;

			
		#endregion // Private Members


		/// <summary>
		/// Must be set to a video host. This will be used as the audio owner
		/// </summary>
		public Control AudioOwner
		{
			get
			{
				lock (SyncRoot)
				{
					CheckDisposed();

					return m_audioOwner;
				}
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException();

				lock (SyncRoot)
				{
					CheckDisposed();

					LOG.INFO_SDK("Audio owner set to '{0}'", value.Name);
					// At run time the owner can be set only once. The designer may set it again.
					if ((!IsInDesign) && (m_audioOwner != null))
						throw new InvalidOperationException("Audio owner has already been set");

					m_audioOwner = value;
				}
			}
		}



		#region Event Handling

	
		private void OnPlayStopEvent(object sender, EventArgs e)
		{
			// A new EventArgs is raised here rather than forwarding e, unlike the other handlers.
			if (PlayStopEvent != null)
				PlayStopEvent(this, new EventArgs());
		}

		
		private void OnSpeedChangedEvent(object sender, EventArgs e)
		{
			if(SpeedChangedEvent != null)
				SpeedChangedEvent(this, e);
		}

		
		private void OnSrcClosedEvent(object sender, SourceEventArgs e)
		{
			if (SrcClosedEvent != null)
				SrcClosedEvent(this, e);	
		}

		
		private void OnPlayStartEvent(object sender, EventArgs e)
		{
			if(PlayStartEvent != null)
				PlayStartEvent(this, e);
		}


		#endregion // Event Handling


		/// <summary>
		/// Builds a new sink on the audio owner for each connection attempt. It is disposed on
		/// failed connect and on Disconnect.
		/// </summary>
		private void CreateAudioSink()
		{
			// Create the audio sink
			try
			{
				m_sink = new AudioSink(m_audioOwner);
			}
			catch (Exception E)
			{
				LOG.ERROR_SDK("Failed to create audio sink, check audio support");
				// Any sink creation failure is wrapped, so callers see a single exception type.
				throw new ApplicationException("Failed to create audio sink, check audio support", E);
			}

			// Hook the play events
			m_sink.PlayStopEvent += new EventHandler(OnPlayStopEvent);
			m_sink.SrcClosedEvent += new SourceEventHandler(OnSrcClosedEvent);
			m_sink.PlayStartEvent += new EventHandler(OnPlayStartEvent);
			m_sink.SpeedChangedEvent += new EventHandler(OnSpeedChangedEvent);
			// m_iSink is set here but never cleared when m_sink is disposed.
			m_iSink = m_sink;

			// Install the sink
			m_client.SetSink(m_sink);
		}


		#region IAudioClient Members


		#region Connection Management

		/// <summary>
		/// Begins connecting with the target. A target is usually in the form of an IP address, or channel name
		/// </summary>
		/// <param name="target">Target to connect to</param>
		/// <param name="options">Parameters for the connection. Specifics differ with type of source</param>
		/// <param name="callback">Callback for when the connection is established, or a timeout has occured</param>
		/// <param name="asyncState">State object stored in the returnign IAsyncResult.AsyncState property</param>
		/// <returns>An IAsyncResult object</returns>
		public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState)
		{
            // The check and sink creation happen without the lock, unlike Connect.
            if (IsConnected)
                throw new InvalidOperationException("Already connected");

			CreateAudioSink();

			return m_client.BeginConnect(target, options, callback, asyncState);
		}


		/// <summary>
		/// Ends an asynchronous connection
		/// </summary>
		/// <param name="result">Result returned by BeginConnect</param>
		public void EndConnect(IAsyncResult result)
		{
			try
			{
				m_client.EndConnect(result);
			}
			catch
			{
				LOG.ERROR_SDK("Failed to connect to target");
				// On failure the sink is detached from the client before disposal, so the client
				// stops using it. The exception is then rethrown unchanged.
				m_client.UnsetSink(m_sink);
				m_sink.Dispose();
				m_sink = null;
				throw;
			}
		}


		/// <summary>
		/// Returns true if an asynchronous connection is in progress
		/// </summary>
		public bool IsConnecting
		{
			get { return m_client.IsConnecting; }
		}


		/// <summary>
		/// Connects with the target. A target is usually in the form of an IP address, or channel name
		/// </summary>
		/// <param name="target">Target to connect to</param>
		public void Connect(string target)
		{
			Connect(target, null);
		}


		/// <summary>
		/// Connects with the target. A target is usually in the form of an IP address, or channel name
		/// </summary>
		/// <param name="target">Target to connect to</param>
		/// <param name="options">Paramaters for the connection. Specifics differ with type of source</param>
		public void Connect(string target, params NamedValue[] options)
		{
			lock (SyncRoot)
			{
				CheckDisposed();

				// Connecting again while connected throws rather than replacing the sink.
				if (IsConnected)
					throw new InvalidOperationException("Already connected");

				CreateAudioSink();

				try
				{
					m_client.Connect(target, options);
				}
				catch
				{
					LOG.ERROR_SDK("Failed to connect to target");
					m_client.UnsetSink(m_sink);
					m_sink.Dispose();
					m_sink = null;
					throw;
				}
			}
		}


		/// <summary>
		/// Returns true if there is a connection established
		/// </summary>
		public bool IsConnected
		{
			get { return m_client.IsConnected; }
		}


		/// <summary>
		/// Returns the target that we are connected to
		/// </summary>
		public string Target
		{
			get { return m_client.Target; }
		}


		/// <summary>
		/// Disconnects from the target
		/// </summary>
		public void Disconnect()
		{
			lock (SyncRoot)
			{
				m_client.Disconnect();
				// UnsetSink runs even when m_sink is already null.
				m_client.UnsetSink(m_sink);
				if (m_sink != null)
				{
					m_sink.Dispose();
					m_sink = null;
				}
			}
		}

		#endregion //"Connection Management"


		#region Source Events


		/// <summary>
		/// Signalled when play starts
		/// </summary>
		[Category("AudioSource")]
		[Browsable(true)]
		public event EventHandler PlayStarted
		{
			add
			{
				this.PlayStartEvent += value;
			}
			remove
			{
				this.PlayStartEvent -= value;
			}
		}


		/// <summary>
		/// Signalled when play stops
		/// </summary>
		[Browsable(true)]
		[Category("AudioSource")]
		public event EventHandler PlayStopped
		{
			add
			{
				this.PlayStopEvent += value;
			}
			remove
			{
				this.PlayStopEvent -= value;
			}
		}


		/// <summary>
		/// Signalled when the media source speed changes
		/// </summary>
		[Browsable(true)]
		[Category("AudioSource")]
		public event EventHandler PlaySpeedChanged
		{
			add
			{
				this.SpeedChangedEvent += value;
			}
			remove
			{
				this.SpeedChangedEvent -= value;
			}
		}


		/// <summary>
		/// Signalled when the source has been closed
		/// </summary>
		[Category("AudioSource")]
		[Browsable(true)]
		public event SourceEventHandler SourceClosed
		{
			add
			{
				this.SrcClosedEvent += value;
			}
			remove
			{
				this.SrcClosedEvent -= value;
			}
		}


		internal event EventHandler PlayStopEvent;
		internal event SourceEventHandler SrcClosedEvent;
		internal event EventHandler PlayStartEvent;
		internal event EventHandler SpeedChangedEvent;


		#endregion //"Source Events"


		#region Source Properties and Methods


		/// <summary>
		/// Returns true if the source can be started or stopped
		/// </summary>
		public bool CanStartAndStop
		{
			get { return m_client.CanStartAndStop; }
		}


		/// <summary>
		/// Returns true if the source can be paused or resumed
		/// </summary>
		public bool CanPauseAndResume
		{
			get { return m_client.CanPauseAndResume; }
		}


		/// <summary>
		/// Returns true if the source can have its position adjusted
		/// </summary>
		public bool CanAdjustPosition
		{
			get { return  m_client.CanAdjustPosition; }
		}


		/// <summary>
		/// Returns true if the source can have its speed adjusted
		/// </summary>
		public bool CanAdjustSpeed
		{
			get { return m_client.CanAdjustSpeed; }
		}


		/// <summary>
		/// Returns true if the source can be requested c key frames
		/// </summary>
		public bool CanRequestKeyFrame
		{
			get { return m_client.CanRequestKeyFrame; }
		}


		/// <summary>
		/// Read-only property that returns the minimum speed of playback
		/// </summary>
		public double MinSpeed
		{
			get { return m_client.MinSpeed; }
		}


		/// <summary>
		/// Read-only property that returns the maximum speed of playback
		/// </summary>
		public double MaxSpeed
		{
			get { return m_client.MaxSpeed; }
		}


		/// <summary>
		/// Returns true if playback is in progress
		/// </summary>
		public bool IsStarted
		{
			get { return m_client.IsStarted; }
		}


		/// <summary>
		/// Returns true if playback has been paused
		/// </summary>
		public bool IsPaused
		{
			get { return m_client.IsPaused; }
		}


		/// <summary>
		/// Gets or sets the current position within the source
		/// </summary>
		public double Position
		{
			get { return m_client.Position; }
			set
			{
				lock (SyncRoot)
				{
					if (CanAdjustPosition)
					{
						m_client.Position = value;

						// Resetting the sink after a seek, stop or pause drops audio that was
						// buffered for the old position.
						if (m_sink != null)
							m_sink.Reset();
					}
				}
			}
		}


		/// <summary>
		/// Returns the length of the source in seconds
		/// </summary>
		public double Length
		{
			get { return m_client.Length; }
		}


		/// <summary>
		/// Gets or sets the current playback speed, as a multiple of the natural speed
		/// </summary>
		public double Speed
		{
			get { return m_client.Speed; }
			set { m_client.Speed = value; }
		}


		/// <summary>
		/// Begins playing of the source
		/// </summary>
		public void Start()
		{
			m_client.Start();
		}


		/// <summary>
		/// Stops playback of the source
		/// </summary>
		public void Stop()
		{
			lock(SyncRoot)
			{
				if (CanStartAndStop)
				{
					m_client.Stop();

					if (m_sink != null)
						m_sink.Reset();
				}
			}
		}


		/// <summary>
		/// Tells to encoder to start sending key frames periodically
		/// </summary>
		public void RequestKeyFrame()
		{
			m_client.RequestKeyFrame();
		}


		/// <summary>
		/// Pauses playback of the souce
		/// </summary>
		public void Pause()
		{
			lock (SyncRoot)
			{
				m_client.Pause();

				if (m_sink != null)
					m_sink.Reset();
			}
		}


		/// <summary>
		/// Resumes playback of the source after pausing
		/// </summary>
		public void Resume()
		{
			m_client.Resume();
		}

		#endregion //"Source Properties and Methods"


		#region ICommandSupport Members

		/// <summary>
		/// Used to retrieve a parameter from the command support
		/// </summary>
		public object GetParameter(string strParamName)
		{
			return m_client.GetParameter(strParamName);
		}


		/// <summary>
		/// Indicates if a parameter can be retrieved
		/// </summary>
		public bool IsParameterQuerySupported(string strParamName)
		{
			return m_client.IsParameterQuerySupported(strParamName);
		}

		/// <summary>
		/// Generic control function
		/// </summary>
		public object GenericControl(String controlName, object controlData)
		{
			return m_client.GenericControl(controlName, controlData);
		}


		/// <summary>
		/// Checks wither the destination will accept the generic control
		/// </summary>
		public bool IsGenericControlSupported(String controlName)
		{
			return m_client.IsGenericControlSupported(controlName);
		}

		#endregion


		#region Audio Control

		/// <summary>
		/// Mutes the audio
		/// </summary>
		public void Mute()
		{
			lock (SyncRoot)
			{
				CheckDisposed();

				if (IsConnected)
					m_sink.MuteAudio();
			}
		}


		/// <summary>
		/// Unmutes the audio
		/// </summary>
		public void Unmute()
		{
			lock (SyncRoot)
			{
				CheckDisposed();

				if (IsConnected)
					m_sink.UnMuteAudio();
			}
		}


		/// <summary>
		/// Returns true if the audio is muted
		/// </summary>
		public bool IsMuted
		{
			get
			{
				lock(SyncRoot)
				{
					CheckDisposed();

					// When not connected, the audio reports muted, with volume and limits of 0.
					// Setters do nothing.
					if (IsConnected)
						return m_sink.IsMuted;
					else
						return true;
				}
			}
		}


		/// <summary>
		/// Gets or sets the audio volume
		/// </summary>
		public int Volume
		{
			get
			{
				lock(SyncRoot)
				{
					CheckDisposed();
					
					if (IsConnected)
						return m_sink.Volume;
					else
						return 0;
				}
			}

			set 
			{ 
				lock(SyncRoot)
				{
					CheckDisposed();
					
					if (IsConnected)
						m_sink.Volume = value;
				}
			}
		}


		/// <summary>
		/// Returns the maximum volume that can be set
		/// </summary>
		public int MaxVolume
		{
			get
			{
				lock(SyncRoot)
				{
					CheckDisposed();
					
					if (IsConnected)
						return m_sink.MaxVolume;
					else
						return 0;
				}
			}
		}


		/// <summary>
		/// Returns the minimum volume that can be set
		/// </summary>
		public int MinVolume
		{
			get
			{
				lock(SyncRoot)
				{
					CheckDisposed();
					
					if (IsConnected)
						return m_sink.MinVolume;
					else
						return 0;
				}
			}
		}


		#endregion //"Audio Control"


		#region ISupportInitialize Members

		/// <summary>
		/// Use to start the desing-time intialisation of a component
		/// </summary>
		void ISupportInitialize.BeginInit()
		{
			LOG.INFO_SDK("Beginning audio client intialisation");
		}


		/// <summary>
		/// Use to signal the end of a component intialisation
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			LOG.INFO_SDK("Ending audio client initalisation");

			lock (SyncRoot)
			{
				// Must have an owner... at design time we simply hope for the best
				if ((!IsInDesign) && (m_audioOwner == null))
					throw new InvalidOperationException("Must supply a valid owner");
			}
		}


		#endregion


		#endregion //IAudioClient Members
	}
}
