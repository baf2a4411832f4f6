/*
 * Pairs a sample id with an index; instances sort by nSampleId alone, and CompareTo throws when
 * given null or any other type.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	class SampleChunkIndex : IComparable
	{
		internal SampleChunkIndex()
		{
		}

		internal SampleChunkIndex(uint nSampleID)
		{
			nSampleId = nSampleID ;
		}
	
		///---------
		/// IComparable
		///
		public int CompareTo(object obj)
		{
			SampleChunkIndex  mSCIB = (SampleChunkIndex)obj ;
			return nSampleId.CompareTo(mSCIB.nSampleId) ;
		}

		internal uint	nSampleId;
		internal uint	nIndex ; 
	}
}
