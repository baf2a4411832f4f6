/*
 * Pairs a sort key with a file-table index: SampleFile uses a sample ID as the key, SampleDuration
 * uses a duration offset. CompareTo compares keys only, so sorted collections order these objects
 * by key and ignore the index.
 */
using System;

namespace Galvoza.Core.Media.Recording {
	internal class SampleFile : IComparable {

		internal SampleFile() {
		}
		internal SampleFile( uint nSampleID )  {
			m_nSampleID = nSampleID;
		}
		internal SampleFile( uint nSampleID, uint nFtblIndex ) {
			m_nSampleID = nSampleID;
			m_nFtblIndex = nFtblIndex;
		}
		internal uint SampleID {
			get { return m_nSampleID;}
		}
		internal uint FileTableIndex {
			get { return m_nFtblIndex;}
			set {m_nFtblIndex = value;}
		}

		public int CompareTo( object obj ) {

			// The cast throws for an object of another type, and a null argument fails when its
			// SampleID is read.
			SampleFile otherObj = (SampleFile) obj;

			return ( m_nSampleID.CompareTo( otherObj.SampleID ) );
		}

		private uint m_nSampleID;
		private uint m_nFtblIndex;
	}

	internal class SampleDuration : IComparable {

		internal SampleDuration() {
		}
		internal SampleDuration( ulong nSampleDuration ) {
			m_nSampleDuration = nSampleDuration;
		}
		internal SampleDuration( ulong nSampleDuration, uint nFtblIndex ) {
			m_nSampleDuration = nSampleDuration;
			m_nFtblIndex = nFtblIndex;
		}
		internal ulong SampleDurationOffset {
			get { return m_nSampleDuration;}
		}
		internal uint FileTableIndex {
			get { return m_nFtblIndex;}
			set {m_nFtblIndex = value;}
		}

		public int CompareTo( object obj ) {

			SampleDuration otherObj = (SampleDuration) obj;

			// Equal offsets compare as 0 whatever their file-table indices are.
			return ( m_nSampleDuration.CompareTo( otherObj.SampleDurationOffset ) );
		}

		private ulong m_nSampleDuration;
		private uint m_nFtblIndex;
	}
}
