/*
 * Groups one track's lookup collections: four SortableList instances named for sample IDs,
 * accumulated durations and the file indices that go with each, plus a duration Hashtable. Clear
 * empties all five in one call.
 */
using System.Collections;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.Recording {
	internal class TrackCacheInformation {
		internal Galvoza.Core.Utilities.SortableList SampleIDList {
			get { return m_SampleIDList;}
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so callers change it in place.
		/// </summary>
		internal Galvoza.Core.Utilities.SortableList FileIndexInSampleList {
			get { return m_FileIndexInSampleList;}
		}

		internal Hashtable DurationTable {
			get { return m_DurationTable;}
		}

		internal Galvoza.Core.Utilities.SortableList DurationList {
			get { return m_AccumDurationList;}
		}

		internal Galvoza.Core.Utilities.SortableList FileIndexInDurationList {
			get { return m_FileIndexInDurationList;}
		}

		internal void Clear() {
			m_SampleIDList.Clear();
			m_FileIndexInSampleList.Clear();
			m_DurationTable.Clear();
			m_AccumDurationList.Clear();
			m_FileIndexInDurationList.Clear();
		}

		private Galvoza.Core.Utilities.SortableList m_SampleIDList = new SortableList();
		private Galvoza.Core.Utilities.SortableList m_FileIndexInSampleList = new SortableList();
		/// <summary>
		/// Only this table is wrapped with Hashtable.Synchronized; the lists get no locking here.
		/// </summary>
		private Hashtable m_DurationTable = Hashtable.Synchronized( new Hashtable() );
		private Galvoza.Core.Utilities.SortableList m_AccumDurationList = new SortableList();
		private Galvoza.Core.Utilities.SortableList m_FileIndexInDurationList = new SortableList();
	}
}
