/*
 * Holds one track's fixed media parameters and its running counters. Timescale, sample duration
 * and media types are set once by a constructor and exposed read-only. The track ID, last ID,
 * sample count and the two duration fields can be set and start at zero.
 */
using Galvoza.Core;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording {
	internal class TrackInformation {

		internal TrackInformation( uint nTimescale, ulong sampleDuration, MediaMajorType mediaMajorType, MediaMinorType mediaType ) {
			m_timeScale = nTimescale;
			m_sampleDuration = sampleDuration;
			m_mediaMajorType = mediaMajorType;
			m_mediaMinorType = mediaType;
			m_arrTrackChunkBytes = null;
		}

		/// <summary>
		/// Same as the first constructor, but it also sets the I-frame-only flag, which otherwise
		/// stays false.
		/// </summary>
		internal TrackInformation( uint nTimescale, ulong sampleDuration, MediaMajorType mediaMajorType, MediaMinorType mediaType, bool fIFrameOnly) {
			m_timeScale = nTimescale;
			m_sampleDuration = sampleDuration;
			m_mediaMajorType = mediaMajorType;
			m_mediaMinorType = mediaType;
			m_fIFrameOnly = fIFrameOnly;
		}

		internal uint TrackID {
			get { return m_trackId;}
			set {m_trackId = value;}
		}
		internal bool IFrameOnly {
			get { return m_fIFrameOnly;}
		}
		/// <summary>
		/// There is no setter. The first constructor sets the buffer to null, and the second leaves
		/// the field at its null default.
		/// </summary>
		internal byte[] TrackChunkBuffer {
			get { return m_arrTrackChunkBytes;}
		}
		/// <summary>
		/// Duration and TotalTrackDuration are stored in separate fields, so setting one does not
		/// change the other.
		/// </summary>
		internal ulong Duration {
			get { return m_nDuration;}
			set { m_nDuration = value;}
		}
		internal uint LastID {
			get {return m_nLastId;}
			set  {m_nLastId = value;}
		}
		internal uint SampleCount {
			get {return m_nSampleCount;}
			set {m_nSampleCount = value;}
		}
		internal uint Timescale {
			get {
				return m_timeScale;
			}
		}
		internal ulong SampleDuration {
			get {
				return m_sampleDuration;
			}
		}
		internal MediaMajorType MajorType {
			get {
				return m_mediaMajorType;
			}
		}
		internal MediaMinorType MinorType {
			get {
				return m_mediaMinorType;
			}
		}
		internal ulong TotalTrackDuration {
			get { return m_nTrackDuration;}
			set { m_nTrackDuration = value;}
		}

		public static readonly uint DEFAULT_CHUNK_BUFFER_SIZE = 4096;

		private uint m_trackId;

		private uint m_timeScale;

		private ulong m_sampleDuration;

		private MediaMajorType m_mediaMajorType;

		private MediaMinorType m_mediaMinorType;

		private uint m_nLastId = 0;
		private ulong m_nDuration = 0;
		private uint m_nSampleCount = 0;
		private ulong m_nTrackDuration = 0;
		private byte[] m_arrTrackChunkBytes = null;

		private bool m_fIFrameOnly = false;
	}
}//namespace Galvoza.Core.Media.Recording
