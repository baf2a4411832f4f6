using System;
using System.Collections;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;

#region Basic Media Source
namespace Galvoza.Core.Media
{
	//-----------------------------------------------------------------------
	// BaseMediaSource()
	// Basic media source class. [Block access maybe better to block/unblock the whole application]
	//-----------------------------------------------------------------------
	public abstract class BaseMedSrc : IMediaSource, IDisposable
	{
		//-----------------------------------------------------------------------
		// Constants
		//-----------------------------------------------------------------------
		private const int DEF_MAX_SINKS				= 1024;
		private const int RX_POLL_PERIOD			= 2000;
		private const int DEF_RX_TIMEOUT			= 20000;
		private const int DEF_INIT_TIMEOUT			= 20000;
		private const int MEDIA_TIMEOUT				= 5000;

		//-----------------------------------------------------------------------
		// Members
		//-----------------------------------------------------------------------
		private bool					m_disposed		= false;
		private bool					m_fIsDisposing	= false;
		private string					m_name			= null;
		private MediaDescription		m_desc			= null;
		private IList					m_sinks			= new ArrayList();
		private IMediaSourceControl		m_ctrl			= null;
		private int						m_maxSinks		= DEF_MAX_SINKS;
		private System.Threading.Timer	m_rxPollTimer	= null; // Receive poll timer
		private System.Threading.Timer	m_initTimer		= null; // Startup timer
		private DateTime				m_lastSend; // Last send time
		private int						m_rxTimeout		= DEF_RX_TIMEOUT; // Receive timeout in msecs
		private int						m_initTimeout	= DEF_INIT_TIMEOUT; // Initial timeout in msecs
		private bool					m_cleanup		= true; // Cleanup when no sinks?
		private ulong					m_lastTs		= 0; // The last timestamp rx'd
		private MediaPacket				m_lastPacket	= null; // The last packet received from the source        
		private object					m_objSourceLock = new object();
		private DataHasher				m_hasher		= null;
		private string					m_watermarkPW	= null;
		private bool					m_fResync		= false;            // Need to set ReSync bit next packet
		private bool					m_fShutdownSig	= false;	// Shutdown signaled state

		protected InputStats			m_inSTATS			= null;
		protected DateTime				m_lastUpdateTime	= DateTime.UtcNow;
		protected DateTime				m_lastBlockTime		= DateTime.MinValue;
		protected ArrayList				m_aStatHandlers		= new ArrayList();

		//-----------------------------------------------------------------------
		// Constructors
		//-----------------------------------------------------------------------
		public BaseMedSrc( string name )
		{
			// The input statistics are always the first stat handler. Dispose releases them and
			// clears the list.
			m_inSTATS = new InputStats( name );
			m_aStatHandlers.Add( m_inSTATS );

			if( name == null || name == string.Empty )
				throw new System.ArgumentNullException();

			m_name = name;

		}
		public BaseMedSrc( string name, MediaDescription desc )
		{
			m_inSTATS = new InputStats( name );
			m_aStatHandlers.Add( m_inSTATS );

			if( name == null || name == string.Empty || desc == null )
				throw new ArgumentNullException();

			m_name = name;
			m_desc = desc;
		}
		~BaseMedSrc()
		{
			Dispose( false );
		}

		private void StopInitTimer()
		{
			if( m_initTimer != null )
			{
				m_initTimer.Dispose();
				m_initTimer = null;
			}
		}
		//-----------------------------------------------------------------------
		// OnRxPoll()
		//-----------------------------------------------------------------------
		private void OnRxPoll( object state )
		{
			lock( SyncRoot )
			{
				if( IsDisposed ||
					IsDisposing )
					return;

				if( m_rxPollTimer == null )
					return;

				if( m_rxTimeout == -1 )
					return;

				// The timer is one-shot and is restarted on every refresh, so it fires about one
				// timeout after the last packet. If the elapsed time is not yet over the limit, it
				// is rearmed for a full period. With a 20000 ms timeout, shutdown therefore comes
				// between 20 and 40 seconds after the last packet.
				if( ( DateTime.UtcNow - m_lastSend ).TotalMilliseconds > m_rxTimeout )
				{
					LOG.WARN_SDK( "Rx timeout has occurred in source {0}", SourceName );
					try
					{
						AccRouter.GetInstance().SendEvent( "devstreamlost", SourceName, this );
					}
					catch( Exception e )
					{
						LOG.ERROR( "Unable to send stream lost event", e );
					}

					// Shutdown silently
					try
					{
						// SyncRoot is already held here. ShutdownSource and Dispose take the same
						// monitor again, which is allowed because Monitor locks are reentrant.
						ShutdownSource( SrcDispReason.RxTimeout );
						return;
					}
					catch( Exception e )
					{
						LOG.ERROR( "Caught exception in receive timer", e );
						return;
					}
				}
				if( m_rxPollTimer != null )
					m_rxPollTimer.Change( m_rxTimeout, System.Threading.Timeout.Infinite );
			}
		}

		//-----------------------------------------------------------------------
		// OnInitTimer()
		//-----------------------------------------------------------------------
		private void OnInitTimer( object state )
		{
			LOG.INFO_SDK( "Init timer has fired for {0}", SourceName );
			lock( SyncRoot )
			{
				if( IsDisposed ||
					IsDisposing )
					return;

				if( m_initTimer == null )
					return;

				// Still have sinks so stop timer
				if( m_sinks.Count > 0 )
				{
					// A sink joined before the deadline, so the source stays up. From now on,
					// removing the last sink is handled by DetachMediaSink.
					StopInitTimer();
					return;
				}
		
				// No sink attached within InitTimeout of Start, so the source shuts itself down.
				try
				{
					AccRouter.GetInstance().SendEvent( "devstreamlost", SourceName, this );
				}
				catch( Exception e )
				{
					LOG.ERROR( "Unable to send stream lost event", e );
				}
		
				// Shutdown silently because we are already within the
				// context of the lock
				LOG.INFO_SDK( "Shutting down {0} due to init timeout", SourceName );
				try
				{
					ShutdownSource( SrcDispReason.StartTimeout );
				}
				catch( Exception e )
				{
					LOG.ERROR( "Caught exception in startup timer", e );
				}

				StopInitTimer();
			}
		}

		//-----------------------------------------------------------------------
		// OnLastSinkDetach()
		//-----------------------------------------------------------------------
		private void OnLastSinkDetach( object state )
		{
			lock( SyncRoot )
			{
				// These are checked again because a sink may attach, or a shutdown may begin,
				// between queuing this work item and running it.
				if( m_sinks.Count == 0 &&
					m_initTimer == null &&
					IsDisposing == false &&
					IsDisposed == false )
				{
					LOG.INFO_SDK( "OnLastSinkDetach: No init timer or sinks" );
					ShutdownSource( SrcDispReason.LastSinkDetach );
				}
			}
		}

		//-----------------------------------------------------------------------
		// LiveSource (property)
		//
		// Overridable property which can be used by derived classes to indicate
		// whether the source is live or not.
		//-----------------------------------------------------------------------
		protected virtual bool LiveSource { get { return true; } }

		//-----------------------------------------------------------------------
		// Get90KHzTimestamp()
		//-----------------------------------------------------------------------
		protected ulong Get90KHzTimestamp()
		{
			// Rescales DateTime ticks (10,000,000 per second) to a 90 kHz clock, so one second of
			// ticks becomes 90000.
			return MediaTime.ConvertTime( (ulong)DateTime.UtcNow.Ticks, 10000000u, 90000u );
		}

		//-----------------------------------------------------------------------
		// ParseVideoES()
		//
		// Scans an MPEG-2 video elementary stream payload for a picture start
		// code (00 00 01 00). fPictStart tells whether one was found, pictType
		// is its coding type (1 I, 2 P, 3 B) or PCT_UNKNOWN. A start code split
		// across payloads is not seen; fAligned is not used.
		//-----------------------------------------------------------------------
		protected void ParseVideoES( byte[] abData, int nLength, bool fAligned, out bool fPictStart, out PictureCodingType pictType )
		{
			fPictStart = false;
			pictType = PictureCodingType.PCT_UNKNOWN;

			for( int n = 0; n + 5 < nLength; n++ )
			{
				if( (abData[n] != 0) || (abData[n + 1] != 0) || (abData[n + 2] != 1) || (abData[n + 3] != 0) )
					continue;

				fPictStart = true;
				// 10 bits of temporal reference, then 3 bits of picture coding type.
				int nCodingType = (abData[n + 5] >> 3) & 0x07;
				if( (nCodingType >= 1) && (nCodingType <= 3) )
					pictType = (PictureCodingType)nCodingType;
				break;
			}
		}

		//-----------------------------------------------------------------------
		// OnSinkAttach()
		//
		// Called whenever a sink is attached. A blank method but can be overridden
		// in a derived class when a mod per media sink is required.
		//-----------------------------------------------------------------------
		protected virtual void OnSinkAttach()
		{ }

		//-----------------------------------------------------------------------
		// OnSinkDetach()
		//
		// Called whenever a sink is detached. A blank method but can be overridden
		// in a derived class when a mod per media sink is required i.e. PCM where
		// the fill sequence is removed when the last sink is detached.
		//-----------------------------------------------------------------------
		protected virtual void OnSinkDetach()
		{ }

		//-----------------------------------------------------------------------
		// InitTimeout (property)
		//-----------------------------------------------------------------------
		protected int InitTimeout
		{
			get { return m_initTimeout; }
			set { m_initTimeout = value; }
		}
		//-----------------------------------------------------------------------
		// Cleanup (property)
		//-----------------------------------------------------------------------
		protected bool CleanUp
		{
			get { return m_cleanup; }
			set { m_cleanup = value; }
		}
		//-----------------------------------------------------------------------
		// ChangeMaxSinks()
		//-----------------------------------------------------------------------
		protected void ChangeMaxSinks( int maxSinks )
		{
			m_maxSinks = maxSinks;
		}

		//-----------------------------------------------------------------------
		// SetControlInterface()
		//-----------------------------------------------------------------------
		protected void SetControlInterface( IMediaSourceControl ctrl )
		{
			m_ctrl = ctrl;
		}

		//-----------------------------------------------------------------------
		// RefreshRxTimeout():
		//
		// Reset the RX timeout timer, must call this method to ensure sink stack
		// trace does not get created.
		// (Also useful to temporarily set to -1 which disables the timer)
		//-----------------------------------------------------------------------
		protected void RefreshRxTimeout()
		{
			// Waits up to MEDIA_TIMEOUT (5000 ms) for the lock and throws a TimedLockException
			// rather than blocking indefinitely.
			using( TimedLock.Lock( SyncRoot, MEDIA_TIMEOUT, true ) )
			{
				m_lastSend = DateTime.UtcNow;
	
				if( m_rxPollTimer == null )
				{
					// Need to start timer
					if( m_rxTimeout != -1 )
						m_rxPollTimer = new System.Threading.Timer( new System.Threading.TimerCallback( OnRxPoll ), null, m_rxTimeout, System.Threading.Timeout.Infinite );
				}
				else
				{
					// A timeout of -1 disposes the running timer, so receive supervision stops
					// until a later refresh with a real timeout.
					if( m_rxTimeout == -1 )
					{
						// Need to stop timer
						if( m_rxPollTimer != null )
						{
							m_rxPollTimer.Dispose();
							m_rxPollTimer = null;
						}
					}
					else
						m_rxPollTimer.Change( m_rxTimeout, System.Threading.Timeout.Infinite ); // Restart timer again
				}
			}
		}
		//-----------------------------------------------------------------------
		// ISrcThis (property)
		//
		// Handy reference to source interface, saves typing for private
		// member functions.
		//-----------------------------------------------------------------------
		protected IMediaSource ISrcThis { get { return this; } }

		//-----------------------------------------------------------------------
		// SyncRoot (property)
		//
		// Reference to explict lock object
		//-----------------------------------------------------------------------
		protected object SyncRoot				{ get { return m_objSourceLock; } }

		//-----------------------------------------------------------------------
		// Dispose()
		//-----------------------------------------------------------------------
		protected virtual void Dispose( bool disposing )
		{
			LOG.INFO_SDK( "BaseDispose: disposing=" + disposing.ToString() + " " + SourceName );

			ArrayList copy;
			int i;

			lock( SyncRoot )
			{
				if( IsDisposed )
				{
					LOG.WARN( "Disposed or Disposing" );
					return;
				}
				// The finalizer path only marks the object disposed. Sinks, timers and stats are
				// touched only on an explicit dispose.
				if( disposing )
				{
					// This will send termination signal to all media sinks, any exceptions
					// are logged rather than passed on (although we shouldn't fail!).
					try
					{
						// ShutdownSource normally sends this signal first. The flag makes sure
						// sinks get it once.
						if( !m_fShutdownSig )
							ControlSinks( MediaSnkCtrl.SOURCE_SHUTDOWN, null );
					}
					catch
					{}
					finally
					{
						m_fShutdownSig = true;

						if( m_inSTATS != null )
						{
							m_inSTATS.Dispose();
							m_inSTATS = null;
						}

						if( m_aStatHandlers != null )
						{
							// Clear the list (including m_inSTATS, as that's been set to null)
							m_aStatHandlers.Clear();
						}

					}

					// The list is copied because each detach removes the sink from m_sinks.
					// DetachMediaSink's CheckDisposed still passes here, because m_disposed is set
					// only at the end.
					copy = new ArrayList( m_sinks );
					for( i = 0 ; i < copy.Count ; i++ )
					{
						try
						{
							ISrcThis.DetachMediaSink( copy[i] as IMediaSink );
						}
						catch( Exception e )
						{
							LOG.WARN_EX( "Failed to detach sink {0}: {1}", i, e );
						}
					}
					m_sinks.Clear();

					if( m_initTimer != null )
					{
						m_initTimer.Dispose();
						m_initTimer = null;
					}
					if( m_rxPollTimer != null )
					{
						m_rxPollTimer.Dispose();
						m_rxPollTimer = null;
					}
				}

				m_disposed = true;
			}
		}

		//-----------------------------------------------------------------------
		// CheckDisposed()
		//-----------------------------------------------------------------------
		protected void CheckDisposed()
		{
			lock( SyncRoot )
			{
				if( IsDisposed ) throw new ObjectDisposedException( "BaseMedSrc" );
			}
		}

		//-----------------------------------------------------------------------
		// ControlSinks()
		//-----------------------------------------------------------------------
		protected void ControlSinks( MediaSnkCtrl ctrl, object value )
		{
			ArrayList copy = new ArrayList();

			int i;

			// Sinks are called on a copy, outside the list lock, so a sink may detach during its
			// callback. A failure in one sink is logged and does not stop the others.
			lock( m_sinks.SyncRoot )
			{
				copy.AddRange( m_sinks );
			}

			// Don't iterate internal structure
			for( i = 0 ; i < copy.Count ; i++ )
			{
				try
				{
					(copy[i] as IMediaSink).ControlSink( ctrl, value );
				}
				catch( Exception e )
				{
					LOG.WARN_EX( "Source {0} exception controlling sink: {1}", SourceName, e.ToString() );
				}
			}
		}

		//-----------------------------------------------------------------------
		// SendMediaToSinks()
		//-----------------------------------------------------------------------
		protected void SendMediaToSinks( MediaPacket mPacket )
		{
			// A packet starts a new hash group when its timestamp differs from the previous
			// packet's, or when it is a key or info packet. Several packets sharing one timestamp
			// therefore share one hash.
			bool fChangedTs = false;
			bool fLastPacket = false;

			if( IsDisposed ||
				IsDisposing )
				return;

            // Detect if the timestamp has changed and reset the hashing context
			if( mPacket.ProfileInformation.Timestamp != m_lastTs ||
				( mPacket.Type & PacketType.PKT_KEYFRAME ) > 0 ||
                ( mPacket.Type & PacketType.PKT_RTPCTRL ) > 0 )
			{
				fChangedTs = true;
			}
            m_lastTs = mPacket.ProfileInformation.Timestamp;

			if( Watermarking )
			{
				// The finished hash covers the whole previous group, and it is written onto that
				// group's last packet, which is still held and not yet sent.
				if( fChangedTs )
				{
					// Send final hash
					if( m_hasher != null &&
                        m_lastPacket != null )
					{
						m_lastPacket.Type |= PacketType.PKT_WATERMARKED;
						m_lastPacket.Watermark = m_hasher.Complete();
					}
					// Each group gets a fresh hasher keyed with the watermark password. Until the
					// first group boundary after watermarking is switched on, no hasher exists and
					// nothing is hashed.
					m_hasher = new DataHasher( "MD5", m_watermarkPW );
				}
				
				if( m_hasher != null )
				{
					// Only the payload bytes are hashed, starting at PayloadOffset and running for
					// PayLoadLength bytes.
					m_hasher.AddData( mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength );
				}

				// Delay packet send
				MediaPacket pktTemp = m_lastPacket;
				// Watermarking delays every packet by one call. The incoming packet is held back
				// and the one held from the previous call goes out instead, so a group's final
				// packet can still receive the completed hash once the next group begins.
				m_lastPacket = mPacket;
				mPacket = pktTemp;
				// A held packet marked as the last segment is also sent at once, below. It stays
				// held, so the next call sends it again, that time carrying the hash if its group
				// has ended.
				if (m_lastPacket != null) fLastPacket = ((m_lastPacket.Type & PacketType.PKT_SEG_LAST) > 0);
			}

			// Occurs on the first call with watermarking on, because nothing was held before it.
			// No sink receives anything on that call.
			if( mPacket == null )
				return;
            
			ArrayList aSinks = new ArrayList();
			ArrayList aDisconnect = new ArrayList();

			// Try to lock media sinks
			try
			{
				// Default drop behaviour for paused clients in live sources
				if( m_ctrl != null && m_ctrl is BaseLiveSrcCtrl )
				{
					// While a live control is paused, packets are dropped and the receive timeout
					// is not refreshed. The next packet sent after resuming carries the resync
					// bit.
					if( m_ctrl.Paused )
					{
						// Set flag to send resync packet when not paused
						m_fResync = true;
						return;
					}
				}

				// Refresh timeout
				RefreshRxTimeout();

				// Copy sink list (copies of boxed pointers!)
				lock( SyncRoot )
				{
					aSinks.AddRange( m_sinks );
				}
			}
			catch( TimedLockException e )
			{
				// Media source timeout?
				throw e;
			}
			catch( System.Threading.ThreadAbortException )
			{
				//
				// Source is closing
				//
				LOG.INFO_SDK( "Media source {0} is closing down; Detaching media sinks.", SourceName );

				// Detach all sinks
				aDisconnect.AddRange( m_sinks );
			}
			catch( Exception e )
			{
				//
				// Log the exception and remove all sinks
				//
				LOG.ERROR_SDK( "Failed to send data from source {0} exception {1} has been thrown. Detaching sinks.",
					SourceName,
					e );

				// Detach all sinks
				aDisconnect.AddRange( m_sinks );
			}
			
			//
			// For each attached sink...
			//
			int i;
			IMediaSink sink;

			for( i = 0 ; i < aSinks.Count ; i++ )
			{
				// Send the data to the sink
				sink = aSinks[i] as IMediaSink;
				try
				{
					// The flag is cleared at the first sink, but every sink is handed the same
					// packet object, so the later sinks see the bit too. If no sinks are attached,
					// the flag stays set for the next packet.
					if( m_fResync )
					{
						mPacket.Type |= PacketType.PKT_RESYNC;
						m_fResync = false;
					}

					//
					// Perform the send to the sink. We will transfer the packet
					// to the client only if we can successfully send it.
					//
					sink.SendMedia( mPacket );
					
					// The held packet is checked after each sink's send, so every sink receives it
					// straight after the delayed one.
					if (m_lastPacket != null)
					{
						if (fLastPacket)
							sink.SendMedia(m_lastPacket);//resend fragmented last packet
					}
				}
				catch( System.Threading.ThreadAbortException )
				{
					//
					// The thread is being aborted -- detach this sink.
					//
					aDisconnect.Add( sink );
				}
				catch( Exception e )
				{
					LOG.ERROR_SDK("Failed to send data from source {0} exception {1} has been thrown. Detaching sink {2} from source.",
					                              SourceName,
					                              e,
					                              sink.SinkName );
					                              
          //
          // Remove sink
          //
          aDisconnect.Add( sink );
				}
			}

			//
			// Check if the sink was removed and destroy
			//
			if( aDisconnect.Count > 0 )
			{
				// Failed sinks are detached only after the send loop ends, because detaching takes
				// SyncRoot and changes the sink list.
				for( i = 0 ; i < aDisconnect.Count ; i++ )
				{
					try
					{
						ISrcThis.DetachMediaSink( aDisconnect[i] as IMediaSink );
					}
					catch( System.Threading.ThreadAbortException )
					{}
					catch( Exception e )
					{
						LOG.WARN( "Exception whilst detaching failed sink", e );
					}
				}
			}
		}

		//-----------------------------------------------------------------------
		// IMediaSource methods
		//-----------------------------------------------------------------------
		//
		// Stop()
		//
		// Stop the media source, this will inform the source to stop pumping
		// data by sending a signal via ControlSinks.
		//
		public bool Stop()
		{
			// Send stop signal to all media sinks
			ControlSinks( MediaSnkCtrl.SOURCE_SHUTDOWN, null );

			// This only signals the sinks. It neither disposes the source nor sets the shutdown
			// flag, so a later shutdown signals them again.
			return true;
		}

		//
		// ShutdownSource()
		//
		// Called to close source, usually this is called by the parent source when
		// the source is closing and can be used to notify sinks.
		//
		protected void ShutdownSource( SrcDispReason cause )
		{
			lock( SyncRoot )
			{
                LOG.INFO_SDK( "ShutdownSource {0}:{1} ", SourceName, cause.ToString() );

                if( m_disposed )
					return;

				// Setting this makes the timers, SendMediaToSinks, Start and OnLastSinkDetach
				// stand down while disposal proceeds.
				m_fIsDisposing = true;
		
				// Hmm do this once?
				GC.SuppressFinalize( this );

				// This will send termination signal to all media sinks, any exceptions
				// are logged rather than passed on (although we shouldn't fail).
				try
				{
					// The flag is set even if signalling throws, so the signal is never repeated.
					if( !m_fShutdownSig )
					{
						try
						{
							ControlSinks( MediaSnkCtrl.SOURCE_SHUTDOWN, null );
						}
						finally
						{
							m_fShutdownSig = true;
						}
					}
				}
				catch {}
		
				// Do actual freeing of data..
				// We can freely ignore if we got called from finalizer
				Dispose( true );
			}
		}

		//
		// SetDescription()
		//
		// Called by derived source to set the media description.
		//
		protected void SetDescription( MediaDescription desc )
		{
			lock( SyncRoot )
			{
				// The description can be set only once, including one already given through the
				// constructor.
				if( m_desc != null )
					throw new InvalidOperationException( "Media description has already been set" );

				m_desc = desc;
			}
		}

		//
		// Start()
		//
		// Start the media source
		//
		protected virtual bool IsStarted { get { return true; } }
		protected virtual void StartStreaming() {}

		public bool Watermarking
		{
			get { return m_watermarkPW != null; }
		}
		public void SetWatermarkPW( string pw )
		{
			// Handy lock all-purpose object
			lock( SyncRoot )
			{
				// Only a non-null password is fixed. A null one leaves watermarking off and can
				// still be replaced.
				if( m_watermarkPW != null )
					throw new InvalidOperationException( "Cannot change watermark password" );

				m_watermarkPW = pw;
			}
		}
		public bool Start()
		{
			lock( SyncRoot )
			{
				if( IsDisposed ||
					IsDisposing )
					return false;

				if( !IsStarted )
				{
					try
					{
						StartStreaming();
					}
					catch( Exception e )
					{
						// Dispose goes through ShutdownSource while SyncRoot is held, which the
						// reentrant lock permits.
						LOG.ERROR( "Failed to start streaming", e );

						// Dispose of ourselves
						Dispose();
						return false;
					}
				}

				// Calling Start again restarts the start-up countdown from zero. Starting also
				// arms the receive timer. A timeout of -1 disables either timer.
				if( m_initTimer != null )
				{
					m_initTimer.Dispose();
					m_initTimer = null;
				}
				
				// Start RX timer
				RefreshRxTimeout();

				// Start the start timer, begin the timeout count
				if( m_initTimeout != -1 )
					m_initTimer = new System.Threading.Timer( new System.Threading.TimerCallback( OnInitTimer ), null, m_initTimeout, System.Threading.Timeout.Infinite );
			}
			return true;
		}

		//-----------------------------------------------------------------------
		// IMediaSource properties
		//-----------------------------------------------------------------------
		//
		// IsDisposed (property)
		//
		// True if the object has been disposed.
		//
		public bool IsDisposed		
		{
			get { return m_disposed; }
		}

		//
		// IsDisposing (property)
		//
		// True if the object is in the process of being disposed.
		//
		public bool IsDisposing
		{
			get { return m_fIsDisposing; }
		}

		//
		// RxTimeout (property)
		//
		// Timeout in msecs of source before source will close of its own accord
		//
		public int RxTimeout
		{
			get { return m_rxTimeout; }
			set 
			{
				lock( SyncRoot )
				{
					CheckDisposed();

					// -1 disables the receive timeout, and values below it are rejected. 0 is
					// accepted.
					if( value < -1 )
					{
						throw new ArgumentException( "Invalid timeout specified" );
					}

					m_rxTimeout = value;

					// Applies the new value at once and resets the last-send time, so a full
					// period begins now.
					RefreshRxTimeout();
				}
			}
		}
		//
		// Description (property)
		//
		// Description of the source media type.
		//
		public MediaDescription Description { get { return m_desc; } }

		public virtual IStatHandler[] StatHandlers
		{
			get 
			{
				// The stats list is cleared on dispose, so callers then get null rather than an
				// empty array.
				if( m_aStatHandlers.Count > 0 )
					return m_aStatHandlers.ToArray( typeof( IStatHandler ) ) as IStatHandler[];
				else
					return null;
			}
		}

		//
		// SourceControl (property)
		//
		// Interface which provides constant runtime control of the source from
		// a sink.
		//
		public IMediaSourceControl SourceControl { get { return m_ctrl; } }

		//
		// AttachMediaSink()
		//
		// Called by the sink to attach itself to the source
		//
		public void AttachMediaSink( IMediaSink sink )
		{
			lock( SyncRoot )
			{
				// A sink that is already attached is ignored instead of being added twice.
				CheckDisposed();

				// Check if we already have this sink attached
				if( m_sinks.Contains( sink ) )
				{
					// Just log the warning and bow out gracefully
					LOG.WARN( "Already have this sink attached" );
					return;
				}

				// Try to impose sink's best choice..
				if( !sink.CanHandle( m_desc ) )
				{
					LOG.ERROR( "Sink cannot handle our media type" );
					throw new InvalidOperationException( "Sink cannot handle source's media type" );
				}

				m_sinks.Add( sink );

				// Register with the sink that we are sinking a source
				// (if it fails the exception will propagate and the
				// client code will have to detach manually as well..)
				sink.RegisterSource( this );

				OnSinkAttach();

				// A new sink restarts the receive countdown.
				RefreshRxTimeout();
			}
		}

		//
		// DetachMediaSink()
		//
		// Called by the sink to withdraw itself from being feed from the source
		//
		public void DetachMediaSink( IMediaSink sink )
		{
            lock( SyncRoot )
            {
                CheckDisposed();

                // Check if this really is our sink!?
                if( !m_sinks.Contains( sink ) )
                {
                    LOG.WARN_EX( "Sink '{0}' not contained", sink.SinkName );
                    return;
                }

                m_sinks.Remove( sink );

                // If we're out of sinks then stop the start timer...
                if( m_sinks.Count == 0 )
                {
                    // The start-up deadline no longer applies once the last sink leaves. Cleanup
                    // below then takes over.
                    StopInitTimer();
                }
            }

            // Unregistering runs without SyncRoot held. A failure is only logged, and the sink has
            // already been removed.
            try
            {
                // (Again, exceptions will propagate further but the
                // client code will have to detach manually)..
                sink.UnregisterSource( this );
            }
            catch( Exception e )
            {
                LOG.WARN( "Failed to unregister source from sink", e );
            }
            finally
            {
                lock( SyncRoot )
                {
                    // If we have no sinks, there is no init timer and
                    // we're doing cleanup then execute an asynch callback
                    // atm this is not triggered when idle covers!
                    if( m_sinks.Count == 0 &&
                        m_initTimer == null &&
                        m_cleanup )
                    {
                        // Shutdown runs on a pool thread, and OnLastSinkDetach checks its
                        // conditions again under the lock.
                        System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( OnLastSinkDetach ) );
                    }

                    OnSinkDetach();

                }
            }
        }

		//
		// Sinks (property)
		//
		public System.Collections.ICollection Sinks
		{
			get
			{
				IMediaSink[] temp;

				lock( m_sinks.SyncRoot )
				{
					// Returns a snapshot array, so callers may enumerate it while sinks attach or
					// detach.
					temp = new IMediaSink[m_sinks.Count];
					m_sinks.CopyTo( temp, 0 );
				}

				return temp;
			}
		}

		//
		// MaxSinks (property)
		//
		public int MaxSinks	
		{
			get { return m_maxSinks; }
		}

		//
		// SinkCount (property)
		//
		public int SinkCount
		{
			get { return m_sinks.Count; }
		}

		//
		// SourceName (property)
		//
		// Printable name of source
		//
		public string SourceName { get { return m_name; } }

		// 
		// From IDisposable:
		// IDisposable::Dispose()
		//
		// Dispose and shutdown source
		//
		public void Dispose()
		{
			ShutdownSource( SrcDispReason.UserDisposal );
		}
	}
}
#endregion
