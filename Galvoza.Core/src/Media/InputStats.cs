#define CS_LOGGING_SDK
using System;


namespace Galvoza.Core.Media
{
	public class InputStats : IStatHandler, IDisposable
	{
		double m_nReadPackets = 0.0;
		double m_nReadBytes = 0.0;
		double m_nInputBitrate = 0.0;
		double m_nAvgBlockTime = 0.0;
		double m_nDroppedPackets = 0.0;
		double m_nOutOfSequence = 0.0;
		double m_nReadBlocks = 0.0;
		
	

		public double ReadPackets 
		{
			get { return m_nReadPackets; }
		}
	
		public double ReadBytes 
		{
			get { return m_nReadBytes; }
		}
	

		public double InputBitRate 
		{			
			get { return m_nInputBitrate; }
		}

		public double AvgBlockTime 
		{
			get { return m_nAvgBlockTime; }
		}


		public double DroppedPackets 
		{
			get { return m_nDroppedPackets; }
		}


		public double OutOfSequencePackets 
		{
			get { return m_nOutOfSequence; }
		}


		public double ReadBlocks 
		{
			get { return m_nReadBlocks; }
		}
	


		
		STAT_CONTEXT_TYPE m_ctx;

		public STAT_CONTEXT_TYPE HandlerContext 
		{ 
			get { return m_ctx; }
			set { m_ctx = value; }
		}

		bool m_fGlobalStat = true;
		public bool GlobalHandler 
		{
			get { return m_fGlobalStat; }
			set { m_fGlobalStat = value; }
		}


		string m_strTarget;
		public InputStats(string strTarget)
		{
			m_strTarget = strTarget;

			// Track Read packets.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_PACKETS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);

			// Track bytes successfully read.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BYTES.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
	
			// Track read blocks.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BLOCKS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);
			
			// Track dropped packets.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_DROPPED_PACKETS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);

			// Track out of sequence packets.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_OUTOFSEQ_PACKETS.ToString(), STAT_COMPUTE_TYPE.STATS_COUNTER, this);

			// Track rate of input bitrate.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString(), STAT_COMPUTE_TYPE.STATS_DERIVATIVE, this);
			MediaCounter aCounter = MediaStatsHandler.StatHandler.GetMediaCounter(m_strTarget, STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString());
			aCounter.UpdateInterval = TimeSpan.FromSeconds(1.0);

			// Track average time per input Block read.
			MediaStatsHandler.StatHandler.CreateStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_BLOCK_READ_TIME.ToString(), STAT_COMPUTE_TYPE.STATS_AVERAGE, this);
		
		}

		public STAT_HANDLER_TYPE HandlerType
		{
			get { return STAT_HANDLER_TYPE.STAT_HANDLER_INPUT; }
		}

		public string[] ListAvailableStats 
		{
			get
			{
				string[] aStats = { STAT_COUNTER_TYPE.STATS_READ_PACKETS.ToString(), STAT_COUNTER_TYPE.STATS_READ_BYTES.ToString(), STAT_COUNTER_TYPE.STATS_READ_BLOCKS.ToString(),
									STAT_COUNTER_TYPE.STATS_READ_DROPPED_PACKETS.ToString(), STAT_COUNTER_TYPE.STATS_READ_OUTOFSEQ_PACKETS.ToString(), STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString(),
									STAT_COUNTER_TYPE.STATS_AVG_BLOCK_READ_TIME.ToString()};
				return aStats;
			}
		}

		public void LogStats()
		{
#if CS_LOGGING_SDK
			string strLog = null;
			LogStats(ref strLog);
			if (strLog != null)
			Logging.LOG.INFO_SDK(strLog);
#endif
		}

		public void LogStats(ref string strLog)
		{
				strLog += string.Format("\nINPUT VIDEO STATS {0}" +
				"\n\t\tRead Packets:\t\t\t\t\t     {1}" +
				"\n\t\tDropped Packets:\t\t\t\t\t {2}" +
				"\n\t\tOut of Sequence Packets:\t\t\t {3}" +
				"\n\t\tRead Blocks:\t\t\t\t         {4}" +
				"\n\t\tRead Bytes:\t\t\t\t\t\t {5}" +
				"\n\t\tRead Bitrate:\t\t\t\t         {6}" +
				"\n\t\tAverage Block Read Time (microsec): {7}", m_strTarget, m_nReadPackets, m_nDroppedPackets, m_nOutOfSequence,
				m_nReadBlocks, m_nReadBytes, m_nInputBitrate, m_nAvgBlockTime);
		}

		public void RefreshStats()
		{
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_PACKETS.ToString(), out m_nReadPackets);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BYTES.ToString(), out m_nReadBytes);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString(), out m_nInputBitrate);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_BLOCK_READ_TIME.ToString(), out m_nAvgBlockTime);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BLOCKS.ToString(), out m_nReadBlocks);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_DROPPED_PACKETS.ToString(), out m_nDroppedPackets);
			MediaStatsHandler.StatHandler.GetStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_OUTOFSEQ_PACKETS.ToString(), out m_nOutOfSequence);
		}

		public bool UpdateStat(string strMediaStat, double nUpdateVal, out double nNewVal)
		{
			nNewVal = 0.0;
			return MediaStatsHandler.StatHandler.UpdateStat(m_strTarget, strMediaStat, nUpdateVal, out nNewVal);
		}
		
		public bool GetStat(string strMediaStat, out double nStatVal)
		{
			nStatVal = 0.0;
			return MediaStatsHandler.StatHandler.GetStat(m_strTarget, strMediaStat, out nStatVal);
		}

		~InputStats()
		{
			InternalDispose(false);
		}

		#region IDisposable Members

		protected void InternalDispose(bool fDisposing)
		{		
			lock(this)
			{
				if (!m_fIsDisposed)
				{
					if (fDisposing)
					{

						// Remove the objects from the stats handler.
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_PACKETS.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BYTES.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_BLOCKS.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_DROPPED_PACKETS.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_READ_OUTOFSEQ_PACKETS.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString());
						MediaStatsHandler.StatHandler.RemoveStat(m_strTarget, STAT_COUNTER_TYPE.STATS_AVG_BLOCK_READ_TIME.ToString());
					}
					m_fIsDisposed = true;
				}
			}
		}

		#region IDisposable Members

		private bool m_fIsDisposed = false;
		public void Dispose()
		{
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);

			this.InternalDispose(true);
		}

		#endregion
		#endregion
	}
}
