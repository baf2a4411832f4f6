using System;
using System.Collections;
using System.Threading;

using Galvoza.Core.Logging;


namespace Galvoza.Core.Media
{
	/// <summary>
	/// One to many mediaNode multiplexer.
	/// </summary>
	public sealed class MediaMux : IMediaSource, IDisposable
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the MediaMux class.
		/// </summary>
		/// <param name="maxSinks">The maximum number of sinks to allow.</param>
		/// <param name="source">The source we multiplex.</param>
		/// <param name="reserved">This is a reserved parameter and not currently used.</param>
		public MediaMux(int maxSinks, IMediaSource source, int reserved)
		{
			m_maxSinks = maxSinks;
			m_source = source;
		}


		/// <summary>
		/// Initializes a new instance of the MediaMux class.
		/// </summary>
		/// <param name="maxSinks">The maximum number of sinks to allow.</param>
		/// <param name="source">The source we multiplex.</param>
		public MediaMux(int maxSinks, IMediaSource source) :
			this(maxSinks, source, DEF_BUFFER_LENGTH)
		{
		}


		/// <summary>
		/// Initializes a new instance of the MediaMux class.
		/// </summary>
		/// <param name="source">The source we multiplex.</param>
		/// <param name="bufLen">This is a reserved parameter and not currently used.</param>
		public MediaMux(IMediaSource source, int bufLen) :
			this(DEF_MAX_SINKS, source, bufLen)
		{
		}


		/// <summary>
		/// Initializes a new instance of the MediaMux class.
		/// </summary>
		/// <param name="source">The source we multiplex.</param>
		public MediaMux(IMediaSource source) :
			this(DEF_MAX_SINKS, source, DEF_BUFFER_LENGTH)
		{
		}


		~MediaMux()
		{
			Dispose(false);
		}

		#endregion


		#region Implementation

		private object SyncRoot
		{
			// The lock object is the list's own SyncRoot, so anyone locking Sinks.SyncRoot shares
			// this lock.
			get { return m_sinks.SyncRoot; }
		}


		/// <summary>
		/// Dispose our resources.
		/// </summary>
		/// <param name="disposing"><b>True</b> if we're to free all managed resources, otherwise <b>false</b>.</param>
		private void Dispose(bool disposing)
		{
			// Dispose(true) runs DetachMediaSink while holding the lock. This is fine because
			// Monitor locks are re-entrant. m_disposed is set only after the loop, because
			// DetachMediaSink returns early once the object counts as disposed. If the flag were
			// set first, no sink would be unregistered.
			ArrayList sinksToDetach = new ArrayList();

			lock(SyncRoot)
			{
				if(m_disposed == true)
					return;

				// On the finalizer path (disposing is false) the sinks are left alone, and only
				// the flag is set.
				if(disposing == true)
				{
					sinksToDetach.AddRange( m_sinks );

					for(int sinkNo = 0; sinkNo < sinksToDetach.Count; sinkNo++)
					{
						try
						{
							this.DetachMediaSink( sinksToDetach[sinkNo] as IMediaSink );
						}
						catch( Exception f )
						{
							LOG.WARN( "Failed to detach sink", f );
						}
					}
					m_sinks.Clear();
				}
				m_disposed = true;
			}
		}


		/// <summary>
		/// Checks if our object has been disposed, and throws an exception if so.
		/// </summary>
		/// <remarks>Synchronised for thread safety.</remarks>
		/// <exception cref="ObjectDisposedException">If the object has been disposed.</exception>
		/// <seealso cref="IsDisposed"/>
		private void CheckDisposed()
		{
			lock(SyncRoot)
			{
				if(m_disposed == true)
					throw new ObjectDisposedException("MediaMux");
			}
		}


		/// <summary>
		/// Checks if our object has been disposed, and returns the value of the disposed flag.
		/// </summary>
		/// <value><b>True</b> if our object has been disposed, otherwise <b>false</b>.</value>
		/// <remarks>Synchronised for thread safety.</remarks>
		/// <seealso cref="CheckDisposed"/>
		public bool IsDisposed
		{
			get
			{
				bool	returnFlag;

				lock(SyncRoot)
					returnFlag = m_disposed;

				return returnFlag;
			}
		}


		/// <summary>
		/// Used to control the sink of this source.
		/// </summary>
		/// <param name="ctrl">The control to send to the sink.</param>
		/// <param name="data">Any (optional) data associated with the control.</param>
		/// <remarks>Synchronised for thread safety.</remarks>
		public void ControlSinks( MediaSnkCtrl ctrl, object data )
		{
			// The sinks are copied under the lock and then called outside it. Attaching or
			// detaching during the calls therefore can't break the loop. A sink that throws is
			// logged, and the rest still get the command.
			ArrayList sinksToNotify = new ArrayList();

			lock(SyncRoot)
				sinksToNotify.AddRange( m_sinks );

			for(int sinkNo = 0; sinkNo < sinksToNotify.Count; sinkNo++)
			{
				try
				{
					(sinksToNotify[sinkNo] as IMediaSink).ControlSink( ctrl, data );
				}
				catch(Exception e)
				{
					LOG.WARN( "Failed to control sink", e );
				}
			}
		}


		public void SendMediaToSinks(MediaPacket mPacket)
		{
			// This works from a snapshot for the same reason. A sink whose SendMedia throws is
			// dropped and receives no later packets.
			object[] sinkingTo = null;

			// Now, send the packet to each connected subscriber 

			lock(SyncRoot)
			{
				if(m_sinks != null && m_sinks.Count > 0)
				{
					sinkingTo = new object [ m_sinks.Count ];
					m_sinks.CopyTo( sinkingTo, 0 );
				}
			}

			if(sinkingTo != null)
			{
				for(int cc = 0; cc < sinkingTo.Length; cc++)
				{
					IMediaSink sinker = sinkingTo[cc] as IMediaSink;

					try
					{
						sinker.SendMedia(mPacket);
					}
					catch(ThreadAbortException)
					{
						// On a thread abort every sink is dropped and the loop stops. The runtime
						// re-raises the abort when this catch block ends.
						if(m_sinks != null)
							m_sinks.Clear();
						break;
					}
					catch(Exception e)
					{
						LOG.WARN( "Failed to send media to sink - Removing sink", e );
						// Remove the sink from the list
						lock(SyncRoot)
						{
							if(m_sinks != null && m_sinks.Contains(sinker))
								m_sinks.Remove(sinker);
						}
					}
				}
			}
		}

		#endregion


		#region IMediaSource Members

		public IStatHandler[] StatHandlers 
		{ 
			get
			{
				CheckDisposed();
				return m_source.StatHandlers;
			}			
		}


		public MediaDescription Description 
		{
			get
			{
				CheckDisposed();
				return m_source.Description;
			}
		}

		public IMediaSourceControl SourceControl
		{
			get
			{
				CheckDisposed();
				return m_source.SourceControl;
			}
		}

		#endregion		


		#region IMediaMux Members

		public void AttachMediaSink(IMediaSink sink)
		{
			lock(SyncRoot)
			{
				CheckDisposed();

				// Sinks are compared by reference. Re-attaching one already present does nothing,
				// even when the limit has been reached.
				foreach(IMediaSink sinkno in m_sinks)
				{
					if(sink == sinkno)
						return;
				}
				
				// With maxSinks of 0 or less, every new sink is refused.
				if(m_sinks.Count >= m_maxSinks)
					throw new InvalidOperationException("Cannot exceed maximum number of sinks");

				// Register the sink to accept input from the source
				sink.RegisterSource(m_source);

				// The sink is registered before it is added. If Add fails, the registration is
				// undone so the sink isn't left bound to a source it won't receive from.
				try
				{
					m_sinks.Add(sink);
				} 
				catch(Exception e)
				{
					LOG.ERROR( "Failed to attach sink", e );

					sink.UnregisterSource(m_source);

					// rethrowing will still keep the stack trace intact
					throw;
				}
			} // end lock
		} // end AttachMediaSink


		public void DetachMediaSink(IMediaSink sink)
		{
			lock(SyncRoot)
			{
				if(IsDisposed == true)
					return;
				
				// The loop breaks straight after Remove, since going on enumerating a changed list
				// would throw. An unknown sink is a no-op.
				foreach(IMediaSink sinkno in m_sinks)
				{
					if(sink == sinkno)
					{
						sink.UnregisterSource(m_source);
						m_sinks.Remove(sink);
						break;
					}
				}
			}
		}
		

		public ICollection Sinks
		{
			get
			{
				CheckDisposed();
				// This is the live list, not a copy.
				return m_sinks;
			}
		}


		public int MaxSinks 
		{
			get
			{
				CheckDisposed();
				return m_maxSinks;
			}
		}
		

		public int SinkCount
		{
			get
			{
				CheckDisposed();
				return m_sinks.Count;
			}
		}

		#endregion

		#region NodeData

		public string SourceName
		{
			get
			{
				CheckDisposed();
				return m_source.SourceName;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs a dispose.
		/// </summary>
		/// <seealso cref="Dispose(bool)"/>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		#endregion


		#region Variables

		public const int DEF_BUFFER_LENGTH = 256;
		public const int DEF_MAX_SINKS = 8;

		private IMediaSource	m_source = null;
		private bool				m_disposed = false;
		private int				m_maxSinks = 0;

		private IList m_sinks = new ArrayList();
		#endregion
	}
}
