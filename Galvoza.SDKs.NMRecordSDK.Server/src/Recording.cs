/*
 * Wraps a MediaRecorder as a media sink that writes an incoming stream into a recording file
 * handed to MedFileMgr. The constructor either restarts an existing file or creates a new one.
 * Media then flows through SendMedia, which forwards each packet and saves the file on the first
 * packet and after each save period. An optional one-shot timer, re-armed after each run, asks the
 * source for key frames. A source shutdown stops further media and raises SourceShutdown on a pool
 * thread. Unregistering the source or calling Dispose stops recording, releases the file and
 * disposes the timer, and the control, media and disposal paths lock on the instance.
 */
using System;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Shared;
using Galvoza.Core.Logging;
using Galvoza.Core.Data;
using Galvoza.Core.Codecs;
using System.Threading;

namespace Galvoza.SDKs.NMRecordSDK
{
	/// <summary>
	/// Recording object used to wrap MediaRecorder object
	/// provide control of recording.
	/// </summary>
	sealed class Recording : IDisposable, IMediaSink
	{
		#region data

		private string m_sinkName = "";
		private MediaRecorder m_recorder;
		private MediaFileContainer m_recFile;
		bool m_disposed;
		private string m_filepath;
		private string m_recId;
		private Timer m_kfTimer;
		private int m_keyFramePeriod = -1;
		private IMediaSink m_iThis;
		private bool m_hasStarted;
		private bool m_isSegment;
		/// <summary>
		/// Forces a save on the first packet sent, whatever m_dtNextSaveTime holds. It is cleared
		/// only after that save returns without throwing.
		/// </summary>
		private bool m_fInitial = true;
		/// <summary>
		/// Milliseconds between saves, added to the current UTC time after each save attempt.
		/// </summary>
		private int m_nSavePeriod;
		private DateTime m_dtNextSaveTime;
		/// <summary>
		/// Set on SOURCE_SHUTDOWN. From then on, SendMedia and ControlSink return without doing
		/// anything.
		/// </summary>
		private bool m_fShuttingDown;
        private event SrcStoppedHandler m_srcStoppedEvt;
		#endregion

		#region ctor

		/// <summary>
		/// Throws ArgumentNullException for a null observer, sinkName or recId. filepath is not
		/// checked here.
		/// </summary>
		internal Recording(string recId, string sinkName,
			string filepath, int nSavePeriod, TimeSpan chunkSpan, long chunkSize,
			int chunkCount, TimeSpan preAlarmTime,
			int writeSize, IRecObserver observer, int keyframePeriod,
			bool fDisableThrottle, bool useNewFormat,
			bool fRestart, bool fReaping, bool fPreAlarmMode)
		{
			if (observer==null || sinkName==null || recId==null)
			{
				throw new ArgumentNullException();
			}

			m_filepath = filepath;
			m_recId = recId;
			m_iThis = this;
			m_keyFramePeriod = keyframePeriod;
			m_nSavePeriod = nSavePeriod;
			// Time spans go to the recorder as whole seconds clamped to UInt32.MaxValue, so a
			// 90.7-minute chunk span becomes 5442 seconds.
			m_recorder = new MediaRecorder(
				(UInt64)chunkSize,
				chunkSpan.TotalSeconds > UInt32.MaxValue ? UInt32.MaxValue : (uint)chunkSpan.TotalSeconds,
				(UInt32)chunkCount,
				(UInt32)writeSize,
				preAlarmTime.TotalSeconds > UInt32.MaxValue ? UInt32.MaxValue : (uint)preAlarmTime.TotalSeconds,
				filepath,
				m_recId,
				observer,
				fDisableThrottle,
				useNewFormat,
				fRestart ? MedFileMgr.Instance.GetMediaFile(filepath, false) : null,
				fRestart,
				fPreAlarmMode);

			// determine start behavior
			if (fRestart)
			{
				// On restart, the existing file from MedFileMgr was already given to the recorder
				// above, and fReaping is passed on to RestartRecording.
				m_recFile = m_recorder.RestartRecording(fReaping);
			}
			else
			{
				m_recFile = m_recorder.CreateRecorder();
			}

			// take ownership of recorder
			MedFileMgr.Instance.ManageMediaFile(m_recFile);

			m_sinkName = sinkName;

			// A period of zero or less leaves m_kfTimer null, so no key frames are requested.
			// Otherwise the timer fires once and OnKfTimer re-arms it.
			if (m_keyFramePeriod > 0)
				m_kfTimer = new Timer(new TimerCallback(OnKfTimer), null, m_keyFramePeriod, Timeout.Infinite);
		}

		#endregion

		#region internal members

		/// <summary>
		/// event fired when source keeled over
		/// </summary>
		internal event SrcStoppedHandler SourceShutdown
		{
			add
			{
				m_srcStoppedEvt += value;
			}

			remove
			{
				m_srcStoppedEvt -= value;
			}
		}

        /// <summary>
        /// flag segmentation
        /// </summary>
        internal bool IsSegment
        {
            get
            {
                return m_isSegment;
            }

            set
            {
                m_isSegment = value;
            }
        }

		/// <summary>
		/// This is called to update segmentation settings on a
		/// given recordings
		/// </summary>
		/// <param name="recProps"></param>
		internal void UpdateRecParams(NamedValue[] recProps)
		{
            // Set only by the segment and pre-alarm time settings, so a batch that only toggles
            // pre-alarm mode skips UpdateSegmentationParams.
            bool fTouched = false;
			lock(this)
			{
				for (int i=0; i<recProps.Length; i++)
				{
					// Unknown names are ignored, and values are converted but not applied when
					// there is no recording file. For the two span settings, a value that is not a
					// TimeSpan throws InvalidCastException.
					switch (recProps[i].Name)
					{
                        case "recPreAlarmEnabled":
                            bool fEnabled = Convert.ToBoolean(recProps[i].Value);
                            if (m_recFile != null)
                            {
                                m_recFile.PreAlarmMode = fEnabled;
                            }
                            break;

                        case "recPreAlarmTimeSpan":
                            TimeSpan tsPreAlarm = (TimeSpan)recProps[i].Value;
                            uint nPreAlarm = tsPreAlarm.TotalSeconds > UInt32.MaxValue ?
                                UInt32.MaxValue : (uint)tsPreAlarm.TotalSeconds;
                            if (m_recFile != null)
                            {
                                m_recFile.PreAlarmTime = nPreAlarm;
                            }
                            fTouched = true;
                            break;

                        case "recChunkCount":
                            int nChunkCount = Convert.ToInt32(recProps[i].Value);
                            if (m_recFile != null)
                            {
                                m_recFile.SegmentCountLimit = (UInt32)nChunkCount;
                            }
                            fTouched = true;
                            break;

                        case "recChunkLength":
                            ulong nChunkSize = Convert.ToUInt64(recProps[i].Value);
                            if (m_recFile != null)
                            {
                                m_recFile.BytesPerSegmentLimit = nChunkSize;
                            }
                            fTouched = true;
                            break;

                        case "recChunkSpan":
                            TimeSpan ts = (TimeSpan)recProps[i].Value;
                            // Seconds are clamped to UInt32.MaxValue and then scaled to a 90,000
                            // base, so 60 s becomes 5,400,000.
                            uint nSeconds = ts.TotalSeconds > UInt32.MaxValue ?
                                UInt32.MaxValue : (uint)ts.TotalSeconds;
                            // convert seconds to ticks
                            ulong nDuration = MediaTime.ConvertTime(nSeconds, 1, 90000);
                            if (m_recFile != null)
                            {
                                m_recFile.DurationPerSegmentLimit = nDuration;
                            }
                            fTouched = true;
                            break;
					}
				}

                // Segmentation changes are pushed in one call after the whole batch has been
                // stored.
                if (fTouched && m_recFile != null)
                {
                    m_recFile.UpdateSegmentationParams();
                }
			}
		}

		/// <summary>
		/// reap recording based on time
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		internal TimeSpan ReapRecording(DateTime dt)
		{
			TimeSpan tsResult;
			// Throws ObjectDisposedException once disposed. Otherwise it returns what the recorder
			// reports for reaping up to dt.
			lock(this)
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException(null);
				}
				tsResult = m_recorder.ReapRecording(dt);
			}
			return tsResult;
		}

		internal void StopRecording()
		{
			lock (this)
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException(null);
				}

                // Recorder failures while stopping are swallowed, so only a disposed instance
                // makes this method throw.
                try
                {
                    m_recorder.StopRecording();
                }
                catch
                {
                }
            }
        }

		#endregion

		#region properties

		/// <summary>
		/// recording path
		/// </summary>
		internal string FilePath
		{
			get
			{
				return m_filepath;
			}
		}

        internal void SaveFile(object objState)
        {
            lock (this)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }
                try
                {
                    if (m_recFile != null)
                    {
                        m_recFile.SaveFile(false, false);
                    }
                }
                finally
                {
                    // The next save time moves even when SaveFile throws, so a failed save is
                    // retried one full period later. The exception still reaches the caller.
                    m_dtNextSaveTime = DateTime.UtcNow.AddMilliseconds(m_nSavePeriod);
                }
            }
        }

		internal bool HasStarted
		{
			get
			{
				return m_hasStarted;
			}
		}

		internal void FlagHasStarted()
		{
			m_hasStarted = true;
		}

		#endregion

		#region IDisposable members

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// Finalization is suppressed first because InternalDispose(true) does the full
			// cleanup.
			InternalDispose(true);
		}

		/// <summary>
		/// Runs its cleanup once, guarded by m_disposed, and the finalizer path only marks the
		/// object disposed. StopRecording is called before m_disposed is set, so its disposed check
		/// passes and the lock is re-entered on the same thread. Failures while stopping or
		/// releasing the file are swallowed, so the timer is still disposed.
		/// </summary>
		private void InternalDispose(bool fDisposing)
		{
			lock(this)
			{
				if (!m_disposed)
				{
					if (fDisposing)
					{
						try
						{
							StopRecording();
						}
						catch
						{
						}

						if (m_recFile != null)
						{
							try
							{
								MedFileMgr.Instance.ReleaseMediaFile(m_recFile);
							}
							catch
							{
							}
							m_recFile = null;
						}

						if (m_kfTimer != null)
						{
							m_kfTimer.Dispose();
							m_kfTimer = null;
						}
					}
					m_disposed = true;
				}
			}
		}

		~Recording()
		{
			InternalDispose(false);
		}

		#endregion


		/// <summary>
		/// Runs on a timer thread without the instance lock. A key frame is requested only when the
		/// source reports CAN_REQUEST_KEYFRAME. The finally block re-arms the one-shot timer unless
		/// the object is disposed, so runs never overlap.
		/// </summary>
		private void OnKfTimer(object state)
		{
			try
			{
				if (m_iThis.Source != null && m_iThis.Source.SourceControl != null)
				{
					if ((m_iThis.Source.SourceControl.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME)))
					{
						m_iThis.Source.SourceControl.KeyFrame();
					}
				}
			}
			catch(Exception e)
			{
				LOG.WARN("Caught exception requesting key frame\n", e);
			}
			finally
			{
				if (m_keyFramePeriod > 0 && !m_disposed && m_kfTimer != null)
				{
					m_kfTimer.Change(m_keyFramePeriod, Timeout.Infinite);
				}
			}

		}

		#region IMediaSink members

		string IMediaSink.SinkName
		{
			get
			{
				return m_sinkName;
			}
		}

		public bool CanHandle (MediaDescription desc)
		{
			return m_recorder.CanHandle(desc);
		}

		public IMediaSource Source
		{
			get
			{
				return m_recorder.Source;
			}
		}

		IStatHandler[] IMediaSink.StatHandlers
		{
			get
			{
				return m_recorder.StatHandlers;
			}
		}

		void IMediaSink.ControlSink (MediaSnkCtrl ctrl, object data)
		{
			lock(this)
			{
				// After a source shutdown, every further control, including a second
				// SOURCE_SHUTDOWN, is ignored.
				if (m_fShuttingDown)
				{
					return;
				}

				// The recorder sees every control first and its exceptions are swallowed, so the
				// shutdown handling below still runs.
				try
				{
					// let recorder handle this
					m_recorder.ControlSink(ctrl, data);
				}
				catch
				{
				}

				switch (ctrl)
				{
					case MediaSnkCtrl.SOURCE_SHUTDOWN:
						m_fShuttingDown = true;
						LOG.INFO_SDK("Recording source for {0} has shutdown", m_recId);
						// The event is raised on a pool thread, outside this lock, with the
						// recording id as its argument.
						ThreadPool.QueueUserWorkItem(FireSourceStoppedEvent, m_recId);
						break;

					default:
						break;
				}
			} // end of lock
		}

        private void FireSourceStoppedEvent(object state)
        {
            try
            {
                if (m_srcStoppedEvt != null)
                {
					m_srcStoppedEvt(state as string);
                }
            }
            catch(Exception e)
            {
                // Handler exceptions are logged and not rethrown on the pool thread.
                LOG.ERROR("Failed to fire source stopped event", e);
            }
        }

		/// <summary>
		/// A disposed instance only logs. Otherwise the source is unregistered and the Recording
		/// disposes itself even if that step fails, so it cannot be used afterwards.
		/// </summary>
		void IMediaSink.UnregisterSource (IMediaSource src)
		{
			lock(this)
			{
				if (m_disposed)
				{
					LOG.WARN("Object has been disposed");
					return;
				}
				try
				{
					m_recorder.UnregisterSource(src);
				}
				catch
				{
				}
				finally
				{
					Dispose();
				}
			}
		}

		void IMediaSink.SendMedia (MediaPacket mPacket)
		{
			lock (this)
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException(null);
				}

                // don't process if shutting down
                if (m_fShuttingDown)
                {
                    return;
                }

				try
				{
					if (m_recorder != null)
					{
						m_recorder.SendMedia(mPacket);
					}

                    // The first packet always triggers a save, and later packets only do so once
                    // m_dtNextSaveTime has passed. If SaveFile throws, m_fInitial stays true and
                    // the next packet tries again.
                    if (m_fInitial || DateTime.UtcNow >= m_dtNextSaveTime)
                    {
                        SaveFile(null);
                        m_fInitial = false;
                    }
				}
				catch(Exception e)
				{
					// Errors from recording or saving are logged here and do not reach the caller.
					LOG.WARN_SDK("Exception occurred storing media for recording {0} error {1}",
						m_recId, e.ToString());
				}

			} // End of lock
		}

		/// <summary>
		/// Throws ObjectDisposedException after disposal. Otherwise the recorder takes the source.
		/// </summary>
		void IMediaSink.RegisterSource (IMediaSource src)
		{
			lock(this)
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException(null);
				}

				m_recorder.RegisterSource(src);
			}
		}

		#endregion
	}
}
