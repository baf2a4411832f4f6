/*
 * Holds a duration with its sample count, elapsed time and index. CompareTo orders by nDuration
 * only, so entries with equal durations compare equal whatever their other fields.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for SampleIDDuration.
	/// </summary>
	class SampleIdDuration : IComparable
	{
		internal SampleIdDuration()
		{
		}


		internal SampleIdDuration(ulong nD)
		{
			nDuration = nD ;
		}


		
		///---------
		/// IComparable
		//
		public int CompareTo(object obj)
		{
			SampleIdDuration  mSID = (SampleIdDuration)obj ;
			return nDuration.CompareTo(mSID.nDuration) ;
		}		
		

		///--------
		/// Members
		///
		internal ulong	nDuration;
		internal uint	nSampleCount;
		internal ulong	nElapsed ;
		internal uint	nIndex ; 
	}
}
