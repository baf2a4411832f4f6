/*
 * Holds one named statistic for a target: its compute type, the owning handler and the samples
 * that MediaStatsHandler updates and reads, stored under the target and counter name joined with a
 * slash.
 */
using System;
using System.Collections;

namespace Galvoza.Core.Media
{
	public class MediaCounter
	{
		string m_strCounterName;		// The Mcounter name.
		string m_strTargetName;			// The Owner of the Mcounter - MUST MATCH m_strTargetName of owner MStats object.
		STAT_COMPUTE_TYPE m_nComputeType;
		/// <summary>
		/// One running sample for most compute types; a derivative keeps the two newest, newest
		/// first.
		/// </summary>
		ArrayList m_arrSamples = new ArrayList();
		TimeSpan m_nUpdateInterval;
		/// <summary>
		/// Starts at DateTime.MinValue with a zero UpdateInterval, so the first derivative sample
		/// is never skipped.
		/// </summary>
		DateTime m_nLastUpdateTime;
		IStatHandler m_statHandler;

		public MediaCounter(string strCounterName, string strTargetName, STAT_COMPUTE_TYPE nComputeType, IStatHandler statHandler)
		{
			m_strCounterName = strCounterName;
			m_strTargetName = strTargetName;
			m_nComputeType = nComputeType;
			m_statHandler = statHandler;
		}

		public string CounterName
		{
			get { return m_strCounterName; }
		}

		public string TargetOwner
		{
			get { return m_strTargetName; }
		}

		public ArrayList CounterSamples
		{
			get { return m_arrSamples; }
		}

		public IStatHandler StatHandler
		{
			get { return m_statHandler; }
		}

		public STAT_COMPUTE_TYPE ComputeType
		{
			get { return m_nComputeType; }
		}

		public TimeSpan UpdateInterval
		{
			get { return m_nUpdateInterval; }
			set { m_nUpdateInterval = value; }
		}

		public DateTime LastUpdateTime
		{
			get { return m_nLastUpdateTime; }
			set { m_nLastUpdateTime = value; }
		}
	}
}
