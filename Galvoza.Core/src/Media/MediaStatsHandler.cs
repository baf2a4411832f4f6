using System;
using System.Collections;

namespace Galvoza.Core.Media
{
	//////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Class MediaStatsHandler.
	/// 
	/// This class defines a singleton that computes statistics from samples
	/// posted by different objects.  Each object may have more than one target.
	/// For each target we can create one or more counters associated with that
	/// target.  For each counter, we need to specify what type of computation is
	/// needed on the counters to produce a meaningful statistics (average,
	/// minimum, maximum, derivative).  The object must also provide sampling
	/// values that are used to update the appropriate counter.
	/// 
	/// For each object, a target is created (i.e. m_strTarget = object name,
	/// object path, object ip address, etc.), and for each target we create 
	/// counters with CreateStat.
	/// </summary>
	//////////////////////////////////////////////////////////////////////////////
	public sealed class MediaStatsHandler
	{
		/// <summary>
		/// The weight of history in UpdateAverage. A larger value makes the average move more
		/// slowly.
		/// </summary>
		public static readonly int AVERAGE_DAMP_FACTOR = 32;		// Window when calculating the average of a counter (lower # == less time evaluated).
		
		public static readonly int STAT_UPDATE_TIME = 500;
		
		#region Private Members.
		private object m_objMutex = new object();					// Thread Synchronization Object
		Hashtable m_statCounters = new Hashtable();					// Statistics counters table.

		/// The private stat handling constructor for a singleton
		private MediaStatsHandler() { }

		/// <summary>
		/// A class that creates a singleton object of this class, but only creates
		/// this singleton once the singleton is requested.
		/// </summary>
		class MediaStatsHandlerCreator
		{
			static MediaStatsHandlerCreator() 
			{
				
			}

			/// <summary>
			/// A nested class's static field is set up on first use of that class, so the singleton
			/// is built the first time StatHandler is read.
			/// </summary>
			internal static readonly MediaStatsHandler m_sgStatHandler = new MediaStatsHandler();
		}

		private MediaCounter GetCounter(string strTarget, string strCounter)
		{
			MediaCounter aCounter;
			// The key is the target and the counter joined by "/". AddCounter and RemoveStat must
			// build the same key.
			string strCounterCreate = strTarget + "/" + strCounter;
			lock (m_objMutex)
			{
				aCounter = m_statCounters[strCounterCreate] as MediaCounter;
			}
			return aCounter;
		}

		private void AddCounter(MediaCounter medCounter)
		{
			string strCounterCreate = medCounter.TargetOwner + "/" + medCounter.CounterName;
			lock (m_objMutex)
			{
				// Indexer assignment replaces any counter already stored under this key, along
				// with its samples.
				m_statCounters[strCounterCreate] = medCounter;
			}
		}
		#endregion

		public static IStatHandler GetStatHandler(IStatHandler [] aStats, STAT_HANDLER_TYPE nHandleType)
		{			
			// Return the first stat handler of targetted type.
			if(aStats != null)
			{
				for (int index = 0; index < aStats.Length; index++)
				{
					// A null entry in the array throws here.
					if (aStats[index].HandlerType == nHandleType)
						return aStats[index];
				}
			}
			return null;
		}
		
		#region Public Methods
		public double GlobalInputBitRate(STAT_CONTEXT_TYPE nCtx)
		{
			double nInputBitrate = 0.0;
			nInputBitrate = CalculateGlobalStat(nCtx, STAT_COUNTER_TYPE.STATS_INPUT_BITRATE.ToString());

			// Take into account the disk bandwidth.
			if (nCtx == STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK)
				nInputBitrate /= 8.0;
			return nInputBitrate;
		}

		/// <summary>
		/// Must compute for this function. Combine the stats from all of the global network context object
		/// handlers that support writing.
		/// </summary>
		public double GlobalSendBitRate
		{
			get
			{
				return CalculateGlobalStat(STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK, STAT_COUNTER_TYPE.STATS_SOUT_SENT_BITRATE.ToString());
			}
		}

		public double GlobalWriteThroughput
		{
			get
			{
				double nDiskWriteBandwithMbps = CalculateGlobalStat(STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK, STAT_COUNTER_TYPE.STATS_WOUT_SENT_BITRATE.ToString());
				// Dividing by 8 turns the summed derivative, which is bits per millisecond, into
				// bytes per millisecond.
				if (nDiskWriteBandwithMbps != 0)
					nDiskWriteBandwithMbps /= 8.0;
				return nDiskWriteBandwithMbps;
			}
		}


		private double CalculateGlobalStat(STAT_CONTEXT_TYPE nCtx, string strCounterName)
		{
			Hashtable hTableStats = null;
			double nTotalStatValue = 0.0;
			lock(m_objMutex)
			{
				// The table is copied under the lock so the loop can run without holding it.
				// GetStat then takes the lock again, once for each counter.
				hTableStats = m_statCounters.Clone() as Hashtable;
			}
			foreach (DictionaryEntry de in hTableStats)
			{
				MediaCounter counter = (MediaCounter)de.Value;
				if (counter.CounterName.Equals(strCounterName))
				{
					double nStat = 0.0;
					// Only handlers flagged as global are summed; all others are skipped.
					if (counter.StatHandler.GlobalHandler)
					{
						// Check whether the specified context & counter exists.
						// then get the stat for the particular counter.
						if (counter.StatHandler.HandlerContext == nCtx &&
							GetStat(counter.TargetOwner, counter.CounterName, out nStat))
							nTotalStatValue += nStat;
					}
				}
			}

			return nTotalStatValue;
		}

		/// <summary>
		/// Obtain a reference to this static class.
		/// </summary>
		public static MediaStatsHandler StatHandler
		{
			get
			{					
				return MediaStatsHandlerCreator.m_sgStatHandler;
			}
		}

		/// <summary>
		/// Exponential moving average: avg 100, new 132 gives (100*31+132)/32 = 101.
		/// </summary>
		public static double UpdateAverage(double nAverage, double nNewValue)
		{
			return ((double)((nAverage * (MediaStatsHandler.AVERAGE_DAMP_FACTOR-1)) + nNewValue)/ AVERAGE_DAMP_FACTOR);
		}

		/// <summary>
		/// This method creates a new MediaStats Counter for the specified stream/file.
		/// For each object (stream/file), you may create many counters (i.e. total packets sent,
		/// total packets dropped, bitrate, etc.).  Each object can be identified by
		/// its target name (which in this case can be origination.destination.port.stream_id.
		/// </summary>
		/// <param name="strTarget">"Key" for hash search, which search for the counter
		/// for the right object when required.</param>
		/// <param name="strMediaStatName">Name of counter (packets, total bytes, bitrate, etc.)
		/// A counter previously created for the same target and name is replaced.</param>
		public void CreateStat(string strTarget, string strMediaStatName, STAT_COMPUTE_TYPE nCompType, IStatHandler statOwner)
		{
			MediaCounter aNewCounter = new MediaCounter(strMediaStatName, strTarget, nCompType, statOwner);
			AddCounter(aNewCounter);
		}

		public MediaCounter GetMediaCounter(string strTarget, string strCtr)
		{
			return GetCounter(strTarget, strCtr);
		}

		public bool UpdateStat(string strTarget, string strCtr, double nUpdateVal, out double nNewVal)
		{
			nNewVal = 0.0;
			MediaCounter aCounter = GetCounter(strTarget, strCtr);
			if (aCounter == null)
				return false;

			// Get the target counter, and update it with the value.
			try
			{
				// Get the counter type of the counter we need to update.
				switch (aCounter.ComputeType)
				{
					/////////////////////////////////////////////////////////	
					// LAST, MIN, MAX -- 
					// For Min and Max, update the counter only if
					// a new minimum/maximum is discovered.
					/////////////////////////////////////////////////////////										
					case STAT_COMPUTE_TYPE.STATS_LAST:		
					case STAT_COMPUTE_TYPE.STATS_MAX:
					case STAT_COMPUTE_TYPE.STATS_MIN:
						// The first update creates a sample that always takes the first value,
						// whatever its sign.
						bool bFirstSample = false;
						if (aCounter.CounterSamples.Count == 0)
						{
							CounterSample aStat1 = new CounterSample();
							aCounter.CounterSamples.Add(aStat1);
							bFirstSample = true;
						}

						if (aCounter.CounterSamples.Count == 1) 
						{
							CounterSample aStat1 = aCounter.CounterSamples[0] as CounterSample;
							if (
								bFirstSample
								||
								aCounter.ComputeType == STAT_COMPUTE_TYPE.STATS_LAST
								||
								(aCounter.ComputeType == STAT_COMPUTE_TYPE.STATS_MAX && aStat1.nValue<nUpdateVal)
								||
								(aCounter.ComputeType == STAT_COMPUTE_TYPE.STATS_MIN && aStat1.nValue>nUpdateVal)
								)
							{
								// When MIN or MAX does not move, nNewVal stays 0 while the method
								// still returns true.
								aStat1.nValue = nUpdateVal;
								aStat1.sampleDate = DateTime.UtcNow;
								nNewVal = aStat1.nValue;
							}
						}
						break;
					/////////////////////////////////////////////////////////
					// AVERAGING.
					/////////////////////////////////////////////////////////	
					case STAT_COMPUTE_TYPE.STATS_AVERAGE:
						if (aCounter.CounterSamples.Count == 0)
						{
							CounterSample aStat1 = new CounterSample();
							aCounter.CounterSamples.Add(aStat1);
						}

						if (aCounter.CounterSamples.Count == 1) 
						{
							CounterSample aStat1 = aCounter.CounterSamples[0] as CounterSample;
							// The running value starts at 0, so early results lean toward zero.
							// After one update of 64 the average is 2.
							aStat1.nValue = MediaStatsHandler.UpdateAverage(aStat1.nValue, nUpdateVal);
							aStat1.sampleDate = DateTime.UtcNow;
							nNewVal = aStat1.nValue;
						}
						break;

					/////////////////////////////////////////////////////////	
					// DERIVATIVE.
					/////////////////////////////////////////////////////////	
					case STAT_COMPUTE_TYPE.STATS_DERIVATIVE:
						// If the calculation is too fast (user specified), skip this sample.
						DateTime nTimeNow = DateTime.UtcNow;
						// LastUpdateTime starts at DateTime.MinValue, so the very first sample is
						// always accepted.
						if (nTimeNow.Ticks - aCounter.LastUpdateTime.Ticks < aCounter.UpdateInterval.Ticks)
							return false;

						// Set the sample time for this new sampling.
						aCounter.LastUpdateTime = DateTime.UtcNow;

						// The raw cumulative value is stored; GetStat turns each pair of samples
						// into a rate.
						CounterSample aNewStat = new CounterSample(nUpdateVal, aCounter.LastUpdateTime);
						aCounter.CounterSamples.Insert(0, aNewStat);
						// Only the two newest samples are kept, because the rate needs exactly
						// two.
						if (aCounter.CounterSamples.Count == 3)
							aCounter.CounterSamples.RemoveAt(2);
						break;

					/////////////////////////////////////////////////////////	
					// COUNTING.
					/////////////////////////////////////////////////////////	
					case STAT_COMPUTE_TYPE.STATS_COUNTER:
						if (aCounter.CounterSamples.Count == 0)
						{
							CounterSample aStat1 = new CounterSample();
							aCounter.CounterSamples.Add(aStat1);
						}

						if (aCounter.CounterSamples.Count == 1) 
						{
							CounterSample aStat1 = aCounter.CounterSamples[0] as CounterSample;
							aStat1.nValue += nUpdateVal;
							aStat1.sampleDate = DateTime.UtcNow;
							nNewVal = aStat1.nValue;
						}
						break;
				}
			}
			catch 
			{
				// Any exception while updating is reported only as false.
				return false;
			}

			return true;
		}

		public void RemoveStat(string strTarget, string strCtr)
		{
			string strCounterRemove = strTarget + "/" + strCtr;
			lock(m_objMutex)
			{
				m_statCounters.Remove(strCounterRemove);
			}
		}
	
		public bool GetStat(string strTarget, string strCtr, out double nVal)
		{
			nVal = 0.0;
			MediaCounter aCounter =  GetCounter(strTarget, strCtr);
			if (aCounter == null)
				return false;
			if (aCounter.CounterSamples.Count == 0)
				return false;
			
			try
			{
				switch(aCounter.ComputeType)
				{
					/////////////////////////////////////////////////////////////////////
					// LAST, MIN, MAX, AVERAGING, COUNTER: 
					// All are calculated instantly, and require a single sample.
					/////////////////////////////////////////////////////////////////////
					case STAT_COMPUTE_TYPE.STATS_LAST:
					case STAT_COMPUTE_TYPE.STATS_COUNTER:
					case STAT_COMPUTE_TYPE.STATS_MAX:
					case STAT_COMPUTE_TYPE.STATS_MIN:
					case STAT_COMPUTE_TYPE.STATS_AVERAGE:
						// These types keep one sample, so index 0 holds the result.
						nVal = (aCounter.CounterSamples[0] as CounterSample).nValue;
						break;
					/////////////////////////////////////////////////////////////////////
					// DERIVATIVE: 
					// We require at least two samples to calculate the derivative.
					// Here, calculate the bitrate based on the counter sample values,
					// based on the difference in sampling time stamp.
					/////////////////////////////////////////////////////////////////////
					case STAT_COMPUTE_TYPE.STATS_DERIVATIVE:
						if (aCounter.CounterSamples.Count < 2)
							return false;
					
						CounterSample cs1 = aCounter.CounterSamples[0]
							as CounterSample;
						CounterSample cs2 = aCounter.CounterSamples[1]
							as CounterSample;
						// Index 0 is newer than index 1, so the change in value is positive for a
						// growing count.
						double nVal1Diff = cs1.nValue - cs2.nValue;
						TimeSpan ts = cs1.sampleDate - cs2.sampleDate;
						// Bytes become bits per millisecond: 125000 bytes over 1000 ms is
						// 1000000/1000 = 1000, which is kbit/s.
						nVal = (nVal1Diff * 8.0) / ts.TotalMilliseconds;
						break;
				}
			} 
			catch 
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
