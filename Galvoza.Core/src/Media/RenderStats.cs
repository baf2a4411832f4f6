/*
 * Registers three render statistics for one target with the shared MediaStatsHandler.StatHandler,
 * passing itself as their handler. The constructor flag decides whether these are the video set or
 * the audio set. Updates and reads are forwarded straight to that shared handler, keyed by target
 * name and stat name. RefreshStats copies the current values into local fields, while LogStats
 * only formats those fields, so RefreshStats has to run first for a log to show current numbers.
 * Dispose removes the same three stats; the finalizer only marks the object disposed and leaves
 * the shared handler alone.
 */
using System;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media
{
	public class RenderStats : IStatHandler, IDisposable
	{
		#region Properties
		private double										m_nDisplayedPictures;
		public double										DisplayPictures{get{return m_nDisplayedPictures;}}

		private double										m_nDroppedPictures;
		public double										DroppedPictures{get{return m_nDroppedPictures;}}
		
		/// <summary>
		/// Shared by both modes: the video refresh fills it from the frame render-time stat, and
		/// the audio refresh fills it from the buffer render-time stat.
		/// </summary>
		private double										m_nAvgRenderTime;
		public double										AverageRenderTime{get{return m_nAvgRenderTime;}}

		private double										m_nPlayedAudioBuffers;
		public double										PlayedAudioBuffers{get{return m_nPlayedAudioBuffers;}}

		private double										m_nDroppedAudioBuffers;
		public double										DroppedAudioBuffers{get{return m_nDroppedAudioBuffers;}}

		private string										m_strTarget;
		private bool										m_fVideo;
		private bool										m_fIsDisposed;

		/// <summary>
		/// Starts as true and is only read or written through GlobalHandler.
		/// </summary>
		private bool										m_fGlobalStat				= true;
		#endregion
		
		#region IStatHandler Implementation
		private STAT_CONTEXT_TYPE							m_ctx;
		public STAT_CONTEXT_TYPE							HandlerContext
		{
			get
			{
				return m_ctx;
			}

			set
			{
				m_ctx = value;
			}
		}

		public bool											GlobalHandler
		{
			get
			{
				return m_fGlobalStat;
			}

			set
			{
				m_fGlobalStat = value;
			}
		}
		#endregion
		
		public RenderStats(string strTarget, bool fVideo)
		{
			m_strTarget = strTarget;
			m_fVideo = fVideo;

			// The mode is fixed here. Registration, refresh, listing, logging and removal all
			// branch on this same flag, so they always act on the same three stat names.
			if(m_fVideo)
			{
				CreateVideoRenderStats(false);
			}
			else
			{
				CreateAudioRenderStats(false);
			}
		}

		private void CreateAudioRenderStats(bool fRemove)
		{
			if(!fRemove)
			{
				// The two audio counters are registered as STATS_COUNTER and the render time as
				// STATS_AVERAGE, whereas the video set registers all three as STATS_LAST.
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_PLAYED_AUDIO_BUFFERS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_AUDIO_BUFFERS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_AVG_BUFFER_RENDER_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_AVERAGE, this);
			}
			else
			{
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_PLAYED_AUDIO_BUFFERS.ToString());
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_AUDIO_BUFFERS.ToString());
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_AVG_BUFFER_RENDER_TIME.ToString());
			}
		}

		private void CreateVideoRenderStats(bool fRemove)
		{
			if(!fRemove)
			{
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DISPLAYED_PICTURES.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_PICTURES.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
				MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_AVG_FRAME_RENDER_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_LAST, this);
			}
			else
			{
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DISPLAYED_PICTURES.ToString());
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_PICTURES.ToString());
				MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_AVG_FRAME_RENDER_TIME.ToString());
			}
		}

		private void RefreshVideoRenderStats()
		{
			// Each out argument overwrites its field with whatever the shared handler reports for
			// this target.
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DISPLAYED_PICTURES.ToString(), out m_nDisplayedPictures);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_PICTURES.ToString(), out m_nDroppedPictures);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_VIDEO_AVG_FRAME_RENDER_TIME.ToString(), out m_nAvgRenderTime);
		}

		private void RefreshAudioRenderStats()
		{
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_PLAYED_AUDIO_BUFFERS.ToString(), out m_nPlayedAudioBuffers);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_DROPPED_AUDIO_BUFFERS.ToString(), out m_nDroppedAudioBuffers);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AUDIO_AVG_BUFFER_RENDER_TIME.ToString(), out m_nAvgRenderTime);
		}
		#region IStatHandler Implementation
		public STAT_HANDLER_TYPE							HandlerType
		{
			get
			{
				return STAT_HANDLER_TYPE.STAT_HANDLER_RENDER;
			}
		}
		
		public string[]										ListAvailableStats
		{
			get
			{
				// Builds a new array on each call, holding the same names in the same order as
				// those registered for the current mode.
				if(m_fVideo)
				{
					return new string[]{STAT_COUNTER_TYPE.STATS_DISPLAYED_PICTURES.ToString(), STAT_COUNTER_TYPE.STATS_DROPPED_PICTURES.ToString(), STAT_COUNTER_TYPE.STATS_VIDEO_AVG_FRAME_RENDER_TIME.ToString()};
				}
				else
				{
					return new string[]{STAT_COUNTER_TYPE.STATS_PLAYED_AUDIO_BUFFERS.ToString(), STAT_COUNTER_TYPE.STATS_DROPPED_AUDIO_BUFFERS.ToString(), STAT_COUNTER_TYPE.STATS_AUDIO_AVG_BUFFER_RENDER_TIME.ToString()};
				}
			}
		}

		public void LogStats()
		{
			// C# string concatenation treats null as empty, so starting from null leaves strLog
			// holding just this object's formatted block.
			string strLog = null;
			LogStats(ref strLog);
			if(strLog != null)
			{
				LOG.INFO_SDK(strLog);
			}
		}

		public void LogStats(ref string strLog)
		{
			// Appends to whatever strLog already holds instead of replacing it, and reports the
			// field values from the last refresh.
			if(m_fVideo)
			{
				strLog += string.Format("\nVIDEO RENDER STATS {0}\n\t\tDisplayed Pictures:\t\t\t   {1}\n\t\tDropped Pictures:\t\t\t\t   {2}\n\t\tAverage Picture Render Time (ms): {3}", 
										m_strTarget, 
										m_nDisplayedPictures,
										m_nDroppedPictures,
										m_nAvgRenderTime); 
			}
			else
			{
				strLog += string.Format("\nAUDIO RENDER STATS {0}\n\t\tPlayed Audio Buffers:\t\t\t   {1}\n\t\tDropped Audio Buffers:\t\t\t   {2}\n\t\tAverage Buffer Render Time (ms):  {3}", 
										m_strTarget, 
										m_nPlayedAudioBuffers,
										m_nDroppedAudioBuffers,
										m_nAvgRenderTime); 
			}
		}

		public void RefreshStats()
		{
			if(m_fVideo)
			{
				RefreshVideoRenderStats();
			}
			else
			{
				RefreshAudioRenderStats();
			}
		}

		public bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal)
		{
			nNewVal = 0;
			// The stat is looked up under this object's target, and the result and new value come
			// from the shared handler.
			return MediaStatsHandler.StatHandler.UpdateStat(m_strTarget, strMediaStat, nUpdateVal, out nNewVal);
		}
		
		public bool GetStat(string strMedaStat, out double nStatVal)
		{
			nStatVal = 0;
			return MediaStatsHandler.StatHandler.GetStat(m_strTarget, strMedaStat, out nStatVal);
		}
		#endregion
		
		#region Dispose
		~RenderStats()
		{
			InternalDispose(false);
		}

		/// <summary>
		/// The m_fIsDisposed guard makes repeated calls do nothing. The stats are removed from the
		/// shared handler only when fDisposing is true, which is the Dispose path, not the
		/// finalizer.
		/// </summary>
		protected void InternalDispose(bool fDisposing)
		{
			if(!m_fIsDisposed)
			{
				if(fDisposing)
				{
					if(m_fVideo)
					{
						CreateVideoRenderStats(true);
					}
					else
					{
						CreateAudioRenderStats(true);
					}
				}

				m_fIsDisposed = true;
			}
		}

		public void Dispose()
		{
			// Finalization is suppressed before cleanup, so the finalizer cannot run
			// InternalDispose a second time for this object.
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}
		#endregion
	}
}
