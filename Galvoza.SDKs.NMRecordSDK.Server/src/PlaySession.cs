using System;
using System.Collections;
using System.Threading;
using System.IO;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Shared.Data;

namespace Galvoza.SDKs.NMRecordSDK
{
	internal sealed class PlaySession : MarshalByRefObject, IPlayback, IMediaSource, IMediaSourceControl, IDisposable
	{
		// Constants
		private const MedSrcCaps IMSC_CAPS = MedSrcCaps.All;

		private const double MIN_MLPY		= -10.0;
		private const double MAX_MLPY		= 10.0;
		private readonly int FRAME_GAP_THRESHOLD	= 10000000;
		private readonly uint MIN_FRAME_DELAY		= 40000;
		private readonly uint RTP_CLOCK_FREQ		= 90000;
		private readonly int WAIT_TIMEOUT = 5000; // how long we will wait when issuing a playback command

		// Variables
		private MediaFileContainer m_mdiaFile;
		private Thread m_playbackThread;
		private uint m_nCurrentPlaybackId = 1;
		private uint m_nStartPlaybackId = 1;
		private MediaDescription m_mediaDesc;
		private bool m_fDisposed;
		private SessionState m_sessionState;
		private readonly string m_recid;
		private double m_speed = 1;
		private double m_nAvgDelay;
		private bool m_fInitial = true;
		private bool m_fResync;
		private bool m_fIFrameWait;
		private bool m_fThrottle = true;
		private bool m_fDisposing;
		private bool m_fPreInterlaced;
		private uint m_trackId;
		private double m_nStartTime;
		private double m_nAccDuration;
		private ulong m_currentTime;
		private ushort m_nSeqSend = 0;
		private ulong m_nCurrentDuration;
		private double m_nVal;
		private PlaybackMode m_nPlayMode;
		private int m_nFrameSkipNumber;
		private int m_nFrameSkipCount;
		private int m_frameSkipSpeedThresh;
		private MediaMux m_mux;
		private DateTime m_created;
		private string m_playID;
		private NamedValue[] m_extData;
		private IPlayback m_iThis;
		private bool m_fTpktUsage;
		private bool m_fTpkt32Usage;
		private bool m_fFlagsField;
		private int m_nHeaderLength;
		private bool m_pktBlockUsage;
		private string m_strMediaType;
		private EventHandler m_lastDetachHandler;
		private EventQueue m_CommandQ = new EventQueue();
		private readonly ManualResetEvent m_evUnPaused = new ManualResetEvent(true);
		private readonly AutoResetEvent m_evStop = new AutoResetEvent(false);
		private bool m_fLastDirectionFwd = true;
		private readonly object m_lock = new object();
		private bool m_fInitialSend = true;
		bool m_errorState;
		InputStats m_inSTATS;
		private DateTime m_startBlockTime;
		private DateTime m_lastUpdateTime = DateTime.UtcNow;
		private string m_strSourceName;

		/// <summary>
		/// Read buffer of 0x4000 bytes (16 KB). It is passed by reference, so ReadSample may
		/// replace it with a larger array.
		/// </summary>
		private byte[] m_abDataBuffer = new byte[0x4000]; // Max size of the data buffer


		#region Contructors / Destructors
		internal PlaySession(string filepath, string trackId, string playbackId, string recordId, NamedValue[] extData, int maxSinks)
		{
			m_iThis = this;
			m_recid = recordId;
			m_playID = playbackId;
			m_inSTATS = new InputStats(m_playID);
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;

			// Clone the structure
			if (extData != null)
			{
				// Keep a copy of extData so later changes by the caller do not alter the info
				// reported by AddInfo.
				m_extData = (NamedValue[])extData.Clone();

                for (int i = 0; i < m_extData.Length; i++)
                {
                    if (m_extData[i].Name == "ffwdIFrameOnly")
                    {
                        // ffwdIFrameOnly gives the speed threshold above which fast forward sends
                        // key frames only. A value of 0 or a missing entry disables it.
                        m_frameSkipSpeedThresh = (int)m_extData[i].Value;
                        break;
                    }
                }
			}
			else
			{
				m_extData = null;
			}

			m_created = DateTime.Now;
			// Throws if trackId is not a valid unsigned number, before any media file is acquired.
			m_trackId = uint.Parse(trackId);

			// Grab a media file object from the manager
			m_mdiaFile = MedFileMgr.Instance.GetMediaFile(filepath);

			try
			{
				// Get our media description
				m_mediaDesc = new MediaDescription(m_mdiaFile.GetTrackType(m_trackId));

				switch (m_mediaDesc.MajorType)
				{
					case MediaMajorType.MMT_VIDEO:
						{
							m_strMediaType = "video";
							break;
						}
					case MediaMajorType.MMT_AUDIO:
						{
							m_strMediaType = "audio";
							break;
						}
					case MediaMajorType.MMT_DATA:
						{
							m_strMediaType = "data";
							break;
						}
				}

				m_strSourceName = RecAccess.GetSourceName(playbackId, m_strMediaType);

				// Append any extra data elements based on the format of the source
				string strConfig = m_mdiaFile.GetMediaConfig(m_trackId);

				if (strConfig != null)
				{
					switch (m_mediaDesc.MinorType)
					{
						// The two MPEG-4 variants share the same config parameter during playback.
						case MediaMinorType.MMT_VIDEO_MPEG4: // For playback these codecs are exactly the same.
						case MediaMinorType.MMT_VIDEO_MSMPEG4V3:
						{
							m_mediaDesc.AddFormatParameter("config", strConfig);
							break;
						}
						case MediaMinorType.MMT_VIDEO_DIGIMASTER:
						{
							m_mediaDesc.AddFormatParameter("StreamThrottle", true);
							m_mediaDesc.AddFormatParameter("digires", strConfig);
							m_mediaDesc.AddFormatParameter("CreateOnMedia", true);
							break;
						}
						case MediaMinorType.MMT_VIDEO_HIK:
						{
							m_mediaDesc.AddFormatParameter("StreamThrottle", true);
							m_mediaDesc.AddFormatParameter("CreateOnMedia", true);

							// Don't add a Hik decoder just yet as we need to look at
							// a Mov 3.0 header to see if we need one.
							m_mediaDesc.AddFormatParameter("hikdecconfig", strConfig);

			                break;
						}
						case MediaMinorType.MMT_VIDEO_H264:
						{
							// Add the SPS/PPS as a format parameter so the decoder can init encase we are starting mid-stream
							m_mediaDesc.AddFormatParameter("h264fmtp", strConfig);
							break;
						}
					}
				}

				// Decoder needs to create on media, so flag it as such
				if (m_mediaDesc.MediaFamily == MediaFamilyType.Audio)
					m_mediaDesc.AddFormatParameter("CreateOnMedia", true);

				// Samples of this type are sent marked as already interlaced.
				if (m_mediaDesc.MinorType == MediaMinorType.MPGTimestamp)
					m_fPreInterlaced = true;
			}
			catch (Exception ex)
			{
				Core.Logging.LOG.ERROR("Failed to get the media description", ex);
				// The file handle came from the shared manager, so it must be released before
				// rethrowing, or it leaks.
				MedFileMgr.Instance.ReleaseMediaFile(m_mdiaFile);
				throw;
			}

			// Create our internal multiplex
			m_mux = new MediaMux(maxSinks, this);

			// The seed is the current second, 0 to 59, so there are only 60 possible starting
			// sequence numbers.
			Random rnd = new Random(DateTime.UtcNow.Second);

			RecAccess.FirePlayEvent("playbackcreated", m_strSourceName, null);

			// Sequence numbers start at a random 16-bit value.
			m_nSeqSend = (ushort)(rnd.Next() & 0xFFFF);
		}

		#endregion

		#region Event Handlers

		private void OnLSDClosed(IAsyncResult asyncResult)
		{
			((EventHandler)(asyncResult.AsyncState)).EndInvoke(asyncResult);
		}

		#endregion

		#region Private Methods

		private void CheckDisposed()
		{
			if (m_fDisposed) 
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
		}

		/// <summary>
		/// Prime the decoder from a key frame in the new direction. Each SkipFwdIFrame moves to the
		/// next sync sample after the current time. The id increments between the calls push the
		/// search past the frame that was just sent.
		/// </summary>
		private void ResyncDecoder(bool fForward)
		{
			m_fResync = true;

			// If so seek back/forwards before sending the IDR to completely prime it
			if (fForward)
			{
				SkipFwdIFrame();
				m_nCurrentPlaybackId++;
				SkipFwdIFrame();
				m_nCurrentPlaybackId++;
				SkipFwdIFrame();
			}
			else
			{
				// Seek 2 back to negate the max I frame rate.
				SkipBackIFrame();
				// The reverse branch steps back two ids after the single key-frame seek.
				m_nCurrentPlaybackId -= 2;
			}

			// m_fResync is set before each call because SendSample clears it once the first frame
			// goes out.
			m_fResync = true;
			OnPlayFrame(); 
			m_fResync = true;
			OnPlayFrame();
			m_fResync = true;
			OnPlayFrame();

			OnPlayFrame();
		}

		private void OnChangeMultiplier(double dMultiplier)
		{
			lock (m_lock)
			{
				// A change of direction, including to or from zero, leaves decoders holding frames
				// for the old direction. The sinks are reset and the decoder is reprimed before
				// the new speed applies.
				if (Math.Sign(dMultiplier) != Math.Sign(m_speed))
				{
					// Wait for any pending writes on the decoder
					m_fResync = true;

					// Resync the NVS
					if (m_mux != null)
						m_mux.ControlSinks(MediaSnkCtrl.RESYNC, null);

					if (dMultiplier < 0.0)
					{
						// The current rendering frame is not displayed so start back 2 frames elegantly.
						SkipBackFrame();
						SkipBackFrame();

						ResyncDecoder(false);
					}
					else
					{
						ResyncDecoder(true);
					}
				}

				// Make sure we are in bounds
				if (dMultiplier < -10)
					m_speed = -10;
				else if (dMultiplier > 10)
					m_speed = 10;
				else
					m_speed = dMultiplier;

				// Speed 0 means pause. The play mode and skip setup from the previous speed are
				// left unchanged.
				if (dMultiplier == 0.0)
				{
					((IMediaSourceControl)this).Paused = true;
				}
				else if (dMultiplier < 0.0)
				{
					m_fIFrameWait = true;

					if (m_sessionState == SessionState.PBS_PAUSED)
						((IMediaSourceControl)this).Paused = false;

					PrivSkipIFrameRwd(m_speed);
					m_fLastDirectionFwd = false;
				}
				else
				{
					if (m_sessionState == SessionState.PBS_PAUSED)
						((IMediaSourceControl)this).Paused = false;

					PrivSkipIFrameFwd(m_speed);
					m_fLastDirectionFwd = true;
				}

				// Resync the NVS with the new multiplier
				if (m_mux != null)
					m_mux.ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_speed);

				// Restart the pacing schedule so frames already sent at the old speed do not hold
				// back or rush the new one.
				m_nStartTime = MediaTime.GetTimestamp();
				m_nAccDuration = 0;
			}
		}

		private void OnPosition(TimeSpan pos)
		{
			ulong m_nVideo90KHz = 0;
			byte[] arrData = null;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			uint fFlags = 0;
			bool fSyncSample = false;

			lock (m_lock)
			{
				// Convert 100 ns ticks to 90 kHz. For example, 1 s = 10,000,000 ticks becomes
				// 90000.
				m_nVideo90KHz = MediaTime.ConvertTime((ulong)pos.Ticks, 10000000, RTP_CLOCK_FREQ);
		
				// The position is aligned to a sync sample through the final argument.
				// m_currentTime is set first so that AbsPosition reflects the request even if the
				// read below fails.
				m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, m_currentTime = m_nVideo90KHz, true);

				try
				{
					m_nCurrentPlaybackId = m_mdiaFile.ReadSample(m_trackId, m_nCurrentPlaybackId, ref arrData, 0, out fFlags, 
																	out nStartTime, out nDuration, out fSyncSample);
				}
				catch (ArgumentException) // Reached the end
				{
					m_nStartPlaybackId = m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, 0, true);
					nStartTime = 0;
					LOG.WARN(String.Format("PlaySession::OnPosition - Resyncronising to {0}\n", m_nCurrentPlaybackId));
				}
				
				// Report the time of the sample actually found, which can be before the requested
				// time.
				m_currentTime = nStartTime;

				// Resync the NVS to the relative position
				if (m_mux != null)
					m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);
				
				m_nStartTime = MediaTime.GetTimestamp();
				m_nAccDuration = 0;
				m_nVal = 0;
			}
		}

		private bool OnPlayFrame()
		{
			uint m_nFileSampleId = 0;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			bool fSyncSample = false;

			// Start processing data for this block
			m_startBlockTime = DateTime.UtcNow;

			// Handle the end of a stream when doing a PLAY / PAUSE, Reset
			if (m_mdiaFile.Mode == System.IO.FileAccess.Read && (m_currentTime + m_nCurrentDuration) >= m_mdiaFile.Duration)
			{
				m_nCurrentPlaybackId = 1;
				m_fInitial = true;
				m_currentTime = 0;
				m_speed = 1.0;
				m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
				m_nFrameSkipCount = 0;
				m_nFrameSkipCount = 0;

				((IMediaSourceControl)this).Stop();

				m_nCurrentDuration = 0;
				m_nAccDuration = 0.0;
				m_nStartTime = MediaTime.GetTimestamp();
				m_errorState = false;
			
				return true;
			}
			// Handle the end of a stream when doing a Record / Playback, Recalculate seek point
			else if (m_mdiaFile.Mode != System.IO.FileAccess.Read && (m_currentTime + m_nCurrentDuration) >= m_mdiaFile.Duration)
			{
				if (m_speed > 1.0)
				{
					// The speed is now invalid so dump it to normal
					m_speed = 1.0;
					NamedValue[] b = new NamedValue[] { new NamedValue("speed", m_speed) };
					RecAccess.FirePlayEvent("speedchange", m_strSourceName, b);

					// Resync the MUXs
					m_mux.ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_speed);
				}

				m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, m_currentTime, true);
				m_nStartTime = MediaTime.GetTimestamp();
				m_nAccDuration = 0;
				m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
				m_nFrameSkipCount = 0;

				// Allow the event to actually pick up the change in speed
				Thread.Sleep(0);
			}

			uint nDataLen = 0;
			byte[] arrData = m_abDataBuffer;
  
			// The OnPlayFrame callers check for false, but every path here returns true. Only
			// exceptions end the playback thread.
			try
			{
				m_nFileSampleId = m_mdiaFile.ReadSample(m_trackId, m_nCurrentPlaybackId, ref arrData, 0, 
					m_nPlayMode == PlaybackMode.PLYBK_IFRAME_RWD ? MediaPlayDir.PLAY_BACKWARD : MediaPlayDir.PLAY_FORWARD, 
					out nDataLen, out nStartTime, out nDuration, out fSyncSample);

				// ReadSample can return a different id when the requested one is not available.
				// Play continues from just after the sample actually read.
				if (m_nFileSampleId == m_nCurrentPlaybackId)
				{
					// The pacing clock starts on the first successful read, not when Start was
					// called.
					if (m_fInitial)
					{
						m_nStartTime = MediaTime.GetTimestamp();
						m_nAccDuration = 0;
						m_fInitial = false; 
					}

					m_nCurrentPlaybackId++;
				}
				else
					m_nCurrentPlaybackId = ++m_nFileSampleId;

				m_currentTime = nStartTime;
				m_nCurrentDuration = nDuration;
			}
			// Fatal error occured, most likely an invalid position so reset the playback
			catch (ArgumentException)
			{
				m_nStartPlaybackId = m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, 0, true);

				LOG.WARN(String.Format("PlaySession::PlayThread - Resyncronising to {0}\n", m_nCurrentPlaybackId));

				m_nStartTime = MediaTime.GetTimestamp();
				m_nAccDuration = 0;
				m_currentTime = 0;
				m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
				m_nFrameSkipCount = 0;
				
				// Fire an event to let the layerplayback hook know what happened
				RecAccess.FirePlayEvent("resync", m_strSourceName, null);

				// Resync the NVS
				m_mux.ControlSinks(MediaSnkCtrl.RESYNC, null);
				m_errorState = false;

				return true;
			}
			// Read issue, most likely a missing media element, so just pause and delay the send
			catch (IOException ex)
			{
				LOG.WARN_SDK("Failed to read sample from media file, pauing: {0}", ex.Message);
                m_iThis.Paused = true;
				m_errorState = true;

				if (m_speed > 1.0)
				{
					// The speed is now invalid so dump it to normal
					m_speed = 1.0;
					NamedValue[] b = new NamedValue[] { new NamedValue("speed", m_speed) };
					RecAccess.FirePlayEvent("speedchange", m_strSourceName, b);

					// Resync the MUXs
					m_mux.ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_speed);
				}

				return true;
			}

			SendSample(arrData, nDataLen, nStartTime, nDuration, fSyncSample);
			m_errorState = false;

			return true;
		}

		private void StreamMedia()
		{
			WaitHandle[] arrFiles = null;

			#region Setup events to wait on

			bool fActive = true;
  
			// The enum values give the array positions. When several handles are signalled,
			// WaitAny returns the lowest index, so a stop beats a queued command and commands beat
			// normal playback.
			arrFiles = new WaitHandle[3];
			arrFiles[(uint)PlaybackEvent.PLYBK_STOP] = m_evStop;
			arrFiles[(uint)PlaybackEvent.PLYBK_REQUEST] = m_CommandQ.QueueEvent;
			// m_evUnPaused is a manual-reset event, so while playing it stays signalled. Each loop
			// iteration then sends one frame.
			arrFiles[(uint)PlaybackEvent.PLYBK_UNPAUSE] = m_evUnPaused;
			#endregion

			try
			{
				while (fActive)
				{
					int nWaitResult = WaitHandle.WaitAny(arrFiles);

					switch ((PlaybackEvent)nWaitResult)
					{
						case PlaybackEvent.PLYBK_STOP:
						{
							fActive = false;
							break;
						}
						case PlaybackEvent.PLYBK_REQUEST:
						{
							#region Handle External Commands
							object oCommand = m_CommandQ.Dequeue();

							if (oCommand != null)
							{
								PlaybackCommand pc = oCommand as PlaybackCommand;

								if (pc != null)
								{
									switch (pc.CommandType)
									{
										case PlaybackCommandType.PLYCMD_GOTO_POS_ABS:
										{
											// A seek runs under the lock on the playback thread,
											// so it cannot interleave with reading or sending a
											// frame.
											lock (m_lock)
											{
												uint nPlaybackId = m_nCurrentPlaybackId;

												// Go to the new position
												OnPosition((TimeSpan)pc.CommandData);

												// Frames are pushed only when the seek moved to a
												// different sample, so a paused view updates
												// straight away. Throttling and skip modes are
												// suspended while they are sent and restored
												// afterwards.
												if (m_nCurrentPlaybackId != nPlaybackId)
												{
													m_fResync = true;
													m_fIFrameWait = true;

													// Make sure we reset throttle back to normal
													bool fOldThrottle = m_fThrottle;

													if (m_fThrottle)
														m_fThrottle = false;

													// Make sure we play back at normal speed when we push out the new frames, and reset the direction
													// so that any negative speed will not requeue the decoder.
													PlaybackMode m_nOldPlayMode = m_nPlayMode;
													m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

													//We need to wait for the I frame and send it out. Then play any consecutive frames.
													try
													{
														// Send the first I frame out
														if (!OnPlayFrame())
															fActive = false;

														// Move on to the consecutive I frame
														if (!OnPlayFrame())
															fActive = false;

														// Send any following frames
														if (!OnPlayFrame())
															fActive = false;
													}
													finally
													{
														m_nPlayMode = m_nOldPlayMode;
														m_fThrottle = fOldThrottle;
														// The direction is reported as forward after a seek,
														// whatever the play mode is.
														m_fLastDirectionFwd = true;
													}
												}
											}
											break;
										}
										case PlaybackCommandType.PLYCMD_ALTER_MLPY:
										{
											OnChangeMultiplier((double)pc.CommandData);
											break;
										}
										case PlaybackCommandType.PLYCMD_STEP_IFRAME_BACK:
										{
											SkipBackFrame();

											break;
										}
										case PlaybackCommandType.PLYCMD_STEP_FWD_ONE:
										{
											lock (m_lock)
											{
												// Setup for normal stepping
												PlaybackMode m_nOldPlayMode = m_nPlayMode;
												m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

												// Make sure we reset throttle back to normal
												bool fOldThrottle = m_fThrottle;

												if (m_fThrottle)
													m_fThrottle = false;

												try
												{
													// A single step only does anything while paused.
													// During normal play it has nothing to add.
													if (m_sessionState == SessionState.PBS_PAUSED)
													{
														// If we are going in reverse we need to resync ourselves before wistle playback back
														if (m_nOldPlayMode == PlaybackMode.PLYBK_IFRAME_RWD && m_fLastDirectionFwd == false)
														{
															ResyncDecoder(true);

															// Get the IFrame
															if (!OnPlayFrame())
																fActive = false;
															// Get the next frame
															if (!OnPlayFrame())
																fActive = false;
														}

														// For PSP we need an additional I Frame sent to decode
														if (m_mediaDesc.MinorType == MediaMinorType.H264BaselinePSP)
														{
															// Send the I frame out and then the P frame.
															if (!OnPlayFrame())
																fActive = false;
														}

														// Play 1 frame
														if (!OnPlayFrame())
															fActive = false;
													}
												}
												finally
												{
													m_nPlayMode = m_nOldPlayMode;
													m_fLastDirectionFwd = true;
													m_fThrottle = fOldThrottle;
												}
											}
											break;
										}
									}
								}

								// Disposing the command is expected to release the caller blocked
								// in WaitForResponse.
								pc.Dispose();
							}
							#endregion
							break;
						}
						case PlaybackEvent.PLYBK_UNPAUSE:
						{
							// Now start the playback
							if (!OnPlayFrame())
								fActive = false;

							break;
						}
					}
				}
            }
			catch (Exception ex)
			{
				LOG.WARN("Exception caught in play session thread: ", ex);
			}
			finally
			{
				// On exit, drop any commands still queued so their waiting callers are released
				// instead of waiting out their timeout.
				try
				{
					if (m_CommandQ != null)
					{
						while (m_CommandQ.Count > 0)
						{
							object oCommand = m_CommandQ.Dequeue();

							if (oCommand != null)
							{
								PlaybackCommand pc = (PlaybackCommand) oCommand;
								pc.Dispose();
							}
						}
						
						m_CommandQ.Clear();
					}
				}
				catch {}
			}
		}

		// Small helper function to update the average.
		private static ulong UpdateAverage(ulong nAverage, ulong nNewValue)
		{
			// Exponential moving average in which the new value has weight 1/AVERAGE_DAMP_FACTOR.
			// Unsigned integer division truncates, so the average creeps down by up to one unit
			// per call.
			return ((nAverage * (MediaClock.AVERAGE_DAMP_FACTOR - 1)) + nNewValue)/MediaClock.AVERAGE_DAMP_FACTOR;
		}

		private void SendSample(byte[] arrData, uint nDataLen, ulong nStartTime, ulong nDuration, bool fSyncSample)
		{
			ulong m_nFrameDelay;
			bool fSend = true;
			uint wNextFlags = 0; // The flags in the packet header.

			// Make sure we are not sending empty samples.
			if (nDataLen == 0)
				return;

			// If we have just switched from a discontinuous position, in say pause mode, we need to get to a good I frame before
			// we can send one out.
			if (m_fIFrameWait && !fSyncSample)
				return;

			switch (m_nPlayMode)
			{
				case PlaybackMode.PLYBK_IFRAME_RWD:
				{
					// OnPlayFrame has already moved past the sample it read. Stepping back two
					// leaves a net move of one sample backwards per frame in reverse mode.
					if (m_nCurrentPlaybackId > m_nStartPlaybackId)
					{
						m_nCurrentPlaybackId -= 2;

						if ((m_nCurrentPlaybackId > m_nStartPlaybackId) && (m_nFrameSkipNumber != 0))
						{
							if (m_nFrameSkipCount < m_nFrameSkipNumber)
							{
								m_nFrameSkipCount++;
								fSend = false;
							}
							else
							{
								if (!fSyncSample)
								{
									fSend = false;
								}
								else
								{
									m_nFrameSkipCount = 0;
								}
							}
						}
					}

					// Reaching the first playable sample ends reverse play. The session stops at
					// normal speed instead of stepping below the start.
					if (m_nCurrentPlaybackId <= m_nStartPlaybackId)
					{
						m_nCurrentPlaybackId = m_nStartPlaybackId;
						m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
						m_nFrameSkipCount = 0;
						m_speed = 1;

						((IMediaSourceControl)this).Stop();

						m_nStartTime = MediaTime.GetTimestamp();
						m_nAccDuration = 0;
					}

					break;
				}
				case PlaybackMode.PLYBK_IFRAME_FWD:
				{
					// Fast forward uses the same skip rule as reverse, without moving the read
					// position.
					if (m_nFrameSkipNumber != 0)
					{
						if (m_nFrameSkipCount < m_nFrameSkipNumber)
						{
							m_nFrameSkipCount++;
							fSend = false;
						}
						else
						{
							if (!fSyncSample)
							{
								fSend = false;
							}
							else
							{
								m_nFrameSkipCount = 0;
							}
						}
					}

					break;
				}
				case PlaybackMode.PLYBK_NORMAL:
				{
					break;
				}
			}

			try
			{
				// Convert the sample duration from the 90 kHz RTP clock to microseconds. For
				// example, 3600 ticks becomes 40000.
				m_nFrameDelay = MediaTime.ConvertTime(nDuration, RTP_CLOCK_FREQ, 1000000);

				// A single gap longer than 10,000,000 µs (10 s) would stall the throttle, so the
				// running average is used instead. This only happens while the average itself is
				// still below that gap.
				if ((m_nFrameDelay > (ulong)FRAME_GAP_THRESHOLD) && (m_nAvgDelay < (ulong)FRAME_GAP_THRESHOLD))
				{
					m_nFrameDelay = (ulong)m_nAvgDelay;
				}

				m_nAvgDelay = UpdateAverage((ulong)m_nAvgDelay, m_nFrameDelay);
			}
			catch (Exception)
			{
				m_nFrameDelay = MIN_FRAME_DELAY;
			}

			double speed;

			if (m_speed < 0)
				speed = -m_speed;
			else
				speed = m_speed;

			if (speed == 0.0)
				speed = 1.0;

			// Scale the frame delay by the absolute speed. For example, a 3600-tick duration at 90
			// kHz is 40000 µs; at speed 2 or -2 it adds 20000 to the schedule. Zero speed counts
			// as 1 so the division is always defined.
			double iPktFrameDelay = m_nFrameDelay / speed;
			m_nAccDuration += iPktFrameDelay;

			// See if we should send this packet
			if (fSend)
			{
				uint wFlags; // The flags in the packet header.

				// Create the info structures
				wFlags = 0;

				SrcProfInfo nisPktInfo = new SrcProfInfo(m_mediaDesc, nStartTime + nDuration, 0);
				nisPktInfo.PacketFrameDuration = nDuration;

				// Workout the packetisation.
				if (m_fInitialSend)
				{
					// Ask the codec what kind of packetisation is going on.
					PktBlock.Code dummyCode;
					int nBlockLen;
					if (PktBlock.IsValidBlock(arrData, 0, out dummyCode, out nBlockLen))
					{
						m_pktBlockUsage = true;
						m_fTpkt32Usage = false;
						m_fTpktUsage = false;
					}
					else if (arrData[0] == 0x03 && arrData[1] == 0x00)
					{
						wFlags = BitConverter.ToUInt16(arrData, 2);
						byte[] arrData2 = BitConverter.GetBytes((ushort)wFlags);
						Array.Reverse(arrData2, 0, 2);
						wFlags = BitConverter.ToUInt16(arrData2, 0);
						if (wFlags > 0)
						{
							m_fTpktUsage = true;
						}

						m_nHeaderLength = 4;
					}
					else if (arrData[0] == 0x04 && arrData[1] == 0x00)
					{
						wFlags = BitConverter.ToUInt32(arrData, 2);
						byte[] arrData2 = BitConverter.GetBytes(wFlags);
						Array.Reverse(arrData2, 0, 4);
						wFlags = BitConverter.ToUInt32(arrData2, 0);
						if (wFlags > 0)
						{
							m_fTpkt32Usage = true;
						}

						m_nHeaderLength = 6;
					}
					else if (arrData[0] == 0x05 && arrData[1] == 0x00)
					{
						wFlags = BitConverter.ToUInt32(arrData, 6);
						byte[] arrData2 = BitConverter.GetBytes(wFlags);
						Array.Reverse(arrData2, 0, 4);
						wFlags = BitConverter.ToUInt32(arrData2, 0);
						if (wFlags > 0)
						{
							m_fTpkt32Usage = true;
						}

						m_nHeaderLength = 10;
						m_fFlagsField = true;
					}

					m_fInitialSend = false;
				}

				// Send the packets.
				if (m_pktBlockUsage)
				{
					int m_nDataSize = (int)nDataLen;	// in bytes
					int m_nOffsetIncrement = 0;
					ArrayList m_arrPackets = new ArrayList();
					bool fFirst = true;

					#region Loop to send the packets
					// Walk the packet blocks in the sample. Slices are collected for one send,
					// Frame blocks are flagged as standalone, and unknown blocks are skipped by
					// their length.
					do
					{
						nisPktInfo = new SrcProfInfo(nisPktInfo.Description, nisPktInfo.Timestamp, nisPktInfo.SequenceNumber, nisPktInfo.Flags);
						nisPktInfo.PacketFrameDuration = nDuration;

						PktBlock.Code eBlockType;
						int nBlockLen;
						if (!PktBlock.IsValidBlock(arrData, m_nOffsetIncrement, out eBlockType, out nBlockLen))
						{
							LOG.ERROR_SDK("Invalid packet block found");
							return;
						}

						// Watermark packet.
						if (eBlockType == PktBlock.Code.Watermark)
						{
							PktBlock pbWatermark = PktBlock.GetBlock(arrData, m_nOffsetIncrement);

							m_nOffsetIncrement += pbWatermark.BlockLength;

							int nLastIdx = m_arrPackets.Count - 1;
							MediaPacket mdaPkt  = (MediaPacket)m_arrPackets[nLastIdx];
							mdaPkt.Type |= PacketType.PKT_WATERMARKED;
							mdaPkt.Type |= PacketType.PKT_ENDOFFRAME;

							mdaPkt.Watermark = pbWatermark.Data;
						}
						// Redundant packet, ignore it.
						else if (eBlockType == PktBlock.Code.Redundant)
						{
							PktBlock pbRedundant = PktBlock.GetBlock(arrData, m_nOffsetIncrement);

							m_nOffsetIncrement += pbRedundant.BlockLength;
							// Redundant blocks undo the delay added for this sample, so the sample
							// is not counted towards the pacing schedule.
							m_nAccDuration -= iPktFrameDelay;	// Make sure we do not count in the redundant packets.

						}
						// Frame packets.
						else if (eBlockType == PktBlock.Code.MediaData || eBlockType == PktBlock.Code.Frame)
						{
							SrcProfInfo nisFrmInfo = nisPktInfo;

							// Increment our sequence number before we create our packet.
							nisFrmInfo.SequenceNumber = m_nSeqSend = (ushort)((m_nSeqSend + 1 <= ushort.MaxValue) ? (m_nSeqSend + 1) : (m_nSeqSend - (ushort.MaxValue - 1)));

							PktBlock pbFrame = PktBlock.GetBlock(arrData, m_nOffsetIncrement);

							MediaPacket dmpPkt = new MediaPacket(nisFrmInfo, pbFrame.Data, 0, (uint)pbFrame.DataLength, null);

							if (fSyncSample)
								dmpPkt.Type |= PacketType.PKT_KEYFRAME;

							if (m_fResync)
								dmpPkt.Type |= PacketType.PKT_RESYNC;

							if (m_fIFrameWait)
								dmpPkt.Type |= PacketType.PKT_IFRAMEWAIT;

							if (fFirst)
							{
								dmpPkt.Type |= PacketType.PKT_STARTOFFRAME;
								fFirst = false;
							}

							// Is this an individual packet
							if (eBlockType == PktBlock.Code.Frame)
							{
								dmpPkt.Type |= PacketType.PKT_WHOLEFRAME;
							}
							else
							{
								// Only slices get timing parameters and are queued for sending.
								// Frame blocks are built and flagged but not added to the send
								// list.
								if (dmpPkt.MediaParameters["mediastarttime"] == null)
									dmpPkt.AddMediaParameter("mediastarttime", new DateTime((long)m_mdiaFile.CreationTime));

								dmpPkt.MediaParameters["absTime"] = m_currentTime + nDuration;

								dmpPkt.MediaParameters["speed"] = m_speed;

								m_arrPackets.Add(dmpPkt);
							}

							m_nOffsetIncrement += pbFrame.BlockLength;
						}
						else
						{
							m_nOffsetIncrement += nBlockLen;
						}
					}
					while (m_nOffsetIncrement < m_nDataSize);
					#endregion

					#region Send the packets
					for (int i = 0; i < m_arrPackets.Count; i++)
					{
						MediaPacket mdaPkt = m_arrPackets[i] as MediaPacket;

						// Set the marker for the last packet so the RTP engine knows.
						if (m_arrPackets.Count - 1 == i)
						{
							mdaPkt.Type |= PacketType.PKT_ENDOFFRAME;
						}

						// For interlacing.
						if (m_fPreInterlaced)
						{
							mdaPkt.Type |= PacketType.PKT_INTERLACED;
						}

						// Send the MediaPacket
						try
						{
							m_mux.SendMediaToSinks(mdaPkt);
						}
						catch (Exception ex)
						{
							LOG.WARN("Failed to send media to sinks", ex);
						}
					}
					#endregion

					// A resync frame is sent without consuming a sample position, so the id steps
					// back one and the next read repeats the position.
					if (m_fResync)
					{
						m_nCurrentPlaybackId--;
						m_fResync = false;
					}

					// The I-frame wait clears only once a sync sample has gone out.
					if (m_fIFrameWait)
						if (fSyncSample)
							m_fIFrameWait = false;
				}
				// Packetised data.
				else if (m_fTpktUsage || m_fTpkt32Usage)
				{
					long dataLength = nDataLen;
					uint offset = 0;

					do
					{
						// Increment our sequence number before we create our packet.
						nisPktInfo.SequenceNumber = m_nSeqSend = (ushort)((m_nSeqSend + 1 <= ushort.MaxValue) ? (m_nSeqSend + 1) : (m_nSeqSend - (ushort.MaxValue - 1)));

						if (dataLength > 0)
						{
							wNextFlags = 0;
							wFlags = GetNextHeaderLength(arrData, offset, out wNextFlags);
							if (wFlags == 0)
							{
								break;
							}
						}
						else if (dataLength == 0)
						{
							break;
						}
						
						// Only send a chunk whose declared length fits in the buffer. An oversized
						// chunk is logged, and the offset still advances past it.
						if (arrData.LongLength >= offset + wFlags)
						{
							// The payload is the chunk minus its header. wFlags holds the whole
							// chunk length here, not flags.
							MediaPacket dmpTpktPkt = new MediaPacket(nisPktInfo, arrData, offset + (uint)m_nHeaderLength, (wFlags - (uint)m_nHeaderLength), null);

							if (fSyncSample)
								dmpTpktPkt.Type |= PacketType.PKT_KEYFRAME;

							if (m_fResync)
								dmpTpktPkt.Type |= PacketType.PKT_RESYNC;

							if (m_fIFrameWait)
								dmpTpktPkt.Type |= PacketType.PKT_IFRAMEWAIT;

							PacketType pktType = (PacketType)wNextFlags;
							if ((pktType & PacketType.PKT_WHOLEFRAME) != 0)
								dmpTpktPkt.Type |= PacketType.PKT_WHOLEFRAME;		// Need to reset the marker for the last packet

							if (dmpTpktPkt.MediaParameters["mediastarttime"] == null)
								dmpTpktPkt.AddMediaParameter("mediastarttime", new DateTime((long)m_mdiaFile.CreationTime));

							dmpTpktPkt.MediaParameters["absTime"] = m_currentTime + nDuration;

							// The first chunk of the sample is the one at which no data has yet
							// been consumed.
							if ((dataLength) == nDataLen)
								dmpTpktPkt.Type |= PacketType.PKT_STARTOFFRAME;				// Need to reset the marker for the first packet

							// Mark the chunk that consumes the rest of the sample as the last one
							// for the RTP engine.
							if ((dataLength - wFlags) <= 0)
								dmpTpktPkt.Type |= PacketType.PKT_ENDOFFRAME;					// Need to reset the marker for the last packet

							// Send the MediaPacket
							try
							{
								m_mux.SendMediaToSinks(dmpTpktPkt);
							}
							catch (Exception ex)
							{
								LOG.WARN("Failed to send media to sinks", ex);
							}
						}
						else
						{
							LOG.WARN("PlaySession::SendSample - Length does not match data size\n");
						}

						offset += wFlags;
						// dataLength is signed, so a chunk longer than the remaining data drives
						// it negative and ends the loop.
						dataLength -= wFlags;
					} while (dataLength > 0);

					if (m_fResync)
					{
						m_nCurrentPlaybackId--;
						m_fResync = false;
					}

					if (m_fIFrameWait)
						if (fSyncSample)
							m_fIFrameWait = false;
				}
				// Unpacketised data.
				else
				{
					// Increment our sequence number before we create our packet.
					nisPktInfo.SequenceNumber = m_nSeqSend = (ushort)((m_nSeqSend + 1 <= ushort.MaxValue) ? (m_nSeqSend + 1) : (m_nSeqSend - (ushort.MaxValue - 1)));

					MediaPacket dmpPkt = new MediaPacket(nisPktInfo, arrData, 0, nDataLen);

					if (fSyncSample)
						dmpPkt.Type = PacketType.PKT_KEYFRAME | PacketType.PKT_STARTOFFRAME;
					else
						dmpPkt.Type |= PacketType.PKT_STARTOFFRAME;

					m_mux.SendMediaToSinks(dmpPkt);
					// Read the number back so any change the packet made to it carries into the
					// next send.
					m_nSeqSend = dmpPkt.ProfileInformation.SequenceNumber;
				}
			}

			m_nVal = 0;

			// Pace delivery against the wall clock. m_nStartTime plus the delay accumulated since
			// the last reset gives the due time of the next frame, and the loop sleeps in 1 ms
			// steps until less than 1000 units remain. The first two samples after
			// m_nStartPlaybackId are never held back, and clearing m_fThrottle sends frames as
			// fast as they are read.
			while (m_fThrottle && (m_nCurrentPlaybackId > (m_nStartPlaybackId + 1)))
			{
				double m_nNow = MediaTime.GetTimestamp();
				// A positive value means this frame is ahead of schedule. Any command that
				// rewrites m_nStartTime and m_nAccDuration restarts this schedule from the current
				// moment.
				m_nVal = m_nStartTime + m_nAccDuration - m_nNow;

				if (m_nVal <= 1000)
					break;

				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// The nDataSize argument is the offset of the chunk header within arrData. The method
		/// returns the chunk length including its header, or 0 if the length cannot be read. The
		/// caller stops on 0.
		/// </summary>
		private uint GetNextHeaderLength(byte[] arrData, uint nDataSize, out uint wFlags)
		{
			uint wLen = 0;
			byte[] arrData2 = null;

			wFlags = 0;

			// A first header byte of 255 marks the chunk that ends a slice. This bit is
			// overwritten when a flags field is present.
			if (arrData[nDataSize] == 255)
			{
				wFlags |= (uint)PacketType.PKT_WHOLEFRAME;
			}

			// The following values should actually maps to the packet block structure

			nDataSize += 2;

			if (m_fFlagsField == true)
			{
				wFlags = BitConverter.ToUInt32(arrData, (int)nDataSize);
				arrData2 = BitConverter.GetBytes(wFlags);
				Array.Reverse(arrData2, 0, 4);
				wFlags = BitConverter.ToUInt32(arrData2, 0);
				nDataSize += 4;
			}

			try
			{
				if (m_fTpktUsage)
				{
					wLen = BitConverter.ToUInt16(arrData, (int)nDataSize);
					arrData2 = BitConverter.GetBytes((ushort)wLen);
					Array.Reverse(arrData2, 0, 2);
					wLen = BitConverter.ToUInt16(arrData2, 0);
				}
				else if (m_fTpkt32Usage)
				{
					wLen = BitConverter.ToUInt32(arrData, (int)nDataSize);
					arrData2 = BitConverter.GetBytes(wLen);
					Array.Reverse(arrData2, 0, 4);
					wLen = BitConverter.ToUInt32(arrData2, 0);
				}
			}
			catch (Exception ex)
			{
				LOG.WARN(ex);
			}

			return wLen;
		}

		#endregion

		#region MarshalByRefObject Implementation
		/// <summary>
		/// A null lease keeps this remoted object alive until it is disconnected, instead of
		/// expiring after the default lease time.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		#endregion

		#region IDisposable Implementation
		/// <summary>
		/// Teardown order: stop the thread, then drain commands so waiters are released, then close
		/// the events and the mux. The media file is always released through the manager, even if
		/// earlier steps throw.
		/// </summary>
		void IDisposable.Dispose()
		{
			lock (m_lock)
			{
				try
				{
					if (m_fDisposed)
					{
						return;
					}

					// m_fDisposing stops Stop from flushing sinks that are about to go away.
					m_fDisposing = true;

					try
					{
                        m_iThis.Stop();
					}
					catch (Exception)
					{}

					while (m_CommandQ.Count > 0)
					{
						object oCommand = m_CommandQ.Dequeue();

						if (oCommand != null)
						{
							PlaybackCommand pc = (PlaybackCommand) oCommand;
							pc.Dispose();
						}
					}

					// Dispose of the stat handler
					if (m_inSTATS != null)
					{
						m_inSTATS.Dispose();
						m_inSTATS = null;
					}
				
					if (m_CommandQ != null)
					{
						m_CommandQ.Clear();
						m_CommandQ.Dispose();
						m_CommandQ = null;
					}

					m_evUnPaused.Close();
					m_evStop.Close();

					if (m_mux != null)
					{
						m_mux.Dispose();
					}

				}
				catch
				{
				}
				finally
				{
					// Release the head through the media manager
					if (m_mdiaFile != null)
					{
						MedFileMgr.Instance.ReleaseMediaFile(m_mdiaFile);
						m_mdiaFile = null;
					}
				}

				RecAccess.FirePlayEvent("playbackdispose", m_strSourceName, null);
				m_fDisposed = true;
			}
		}
		#endregion

		#region IPlayback Implementation

		void IPlayback.SetLastdetachCallback(EventHandler handler)
		{
			lock (m_lock)
			{
				m_lastDetachHandler = handler;
			}
		}

		void IPlayback.AddInfo(NmrPlaySet returnSet)
		{
			CheckDisposed();

			NmrPlaySet.PlaysRow pRow = returnSet.Plays.AddPlaysRow(m_playID, m_created, m_recid);

			if (m_extData != null)
			{
				foreach (NamedValue nv in m_extData)
				{
					returnSet.ExtData.AddExtDataRow(pRow, nv.Name, nv.TypeString, nv.ValueString);
				}
			}

			foreach (IMediaSink smk in m_mux.Sinks)
			{
				returnSet.Sinks.AddSinksRow(pRow, smk.SinkName);
			}
		}

		string IPlayback.PlayID
		{
			get
			{
				return m_playID;
			}
		}

		string IPlayback.RecID
		{
			get
			{
				return m_recid;
			}
		}

		#endregion

		#region IMediaSource Implementation

		IStatHandler[] IMediaSource.StatHandlers
		{
			get
			{
				return new IStatHandler[] { m_inSTATS };
			}
		}

		string IMediaSource.SourceName
		{
			get
			{
				return m_strSourceName;
			}
		}

		MediaDescription IMediaSource.Description
		{
			get
			{
				CheckDisposed();
				return m_mediaDesc;
			}
		}

		IMediaSourceControl IMediaSource.SourceControl
		{
			get
			{
				CheckDisposed();
				return this;
			}
		}

		void IMediaSource.AttachMediaSink(IMediaSink mediaSink)
		{	
			CheckDisposed();
			m_mux.AttachMediaSink(mediaSink);
		}

		void IMediaSource.DetachMediaSink(IMediaSink mediaSink)
		{
			lock (m_lock)
			{
				CheckDisposed();
				m_mux.DetachMediaSink(mediaSink);

				// The last-detach handler runs asynchronously, so a handler that calls back into
				// this session does not deadlock on m_lock. OnLSDClosed ends the call.
				if ((m_lastDetachHandler != null) && (m_mux.SinkCount == 0))
				{
					m_lastDetachHandler.BeginInvoke(this, new EventArgs(), new AsyncCallback(OnLSDClosed), m_lastDetachHandler);
				}
			}
		}

		int IMediaSource.SinkCount
		{
			get
			{
				CheckDisposed();
				return m_mux.SinkCount;
			}
		}

		int IMediaSource.MaxSinks
		{
			get
			{
				CheckDisposed();
				return m_mux.MaxSinks;
			}
		}

		ICollection IMediaSource.Sinks
		{
			get
			{
				CheckDisposed();
				return m_mux.Sinks;
			}
		}

		#endregion

		#region IMediaSourceControl Implementation

		void IMediaSourceControl.Start(double multiplier)
		{
			lock (m_lock)
			{
				CheckDisposed();
				
				switch (m_sessionState)
				{
					case SessionState.PBS_IDLE:
					{
						if (m_mdiaFile.GetTrackNumberOfSamples(m_trackId) <= 0)
						{
							throw new InvalidOperationException("Cannot playback empty file");
						}

						m_fInitial = true;
						OnChangeMultiplier(multiplier);
						m_nStartPlaybackId = m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, 0, true);

						// Start our playback thread, once a thread that stopped itself has left
						if (m_playbackThread != null)
							m_playbackThread.Join();
						m_evStop.Reset();
						m_nStartTime = MediaTime.GetTimestamp();
						m_nAccDuration = 0;
						m_currentTime = 0;

						// Create and start our play thread
						m_playbackThread = new Thread(new ThreadStart(StreamMedia));
						m_playbackThread.Priority = ThreadPriority.AboveNormal;
						m_playbackThread.Start();

						// Unlock the play thread
						m_sessionState = SessionState.PBS_PLAYING;
						m_evUnPaused.Set();

						// Set the start time before we send any I Frames
						m_mux.ControlSinks(MediaSnkCtrl.STARTED, null);

						RecAccess.FirePlayEvent("playbackstart", m_strSourceName, null);

						break;
					}
					case SessionState.PBS_PAUSED:
					{
						// Set our start time to current
						m_nStartTime = MediaTime.GetTimestamp();
						m_nAccDuration = 0;

						// Unlock the play thread
						m_evUnPaused.Set();
						m_sessionState = SessionState.PBS_PLAYING;

						// Unlock all of the sinks
						m_mux.ControlSinks(MediaSnkCtrl.STARTED, null);

						break;
					}
				}
			}
		}

		void IMediaSourceControl.Start()
		{
            m_iThis.Start(1);
		}

		Object IMediaSourceControl.GetParameter(String name)
		{
			lock (m_lock)
			{
				CheckDisposed();

				switch (name)
				{
					case "mediastarttime":
					{
						return new DateTime((long)m_mdiaFile.CreationTime);
					}
					default:
					{
						return null;
					}
				}
			}
		}

		bool IMediaSourceControl.IsCapable(MedSrcCaps cap)
		{
			CheckDisposed();
			return (m_iThis.GetCapabilities() & cap) == cap;
		}

		void IMediaSourceControl.KeyFrame()
		{
			// Not implemented, but supported
		}

		double IMediaSourceControl.MaxSpeed
		{
			get {return PlaySession.MAX_MLPY;}
		}

		double IMediaSourceControl.MinSpeed
		{
			get {return PlaySession.MIN_MLPY;}
		}

		double IMediaSourceControl.Speed
		{
			get
			{
				lock (m_lock)
				{
					CheckDisposed();
					return m_speed;
				}
			}
			set
			{
				PlaybackCommand pc = null;

				lock (m_lock)
				{
					CheckDisposed();

					// Setting the current speed again is a no-op and queues nothing.
					if (m_speed == value)
						return;

					pc = new PlaybackCommand(PlaybackCommandType.PLYCMD_ALTER_MLPY, value);
					m_CommandQ.Enqueue(pc);
				}

				if (pc != null)
				{
					// Block the caller for up to WAIT_TIMEOUT, 5000 ms, while the playback thread
					// applies the change. The lock is released first, because the playback thread
					// takes it too.
					pc.WaitForResponse(WAIT_TIMEOUT);
				}
			}
		}

		object IMediaSourceControl.Control(string name, object value)
		{
			CheckDisposed();

			switch (name)
			{
				case "playSkipNearestKeyFrame":
				{
					return PrivSkipIFramePos((TimeSpan)value);
				}
				case "playNearestKeyFrame":
				{
					return PrivGetIFramePos((TimeSpan)value);
				}
				case "playNearestKeyFrame90Khz":
				{
					return PrivGetIFramePos90khz((TimeSpan)value);
				}
				case "playSkipOneFrameFW":
				{
					return PrivSkipFrame();
				}
				case "playSkipOneIFrameBW":
				{
					return PrivSkipIFrameBack();
				}
				case "frameRateThrottle":
				{
					// Don't need this here but might come in useful
					lock (m_lock)
					{
						m_fThrottle = (bool)value;
					}
					break;
				}
				default:
				{
					throw new NotSupportedException();
				}
			}

			// Returns the throttle state after a frameRateThrottle change.
			return m_fThrottle;
		}

		private void PrivSkipIFrameFwd(double nSpeed)
		{
			lock (m_lock)
			{
				CheckDisposed();

				// I-frame-only fast forward applies only when the ffwdIFrameOnly threshold is set
				// and the whole speed plus one exceeds it. For example, with a threshold of 3 and
				// speed 4, it skips 4/2 = 2 samples between sent key frames.
				if (m_frameSkipSpeedThresh != 0 && (((int)nSpeed + 1) > m_frameSkipSpeedThresh))
				{
					if (nSpeed == 1)
					{
						m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
						m_nFrameSkipCount = 0;
					}
					else
					{
						m_nFrameSkipNumber =(int)(nSpeed/2);

						// Speeds below 2 would give no skip at all, so at least one sample is
						// skipped.
						if (m_nFrameSkipNumber == 0)
						{
							m_nFrameSkipNumber = 1;
						}

						m_nPlayMode = PlaybackMode.PLYBK_IFRAME_FWD;
					}
				}
				else
				{
					m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
				}
			}
		}

		private void PrivSkipIFrameRwd(double nSpeed)
		{
			lock (m_lock)
			{
				CheckDisposed();

				m_nPlayMode = PlaybackMode.PLYBK_IFRAME_RWD;

				// Reverse always plays key frames only. At -10 the speed sets a skip count of
				// (int)(-10/2) = -5, so the m_nFrameSkipCount < m_nFrameSkipNumber test never
				// holds. No samples are counted off, and every sync sample found is sent.
				m_nFrameSkipNumber = (int)(nSpeed/2);

				if (m_nFrameSkipNumber == 0)
				{
					m_nFrameSkipNumber = 1;
				}

				// Force the Decoder to flush
				m_errorState = true;
			}
		}

		private void SkipFwdIFrame()
		{
			long nPlaybackId;
			byte[] arrSampleData = null;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			uint nDataLen = 0;
			bool fSyncSample = false;

			lock (m_lock)
			{		
				nPlaybackId = m_nCurrentPlaybackId;

				// The id is a long so the increment cannot wrap.
				while ((++nPlaybackId >= m_nStartPlaybackId))
				{
					try
					{
						nPlaybackId = m_mdiaFile.ReadSample(m_trackId, (uint)nPlaybackId, ref arrSampleData, 0, out nDataLen, out nStartTime, out nDuration, out fSyncSample);
					}
					catch (ArgumentException) // Most likely reached the end
					{
						break;
					}

					// Take the first sync sample strictly after the current time, and send it as a
					// resync frame at normal mode.
					if (nStartTime > m_currentTime)
					{
						if (fSyncSample)
						{
							m_nCurrentPlaybackId = (uint)nPlaybackId;
							m_currentTime = nStartTime;

							// Resync the NVS to the relative position
							if (m_mux != null)
								m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);

							// Make sure we are so sending normal frames
							PlaybackMode nOldPlayMode = m_nPlayMode;
							m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

							try
							{
								m_fResync = true;
								OnPlayFrame();
								break;
							}
							finally
							{
								m_nPlayMode = nOldPlayMode;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Back up two key frames and then play forward to the original position, so decoders that
		/// need preceding frames are primed. If the second back-step did not move, this is the
		/// first key frame of the file, and one frame is played first.
		/// </summary>
		private void GopAlign()
		{
			SkipBackIFrame();

			ulong currentTime = m_currentTime;

			SkipBackIFrame();

			// check whether it is first I frame of the file
			if (m_currentTime == currentTime)
			{
				// if it is first frame, then move to second frame for rendering
				m_fResync = true;

				// Resync the NVS to the relative position
				if (m_mux != null)
					m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);
							
				if (OnPlayFrame() == false)
					return;
			}

			do
			{
				m_fResync = true;

				// Resync the NVS to the relative position
				if (m_mux != null)
					m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);

				if (OnPlayFrame() == false)
					return;

				m_nCurrentPlaybackId = m_nCurrentPlaybackId+1;

			} while (m_currentTime<=currentTime && m_errorState == false);
		}

		/// <summary>
		/// The method steps back three key frames and replays from there. It never sets success to
		/// true, so it always returns false.
		/// </summary>
		private bool SkipBackFrame()
		{
			bool success=false;

			lock (m_lock)
			{
				// Make sure we play back at normal speed when we are going back
				PlaybackMode nOldPlayMode = m_nPlayMode;
				m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

				// Make sure we reset throttle back to normal
				bool fOldThrottle = m_fThrottle;

				if (m_fThrottle)
					m_fThrottle = false;

				try
				{
					// The resync frames sent here go out with throttling and skip modes suspended.
					// Both are restored in the finally block.
					SkipBackIFrame();
					SkipBackIFrame();
					SkipBackIFrame();

					// speical case for MPEG4 DivX gmc since it generates B frame after an I
					if (m_mediaDesc.MinorType == MediaMinorType.MMT_VIDEO_MPEG4)
					{
						GopAlign();
						if (OnPlayFrame() == false)
						{
							success = false;
						}

					}
					else
					{
						// Resync the NVS to the relative position
						if (m_mux != null)
							m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);

						if (OnPlayFrame() == false)
						{
							success = false;
						}

						if (OnPlayFrame() == false)
						{
							success = false;
						}

						if (OnPlayFrame() == false)
						{
							success = false;
						}

					}

				}
				finally
				{
					m_nPlayMode = nOldPlayMode;
					m_fThrottle = fOldThrottle;
				}
			}

			return success;
		}

		private void SkipBackIFrame()
		{
			long nPlaybackId;
			byte[] arrSampleData = null;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			uint nDataLen = 0;
			bool fSyncSample = false;

			lock (m_lock)
			{
				nPlaybackId = m_nCurrentPlaybackId;

				// Walk backwards until the first sync sample strictly before the current time. The
				// search stops at m_nStartPlaybackId or when a read fails.
				while ((--nPlaybackId >= m_nStartPlaybackId))
				{
					try
					{
						nPlaybackId = m_mdiaFile.ReadSample(m_trackId, (uint)nPlaybackId, ref arrSampleData, 0, MediaPlayDir.PLAY_BACKWARD, out nDataLen, out nStartTime, out nDuration, out fSyncSample);
					}
					catch (ArgumentException) // Most likely reached the end
					{
						break;
					}

					if (nStartTime < m_currentTime)
					{
						if (fSyncSample)
						{
							m_nCurrentPlaybackId = (uint)nPlaybackId;
							m_currentTime = nStartTime;

							// Resync the NVS to the relative position
							if (m_mux != null)
								m_mux.ControlSinks(MediaSnkCtrl.RESYNC, m_iThis.AbsPosition);

							// Make sure we are sending normal frames
							PlaybackMode nOldPlayMode = m_nPlayMode;
							m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

							try
							{
								m_fResync = true;
								OnPlayFrame();
								break;
							}
							finally
							{
								m_nPlayMode = nOldPlayMode;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Queued to the playback thread so reads stay on one thread. The returned position may lag
		/// if the 5 s wait times out.
		/// </summary>
		private object PrivSkipIFrameBack()
		{
			PlaybackCommand pc = null;

			// Make sure this is executed by the playback thread
			pc = new PlaybackCommand(PlaybackCommandType.PLYCMD_STEP_IFRAME_BACK, null);
			m_CommandQ.Enqueue(pc);

			if (pc != null)
			{
				pc.WaitForResponse(WAIT_TIMEOUT);
			}

			// Get the new position
			return m_iThis.AbsPosition;
		}

		private object PrivSkipFrame()
		{
			PlaybackCommand pc = null;

			// Make sure this is executed by the playback thread
			pc = new PlaybackCommand(PlaybackCommandType.PLYCMD_STEP_FWD_ONE, null);
			m_CommandQ.Enqueue(pc);

			if (pc != null)
			{
				pc.WaitForResponse(WAIT_TIMEOUT);
			}

			return null;
		}

		/// <summary>
		/// Returns the end time, in 90 kHz units, of the sample found for the position. On a read
		/// failure it returns 0.
		/// </summary>
		private ulong PrivGetIFramePos90khz(TimeSpan tsPosition)
		{
			if (tsPosition < TimeSpan.Zero)
			{
				LOG.WARN_EX("Cannot get iframe before start of stream");
				return 0;
			}

			ulong m_nVideo90KHz = 0;
			byte[] arrData = null;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			uint nDataLen = 0;
			uint nFilePlaybackId = 0;
			bool fSyncSample = false;

			m_nVideo90KHz = MediaTime.ConvertTime((ulong)tsPosition.Ticks, 10000000, RTP_CLOCK_FREQ);
		
			nFilePlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, m_nVideo90KHz, true);

			try
			{
				m_mdiaFile.ReadSample(m_trackId, nFilePlaybackId, ref arrData, 0, out nDataLen, out nStartTime, out nDuration, out fSyncSample);
			}
			catch (Exception ex)
			{
				LOG.ERROR("Exception while reading from media file", ex);
			}

			return nStartTime + nDuration;
		}

		private TimeSpan PrivGetIFramePos(TimeSpan tsPosition)
		{
			if (tsPosition < TimeSpan.Zero)
			{
				LOG.WARN_EX("Cannot get iframe before start of stream");
				return TimeSpan.Zero;
			}

			ulong m_nVideo90KHz = 0;
			byte[] arrData = null;
			ulong nStartTime = 0;
			ulong nDuration = 0;
			uint nDataLen = 0;
			uint nFilePlaybackId = 0;
			bool fSyncSample = false;

			m_nVideo90KHz = MediaTime.ConvertTime((ulong)tsPosition.Ticks, 10000000, RTP_CLOCK_FREQ);
		
			nFilePlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, m_nVideo90KHz, true);

			try
			{
				m_mdiaFile.ReadSample(m_trackId, nFilePlaybackId, ref arrData, 0, out nDataLen, out nStartTime, out nDuration, out fSyncSample);
			}
			catch (Exception ex)
			{
				LOG.ERROR("Exception while reading from media file", ex);
			}

			// Convert 90 kHz back to 100 ns ticks. For example, 90000 becomes 10,000,000, which is
			// 1 s.
			return new TimeSpan((long)MediaTime.ConvertTime(nStartTime, RTP_CLOCK_FREQ, 10000000));
		}

		/// <summary>
		/// Seeks through AbsPosition, which waits for the playback thread, then reports the
		/// position actually reached.
		/// </summary>
		private TimeSpan PrivSkipIFramePos(TimeSpan tsPosition)
		{
			if (tsPosition < TimeSpan.Zero)
			{
				LOG.WARN_EX("Cannot get iframe before start of stream");
				return TimeSpan.Zero;
			}

			((IMediaSourceControl)this).AbsPosition = tsPosition;

			// Get the post thread pos in hundred ns
			return m_iThis.AbsPosition;
		}

		TimeSpan IMediaSourceControl.RelPosition
		{
			set
			{
				lock (m_lock)
				{
					CheckDisposed();

                    m_iThis.AbsPosition = m_iThis.AbsPosition + value;
				}
			}
		}

		string[] IMediaSourceControl.ListControls()
		{
			CheckDisposed();

			return new string[] {
				"playNearestKeyFrame",
				"playNearestKeyFrame90Khz",
				"playSkipNearestKeyFrame",
				"playSkipOneFrameFW",
				"playSkipOneIFrameBW",
				"frameRateThrottle"
			};
		}

		bool IMediaSourceControl.Paused
		{
			get
			{
				lock (m_lock)
				{
					CheckDisposed();
					return m_sessionState == SessionState.PBS_PAUSED;
				}
			}
			set
			{
				lock (m_lock)
				{
					CheckDisposed();

					switch (m_sessionState)
					{
						case SessionState.PBS_PLAYING:
						{
							if (value)
							{
								m_evUnPaused.Reset();
								m_sessionState = SessionState.PBS_PAUSED;
								m_nStartTime = MediaTime.GetTimestamp();
								m_nAccDuration = 0;
								
								// Pause all of the sinks
								m_mux.ControlSinks(MediaSnkCtrl.PAUSED, null);
							}
							break;
						}
						case SessionState.PBS_PAUSED:
						{
							if (!value)
							{
								m_nStartTime = MediaTime.GetTimestamp();
								m_nAccDuration = 0;

								// Check if we've already faded out, then reset the speed and play normal frames.
								if (m_speed == 0)
								{
									m_speed = 1;
									m_nPlayMode = PlaybackMode.PLYBK_NORMAL;

									// Report the restored speed so listeners do not see 0
									NamedValue[] b = new NamedValue[] { new NamedValue("speed", m_speed) };
									RecAccess.FirePlayEvent("speedchange", m_strSourceName, b);

									// Set the new speed from a 0 to 1/-1
									m_mux.ControlSinks(MediaSnkCtrl.SPEED_CHANGED, m_speed);
								}

								// If we are coming out of a reverse state make sure we get a resync
								if (m_fLastDirectionFwd == true)
								{
									// Resuming in a different direction from the last play
									// reprimes the decoder first.
									if (m_speed < 0)
									{
										SkipBackIFrame();
										ResyncDecoder(false);
									}
								}
								else
								{
									if (m_speed > 0)
									{
										ResyncDecoder(true);
									}
								}

								if (m_speed < 0)
								   m_fLastDirectionFwd = false;

								// Unpause all of the sinks
								m_mux.ControlSinks(MediaSnkCtrl.UNPAUSED, null);

								// Unlock the thread
								m_evUnPaused.Set();
								m_sessionState = SessionState.PBS_PLAYING;
							}
							break;
						}
						case SessionState.PBS_IDLE:
						default:
						{
							break;
						}
					}
				}
			}
		}

		string[] IMediaSourceControl.ListParameters()
		{
			lock (m_lock)
			{
				CheckDisposed();
				return new string[] { "mediastarttime" };
			}
		}

		bool IMediaSourceControl.Stopped
		{
			get 
			{
				CheckDisposed();

				lock (m_lock)
				{
					return (m_sessionState == SessionState.PBS_IDLE);
				}
			}
		}
	
		TimeSpan IMediaSourceControl.TotalLength
		{
			get
			{
				CheckDisposed();

				if (m_mdiaFile == null)
				{
					return TimeSpan.FromMilliseconds(0);
				}
				else
				{
					// TotalLength is the file duration converted from 90 kHz to 100 ns ticks.
					return new TimeSpan((long) MediaTime.ConvertTime(m_mdiaFile.Duration, RTP_CLOCK_FREQ, 10000000));
				}
			}
		}

		void IMediaSourceControl.SetParameter(string name, object value)
		{
			CheckDisposed();
		}

		void IMediaSourceControl.Stop()
		{
			lock (m_lock)
			{
				CheckDisposed();

				switch (m_sessionState)
				{
					case SessionState.PBS_PLAYING:
					case SessionState.PBS_PAUSED:
					{
						m_evStop.Set();
						m_evUnPaused.Reset();

						while (m_CommandQ.Count > 0)
						{
							object oCommand = m_CommandQ.Dequeue();

							if (oCommand != null)
							{
								PlaybackCommand pc = (PlaybackCommand) oCommand;
								pc.Dispose();
							}
						}
						
						m_CommandQ.Clear();

						try
						{
							// Give the thread 100 ms to leave on the stop event, then abort it.
							// This step is skipped when Stop runs on the playback thread itself,
							// for example at end of file from OnPlayFrame.
							if ((Thread.CurrentThread != m_playbackThread) && (!m_playbackThread.Join(TimeSpan.FromMilliseconds(100))))
							{
								m_playbackThread.Abort();
							}
						}
						finally
						{
							m_sessionState = SessionState.PBS_IDLE;
							
							// These stream types get two resync frames from the start of the file
							// so sinks hold a decodable picture after stopping.
							if (m_mediaDesc.MinorType == MediaMinorType.MMT_VIDEO_MPEG4)
							{
								m_nCurrentPlaybackId = m_mdiaFile.GetSampleIdFromTime(m_trackId, 0, true);
								m_fResync = true;
								OnPlayFrame(); // Not mediaPump
								m_fResync = true;
								OnPlayFrame();
							}

							m_nCurrentPlaybackId = m_nStartPlaybackId;
							m_fInitial = true;
							m_currentTime = 0;
							m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
							m_nFrameSkipCount = 0;
							m_speed = 1;
							m_nAccDuration = 0;

							// Do not fire the stop media when we are dispoing of the instance
							if (!m_fDisposing)
								m_mux.ControlSinks(MediaSnkCtrl.Flush, null);

							RecAccess.FirePlayEvent("playbackstop", m_strSourceName, null);
						}

						break;
					}
					// Stopping an idle session only clears the play mode and the initial flag.
					default:
					{
						m_nPlayMode = PlaybackMode.PLYBK_NORMAL;
						m_fInitial = true;
						m_nFrameSkipCount = 0;
						break;
					}
				}
			}
		}

		bool IMediaSourceControl.Running 
		{
			get 
			{
				lock (m_lock)
				{
					CheckDisposed();
					return ((m_sessionState == SessionState.PBS_PLAYING) || (m_sessionState == SessionState.PBS_PAUSED));
				}
			}
		}

		MedSrcCaps IMediaSourceControl.GetCapabilities()
		{
			CheckDisposed();

			// Return a min of seek, and maybe complete caps if we are live

			if (((IMediaSourceControl)this).TotalLength > TimeSpan.Zero)
				return MedSrcCaps.All;
			else
				return MedSrcCaps.CAN_SET_POS_ABS | MedSrcCaps.CAN_GET_POS_ABS;
		}

		int IMediaSourceControl.IFrameOffset
		{
			set
			{
				CheckDisposed();
			}
		}

		TimeSpan IMediaSourceControl.AbsPosition
		{
			get
			{
				lock (m_lock)
				{
					CheckDisposed();

					// AbsPosition reports 0 while idle, even though m_currentTime may hold a
					// value.
					switch (m_sessionState)
					{
						case SessionState.PBS_IDLE:
						{
							return TimeSpan.FromSeconds(0);
						}
						case SessionState.PBS_PLAYING:
						case SessionState.PBS_PAUSED:
						{
							return new TimeSpan((long) MediaTime.ConvertTime(m_currentTime, RTP_CLOCK_FREQ, 10000000));
						}
						default:
						{
							return TimeSpan.FromSeconds(0);
						}
					}
				}
			}
			set
			{
				PlaybackCommand pc = null;
				lock (m_lock)
				{
					CheckDisposed();

					switch (m_sessionState)
					{
						case SessionState.PBS_PLAYING:
						case SessionState.PBS_PAUSED:
						{
							// A seek only applies while playing or paused. When idle, nothing is
							// queued and the setter returns immediately.
							m_nVal = 0;
							m_nStartTime = MediaTime.GetTimestamp();
							m_nAccDuration = 0;

							// Make this executed by the playback thread so that we don't
							// attempt to read samples concurrently.
							pc = new PlaybackCommand(PlaybackCommandType.PLYCMD_GOTO_POS_ABS, value);
							m_CommandQ.Enqueue(pc);

							break;
						}
						case SessionState.PBS_IDLE:
						default:
						{
							break;
						}
					}
				}
				// Since the seek command hasn't really completed yet, above, use
				// the returned handler to the pc not the state as state won't change
				// immeadiately.

				// Wait to make sure our command completes
				if (pc != null)
				{
					pc.WaitForResponse(WAIT_TIMEOUT);
				}
			}
		}

		#endregion
	}
}
