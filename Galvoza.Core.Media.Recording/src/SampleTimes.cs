/*
 * Holds timing data for a sample id. Ordering uses the exact id, while equality and hashing use
 * the id's bucket, so two instances can be Equal yet unequal under CompareTo.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for SampleTimes.
	/// </summary>
	class SampleTimes : IComparable
	{
		internal SampleTimes()
		{
		}


		// Internal Sample ID
		internal SampleTimes(uint nSampleID)
		{
			nSampleId =	nSampleID ;
		}
	

		// Bucket Index
		public int SampleValue
		{
			get
			{
				// Rounds the id down to a multiple of MediaTrack.DURATION_CACHE_MOD; for a modulus
				// of 100, id 250 gives 200 and ids below 100 give 0.
				uint	nMod = this.nSampleId % MediaTrack.DURATION_CACHE_MOD;
				int			nRetVal = 0 ;

				nRetVal = (int) (this.nSampleId / MediaTrack.DURATION_CACHE_MOD);
				nRetVal = nRetVal > 0 ? (int) (this.nSampleId - nMod) : 0;
				return nRetVal ;
			}
		}
		

		///---------
		/// IComparable
		//
		public int CompareTo(object obj)
		{
			SampleTimes  mST = (SampleTimes)obj ;
			return nSampleId.CompareTo(mST.nSampleId) ;
		}	


		///---------------------
		/// Equality Bucket Logic
		///
		public override int GetHashCode()
		{
			return SampleValue.GetHashCode() ;
		}

		public override bool Equals(object obj)
		{
			SampleTimes mST ;
			if (obj is SampleTimes) // For derived Keys
				mST = obj as SampleTimes ;
			else
				return false ;

			return SampleValue.Equals(mST.SampleValue) ;
		}


		///--------
		/// Members
		///
		internal uint	nSampleId;
		internal uint	nSampleCount;
		internal ulong	nStartTime;
		internal ulong	nDuration;
		internal uint	nTsIndex;
		internal ulong	nElapsed;
	}
}
