/*
 * Pairs a sample id with an index; instances sort by nSampleId alone, and CompareTo throws for
 * null or any other type.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	class SyncSampleIndex : IComparable
	{
		internal SyncSampleIndex()
		{
		}

		internal SyncSampleIndex(uint nSampleID)
		{
			nSampleId = nSampleID ;
		}
	
		///---------
		/// IComparable
		///
		public int CompareTo(object obj)
		{
			SyncSampleIndex  mSIB = (SyncSampleIndex)obj ;
			return nSampleId.CompareTo(mSIB.nSampleId) ;
		}

		internal uint	nSampleId;
		internal uint	nIndex ; 
	}
}
