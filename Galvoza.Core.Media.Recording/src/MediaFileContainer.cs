using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Galvoza.Core.Recording;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	///  A class implementing the IMediaFile interface that provides access
	///  to file recorded in containers as well as providing access to normal
	///  MPEG4 files
	/// </summary>
	public class MediaFileContainer : MediaFile
	{
		protected readonly int PLAYBACKTIMEOUT_MS = 20000;

		protected readonly int MAX_FRAME_INTERVAL = 180000;

		protected Hashtable m_playbackSessions = Hashtable.Synchronized(new Hashtable());

		protected Timer m_tmrPlaybackFiles;

		protected ulong m_nMetaChunkTime = 600;

		private ulong m_nSampleCount;

		private long m_startTime;

	    private ulong m_nDurationSum;

		protected FileStream m_FileContainerStream;

		protected string m_strIndexFileName;

		protected MediaFileTable m_FileTable = MediaFileTable.GetMediaFileTable();

		protected ulong m_nLastTime;

		protected ArrayList m_arrTrakInfo = new ArrayList();

        protected MediaFile m_currentRecordFile;

		protected Hashtable m_trackCache = Hashtable.Synchronized(new Hashtable());

        protected long m_nDrift;

		protected ulong m_nSegmentDuration;

		private bool m_fSavedMeta = false;

		private int m_chunkSuspendCount = 0;

		protected string m_strImportFileName;

	    protected ulong m_nSegmentSize;

        protected WriteState m_writeState;

		protected MediaAtom m_drefAtom;

        protected MediaAtom m_ftblAtom;

        protected MediaAtom m_tinfAtom;

		protected MediaIntegerU32Property m_tkEntryCount;

		protected MediaIntegerU32Property m_trackId;

		protected MediaIntegerU32Property m_trackSampleNumber;

		protected MediaIntegerU32Property m_trackType;

		protected MediaIntegerU32Property m_trackTimescale;

		protected MediaIntegerU16Property m_trakCount;

		protected MediaIntegerU32Property m_dataReferenceCount;

		protected MediaIntegerU32Property m_metaChunkCount;

        protected MediaIntegerU64Property m_trackDuration;

        protected MediaIntegerU32Property m_compressionID;

        protected MediaIntegerU64Property m_fileOffset;

        protected MediaIntegerU32Property m_drefIndex;

        protected MediaIntegerU64Property m_movieDuration;

        protected ulong m_nLastWriteTime;

		protected ulong m_lastCheckTime;

		protected bool m_fInitial = true;

		protected bool m_fDisableThrottle = false;

		protected bool m_fRecording = true;
        
		/// <summary>
		/// Constructor
		/// </summary>
		public MediaFileContainer()
			: base()
		{
			// The default of 600 is taken as seconds and turned into 100 ns ticks, the unit
			// MediaTime.GetAbsTimestamp is compared against in IsMetaTimeComplete. For example,
			// 600 s becomes 6,000,000,000 ticks.
			m_nMetaChunkTime = MediaTime.ConvertTime(m_nMetaChunkTime, 1, 10000000);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nMetaChunkTime"> Amount of time a meta data chunk 
		/// contains </param>
		/// <param name="fDisableThrottle">Disables sample packet throttle</param>
		public MediaFileContainer(ulong nMetaChunkTime, bool fDisableThrottle, string strRecID)
			: base()
		{
			// The caller's meta chunk time is in seconds. It is scaled to 100 ns ticks so it can
			// be compared directly with absolute timestamp differences.
			m_nMetaChunkTime = MediaTime.ConvertTime(nMetaChunkTime, 1, 10000000);
			m_fDisableThrottle = fDisableThrottle;
            m_strRecID = strRecID;
        }

        /// <summary>
        /// Get or Sets the RecID.
        /// </summary>
        /// <value>The unique id.</value>
        public string RecID
        {
            get { return m_strRecID; }
            set { m_strRecID = value; }
        }

		/// <summary>
		/// Read only property gives access to meta file name
		/// </summary>
		public string IndexFileName
		{
			get { return m_strIndexFileName; }
		}

		/// <summary>
		/// Read/Write property to support imported, MPEG4 files
		/// </summary>
		public string ImportFileName
		{
			get { return m_strImportFileName; }
			set { m_strImportFileName = value; }
		}

		public ArrayList TrackList
		{
			get { return m_arrTrakInfo; }
		}

		/// <summary>
		/// Get the associated meta data with the specified track ID
		/// </summary>
		/// <param name="trackId"> TrackId corresponding to teh meta data
		/// info</param>
		/// <returns></returns>
		public string GetMediaConfig(uint trackId)
		{
			string mediaConfig;

			lock(SyncRoot)
			{
				// With no tinf atom, or one with no children, there is no per-track config to
				// return, so null is returned rather than indexing an empty atom.
				if((m_tinfAtom != null)
					&& (m_tinfAtom.ChildCount > 0))
				{
					// The track ID is mapped to its row in the tinf table. An unknown ID throws
					// ArgumentException from GetTrackIDIndex.
					uint nTrackIndex = GetTrackIDIndex(trackId);

					MediaAtom tinfChild = m_tinfAtom[nTrackIndex];

					MediaStringProperty str = (MediaStringProperty) tinfChild["MediaConfig"];

					string strTemp = str.GetValue();

					if(strTemp != null)
					{
						mediaConfig = strTemp;
					}
					else
					{
						mediaConfig = null;
					}
				}
				else
				{
					mediaConfig = null;
				}
			}

			return mediaConfig;
		}

		/// <summary>
		/// Get the associated import file name with the specified track ID
		/// </summary>
		/// <param name="trackId"> TrackId corresponding to teh import file name
		/// </param>
		/// <returns></returns>
		public string GetImportFileName(uint trackId)
		{
			string importFileName;

			lock(SyncRoot)
			{
				// This uses the same guard as GetMediaConfig, so an empty track info table yields
				// null instead of an index failure.
				if((m_tinfAtom != null)
					&& (m_tinfAtom.ChildCount > 0))
				{
					uint nTrackIndex = GetTrackIDIndex(trackId);

					MediaAtom tinfChild = m_tinfAtom[nTrackIndex];

					MediaStringProperty str = (MediaStringProperty) tinfChild["MediaImportFileName"];

					string strTemp = str.GetValue();

					if(strTemp != null)
					{
						importFileName = strTemp;
					}
					else
					{
						importFileName = null;
					}
				}
				else
				{
					importFileName = null;
				}
			}

			return importFileName;
		}

		public override ulong Duration
		{
			get 
			{
				ulong nDuration = 0;

				lock(SyncRoot)
				{
					// While recording, the persisted totals miss the chunk still being written.
					// The live duration is rebuilt as the longest finished track total plus the
					// open record file's duration.
					if ((m_Mode == FileAccess.ReadWrite) || (m_Mode == FileAccess.Write))
					{
						for (int i = 0; i < m_arrTrakInfo.Count; i++)
						{
							TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

							if (trInfo.TotalTrackDuration > nDuration)
							{
								nDuration = trInfo.TotalTrackDuration;
							}
						}

						if (m_currentRecordFile != null)
						{
							nDuration += m_currentRecordFile.Duration;
						}
					}
					else
					{
						// When opened for read only, the stored movie duration is authoritative.
						nDuration = m_movieDuration.GetValue();
					}
				}

				return nDuration;
			}
		}

        /// <summary>
		/// Gets/Sets the pre-alarm mode
		/// </summary>
		public bool PreAlarmMode
		{
			get 
			{
				bool bPreAlarm;
				
				lock(SyncRoot)
				{
					bPreAlarm = m_fPreAlarmMode;
				}

				return bPreAlarm;
			}

			set
			{
				lock(SyncRoot)
				{
					// Leaving pre-alarm mode clears the pre-alarm flag on every segment. Those
					// segments then count as ordinary recording and are no longer the only
					// overwrite candidates. NO_OVERWRITE is never relaxed here.
					if (m_fPreAlarmMode)
					{
						if (!value)
						{
							ClearPreAlramMarkers();

							if (m_wWrap != MediaWrapFlags.NO_OVERWRITE)
							{
								m_wWrap = MediaWrapFlags.OVERWRITE;
							}
						}
					}
					else
					{
						// Entering pre-alarm mode forces a segment break, so samples from before
						// and after the switch never share a segment with different flags.
						if (value)
						{
							ForceNewSegment = true;

							if (m_wWrap != MediaWrapFlags.NO_OVERWRITE)
							{
								m_wWrap = MediaWrapFlags.OVERWRITE;
							}
						}
					}

					m_fPreAlarmMode = value;
				}
			}
		}

	    /// <summary>
		/// Gets the number of segments in pre-alarm mode
		/// </summary>
		public int PreAlarmSegmentCount
		{
			get
			{
				int iPreAlarmSegCount = 0;

				lock(SyncRoot)
				{
					if (m_drefAtom != null)
					{
						// This counts data references whose atom flags carry PRE_ALARM_SEGMENT. It
						// returns 0 when no dref atom is loaded.
						for (uint n = 0; n < m_drefAtom.ChildCount; n++)
						{
							UrlAtom urlAtom = (UrlAtom) m_drefAtom[n];
							
							if ((urlAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) != 0)
							{
								iPreAlarmSegCount++;
							}
						}
					}
				}

				return iPreAlarmSegCount;
			}
		}

		/// <summary>
        /// Method to update video segmentation parameters based on pre-alarm
        /// recording parameters specified in PreNVR.xml file
        /// </summary>
        public void UpdateSegmentationParams()
        {
            lock(SyncRoot)
            {
                // A PreAlarmTime of 0 means no pre-alarm buffering, and the segmentation
                // parameters are left as configured.
                if (PreAlarmTime != 0)
                {
                    uint nMaxSegmentDuration = 0;
                
                    // If pre-alarm time is more than one hour limit the segment duration
                    // to one hour
                    if (PreAlarmTime > PreAlarmLimits.ONE_HOUR)
                    {
                        nMaxSegmentDuration = PreAlarmLimits.ONE_HOUR;

                        // The number of one-hour segments needed to hold the pre-alarm window,
                        // plus one for the segment being written. For example, 7200 s / 3600 = 2,
                        // giving a limit of 3.
                        m_nPreAlarmSegLimit = PreAlarmTime / nMaxSegmentDuration;

                        m_nPreAlarmSegLimit++;

                        // Convert into 90000 Timescale
                        nMaxSegmentDuration = (uint) MediaTime.ConvertTime(nMaxSegmentDuration, 1, 90000);
                    }
                    else
                    {
                        // If pre-alarm time is less than one minute set the segment duration
                        // to one minute
                        if (PreAlarmTime < PreAlarmLimits.ONE_MINUTE)
                        {
                            nMaxSegmentDuration = (uint) MediaTime.ConvertTime(PreAlarmLimits.ONE_MINUTE, 1, 90000);
                        }
                        else
                        {
                            // Convert into 90000 Timescale
                            nMaxSegmentDuration = (uint) MediaTime.ConvertTime(PreAlarmTime, 1, 90000);
                        }

                        // For a pre-alarm window of one hour or less, a single segment spans the
                        // whole window. Two segments are kept: one full and one filling.
                        m_nPreAlarmSegLimit = 2;
                    }

                    // Recalculate chunk per segment bytes and segment limit
                    if (m_nSegmentLimit != int.MaxValue)
                    {
                        // Convert into ulong for better accuracy and since track duration
                        // would already be in this timescale this could be mathematically 
                        // accurate
                        double dMaxDuration = m_nSegmentLimit * m_durationPerSegment;

                        // long.MaxValue as the byte limit means no byte limit, so it is treated as
                        // 0 and the byte budget is not rescaled.
                        ulong nSegLimit = (m_chunkPerSegmentBytes == long.MaxValue) ? 0 : m_chunkPerSegmentBytes;

                        // This is the total byte budget across all segments. It is spread again
                        // over the new segment count below.
                        ulong nChunkValueBytes = m_nSegmentLimit * nSegLimit;

                        // The same total duration is kept but cut into the new segment length. For
                        // example, 10 segments of 600 s at 90 kHz split into 1 h segments gives
                        // 10*54,000,000/324,000,000 = 1 (after truncation).
                        m_nSegmentLimit = (uint) (dMaxDuration / nMaxSegmentDuration);

                        if (m_nSegmentLimit <= 0)
                        {
                            // At least one segment is kept, even when the total span is shorter
                            // than one new segment.
                            m_nSegmentLimit = 1;
                        }
                        else
                        {
                            if (nChunkValueBytes != 0)
                            {
                                // The per-segment byte limit is rescaled so that segments times
                                // bytes still equals the original total budget.
                                m_chunkPerSegmentBytes = nChunkValueBytes / m_nSegmentLimit;
                            }
                        }
                    }

                    // Set the recomputer segment duration
                    m_durationPerSegment = nMaxSegmentDuration;
                }
            }
        }

		/// <summary>
        /// Method that checks if a new meta chunk can be opened based on 
        /// time limit
        /// </summary>
        protected bool IsMetaTimeComplete
        {
            get
            {
                // Both operands are absolute timestamps in 100 ns ticks. The constructor converted
                // m_nMetaChunkTime to the same unit.
                return ((MediaTime.GetAbsTimestamp() - m_nLastTime) >= m_nMetaChunkTime);
            }
        }

		/// <summary>
        /// Method that checks if segment limits has been reached.
        /// </summary>
        protected bool IsSegmentComplete
        {
            get
            {
                bool bIncrement = false;

				lock(SyncRoot)
				{
					// With no open record file there is nothing to measure, so the segment is not
					// complete. Callers test m_currentRecordFile separately.
					if (m_currentRecordFile != null)
					{
						// Force a new segment
						if (m_fForceNewSegment)
						{
							bIncrement = true;
						}

						// Check if the segment has chunk limit
						if ((!bIncrement) && (m_chunkPerSegmentBytes != 0))
						{
							// The bytes of earlier chunks in this segment plus the bytes in the
							// open chunk are compared with the per-segment byte limit.
							bIncrement = ((m_nSegmentSize + GetFileBytes()) >= m_chunkPerSegmentBytes);
						}

						// Check if the segment has a duration limit
						if ((!bIncrement) && (m_durationPerSegment != 0))
						{
							// The same cumulative test is made against the duration limit. Both
							// durations are in the 90 kHz timescale.
							bIncrement = ((m_nSegmentDuration + m_currentRecordFile.Duration) >= m_durationPerSegment);
						}
					}

					// If chunking suspended do not use chunking segmentation
					if (bIncrement && (m_chunkSuspendCount > 0))
					{
						bIncrement = false;
					}
				}
                
                return bIncrement;
            }
        }

        public override uint GetCurrentTrackSampleID(uint nTrackId)
        {
            uint nSampleID;

			lock(SyncRoot)
			{
				if (m_currentRecordFile != null)
				{
					nSampleID = m_currentRecordFile.GetCurrentTrackSampleID(nTrackId);
				}
				else
				{
					// Sample IDs exist only for the chunk currently being recorded.
					throw new InvalidOperationException("Not currently recording!");
				}
			}

			return nSampleID;
        }

		/// <summary>
		/// Method to clear any pre alarm markers
		/// </summary>
		protected void ClearPreAlramMarkers()
		{
			lock(SyncRoot)
			{
				if (m_drefAtom != null)
				{
					// Only the flag is cleared. The segments stay in the dref list and become
					// ordinary overwrite candidates.
					for (uint n = 0; n < m_drefAtom.ChildCount; n++)
					{
						UrlAtom urlAtom = (UrlAtom) m_drefAtom[n];

						if ((urlAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) != 0)
						{
							urlAtom.AtomFlags = (uint) MediaDRefFlags.NO_FLAGS;
						}
					}

					// This resets the count that DoSegmentation compares with m_nPreAlarmSegLimit.
					m_nPreSegmentCount = 0;
				}
			}
		}

		/// <summary>
		/// Method to check whether a given file reference exists in the
		/// dref data structure
		/// </summary>
		/// <param name="strFileName"> Name of the file to check </param>
		/// <returns></returns>
		protected bool CheckIfFileExists(string strFileName)
		{
			lock(SyncRoot)
			{
				if (m_drefAtom != null)
				{
					// This is a linear scan over all data references. Overwrite mode relies on it
					// so that a reused segment file is not listed twice.
					for (uint n = 0; n < m_drefAtom.ChildCount; n++)
					{
						UrlAtom urlAtom = (UrlAtom) m_drefAtom[n];

						MediaStringProperty strPrty = (MediaStringProperty) urlAtom["Location"];
    					
						if (strPrty.GetValue().Equals(strFileName))
						{
							return true;
						}
					}
				}

				return false;
			}
		}


		/// <summary>
        /// Method that caches property fields from the atom hierarchy
        /// </summary>
        protected override void CacheProperties()
        {
            // fFailed starts true and is set to false whenever a mandatory atom or property is
            // missing. The exception below fires on false.
            bool fFailed = true;

            uint Index = 0;

            m_drefAtom = m_RootAtom.FindAtom("dref");

            if (m_drefAtom == null)
            {
                fFailed = false;
            }

            m_ftblAtom = m_RootAtom.FindAtom("ftbl");

            if (m_ftblAtom == null)
            {
                fFailed = false;
            }

            // ftbl.tinf is looked up beneath ftbl, so this line needs m_ftblAtom.
            m_tinfAtom = m_ftblAtom.FindAtom("ftbl.tinf");

            if (m_tinfAtom == null)
            {
                fFailed = false;
            }

            m_tkEntryCount = (MediaIntegerU32Property) m_tinfAtom["EntryCount"];

            if (m_tkEntryCount == null)
            {
                fFailed = false;
            }

            m_TimeScaleProperty = (MediaIntegerU32Property) m_ftblAtom["TimeScale"];

            if (m_TimeScaleProperty == null)
            {
                fFailed = false;
            }

            // The per-track columns (TrackID, CompressionID, TotalDuration) are parallel arrays in
            // the tinf Entries table. Row n describes the same track in every column.
            MediaTableProperty mdiaTable = (MediaTableProperty) m_tinfAtom["Entries"];

            m_trackId = (MediaIntegerU32Property) mdiaTable["TrackID"];

            if (m_trackId == null)
            {
                fFailed = false;
            }

            m_compressionID = (MediaIntegerU32Property) mdiaTable["CompressionID"];

            if (m_compressionID == null)
            {
                fFailed = false;
            }

            m_trackDuration = (MediaIntegerU64Property) mdiaTable["TotalDuration"];

            if (m_trackDuration == null)
            {
                fFailed = false;
            }
			
			// The same Index variable is passed by reference to every FindProperty call that
			// follows.
			m_trackSampleNumber = (MediaIntegerU32Property) m_tinfAtom.FindProperty("tinf.Entries.TotalNumberOfSamples", ref Index);

		    if (m_trackSampleNumber == null)
            {
                fFailed = false;
            }
			
			m_trackType = (MediaIntegerU32Property) m_tinfAtom.FindProperty("tinf.Entries.TrackType", ref Index);
			
			if (m_trackType == null)
            {
                fFailed = false;
            }
			
			m_trackTimescale = (MediaIntegerU32Property) m_tinfAtom.FindProperty("tinf.Entries.TimeScale", ref Index);
			
            if (m_trackTimescale == null)
            {
                fFailed = false;
            }
			
			m_dataReferenceCount = (MediaIntegerU32Property) m_RootAtom.FindProperty("dref.EntryCount", ref Index);
			
			if (m_dataReferenceCount == null)
            {
                fFailed = false;
            }

			m_CreationTime = (MediaIntegerU64Property) m_RootAtom.FindProperty("ftbl.CreationTime", ref Index);
			
			if (m_CreationTime == null)
            {
                fFailed = false;
            }

			m_metaChunkCount = (MediaIntegerU32Property) m_RootAtom.FindProperty("ftbl.EntryCount", ref Index);
			
			if (m_metaChunkCount == null)
            {
                fFailed = false;
            }

            m_movieDuration = (MediaIntegerU64Property) m_RootAtom.FindProperty("ftbl.MovieDuration", ref Index);

            if (m_movieDuration == null)
            {
                fFailed = false;
            }

            m_fileOffset = (MediaIntegerU64Property) m_RootAtom.FindProperty("ftbl.Entries.FileOffset", ref Index);
			
			if (m_fileOffset == null)
            {
                fFailed = false;
            }

            m_drefIndex = (MediaIntegerU32Property) m_RootAtom.FindProperty("ftbl.Entries.DrefIndex", ref Index);
			
			if (m_drefIndex == null)
            {
                fFailed = false;
            }

            m_trakCount = (MediaIntegerU16Property) m_RootAtom.FindProperty("ftbl.TrackCount", ref Index);
			
			if (m_trakCount == null)
            {
                fFailed = false;
            }

            // Any single missing field makes the container unusable, so loading is aborted instead
            // of running with null references.
            if (!fFailed)
            {
                throw new MissingFieldException("A mandatory Atom or property could NOT be found");
            }
        }

        /// <summary>
		/// Method that adds a video track to the file
		/// Called from a record thread
		/// </summary>
		/// <param name="timeScale"> Time scale of video track </param>
		/// <param name="sampleDuration"> Duration of each sample in the track </param>
		/// <param name="videoType"> Type of video to record </param>
		/// <param name="nStartSampleID"> Sample ID to start recording from </param>
		/// <param name="arrData"> Configure data associated with track</param>
		/// <returns> A track id associated with the new track added </returns>
		public override uint AddVideoTrack(uint timeScale, ulong sampleDuration, MediaMinorType videoType, uint nStartSampleID, 
		byte[] arrData, bool fIFrameOnly)
		{
			lock(SyncRoot)
			{
				// The track is registered in memory, in the cache, and in every tinf column. All
				// columns must grow together to stay index-aligned.
				TrackInformation trackInfo = new TrackInformation(timeScale, sampleDuration, MediaMajorType.MMT_VIDEO, videoType, fIFrameOnly);

                trackInfo.LastID = nStartSampleID;

				// Track IDs are handed out as the running track count, so they are 1-based and
				// sequential in the order tracks are added.
				m_trakCount.IncrementValue();

                trackInfo.TrackID = m_trakCount.GetValue() ;

				m_arrTrakInfo.Add(trackInfo);

                TrackCacheInformation trackCache = new TrackCacheInformation();

                // Every track needs a cache entry. Playback and duration lookups index
                // m_trackCache by track ID without a null check.
                m_trackCache.Add(trackInfo.TrackID, trackCache);
				
				// Increment the track entry count and fill the associated fields
				m_tkEntryCount.IncrementValue();
				
				m_trackId.AddValue(trackInfo.TrackID);

				// Meta information for the track is made up of data in the
				// SDP format
				if (arrData != null)
				{
					MediaAtom trakTreeAtom = AddChildAtom(m_tinfAtom, "sdp ");

					MediaStringProperty strahaSdpProp = (MediaStringProperty) trakTreeAtom["MediaConfig"];
					
					// The config bytes are stored as UTF-8 text.
					strahaSdpProp.SetValue(Encoding.UTF8.GetString(arrData));

					if (m_strImportFileName != null)
					{
						strahaSdpProp = (MediaStringProperty) trakTreeAtom["MediaImportFileName"];
							
						// Only the file name is stored, with no directory. MediaFileNames later
						// joins it with the container's base path.
						strahaSdpProp.SetValue(Path.GetFileName(m_strImportFileName));
					}
				}

				// The new track starts with zero samples, zero duration, and the baseline
				// compression ID, keeping each column the same length as TrackID.
				m_trackSampleNumber.AddValue(0x00);

				m_trackTimescale.AddValue(timeScale);

				m_trackType.AddValue((uint) videoType);

				m_trackDuration.AddValue(0);

                m_compressionID.AddValue((uint) MediaCompressionType.COMPRESSOR_BASELINE);

				return trackInfo.TrackID;
			}

		}

		/// <summary>
		/// Method that adds a audio track to the file
		/// Called from a record thread
		/// </summary>
		/// <param name="timeScale"> Time scale of audio track </param>
		/// <param name="mediaType"> Type of audio to record </param>
		/// <param name="nStartSampleID"> Sample ID to start recording from </param>
		/// <param name="arrData"> Configure data associated with track</param>
		/// <returns> A track id associated with the new track added </returns>
		public override uint AddAudioTrack(uint timeScale, ulong sampleDuration, MediaMinorType mediaType, uint nStartSampleID,
		byte[] arrData)
		{
			lock(SyncRoot)
			{
				// This mirrors AddVideoTrack. The difference is that the meta atom is added before
				// the track info is appended, which does not change the resulting layout.
				TrackInformation trackInfo = new TrackInformation(timeScale, sampleDuration, MediaMajorType.MMT_AUDIO, mediaType);

                trackInfo.LastID = nStartSampleID;

				m_trakCount.IncrementValue();

				trackInfo.TrackID = m_trakCount.GetValue() ;

				// Fill in the actual meta data fields
				if (arrData != null)
				{
					MediaAtom trakTreeAtom = AddChildAtom(m_tinfAtom, "sdp ");

					MediaStringProperty strahaSdpProp = (MediaStringProperty) trakTreeAtom["MediaConfig"];
					
					strahaSdpProp.SetValue(Encoding.UTF8.GetString(arrData));

					if (m_strImportFileName != null)
					{
						strahaSdpProp = (MediaStringProperty) trakTreeAtom["MediaImportFileName"];
							
						strahaSdpProp.SetValue(Path.GetFileName(m_strImportFileName));
					}
				}
				
				m_arrTrakInfo.Add(trackInfo);

                TrackCacheInformation trackCache = new TrackCacheInformation();

                m_trackCache.Add(trackInfo.TrackID, trackCache);
				
				m_tkEntryCount.IncrementValue();

				m_trackId.AddValue(trackInfo.TrackID);

				m_trackSampleNumber.AddValue(0x00);

				m_trackTimescale.AddValue(timeScale);

				m_trackType.AddValue((uint) mediaType);

				m_trackDuration.AddValue(0);

                m_compressionID.AddValue((uint) MediaCompressionType.COMPRESSOR_BASELINE);

				return trackInfo.TrackID;
			}

		}

		/// <summary>
		/// Method that adds an entry into the Track ID to sample Id file reference
		/// table
		/// </summary>
		private void AddNewTrackIDEntry()
		{
			ushort trackCount = m_trakCount.GetValue();

			// Each meta chunk gets its own tkid table: one row per track with the track ID, the
			// first sample ID in the chunk, and the chunk duration, which is filled in later by
			// SaveTrackInformation.
			MediaAtom tkIDAtom = AddChildAtom(m_ftblAtom, "tkid");

			MediaIntegerU32Property trkEntryCount = (MediaIntegerU32Property) tkIDAtom["EntryCount"];

			MediaTableProperty trkTable =  (MediaTableProperty) tkIDAtom["Entries"];

			// Picks up field references of the inner Atom
			MediaIntegerU32Property trackId = (MediaIntegerU32Property) trkTable["TrackID"];

			MediaIntegerU32Property startSampleId = (MediaIntegerU32Property) trkTable["StartSampleID"];

            MediaIntegerU64Property duration = (MediaIntegerU64Property) trkTable["Duration"];

			// This relies on m_arrTrakInfo holding exactly trackCount entries, in the same order
			// as the track table.
			for (int x = 0; x < trackCount; x++)
			{
				trkEntryCount.IncrementValue();
				
				TrackInformation trkInfo = (TrackInformation) m_arrTrakInfo[x];

				trackId.AddValue(trkInfo.TrackID);

				// Always increment the sample ID by 1
				startSampleId.AddValue(trkInfo.LastID + 1);

                duration.AddValue(0x00);
			}

		}

		/// <summary>
		/// Method to add meta file reference
		/// </summary>
		/// <param name="strFileName"> Relative file name of the meta data file </param>
		private void AddDataReference(string strFileName)
		{
			lock(SyncRoot)
			{
				// An empty location could not be resolved back to a segment file, so it is
				// rejected before any count changes.
				if ((strFileName == null) || (strFileName == string.Empty))
				{
					throw new ArgumentException("AddDataReference - FileName cannot be null or empty");
				}
				
				// The entry count is bumped before the atom is added, so the count and the child
				// list move together.
				m_dataReferenceCount.IncrementValue();

				MediaAtom urlAtom = AddChildAtom(m_drefAtom, "url ");

				MediaStringProperty locationPrty = null;
				
				// Segments opened in pre-alarm mode are marked so that overwrite and reaping can
				// tell them apart from alarm or post-alarm data.
				if (m_fPreAlarmMode)
				{
					urlAtom.AtomFlags |= (uint) MediaDRefFlags.PRE_ALARM_SEGMENT;
				}
				
				locationPrty = (MediaStringProperty) urlAtom["Location"];
						
				locationPrty.SetValue(strFileName);
			}
		}

		/// <summary>
		/// Returns the sum of durations of all tracks in the tklist table at
		/// a given ID
		/// </summary>
		/// <returns> The sum of all durations in the table </returns>
		private ulong CalculateTkIdDuration()
		{
            uint metaDataChunkCount = m_metaChunkCount.GetValue();
            
			ulong nDuration = 0;
				
			// This sums the tkid Duration column over every meta chunk. With several tracks, each
			// table's Duration property value is used as is.
			for (int x = 0; x < (int) metaDataChunkCount; x++)
            {
				MediaAtom childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", x));

                MediaTableProperty trkTable = (MediaTableProperty) childAtom["Entries"];
					
				MediaIntegerU64Property durationPrty = (MediaIntegerU64Property) trkTable["Duration"];

                nDuration += durationPrty.GetValue();
            }

			return nDuration;
		}

		private void SaveTrackInformation()
		{
			uint nMetaChunkCount = m_metaChunkCount.GetValue();

			// With no open chunk or no chunk rows there is nothing to save. The last tkid table
			// belongs to the open chunk.
			if (m_currentRecordFile != null && nMetaChunkCount > 0)
			{
				nMetaChunkCount--;

				MediaAtom childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nMetaChunkCount));

                MediaTableProperty trkTable = (MediaTableProperty) childAtom["Entries"];
					
				MediaIntegerU64Property durationPrty = (MediaIntegerU64Property) trkTable["Duration"];

				ulong nMovieDuration = 0;

				for (int i = 0; i < m_arrTrakInfo.Count; i++)
				{
					TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

					// LastID is refreshed here so the next chunk's StartSampleID (LastID + 1)
					// continues without a gap.
					trInfo.LastID = m_currentRecordFile.GetCurrentTrackSampleID(trInfo.TrackID);

					// For the last chunk while recording, GetTrackDuration reads the live record
					// file, so the saved duration includes samples written since the last save.
					ulong dur = GetTrackDuration(trInfo.TrackID, childAtom, nMetaChunkCount);

					// Row i of the tkid table and of the tinf duration column both match
					// m_arrTrakInfo[i]. That ordering is relied on here.
					durationPrty.SetValue(dur, i);

					ulong nTotalTrackDuration = trInfo.TotalTrackDuration;

					// TotalTrackDuration covers only closed chunks. The open chunk's duration is
					// added to get the value persisted in tinf.
					nTotalTrackDuration += dur;

					if (nTotalTrackDuration > nMovieDuration)
					{
						nMovieDuration = nTotalTrackDuration;
					}

					m_trackDuration.SetValue(nTotalTrackDuration, i);
				}

				m_movieDuration.SetValue(nMovieDuration);
				
				// Once the meta file exists on disk, only the changed atoms are patched in place:
				// this chunk's tkid table, tinf, and the movie duration field. The rest of the
				// file is not rewritten.
				if (m_fSavedMeta)
				{
					if (m_DiskWriteOp != null)
					{
						m_DiskWriter.EndInvoke(m_DiskWriteOp);
						m_DiskWriteOp = null;
					}

					m_FileContainerStream.Position = (long) childAtom.StartPosition;

					childAtom.WriteAtom();

					m_FileContainerStream.Position = (long) m_tinfAtom.StartPosition;

					m_tinfAtom.WriteAtom();

					m_FileContainerStream.Position = m_movieDuration.FileOffset;
					
					m_movieDuration.Write(this);
				}
			}
		}

        private ulong GetFileBytes()
        {
            ulong nFileBytes = 0;

            if (m_currentRecordFile != null)
            {
                for (int i = 0; i < m_arrTrakInfo.Count; i++)
                {
                    TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

                    // The sum covers every track's bytes in the open chunk's sample data. It is
                    // used for the per-segment byte limit.
                    nFileBytes += m_currentRecordFile[trInfo.TrackID].SegmentBytes;
                }
            }

            return nFileBytes;
        }

	    private void OnNewMetaDataChunk(bool fNewSegment, out ulong nRemovedDuration, out bool fFromStart)
		{
            string strFileName = null;

			nRemovedDuration = 0;

			// default set fromstart to false;
			fFromStart = false;

			// Save the time of the meta data chunk start time
			m_nLastTime = MediaTime.GetAbsTimestamp();

			// Update DREF Field of the currently opened meta data chunk file
			// if one is indeed open
			if (m_currentRecordFile != null)
			{
				// The chunk being closed is saved without writing meta. Its size and duration are
				// then folded into the running segment totals before it is dropped.
				SaveFile(false, false);
                m_nSegmentSize += GetFileBytes();
				m_nSegmentDuration += m_currentRecordFile.Duration;

				//increment the track duration for each track 
				for (int i = 0; i < m_arrTrakInfo.Count; i++)
				{
					TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

					// Per-track totals must include the closed chunk before the next chunk's
					// durations start counting from zero.
					trInfo.TotalTrackDuration += m_currentRecordFile.GetTrackDuration(trInfo.TrackID);
				}

				// Remove Oldest meta data record only if the segment is complete
                if (fNewSegment)
				{
					if (m_wWrap != MediaWrapFlags.NO_OVERWRITE)
					{
						nRemovedDuration = RemoveOldestFileInformation(out fFromStart);
					}
				}

				m_currentRecordFile.Flush();

				// Remove record file from cache
				m_FileTable.CloseMediaFile(m_currentRecordFile);

				m_currentRecordFile = null;
			}

			if (fNewSegment)
			{
				// Create meta file with a new name		
				CreateNewSegmentFiles();

				if (m_wWrap == MediaWrapFlags.NO_OVERWRITE)
				{
					AddDataReference(Path.GetFileName(m_BaseStream.Name));
				}
				else
				{
					// Check if segment file name is already in the dref list
					// This can happen if we are overwriting segments
					if (!CheckIfFileExists(Path.GetFileName(m_BaseStream.Name)))
					{
						AddDataReference(Path.GetFileName(m_BaseStream.Name));
					}
				}
				
				// The running segment totals restart for the fresh segment files.
				m_nSegmentDuration = 0;
				
				m_nSegmentSize = 0;
			}

			m_currentRecordFile = new MediaFile();

			// Each meta chunk is appended at the end of the segment's .csm file. Its byte offset
			// there is stored in ftbl and identifies it.
			m_BaseStream.Seek(0, SeekOrigin.End);

			long nFoffset = m_BaseStream.Length;

			strFileName = CreateInMemoryMediaName(m_BaseStream.Name, (ulong) nFoffset);
									
			m_currentRecordFile.Create(m_BaseStream, (ulong) nFoffset, MediaSegmentationType.EXTERNAL, 0, 0, 
				0, 0, m_ChunkUnits, m_ChunkValue, strFileName);

            m_currentRecordFile.Timescale = Timescale;

			for (int n = 0; n < m_arrTrakInfo.Count; n++)
			{
				TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[n];

				uint nNewTrackId = 0;
								
				switch(trInfo.MajorType)
				{
					case MediaMajorType.MMT_VIDEO:
						// Every chunk re-declares all tracks, starting from LastID so sample IDs
						// run on across chunks. The record file assigns new IDs, which replace
						// TrackID in m_arrTrakInfo.
						nNewTrackId = m_currentRecordFile.AddVideoTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType,
							trInfo.LastID, trInfo.TrackChunkBuffer, trInfo.IFrameOnly, m_strImportFileName != null);
					
					break;

					case MediaMajorType.MMT_AUDIO:
						nNewTrackId = m_currentRecordFile.AddAudioTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType, 
							trInfo.LastID, trInfo.TrackChunkBuffer, m_strImportFileName != null);							
					break;

					default :
						break;
				}

				trInfo.TrackID = nNewTrackId;
			}

            // All chunks of a segment share the segment's .bin sample file.
            m_currentRecordFile.AddNewSampleFileInformation(m_sampleFile, m_strCurrentSampleFileUrl);
               
			//save the meta atom information in ftbl 
			m_fileOffset.AddValue((ulong)nFoffset);

			m_drefIndex.AddValue(m_segmentPointer);

			AddNewTrackIDEntry();

			// Bump up segment count
			m_metaChunkCount.IncrementValue();

			// The record file is registered with the file table even when the save throws, so it
			// can still be found and closed later.
			try
			{
				SaveFile(false, true);
			}
			finally
			{
				m_FileTable.AddMediaFile(m_currentRecordFile);
			}
		}

		private void OpenLastSegmentFiles()
		{
			// Create the meta data file
			string strFileName = null;

			string strSampleFileName = null;
			
			// Get sample file name
			strFileName = m_strFileName + " " + m_segmentPointer.ToString() + ".bin";

			// Get main file name
			strSampleFileName = m_strFileName + " " + m_segmentPointer.ToString() + ".csm";
						
			// Create meta file
			m_BaseStream = new FileStream(strSampleFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

			// Get the relative sample file name
			string strName = Path.GetFileName(strFileName);

			string strRelURL = "file://" + strName;
										
			// Open the media samples file
			m_sampleFile = new FileStream(strFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

            // The segment's existing sample bytes seed the byte-limit count, so the byte limit
            // still applies after a restart.
            m_nSegmentSize = (ulong) m_sampleFile.Length;                                
			
			m_strCurrentSampleFileUrl = strRelURL;
		}

		private void CreateNewSegmentFiles()
		{
			// Create the meta data file
			string strFileName = null;

			// An import records against the imported file itself, so no .bin is named or created
			// for it.
			if (m_strImportFileName == null)
			{
				strFileName = m_strFileName + " " + m_segmentPointer.ToString() + ".bin";
			}
			else
			{
				strFileName = m_strImportFileName;
			}

			string strSampleFileName = m_strFileName + " " + m_segmentPointer.ToString() + ".csm";
			
			if (m_BaseStream != null)
			{
				// The previous segment's streams are closed before the new ones are created.
				// Reusing a segment number reopens the same path.
				m_BaseStream.Close();

				m_BaseStream = null;
			}

			// Create meta file
			m_BaseStream = new FileStream(strSampleFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

			// Get the relative sample file name
			string strName = Path.GetFileName(strFileName);

			string strRelURL = "file://" + strName;
			
			if (m_sampleFile != null)
			{
				m_sampleFile.Close();

				m_sampleFile = null;
			}

			// With an import, m_sampleFile stays null and the URL points at the import file.
			if (m_strImportFileName == null)
			{			
				// Create the media samples file
				m_sampleFile = new FileStream(strFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
			}

			m_strCurrentSampleFileUrl = strRelURL;
		}

		private void CloseMetaChunkFiles(string strFileName)
		{
			// Any playback session still holding the chunk that is about to be removed drops it.
			// uint.MaxValue marks that no file index is loaded.
			lock (m_playbackSessions.SyncRoot)
			{
                foreach (DictionaryEntry sessionTable in m_playbackSessions)
                {
					PlaybackFiles pbFiles = (PlaybackFiles) sessionTable.Value;
					
					if ((pbFiles.CurrentPlaybackFile != null) && (pbFiles.CurrentPlaybackFile.FileName.Equals(strFileName)))
					{
						m_FileTable.CloseMediaFile(pbFiles.CurrentPlaybackFile);

						pbFiles.CurrentPlaybackFile = null;

						pbFiles.CurrentFileIndex = uint.MaxValue;
					}
                }
			}
		}

		public TimeSpan ReapRecordingMetaData(DateTime reapDT)
		{
			lock (SyncRoot)
			{
				DateTime creationTime = new DateTime((long)CreationTime);

				// Nothing is reaped while chunking is suspended, while still recording, when the
				// recording has no length, or when segments are unlimited.
				if ((m_chunkSuspendCount > 0) ||
					(m_fRecording == true) ||
					(CreationTime >= EndTime) ||
					(m_nSegmentLimit == int.MaxValue))
				{
					return new TimeSpan(0);
				}

				// DateTime.MaxValue means "use the retention window". That is the current time
				// minus segment count times segment duration. For example, 24 segments of 1 h reap
				// data older than 24 h.
				if (DateTime.MaxValue == reapDT)
				{
					ulong nSegDur = (m_durationPerSegment * m_nSegmentLimit);
					// The segment span is in 90 kHz units and is scaled to 100 ns ticks for
					// TimeSpan.
					long durTick = (long) MediaTime.ConvertTime(nSegDur, 90000, 10000000);
					TimeSpan ts = new TimeSpan(durTick);
					reapDT = DateTime.UtcNow.Subtract(ts);
				}

				if (creationTime < reapDT)
				{
					DateTime time = ReapUntilTime(reapDT);
					// The result is how much time was cut from the front of the recording.
					return time - creationTime;
				}
	
				return new TimeSpan(0);
			}
		}

		private DateTime ReapUntilTime(DateTime reapTime)
		{
			lock (SyncRoot)
			{
				DateTime creationTime;

				uint trackCount = m_trakCount.GetValue();
					
				// Perform Media gap events if required
				// If required look if we can remove meta data chunks that have NO Alarm, since
				// all alarm segments i.e segments containing a alarm are marked as PreAlarm (i,e kept around forever)
				// so remove them first if we have meta data chunks with no alarm as PreAlarm
				do
				{
					uint nMetaDataSegPointer = 0;
					ulong nRemovedDuration = 0;
					ulong nChunkDuration = 0;
					ulong duration;

					uint segmentPointer = 0;

					TrackInformation trInfo = null;

					// Get the sample number associated with the segment pointer
					nMetaDataSegPointer = m_drefIndex.GetValue();

					// Get path name from meta chunk reference
					string strMediaFileName = GetFileLocation(0);

					uint n;

					// Remove track information
					while (m_metaChunkCount.GetValue() > 0)
					{
						// Chunks are grouped by segment. The first row with a different dref index
						// begins the next segment and ends this pass.
						if (m_drefIndex.GetValue(segmentPointer) != nMetaDataSegPointer)
						{
							break;
						}

						string strMetaFileName = CreateInMemoryMediaName(strMediaFileName, m_fileOffset.GetValue(segmentPointer));

						CloseMetaChunkFiles(strMetaFileName);

						MediaAtom childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", segmentPointer));

						MediaTableProperty trkTable = (MediaTableProperty) childAtom["Entries"];

						MediaIntegerU32Property trkIdProp = (MediaIntegerU32Property) trkTable["TrackID"];

						MediaIntegerU32Property sampleIdProp = (MediaIntegerU32Property) trkTable["StartSampleID"];

						nChunkDuration = 0;
						
						for (n = 0; n < trackCount; n++)
						{
							uint nMetaTrackId = trkIdProp.GetValue(n);

							// Passing ftbl index 0 selects the stored duration from the tkid table
							// and not the live record duration. Only the last index reads the live
							// record file.
							duration = GetTrackDuration(nMetaTrackId, childAtom, 0);
                            
							// Track the maximum duration removed
							if (duration > nChunkDuration)
							{
								nChunkDuration = duration;
							}
							
							// Get track information index corresponding to 
							// the to-be-deleted meta table
							uint nTrackIndex = GetTrackInformationIndex(nMetaTrackId);

							trInfo = (TrackInformation) m_arrTrakInfo[(int)nTrackIndex];
							
							// Update total duration of track
							trInfo.TotalTrackDuration -= duration;

							// Update the movie duration
							ulong nMovieDuration = m_trackDuration.GetValue(nTrackIndex);

							nMovieDuration -= duration;

							m_trackDuration.SetValue(nMovieDuration, (int) nTrackIndex);
							
							// Find the next meta table and its start sample ID
							MediaAtom nextPtr = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", segmentPointer+1));

							// For the last remaining table, the whole stored sample count of the
							// track is taken off. Otherwise the count is the gap between this
							// chunk's start sample ID and the next one's.
							if (nextPtr == null)
							{
								// This a the last table. Get number of samples of the track to update 
								// track information
								UpdateTrackSampleCount(nMetaTrackId, 
									m_trackSampleNumber.GetValue(GetTrackIDIndex(nMetaTrackId)), false);
							}
							else
							{
								MediaTableProperty nextTable = (MediaTableProperty) nextPtr["Entries"];

								MediaIntegerU32Property nextSampleIdProp = (MediaIntegerU32Property) nextTable["StartSampleID"];

								// For example, start IDs 500 and 800 mean this chunk held 300
								// samples of that track.
								uint nSampleID = nextSampleIdProp.GetValue(n) - 
																sampleIdProp.GetValue(n);

								UpdateTrackSampleCount(nMetaTrackId, nSampleID, false);
							}
                        }

						// Increment segmentPointer
						segmentPointer++;

						// Reduce track duration by this amount
						m_metaChunkCount.DecrementValue();

						nRemovedDuration += nChunkDuration;
					}

					// Compute max track duration
					ulong nMaxDuration = 0;
									
					// The movie duration is recomputed as the longest remaining track duration.
					for (uint n1 = 0; n1 < m_trackDuration.Count; n1++)
					{
						ulong duration1 = m_trackDuration.GetValue(n1);

						if (duration1 > nMaxDuration)
						{
							nMaxDuration = duration1;
						}
					}

					m_movieDuration.SetValue(nMaxDuration);
					
					// Remove dref and fileOffset properties
					m_drefIndex.Erase(0, segmentPointer); 

					m_fileOffset.Erase(0, segmentPointer);

					// Remove tkid tables as well *if* we are not doing a forward
					// GOP search
					m_ftblAtom.DeleteChildRange("tkid[0]", (int) segmentPointer);

					// rename file name to new starting position
					// Update CreationTime by duration value 
					long nNewCT = (long) (MediaTime.ConvertTime(nRemovedDuration, 90000, 10000000) + CreationTime);
						
					CreationTime = (ulong) nNewCT;

                    creationTime = new DateTime(nNewCT);

					nRemovedDuration = 0;
					
					// Builld new segment name
					strMediaFileName = m_strFileName + " " + nMetaDataSegPointer.ToString() + ".bin";;

					try
					{
						// Deletion failures are ignored. The index entries are already gone, so
						// the files are no longer reachable from the container.
						File.Delete(strMediaFileName);
					}
					catch 
					{
					}
					
					// Build the meta file name
					strMediaFileName = m_strFileName + " " + nMetaDataSegPointer.ToString() + ".csm";

					// Delete old meta file
					try
					{
						File.Delete(strMediaFileName);
					}
					catch
					{
					}

					// Get dref atom
					UrlAtom urlAtom = (UrlAtom) m_drefAtom[nMetaDataSegPointer - 1];

					// Clear pre-alarm flag
					urlAtom.AtomFlags = (uint) MediaDRefFlags.NO_FLAGS;

				} while ((creationTime < reapTime) && (m_metaChunkCount.GetValue() > 0));

				// Cached per-track offsets refer to ftbl indices that have now shifted, so every
				// cache is cleared.
				lock(m_trackCache.SyncRoot)
				{
                    foreach (DictionaryEntry cacheVal in m_trackCache)
                    {
                        TrackCacheInformation trackCache = (TrackCacheInformation) cacheVal.Value;

                        trackCache.Clear();
                    }
				}

				return creationTime;
			}
		}

		/// <summary>
		/// Method to insert a media gap packet and write it out to record file
		/// </summary>
		/// <param name="nFtblIndex"> 
		/// Index in ftblIndex where media gap has to be inserted
		/// </param>
		/// <param name="nLossDuration"> 
		/// Duration of loss
		/// </param>
		private void WriteMediaGapPacket(uint nFtblIndex, long nLossDuration)
		{
			// This opens the segment that holds ftbl row nFtblIndex and appends a new chunk to it.
			// The chunk holds only a loss marker spanning the removed time.
			string strMetaFileName = GetFileLocation(nFtblIndex);

			// Build the sample file name
			string strMediaFileName = System.IO.Path.Combine(m_strBaseFilePath, System.IO.Path.GetFileNameWithoutExtension(strMetaFileName) + ".bin");

			// Create a new record file
			FileStream BaseStream = new FileStream(strMetaFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
			
			FileStream sampleFile = new FileStream(strMediaFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

			MediaFile mMediaFile = new MediaFile();

			// Start appending data onto the end of the meta data file
			BaseStream.Seek(0, SeekOrigin.End);

			sampleFile.Seek(0, SeekOrigin.End);

			long nFoffset = BaseStream.Length;
			
			string strFileName = CreateInMemoryMediaName(BaseStream.Name, (ulong) nFoffset);

			mMediaFile.Create(BaseStream, (ulong) nFoffset, MediaSegmentationType.EXTERNAL, 0, 0, 
				0, 0, m_ChunkUnits, m_ChunkValue, strFileName);

            mMediaFile.Timescale = Timescale;
            
            uint[] nSampleIds = new uint[m_arrTrakInfo.Count];

			for (int n = 0; n < m_arrTrakInfo.Count; n++)
			{
				TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[n];

				uint nNewTrackId = 0;

				// Get Last Recorded Sample
				MediaFile recordFile = GetMediaFile(strMetaFileName, nFtblIndex);

				// Get last sample of the track
				uint nFirstSampleID = recordFile.GetFirstTrackSampleID(trInfo.TrackID); 

				uint nSamples = recordFile.GetTrackNumberOfSamples(trInfo.TrackID); 

				// For example, first ID 500 with 300 samples ends at 799.
				uint nLastSampleID = nFirstSampleID + nSamples - 1;

				nSampleIds[n] = nLastSampleID;

				m_FileTable.CloseMediaFile(recordFile);

				switch(trInfo.MajorType)
				{
					case MediaMajorType.MMT_VIDEO:
						nNewTrackId = mMediaFile.AddVideoTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType,
							nLastSampleID, trInfo.TrackChunkBuffer, trInfo.IFrameOnly, m_strImportFileName != null);

					break;

					case MediaMajorType.MMT_AUDIO:
						nNewTrackId = mMediaFile.AddAudioTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType,
							nLastSampleID, trInfo.TrackChunkBuffer, m_strImportFileName != null);
						
						break;

					default :
						break;
				}
			}

			string strName = Path.GetFileName(strMediaFileName);

			string strRelURL = "file://" + strName;

            mMediaFile.AddNewSampleFileInformation(sampleFile, strRelURL);
               
			// The new row goes right after nFtblIndex, in the same segment (same dref index),
			// keeping ftbl order chronological.
			m_fileOffset.InsertValue((ulong)nFoffset, nFtblIndex + 1);

			m_drefIndex.InsertValue(m_drefIndex.GetValue(nFtblIndex), nFtblIndex + 1);

			ushort trackCount = m_trakCount.GetValue();

			// The tkid atom insert position is one past the ftbl row index. The columns inserted
			// above use nFtblIndex + 1.
			MediaAtom tkIDAtom = InsertChildAtom(m_ftblAtom, "tkid", nFtblIndex + 1 + 1);

			MediaIntegerU32Property trkEntryCount = (MediaIntegerU32Property) tkIDAtom["EntryCount"];

			MediaTableProperty trkTable =  (MediaTableProperty) tkIDAtom["Entries"];

			// Picks up field references of the inner Atom
			MediaIntegerU32Property trackId = (MediaIntegerU32Property) trkTable["TrackID"];

			MediaIntegerU32Property startSampleId = (MediaIntegerU32Property) trkTable["StartSampleID"];

            MediaIntegerU64Property duration = (MediaIntegerU64Property) trkTable["Duration"];

			for (int x = 0; x < trackCount; x++)
			{
				trkEntryCount.IncrementValue();

				TrackInformation trkInfo = (TrackInformation) m_arrTrakInfo[x];

				trackId.AddValue(trkInfo.TrackID);

				// The gap chunk starts one past each track's last sample ID in the preceding
				// chunk.
				startSampleId.AddValue(nSampleIds[x] + 1);

                duration.AddValue(0x00);
			}

			m_metaChunkCount.IncrementValue();

            // Add the amount of time lost to the last track duration in the tk table
            duration.SetValue(duration.GetValue() + (ulong)nLossDuration);

            // Write loss packet out
			WriteLossEventPacket(mMediaFile, nLossDuration);

            // The gap chunk is saved and closed right away. It is not the active record file.
            mMediaFile.SaveFile(true, true);

			mMediaFile.Close();
		}

		/// <summary>
		/// Gets the accumulative track duration for recording segments
		/// that has not been included in the pre-alarm
		/// </summary>
		/// <param name="nTrackId"> Track id to check for duration </param>
		/// <returns> Duration in track time scale </returns>
		private ulong GetTrackPostAlarmRecordingLength(uint nTrackId)
		{
			ulong nPostAlarmDuration = 0;

			lock(SyncRoot)
			{
				for (uint i = 0; i < m_drefIndex.Count; i++)
				{
					uint nDrefId = m_drefIndex.GetValue(i);

					// dref indices are 1-based. Only segments without the pre-alarm flag count
					// towards post-alarm length.
					UrlAtom urlAtom = (UrlAtom) m_drefAtom[nDrefId - 1];

					if ((urlAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) == 0)
					{
						nPostAlarmDuration += GetTrackDuration(i, nTrackId);
					}
				}
			}

			return nPostAlarmDuration;
        }

		/// <summary>
		/// Method to remove oldest meta data chunk from all tables
		/// </summary>
		private ulong RemoveOldestFileInformation(out bool fFromStart)
		{
			lock (SyncRoot)
			{
				// Get the sample number associated with the segment pointer
				ulong nRemovedDuration = 0;

				TrackInformation trInfo = null;

				ulong nDuration;

				ulong nChunkDuration = 0;

				uint nMetaDataSegPointer;

				uint segmentPointer = 0;

				uint nCurrentPointer = 0;

				fFromStart = false;
				
				// Find the segment that is about to be overwritten - 
				// If pre-alarm mode only overwrite pre-alarm segments
				do
				{
					nMetaDataSegPointer = m_drefIndex.GetValue(segmentPointer);

					if (m_fPreAlarmMode)
					{
						UrlAtom urlAtom = (UrlAtom) m_drefAtom[nMetaDataSegPointer - 1];

						// Is the current segment pointer representing a pre alarm segment
						if ((m_wWrap & MediaWrapFlags.PRE_ALARM_ONLY) != 0)
						{
							// Look for a segment that is flagged as pre-alarm
							if ((urlAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) == 0)
							{
								segmentPointer++;

								continue;
							}
							else
							{
								m_segmentPointer = nMetaDataSegPointer;

								break;
							}
						}
						else 
						{
							// Outside pre-alarm-only wrap, a segment is removed only if it is the
							// oldest one. Anything else leaves the data alone and returns 0.
							if (nMetaDataSegPointer == m_segmentPointer)
							{
								break;
							}
							else
							{
								// If we have exceeded the maximum of the segment pointer return
								// with removed duration as 0
								return nRemovedDuration;
							}
						}
					}

					if (nMetaDataSegPointer == m_segmentPointer)
					{
						break;
					}

					// The oldest segment is not the one to be overwritten, nothing removed
					return nRemovedDuration;

				} while(segmentPointer < m_drefIndex.Count);
				
				// No pre-alarm segment was found, so nothing is removed.
				if (segmentPointer == m_drefIndex.Count)
				{
					return 0;	
				}
				
				// Get path name from meta chunk reference
                uint trackCount = m_trakCount.GetValue();

				nCurrentPointer = segmentPointer;

				// Removing from the start of the file
				fFromStart = (segmentPointer == 0);

				string strMediaFileName = GetFileLocation(nCurrentPointer);

				uint n;

				// Remove track information
				while (m_metaChunkCount.GetValue() > 0)
				{
					// Only consecutive rows of the chosen segment are removed. The first row from
					// another segment ends the run.
					if (m_drefIndex.GetValue(nCurrentPointer) != nMetaDataSegPointer)
					{
						break;
					}

					string strMetaFileName = CreateInMemoryMediaName(strMediaFileName, m_fileOffset.GetValue(nCurrentPointer));

					CloseMetaChunkFiles(strMetaFileName);

					MediaAtom childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nCurrentPointer));

					MediaTableProperty trkTable = (MediaTableProperty) childAtom["Entries"];

					MediaIntegerU32Property trkIdProp = (MediaIntegerU32Property) trkTable["TrackID"];

					MediaIntegerU32Property sampleIdProp = (MediaIntegerU32Property) trkTable["StartSampleID"];

					nChunkDuration = 0;
					
					for (n = 0; n < trackCount; n++)
					{
						uint nMetaTrackId = trkIdProp.GetValue(n);

						nDuration = GetTrackDuration(nMetaTrackId, childAtom, 0);
                            
						// Get track information index corresponding to 
						// the to-be-deleted meta table
						uint nTrackIndex = GetTrackInformationIndex(nMetaTrackId);

						trInfo = (TrackInformation) m_arrTrakInfo[(int)nTrackIndex];
							
						// If removing from the start of the file then
						// update the track duration and remove the associated
						// track duration from the movie header
						if (fFromStart)
						{
							// Update total duration of track
							trInfo.TotalTrackDuration -= nDuration;

							// Update the movie duration
							ulong nMovieDuration = m_trackDuration.GetValue(nTrackIndex);

							nMovieDuration -= nDuration;

							m_trackDuration.SetValue(nMovieDuration, (int) nTrackIndex);
						}

						// Track the maximum duration removed
						if (nDuration > nChunkDuration)
						{
							nChunkDuration = nDuration;
						}
							
						// Find the next meta table and its start sample ID
						MediaAtom nextPtr = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nCurrentPointer+1));

						// For the newest table, the sample count runs up to the live record file's
						// next sample ID.
						if (nextPtr == null)
						{
							if (m_currentRecordFile != null)
							{
								// This a the last table. Get next sample ID for last track
								uint nStartSampleID = m_currentRecordFile.GetCurrentTrackSampleID(nMetaTrackId) + 1;

								// Compute sample ID offset
								uint nSampleIDOffset = nStartSampleID - sampleIdProp.GetValue(n);

								// Removed sample counts are collected per track and applied once
								// after all rows are gone.
								trInfo.SampleCount += nSampleIDOffset;								
							}
						}
						else
						{
							MediaTableProperty nextTable = (MediaTableProperty) nextPtr["Entries"];

							MediaIntegerU32Property nextSampleIdProp = (MediaIntegerU32Property) nextTable["StartSampleID"];

							uint nSampleID = nextSampleIdProp.GetValue(n) - 
																sampleIdProp.GetValue(n);

							trInfo.SampleCount += nSampleID;
						}
                    }

					// Increment segment pointer
					nCurrentPointer++;

					// Reduce track duration by this amount
					m_metaChunkCount.DecrementValue();

					nRemovedDuration += nChunkDuration;
				}
					
				// Remove dref and fileOffset properties
				m_drefIndex.Erase(segmentPointer, nCurrentPointer - segmentPointer); 

				m_fileOffset.Erase(segmentPointer, nCurrentPointer - segmentPointer);

                // Remove tkid tables as well *if* we are not doing 
                // a forward GOP search
                m_ftblAtom.DeleteChildRange(string.Format("tkid[{0}]", segmentPointer),
                                                    (int) (nCurrentPointer - segmentPointer));
				
	            // Update track information sample counts
				for (n = 0; n < m_arrTrakInfo.Count; n++)
				{
					trInfo = (TrackInformation) m_arrTrakInfo[(int)n];

					// This subtracts the collected counts from each track's stored sample total,
					// then resets the collector for the next removal.
					UpdateTrackSampleCount(trInfo.TrackID, trInfo.SampleCount, false);

					trInfo.SampleCount = 0;
				}
					
				// Compute movie duration from the start of the file
				if (fFromStart)
				{
					ulong nMaxDuration = 0;
									
					for (uint i = 0; i < m_trackDuration.Count; i++)
					{
						ulong nNewDuration = m_trackDuration.GetValue(i);

						if (nNewDuration > nMaxDuration)
						{
							nMaxDuration = nNewDuration;
						}
					}

					m_movieDuration.SetValue(nMaxDuration);
				}
				else
				{
					// Write Media Gap packet prior to the delete sample portion 
					// of the file                    
					WriteMediaGapPacket(segmentPointer - 1, (long) nRemovedDuration);
				}

				// The ftbl indices have shifted, so cached offsets are no longer valid.
				lock(m_trackCache.SyncRoot)
				{
                    foreach (DictionaryEntry cacheVal in m_trackCache)
                    {
                        TrackCacheInformation trackCache = (TrackCacheInformation) cacheVal.Value;

                        trackCache.Clear();
                    }
				}

				return nRemovedDuration;
			}
		}
		

		private uint GetTrackInformationIndex(uint nTrackId)
		{
			for (int i = 0; i < m_arrTrakInfo.Count; i++)
			{
				TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

				if (trInfo.TrackID == nTrackId)
				{
					return (uint) i;
				}
			}

			// This is thrown when the ID is not in m_arrTrakInfo, for example after a chunk switch
			// replaced the track IDs.
			throw new ArgumentException("GetTrackInformationIndex: Invalid Track ID Supplied");
		}

		/// <summary>
		/// Method to create new media file
		/// </summary>
		private void CreateNewMediaFileSegment(out ulong nDuration, out bool fFromStart)
		{
			OnNewMetaDataChunk(true, out nDuration, out fFromStart);
		}

		/// <summary>
		/// Method that inserts a media packet signifying loss of data
		/// </summary>
		/// <param name="mdiaFile"> Record file object into which loss is written
		/// </param>
		/// <param name="nLossDuration"> Amount of time lost </param>
		private void WriteLossEventPacket(MediaFile mdiaFile, long nLossDuration)
		{
			// One frame accumulates a packet per track. Each track's sample is written from the
			// frame as it stands after its own packet is added.
			MediaFrame mFrame = new MediaFrame(Timescale, true);

			for (int i = 0; i < m_arrTrakInfo.Count; i++)
			{
				TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

				MediaDescription mDesc = new MediaDescription(GetTrackType(trInfo.TrackID));

				SrcProfInfo srcInfo = new SrcProfInfo(mDesc, 0, 0, 0);

				// The payload is the lost duration as raw bytes in the platform's BitConverter
				// byte order.
				byte[] arrBytes = BitConverter.GetBytes(nLossDuration);
				
				MediaPacket mPkt = new MediaPacket(srcInfo, arrBytes, 0, (uint) arrBytes.Length);

				// This packet type marks the sample as a loss event, not media.
				mPkt.Type = (PacketType) 0x2061;

				mFrame.AddPacket(mPkt);

				mFrame.Duration = (ulong) nLossDuration;

				mdiaFile.WriteSample(trInfo.TrackID, mFrame.PayLoadData, mFrame.DataLength, 
					mFrame.Duration, true);

				// The loss sample counts as a real sample in the track totals.
				UpdateTrackSampleCount(trInfo.TrackID, 1, true);
			}
		}

		/// <summary>
		/// Method that restarts the recording, using information from the file
		/// to tailor bestow how to append a new meta file
		/// </summary>
		private void DoRestart()
		{
            string strFileName = null;

            // This restarts the meta chunk timer, so the first chunk after a restart gets the full
            // chunk time.
            m_nLastTime  = MediaTime.GetAbsTimestamp();

            OpenLastSegmentFiles();

			m_currentRecordFile = new MediaFile();

			// The restarted chunk is appended after the existing data in the last segment's .csm
			// and .bin, so earlier chunks stay intact.
			m_BaseStream.Seek(0, SeekOrigin.End);

			m_sampleFile.Seek(0, SeekOrigin.End);

			long nFoffset = m_BaseStream.Length;

			strFileName = CreateInMemoryMediaName(m_BaseStream.Name, (ulong) nFoffset);

			m_currentRecordFile.Create(m_BaseStream, (ulong) nFoffset, MediaSegmentationType.EXTERNAL, 0, 0, 
				0, 0, m_ChunkUnits, m_ChunkValue, strFileName);

            m_currentRecordFile.Timescale = Timescale;
            
			for (int n = 0; n < m_arrTrakInfo.Count; n++)
			{
				TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[n];

				uint nNewTrackId = 0;

				switch(trInfo.MajorType)
				{
					case MediaMajorType.MMT_VIDEO:
						// Tracks restart from LastID, as computed in RestartRecording, so sample
						// IDs carry on from the previous run.
						nNewTrackId = m_currentRecordFile.AddVideoTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType,
							trInfo.LastID, trInfo.TrackChunkBuffer, trInfo.IFrameOnly, m_strImportFileName != null);

						break;

					case MediaMajorType.MMT_AUDIO:
						nNewTrackId = m_currentRecordFile.AddAudioTrack(trInfo.Timescale, trInfo.SampleDuration, trInfo.MinorType,
							trInfo.LastID, trInfo.TrackChunkBuffer, m_strImportFileName != null);
						break;

					default :
						break;
				}

				trInfo.TrackID = nNewTrackId;
			}

            m_currentRecordFile.AddNewSampleFileInformation(m_sampleFile, m_strCurrentSampleFileUrl);
               
			// Update the ftbl atom data structure
			m_fileOffset.AddValue((ulong) nFoffset);

			m_drefIndex.AddValue(m_segmentPointer);

			AddNewTrackIDEntry();

			// Bump up the meta data count
			m_metaChunkCount.IncrementValue();

            // Flush File to save meta information
            SaveFile(false, true);

            // Add record file
            m_FileTable.AddMediaFile(m_currentRecordFile);
		}

		/// <summary>
		/// Method to find the next segment.
		/// </summary>
		private long GetNextSegmentNumber
		{
			get
			{
				lock (SyncRoot)
				{
					SortableList segmentList = new SortableList();

					// With no chunks recorded yet, numbering starts at 1. Segment numbers and dref
					// indices are 1-based.
					if (m_drefIndex.Count == 0)
					{
						// Start the segment count from 1
						return 1;
					}

					for (uint nDref = 0; nDref < m_drefIndex.Count; nDref++)
					{
						if (!segmentList.Contains(m_drefIndex.GetValue(nDref)))
						{
							segmentList.Add(m_drefIndex.GetValue(nDref));
						}
					}

					// This returns the lowest segment number from 1 to m_nSegmentLimit that no
					// ftbl row uses. -1 means every allowed number is taken and a segment must be
					// overwritten.
					for (uint i = 1; i <= m_nSegmentLimit; i++)
					{
						if (!segmentList.Contains(i))
						{
							return i;
						}
					}

					return -1;
				}
			}
		}

		/// <summary>
        /// Method that performs video segmentation
        /// </summary>
		/// <param name="nTrackId"> Track id of the track being processed </param>
        /// <param name="nLocalTime">
        /// Time to determine what segment to write a frame to
        /// </param>
		/// <param name="duration">
        /// Duration of the sample
        /// </param>
		/// <param name="fSyncFrame">
        /// Is this a sync sample
        /// </param>
        private void DoSegmentation(uint nTrackId, ulong nLocalTime, ulong duration, bool fSyncFrame)
        {
			// signals a discontinuity
			bool fFromStart = false;

			bool fSegComplete = false;

			ulong nRemovedDuration = 0;

            // Work is done only when a chunk timer ran out, no chunk is open, or a segment limit
            // was reached.
            if (IsMetaTimeComplete || (m_currentRecordFile == null) || IsSegmentComplete)  
            {
                if (IsSegmentComplete || m_currentRecordFile == null)
                {
					// If a new segment is due wait till a I-Frame so
					// that the audio data can be uniformly distrubuted!
					if (!fSyncFrame && (m_currentRecordFile != null))
					{
						if (IsMetaTimeComplete)
						{
							OnNewMetaDataChunk(false, out nRemovedDuration, out fFromStart);
						}

						return;
					}
					
					// Fall in here only for a I-Frame boundary
                    if (m_fForceNewSegment)
                    {
						m_fForceNewSegment = false;
                    }

					// The pre-alarm path picks the next segment from the free-number pool. The
					// plain path steps a ring pointer from 1 to m_nSegmentLimit.
					if (m_nPreAlarmTime > 0)
					{
						if (m_fPreAlarmMode)
						{
							// The pre-alarm segment budget is used up, so the oldest segment is
							// reused, limited to pre-alarm segments.
							if (m_nPreSegmentCount >= m_nPreAlarmSegLimit)
							{
								m_segmentPointer = m_drefIndex.GetValue();

								m_wWrap = MediaWrapFlags.OVERWRITE | MediaWrapFlags.PRE_ALARM_ONLY;
							}
							else
							{
								long nSegmentNumber = GetNextSegmentNumber;

								if (nSegmentNumber < 0)
								{
									// No free segment number is left, so the oldest segment (first
									// ftbl row) is overwritten.
									m_segmentPointer = m_drefIndex.GetValue();

									m_wWrap = MediaWrapFlags.OVERWRITE;
								}
								else
								{
									m_segmentPointer = (uint) nSegmentNumber;
								}

								m_nPreSegmentCount++;
							}
						}
						else
						{
							long nSegmentNumber = GetNextSegmentNumber;

							if (nSegmentNumber < 0)
							{
								m_segmentPointer = m_drefIndex.GetValue();

								m_wWrap = MediaWrapFlags.OVERWRITE;
							}
							else
							{
								m_segmentPointer = (uint) nSegmentNumber;
							}
						}

					}
					else
					{
						if (m_nSegmentLimit != 0)
						{
							// The ring wraps back to segment 1 and switches to overwrite, so the
							// oldest segment is replaced next. A limit of 0 means the pointer just
							// keeps counting.
							if (m_segmentPointer >= m_nSegmentLimit)
							{
								m_segmentPointer = 1;

								m_wWrap = MediaWrapFlags.OVERWRITE;
							}
							else
							{
								m_segmentPointer++;
							}
						}
						else
						{
							m_segmentPointer++;
						}
					}

					CreateNewMediaFileSegment(out nRemovedDuration, out fFromStart);

					// A removal of zero means nothing was overwritten, so there is no start shift
					// and no gap to report.
					fSegComplete = (nRemovedDuration != 0);

					if (fSegComplete)
					{
						// if from beginning, update creation time to reflect current
						// starting point
						if (fFromStart)
						{
							// Cutting from the start moves the recording's start time forward by
							// the removed span, converted from 90 kHz to ticks.
							long nNewCT = (long) (MediaTime.ConvertTime(nRemovedDuration, 90000, 10000000) + CreationTime);

							DateTime newStart = new DateTime(nNewCT);

							CreationTime = (ulong) newStart.Ticks;
						}
						else
						{
							// Create a media gap event
							for (int i = 0; i < m_arrTrakInfo.Count; i++)
							{
								TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

								ZenviTixTagGapInfo gapEvt = new ZenviTixTagGapInfo();

								// Compute post-alarm recording length
								ulong nAlarmStartPoint = GetTrackPostAlarmRecordingLength(trInfo.TrackID);

								nAlarmStartPoint = MediaTime.ConvertTime(nAlarmStartPoint, 90000, 10000000);

								gapEvt.GapEndTime = new System.DateTime((long) (CreationTime + nAlarmStartPoint));

								// Don't forget to convert this from 90000 to 10000000 (time scales are different!)

								// time = time - duration
								ulong nRemovedTicks = MediaTime.ConvertTime(nRemovedDuration, 90000, 10000000);

								// The gap start is its end minus the removed span.
								gapEvt.GapStartTime = gapEvt.GapEndTime.Subtract(System.TimeSpan.FromTicks((long) nRemovedTicks));

								// Serizalize and send this event
								string strDetails = null;

								XmlSerializer serializer = new XmlSerializer(gapEvt.DerivedType);

								StringWriter sw = new StringWriter();

								try
								{
									serializer.Serialize(sw, gapEvt);
							
									strDetails = sw.ToString();
								}
								finally
								{
									if ( sw != null )
									{
										((IDisposable)sw).Dispose();
									}
								}

								RecordInfo recMediaGapInfo =
									new RecordInfo(m_RecObserver, m_strRecID, new System.DateTime((long) CreationTime), 
									RecordOperation.RECOP_REC_META);

								recMediaGapInfo.MetaTime = DateTime.UtcNow;
                                
								recMediaGapInfo.MetaCategory = "RecGap";

								recMediaGapInfo.MetaData = strDetails;
								
								// Observer callbacks run on the thread pool, so the record thread
								// holding SyncRoot is not blocked.
								ThreadPool.QueueUserWorkItem(new WaitCallback(OnRecordObserverActivity), recMediaGapInfo);
							}
						}
					}

                    if (m_fInitial)
                    {
                        m_fInitial = false;
                    }

                    // Every new segment is reported to the observer along with the current start
                    // time.
                    RecordInfo recordInfo =
                        new RecordInfo(m_RecObserver, m_strRecID, new System.DateTime((long) CreationTime), 
                        RecordOperation.RECOP_NEW_CHUNK);
                        
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OnRecordObserverActivity), 
                        recordInfo);
                }
                else
                {
                    // This is only a meta chunk break: the segment continues, and no overwrite or
                    // notification happens.
                    OnNewMetaDataChunk(false, out nRemovedDuration, out fFromStart);
                }
            }
        }

		/// <summary>
        /// Method to write a media sample to the tracks associated with this
        /// recording. Called from one of the track record threads
        /// </summary>
        /// <param name="trackId"> Track Id of the track to write sample </param>
        /// <param name="arrBytes"> Bytes making teh sample buffer </param>
        /// <param name="numBytes"> Number of bytes to write to disk </param>
        /// <param name="duration"> Duration of the sample in the specified time scale </param>
        /// <param name="isSyncSample"> Whether this is a sync sample </param>
        public override void WriteSample(uint trackId, byte[] arrBytes, uint numBytes, 
									ulong duration, bool isSyncSample)
        {
			lock(SyncRoot)
			{
				if (!WriteSampleCommon(trackId, numBytes, ref duration, isSyncSample))
				{
					return;
				}

				// WriteSampleCommon may have opened a new chunk. The sample goes to whichever
				// record file is current afterwards.
				m_currentRecordFile.WriteSample(trackId, arrBytes, numBytes, duration, isSyncSample);

				// Update sample count in the track information (Not written until SaveFile or Close called)
				UpdateTrackSampleCount(trackId, 1, true);
			}
        }


		/// <summary>
		/// method to factor together write sample code common for all writes
		/// </summary>
		/// <param name="trackId"></param>
		/// <param name="numBytes"></param>
		/// <param name="duration"></param>
		/// <param name="isSyncSample"></param>
		/// <returns>false if the sample should not be written</returns>
		private bool WriteSampleCommon(uint trackId, uint numBytes,
										ref ulong duration, bool isSyncSample)
		{
			ulong nCurrentTime = MediaTime.GetAbsTimestamp();

			// If this is the initial case - set the times for to the current
			// time
			if (m_fInitial)
			{
				// On the first sample, the wall-clock baseline for drift correction is set.
				m_lastCheckTime = m_nLastWriteTime = nCurrentTime;

				m_startTime = DateTime.UtcNow.Ticks;
			}

			DateTime now = DateTime.UtcNow;

			long eslapsed = now.Ticks - m_startTime;

			// Convert the elapsed ticks to the 90000 time base
			ulong nExpectedTime = (ulong)(eslapsed * 9 / 1000);

			switch(m_writeState)
			{
				case WriteState.WRTS_WAITING_FOR_INITIAL_IFRAME:
					// Recording does not start until a sync sample arrives, so the first frame can
					// be decoded.
					if (!isSyncSample)
					{
						return false;
					}

					m_writeState = WriteState.WRTS_CHUNKING;

					DoSegmentation(trackId, nCurrentTime, duration, isSyncSample);

					break;

				case WriteState.WRTS_CHUNKING:

					DoSegmentation(trackId, nCurrentTime, duration, isSyncSample);

					break;

				case WriteState.WRTS_RESTARTING:

					// A restart resets the smoothing state so drift is measured from this moment
					// rather than the old run.
					m_nSampleCount = 0;

                    m_nDurationSum = 0;

					m_lastCheckTime = m_nLastWriteTime = nCurrentTime;
					
					m_startTime = DateTime.UtcNow.Ticks;

					m_fInitial = false;
					
					if (!isSyncSample)
					{
						return false;
					}

					// Determine where last recording left off
					long nStartCreationTime = (long) (CreationTime + 
                        MediaTime.ConvertTime(m_movieDuration.GetValue(), 90000, 10000000));

                    long nLossDuration = (long) MediaTime.GetAbsTimestamp() - nStartCreationTime;

					// The loss is converted from ticks to the 90 kHz timescale used for sample
					// durations.
					nLossDuration = (long) MediaTime.ConvertTime((ulong) nLossDuration, 10000000, 90000);

					WriteLossEventPacket(m_currentRecordFile, nLossDuration);

					m_writeState = WriteState.WRTS_CHUNKING;

					DoSegmentation(trackId, nCurrentTime, duration, isSyncSample);

					break;
			}

			m_nSampleCount++;

			if (!m_fDisableThrottle)
			{
				// Smoothing starts after 5 samples, so the average duration has some history.
				if (m_nSampleCount > 5)
				{
					try
					{ 
						// An interval above MAX_FRAME_INTERVAL (180,000 units, 2 s at 90 kHz) is
						// replaced by the running average duration.
						if (duration > (ulong) MAX_FRAME_INTERVAL)
						{
							duration = (m_nDurationSum/m_nSampleCount); 
						}
					}
					catch {}

					long nAverageDuration = (long) (m_nDurationSum / m_nSampleCount);
					
					// Drift is wall-clock time minus the sum of written durations. Positive means
					// the stream is behind real time.
					long nDrift = (long) nExpectedTime - (long) m_nDurationSum;
	
					// Flatten out video bumps(both up and down)
					long nModFactor = 0;

					// A drift larger than one average frame is corrected by an eighth per sample,
					// and a small drift by half. For example, a drift of 24,000 with an average of
					// 3,000 adds 3,000 to this frame.
					if (Math.Abs(nDrift) > nAverageDuration)
					{
						nModFactor = nDrift / 8;
					}
					else
					{
						nModFactor = nDrift / 2;
					}
					
					// If pad is non-zero adjust duration by this amount
					if (nModFactor != 0)
					{
						// A negative correction larger than the duration would make it wrap around
						// as unsigned, so it is clamped to 0.
						if ((long) duration + nModFactor >= 0 )
						{
							duration = duration + (ulong) nModFactor;
						}
						else
						{
							duration = 0;
						}
					}

					if (duration > (ulong) MAX_FRAME_INTERVAL)
					{
						duration = (ulong) MAX_FRAME_INTERVAL;
					}

					// The adjusted duration is what gets written, so the sum tracks the actual
					// timeline.
					m_nDurationSum += duration;
				}
			}

			return true;
		}


		/// <summary>
		/// Method to set the Current Sample Number for
		/// a given track
		/// </summary>
        /// <param name="nTrackId"> Track Id whose sample count needs to be changed
        /// </param>
        /// <param name="nSampleNbr"> Sample number to tweak </param>
        /// <param name="fIncrement"> TRUE if the track sample number is to be incremented
        /// , FALSE if it is to be decremented </param>
		private void UpdateTrackSampleCount(uint nTrackId, uint nSampleNbr, bool fIncrement)
		{
			// Track IDs are 1-based and sequential, so any ID above the track count is invalid.
			if (nTrackId > m_tkEntryCount.GetValue())
			{
				throw new ArgumentException("UpdateTrackSampleCount: Invalid track ID supplied");
			}

			if (fIncrement)
			{
				m_trackSampleNumber.IncrementValue(nSampleNbr, GetTrackIDIndex(nTrackId));
			}
			else
			{
				m_trackSampleNumber.DecrementValue(nSampleNbr, GetTrackIDIndex(nTrackId));
			}
		}

		/// <summary>
		/// Method that provides an equivalent track ID based on a minor
		/// payload type
		/// </summary>
		/// <param name="minorType"> Minor type to search for
		/// </param>
		/// <returns> The equivalent track id </returns>
		public uint GetTrackID(MediaMinorType minorType)
		{
			lock(SyncRoot)
			{
				for (int i = 0; i < m_arrTrakInfo.Count; i++)
				{
					TrackInformation trackInfo = (TrackInformation) m_arrTrakInfo[i];
                
					if (trackInfo.MinorType == minorType)
					{
						return trackInfo.TrackID;
					}
				}
			
				// 0 means no track of that minor type. Track IDs start at 1.
				return 0;
			}
		}

		/// <summary>
		/// Method to restart recording on a file that was recording currently
		/// </summary>
		/// <param name="strFileName"> Meta chunk file name
		/// </param>
		/// <param name="segmentByteLimit"> Approximate segment size</param>
        /// <param name="segmentDurationLimit"> Approximate segment duration</param>
        /// <param name="segmentChunkLimit"> Approximate chunk value</param>
        /// <param name="segmentLimit"> Number of segments in a container file</param>
        /// <param name="preAlarmTime"> Pre-alarm time of the recording </param>
        /// <param name="chunkUnits"> Chunk units
		/// </param>
        /// <param name="nChunkValue"> Chunk data limit </param>
		/// <param name="objObserver"> Observer to notify for record events </param>
		public void RestartRecording(string strFileName, ulong segmentByteLimit, uint segmentDurationLimit, 
			ulong segmentChunkLimit, uint segmentLimit, uint preAlarmTime, MediaUnits chunkUnits, uint nChunkValue, IRecObserver objObserver,
			bool fReaping, bool fPreAlarmMode)
		{
			lock(SyncRoot)
			{
				// If there is a sample file, then we need to go through the opportunity
				// to close down the meta file, then attempt to restart
				m_fRecording = !fReaping;
				
				if (m_FileContainerStream != null)
				{
					try
					{
						// Close out the full set of opened files.
						Close();
					}
					catch(Exception e)
					{
						// If the files cannot be closed the restart still continues,
						// since the streams opened in Open() replace the previous ones.

						// Log the problem we encountered and continue 
						Logging.LOG.ERROR(string.Format("RestartRecording: Failed to close down meta files {0} {1} - Attempting restart!", strFileName, e.ToString()));
					}
				}

				m_strIndexFileName = strFileName;

				// Meta file is opened for reading and writing 
				// Sample file is opened for read only
				m_Mode = FileAccess.ReadWrite;

				// Segmentation parameters are set at time of creation
				m_nSegmentLimit = segmentLimit;

				m_ChunkUnits = chunkUnits;

				m_ChunkValue = nChunkValue;

				m_durationPerSegment = MediaTime.ConvertTime(segmentDurationLimit, 1, 90000);

                m_RecObserver = objObserver;

                // Enable first time opo
                m_fInitial = true;

				m_nSampleCount = 0;

                m_nDurationSum = 0;

				m_chunkPerSegmentBytes = segmentByteLimit;

				m_nPreAlarmTime = preAlarmTime;

				m_fPreAlarmMode = fPreAlarmMode;

				UpdateSegmentationParams();

				// The existing index file is opened without truncation and its atom tree loaded
				// before the track list is rebuilt.
				Open(m_Mode, false);

				ReadFromFile();

				CacheProperties();

				// Go through track table to record all track type and associated information
				uint nTrackCount = m_trakCount.GetValue();

				MediaIntegerU32Property trackList = null;

				uint Index = 0;

				trackList = (MediaIntegerU32Property) m_ftblAtom.FindProperty("ftbl.tinf.Entries.TrackID", ref Index);

                // Get Lasst metaChunk
                uint nMetaChunks = m_metaChunkCount.GetValue();

				for (Index = 0; Index < nTrackCount; Index++)
				{
                    TrackCacheInformation trackCache = new TrackCacheInformation();

                    // Caches are keyed by track ID and must exist before any duration or sample
                    // lookup.
                    m_trackCache.Add(trackList.GetValue(Index), trackCache);

					MediaDescription mediaDesc = new MediaDescription(GetTrackType(trackList.GetValue(Index)));

					if (mediaDesc.MajorType == MediaMajorType.MMT_AUDIO)
					{
						// Audio
						m_fIFrameOnly = true;
					}
					else
					{
						switch(mediaDesc.MinorType)
						{
							case MediaMinorType.MMT_VIDEO_MPEG4:
							case MediaMinorType.MMT_VIDEO_BITMAP: 
							case MediaMinorType.MMT_VIDEO_JPEG:
								m_fIFrameOnly = true;
								break;

							default :
								break;
						}
					}
					
					// Restarting, set frame duration to invalid value
					TrackInformation trInfo  = new TrackInformation(GetTrackTimeScale(trackList.GetValue(Index)), 
						MediaRecorder.INVALID_SAMPLE_DURATION, mediaDesc.MajorType, 
						mediaDesc.MinorType, m_fIFrameOnly);

					trInfo.TrackID = trackList.GetValue(Index);

                    // Initially set it to no overwrite, recalculate segment pointer
                    // if necessary
                    if (GetSampleID(0, trInfo.TrackID) > 1)
                    {
                        m_wWrap = MediaWrapFlags.OVERWRITE;
                    }
					
					// Compute the first sample ID (this may be > than 1)
					uint nStartingSampleID = GetSampleID(0, trInfo.TrackID);
					
					// Compute last ID
					if (m_nPreAlarmTime == 0)
					{
						// Without pre-alarm, the last sample ID is first ID plus total samples
						// minus one. For example, 1 + 500 - 1 = 500.
						trInfo.LastID = nStartingSampleID + GetTrackNumberOfSamples(trInfo.TrackID) - 1;
					}
					else
					{
						// Get Last Meta File
						MediaFile recordFile = GetMediaFile(GetFileLocation(nMetaChunks - 1), nMetaChunks - 1);

						// Get last sample of the track
						uint nFirstSampleID = recordFile.GetFirstTrackSampleID(trInfo.TrackID); 

						uint nSamples = recordFile.GetTrackNumberOfSamples(trInfo.TrackID); 

						trInfo.LastID = nFirstSampleID + nSamples - 1;

						m_FileTable.CloseMediaFile(recordFile);
                    }

					// Get track duration
					trInfo.TotalTrackDuration = m_trackDuration.GetValue(GetTrackIDIndex(trInfo.TrackID));

					m_arrTrakInfo.Add(trInfo);
				}

				// Call Restart if nothing to recover from
				if (!fReaping)
				{
					if (nMetaChunks > 0)
					{
                        // Set state to restarting
						m_writeState = WriteState.WRTS_RESTARTING;

                        // Init Segment pointer
                        m_segmentPointer = m_drefIndex.GetValue(nMetaChunks - 1);

						m_nSegmentDuration = GetLastSegmentDuration();
						
                        long nStartCreationTime = (long) (CreationTime + 
                                MediaTime.ConvertTime(m_movieDuration.GetValue(), 90000, 10000000));

	                    RecordInfo recordInfo = new RecordInfo(m_RecObserver, m_strRecID, new System.DateTime(nStartCreationTime), RecordOperation.RECOP_RESTART);

						// Special case iprove pre-alarm seg handling
						UrlAtom drefAtom = (UrlAtom) m_drefAtom[m_segmentPointer - 1]; 

						if (m_fPreAlarmMode)
						{
							if ((drefAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) != 0)
							{
								m_nPreSegmentCount = (uint) PreAlarmSegmentCount;
							}
							else 
							{
								// The last segment was not pre-alarm but the mode is, so old
								// markers are cleared and a new segment is forced to begin fresh
								// pre-alarm buffering.
								ClearPreAlramMarkers();

								ForceNewSegment = true;
							}
						}
						else if ((drefAtom.AtomFlags & (uint) MediaDRefFlags.PRE_ALARM_SEGMENT) != 0)
						{
							ClearPreAlramMarkers();
						}

                        ThreadPool.QueueUserWorkItem(new WaitCallback(OnRecordObserverActivity), 
                            recordInfo);

						DoRestart();
					}
					else
					{
						// If there are no meta chunks start at segment 1
                        m_writeState = WriteState.WRTS_WAITING_FOR_INITIAL_IFRAME;

                        m_wWrap = MediaWrapFlags.NO_OVERWRITE;

                        // Set creation time - this will be reset on the first I-frame packet
                        CreationTime = MediaTime.GetAbsTimestamp();
                    }
				}
			}
		}

		/// <summary>
		/// Method overridden from class MediaFile - read needs to open all record files
		/// </summary>
		/// <param name="strFileName">Meta File Name</param>
		public override void Read(string strFileName)
		{
            lock(SyncRoot)
            {
			    m_strIndexFileName = strFileName;

			    m_Mode = FileAccess.Read;
				
			    Open(m_Mode, false);

			    ReadFromFile();
				
			    CacheProperties();

				// Go through track table to record all track type and associated information
				uint nTrackCount = m_trakCount.GetValue();

				MediaIntegerU32Property trackList = null;

				uint Index = 0;

				trackList = (MediaIntegerU32Property) m_ftblAtom.FindProperty("ftbl.tinf.Entries.TrackID", ref Index);

				for (Index = 0; Index < nTrackCount; Index++)
				{
                    TrackCacheInformation trackCache = new TrackCacheInformation();

                    m_trackCache.Add(trackList.GetValue(Index), trackCache);
				}
            }
		}

		/// <summary>
		/// Method to read from the meta data source into a byte array
		/// </summary>
		public override void ReadFromFile()
		{
			Int64 nLength;

            ulong nAtomSize;

			lock(SyncRoot)
			{
				// Set stream position to beginning
				m_FileContainerStream.Position = 0;

				m_RootAtom = MediaAtom.CreateAtom("Frot");

				nLength = m_FileContainerStream.Length;

                nAtomSize = (ulong)nLength;

				m_RootAtom.CurrentMediaFile = this;

				m_RootAtom.StartPosition = 0;

				m_RootAtom.AtomSize = nAtomSize;

				m_RootAtom.EndPosition = nAtomSize;
			
				// An empty index file has no atoms to parse.
				if (nAtomSize == 0)
				{
					throw new InvalidOperationException("Cannot playback an empty file");
				}

				// Read atom into the current stack
				m_RootAtom.ReadAtom();
			}
		}

		/// <summary>
		/// Method to understand what index a track ID refers to
		/// </summary>
		/// <param name="nTrackID"> Track Identifier to look up on the track table
		/// </param>
		/// <returns> Track index in the track table </returns>
		private uint GetTrackIDIndex(uint nTrackID)
		{
			uint nTrackCount = m_trakCount.GetValue();

			// This returns the row position of the track ID in the tinf columns. All parallel
			// columns use this index.
			for (uint n = 0; n < nTrackCount; n++)
			{
				if (m_trackId.GetValue(n) == nTrackID)
				{
					return n;
				}
			}

			throw new ArgumentException("GetTrackIDIndex: Invalid trackID supplied");
		}

		/// <summary>
		/// Create a in-memory atom reference to uniquely reference a meta chunk file
		/// Format [MetaChunkFile,MetaChunkOffset].mem
		/// </summary>
		/// <param name="strMetaFileName"> Meta chunk file name
		/// </param>
		/// <param name="nMetaFileOffset"> Offset into the meta chunk file
		/// </param>
		/// <returns> A unique identifier string that refers to the two IDs together
		/// </returns>
		private string CreateInMemoryMediaName(string strMetaFileName, ulong nMetaFileOffset)
		{
			// This drops the extension and appends the byte offset. For example, "cam 3.csm" at
			// offset 4096 becomes "cam 34096.mem". A name without a dot makes Substring throw.
			int i = strMetaFileName.LastIndexOf('.');

			string strTempString = strMetaFileName.Substring(0, i);

			strTempString = strTempString + nMetaFileOffset.ToString() + ".mem";

			return Path.GetFileName(strTempString);
		}

		/// <summary>
		/// Get the associated MediaFile object based on the Meta Chunk tables
		/// FileInformation table
		/// </summary>
		/// <param name="strMediaFileName"> Meta chunk file name
		/// </param>
		/// <param name="nFtblIndex"> Media meta chunk index file name
		/// </param>
		/// <returns> MediaFile object</returns>
		/// <exception cref="System.ArgumentException"> Thrown if the FileTable index
		/// is invalid </exception>
		private MediaFile GetMediaFile(string strMediaFileName, uint nFtblIndex)
		{
			ulong nLength = 0;

			// The index must be an existing ftbl row, from 0 to chunk count minus 1.
			if ((m_metaChunkCount.GetValue() == 0) || (nFtblIndex > (m_metaChunkCount.GetValue() - 1)))
			{
				throw new ArgumentException("GetMediaFile::Invalid file table index supplied");
			}

			// Unique identifier to reference a media file based on a meta file 
			// and the offset into the media file to seek to
			string strMediaName = CreateInMemoryMediaName(strMediaFileName, GetFileOffset(nFtblIndex));

			MediaFile tempFile = m_FileTable.GetMediaFile(strMediaName);

			if (tempFile == null)
			{
				// Need to allocate a new Media file
				FileStream memoryStream = new FileStream(strMediaFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

				tempFile = new MediaFile();

				string strOffset = GetFileLocation(nFtblIndex + 1);

				// Check length of the referenced file (check if the next
				// offset belongs to the same file or not)
				if ((strOffset != null) && strMediaFileName.Equals(strOffset))
				{
					nLength = GetFileOffset(nFtblIndex + 1) - GetFileOffset(nFtblIndex);
				}
				else
				{
					// This is the last recorded file - cannot start playback from here
					// if you are still recording ergo no frame index to consider

					nLength = (ulong) memoryStream.Length - GetFileOffset(nFtblIndex);
				}

				tempFile.Read(memoryStream, GetFileOffset(nFtblIndex), nLength, strMediaName);

				// Newly read chunks are cached in the file table. Callers must call CloseMediaFile
				// on them.
				m_FileTable.AddMediaFile(tempFile);
			}

			return tempFile;
		}


		/// <summary>
        /// Method to get the associated sample id from time specified
        /// </summary>
        /// <param name="trackId"> Track id of the track </param>
        /// <param name="when"> time in reference to start of the media </param>
		/// <param name="wantSyncSample">
        /// TRUE if a sync sample is preferred, FALSE otherwise
        /// </param>
        /// <returns> A sample id or 0 if an error occurs </returns>
        /// <returns>
        /// Sample ID corresponding to the media time
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if the track ID supplied is invalid or if the time value is
        /// invalid or is beyond the timestamp of the last frame in the media
        /// </exception>
        public override uint GetSampleIdFromTime(uint trackId, ulong when, bool wantSyncSample)
        {
			return GetSampleIdFromTime(trackId, when, wantSyncSample, false);
		}

		private ulong GetAccumulativeTrackDuration(uint nTrackID)
		{
			uint metaChunkCount = m_metaChunkCount.GetValue();

			return GetAccumulativeTrackDuration(nTrackID, metaChunkCount);
		}

		private ulong GetAccumulativeTrackDuration(uint nTrackID, uint nFtblIndexLimit)
		{
			uint currentFtblIndex = 0;

			ulong m_nAccumulativeDuration = 0;

			uint metaChunkCount = m_metaChunkCount.GetValue();

			if (nFtblIndexLimit > metaChunkCount)
			{
				throw new ArgumentException("GetAccumulativeTrackDuration::Invalid file table index supplied");
			}

			// First look in the cache first
			TrackCacheInformation trackCache = (TrackCacheInformation) m_trackCache[nTrackID];

            SampleDuration durationEntry = null;

			// The cache maps ftbl index to the accumulated duration before that chunk. A hit
			// returns at once, and otherwise summing resumes from the nearest earlier entry.
			if (trackCache.DurationTable.Count > 0)
			{
				// Look up this offset first
				durationEntry = (SampleDuration) trackCache.DurationTable[nFtblIndexLimit];

				if (durationEntry != null)
				{
					return durationEntry.SampleDurationOffset;
				}

				// Look up a previous offset that is close by
				int nIndex = trackCache.FileIndexInDurationList.IndexOf(nFtblIndexLimit);

                // A negative IndexOf result is taken as the complement of the insertion point. The
                // entry before that point is the nearest smaller index.
                if (nIndex < 0)
                {
                    // Complement nIndex to get next closest time
                    nIndex = ~nIndex;

                    // If end of the list is reached then return the last element of the list
                    if (nIndex != trackCache.FileIndexInDurationList.Count)
                    {
                        // Next Int is always lesser than the previous int
                        nIndex--;
                    }
                    else
                    {
                        nIndex = trackCache.FileIndexInDurationList.Count - 1;
                    }
                }

                // Return early out if index checked out to be < 0
                if (nIndex >= 0)
				{
					// Get FtblIndex value	
					uint nFtblValue = (uint) trackCache.FileIndexInDurationList[nIndex];
				
					durationEntry = (SampleDuration) trackCache.DurationTable[nFtblValue];
				}
				
				if (durationEntry != null)
				{
					// Cache file index
					currentFtblIndex = durationEntry.FileTableIndex;

					// Cache duration offset
					m_nAccumulativeDuration = durationEntry.SampleDurationOffset;
				}
			}
			
			// Sum up durations by referring to meta data chunks
			for (; currentFtblIndex < nFtblIndexLimit; currentFtblIndex++)
			{
				// The last chunk is not cached while recording, because its duration keeps
				// growing.
				if (currentFtblIndex < (metaChunkCount - 1) || (m_Mode ==  FileAccess.Read))
				{
					if (!trackCache.FileIndexInDurationList.Contains(currentFtblIndex))
					{
						SampleDuration entry = new SampleDuration(m_nAccumulativeDuration, 
							currentFtblIndex);
                        
						trackCache.DurationTable[currentFtblIndex] = entry;

						trackCache.FileIndexInDurationList.Add(currentFtblIndex);

						trackCache.DurationList.Add(entry);
					}
				}

				m_nAccumulativeDuration += GetTrackDuration(currentFtblIndex, nTrackID);
			}

			return m_nAccumulativeDuration;
		}

		/// <summary>
		/// Method to add a playback file entry to the playback file hash table
		/// </summary>
		/// <returns>A entry referring to the newly added cache entry</returns>
		private PlaybackFiles AddPlaybackFileEntry()
		{
			PlaybackFiles pbFiles = null;

			pbFiles = new PlaybackFiles();

			// Playback state is kept per thread, so concurrent readers each keep their own loaded
			// chunk.
			m_playbackSessions.Add(Thread.CurrentThread, pbFiles);

			if (m_tmrPlaybackFiles == null)
			{
				// A single one-shot timer is shared by all sessions and re-armed from its callback
				// while sessions remain.
				m_tmrPlaybackFiles = new System.Threading.Timer(new TimerCallback(OnPlaybackTimer), 
					this, PLAYBACKTIMEOUT_MS, Timeout.Infinite);
			}

			return pbFiles;
		}

		/// <summary>
		/// CallBack method for playback files timeout
		/// </summary>
		/// <param name="objState">The state object passed into the CallBack of the Timer object</param>
		private void OnPlaybackTimer(Object objState)
		{
			try
			{
				lock (m_playbackSessions.SyncRoot)
				{
                    IDictionaryEnumerator enumSession = m_playbackSessions.GetEnumerator();

                    while (enumSession.MoveNext())
                    {
						PlaybackFiles pbFiles = (PlaybackFiles) enumSession.Value;

						// Timeout is compared with local DateTime ticks, so RefreshTimeout must
						// use the same clock.
						if (pbFiles.Timeout < (ulong) DateTime.Now.Ticks)
						{
							pbFiles.Close();

							m_playbackSessions.Remove(enumSession.Key);

							// The enumerator is restarted after each removal, because changing the
							// Hashtable invalidates it.
							enumSession = m_playbackSessions.GetEnumerator();
						}
                    }

					// With no sessions left the timer is disposed. AddPlaybackFileEntry creates a
					// new one on demand.
					if (m_playbackSessions.Count == 0)
					{
						if (m_tmrPlaybackFiles != null)
						{
							m_tmrPlaybackFiles.Dispose();

							m_tmrPlaybackFiles = null;
						}
					}
					else
					{
						if (m_tmrPlaybackFiles != null)
						{
							m_tmrPlaybackFiles.Change(PLAYBACKTIMEOUT_MS, Timeout.Infinite);
						}
					}
				}
			}
			catch (Exception)
			{
				// Ignore
			}
		}

		/// <summary>
		/// Method to find a sample using a start file index
		/// </summary>
		/// <param name="nTrackId"> Track to search the sample within </param>
		/// <param name="nFtblIndex"> File index to seed the search </param>
		/// <param name="nTimeOffset"> Time offset within the file index to seek
		/// </param>
		/// <param name="fWantSyncSample"> Want or do not want a sync sample
		/// </param>
		/// <param name="fLoad"> Load the meta file for playback
		/// </param>
		/// <returns> Sample ID of the found sample or 0 if search fails
		/// </returns>
		private uint FindSample(uint nTrackId, uint nFtblIndex, ulong nTimeOffset, bool fWantSyncSample,
								bool fLoad)
		{
			string strMetaFileName = null;

			uint nSampleID = 0;

			// Remember starting values
			uint nFtblStartingIndex = nFtblIndex;

			ulong nTimeStartingOffset = nTimeOffset;

			// Loop for atmost the number of file index to find a sample ID
			do
			{
				strMetaFileName = GetFileLocation(nFtblIndex);

				MediaFile tempFile = GetMediaFile(strMetaFileName, nFtblIndex);

				nSampleID = tempFile.GetSampleIdFromTime(nTrackId, nTimeOffset, fWantSyncSample);

				m_FileTable.CloseMediaFile(tempFile);

				// Check if we are at the first file index
				if ((nSampleID == 0) && (nFtblIndex > 0))
				{
					// Set nTimeOffset to the duration of the previous file index
					nTimeOffset = GetTrackDuration(nFtblIndex - 1, nTrackId);
				
					fWantSyncSample = true;
				}

				if (nSampleID != 0)
				{
					break;
				}
			}
			while(nFtblIndex-- > 0);

			if (nSampleID > 0)
			{
				if (fLoad)
				{
					lock(m_playbackSessions.SyncRoot)
					{
						PlaybackFiles pbFiles = (PlaybackFiles) m_playbackSessions[Thread.CurrentThread];
					    
						if (pbFiles == null)
						{
							pbFiles = AddPlaybackFileEntry();
						}
					
						LoadPlaybackFiles(nTrackId, nSampleID, pbFiles, strMetaFileName, nFtblIndex, MediaPlayDir.PLAY_FORWARD);
					}
				}

				return nSampleID;
			}
			else
			{
				// search failed - special case - return last sample if the start time is past the last sample
				strMetaFileName = GetFileLocation(nFtblStartingIndex);

				MediaFile tempFile = GetMediaFile(strMetaFileName, nFtblStartingIndex);

				nSampleID = tempFile.GetSampleIdFromTime(nTrackId, nTimeStartingOffset, false);

				m_FileTable.CloseMediaFile(tempFile);
			}

			return nSampleID;
		}

        /// <summary>
		/// Method to get the associated sample id from time specified
		/// and also load the file in case it is not already loaded
		/// </summary>
		/// <param name="trackId"> Track id of the track </param>
		/// <param name="when"> time in reference to start of the media </param>
		/// <param name="wantSyncSample">
		/// TRUE if a sync sample is preferred, FALSE otherwise
		/// </param>
		/// <param name="fLoad">
		/// TRUE if you want the system to load the file, FALSE otherwise
		/// </param>
		/// <returns> A sample id or 0 if an error occurs </returns>
		/// <returns>
		/// Sample ID corresponding to the media time
		/// </returns>
		/// <exception cref="ArgumentException">
		/// Thrown if the track ID supplied is invalid or if the time value is
		/// invalid or is beyond the timestamp of the last frame in the media
		/// </exception>
		public uint GetSampleIdFromTime(uint trackId, ulong when,
			bool wantSyncSample, bool fLoad)
		{
            ulong nDuration = 0L;

            ulong nDurationOffset = 0L;

            ulong nSampleDuration = 0L;

			uint nMetaFileIndex = 0;

			lock(SyncRoot)
			{
				uint metaChunkCount = m_metaChunkCount.GetValue();

				TrackCacheInformation trackCache = (TrackCacheInformation) m_trackCache[trackId];

                // Create a new sample duration
                SampleDuration durationKey = new SampleDuration(when);

				SampleDuration durationEntry = null;

				// First look in the cache first
				if (trackCache.DurationList.Count > 0)
				{
					// Look up a previous offset that is close by
					int nIndex = trackCache.DurationList.IndexOf(durationKey);

                    if (nIndex < 0)
                    {
                        // Complement nIndex to get next closest time
                        nIndex = ~nIndex;

                        // If end of the list is reached then return the last element of the list
                        if (nIndex != trackCache.DurationList.Count)
                        {
                            // Next Int is always lesser than the previous int
                            nIndex--;
                        }
                        else
                        {
                            nIndex = trackCache.DurationList.Count - 1;
                        }
                    }

                    // Return if index ends up being less than 0
                    if (nIndex >= 0)
					{
						durationEntry = (SampleDuration) trackCache.DurationList[nIndex];
					}
				}

				if (durationEntry != null)
				{
					// Initialize to the cache file index
					nMetaFileIndex = durationEntry.FileTableIndex;

					nDurationOffset = durationEntry.SampleDurationOffset;

				}

				for (; nMetaFileIndex < metaChunkCount; nMetaFileIndex++)
				{
					nSampleDuration = GetTrackDuration(nMetaFileIndex, trackId);

					nDurationOffset += nSampleDuration;

					// Make the duration relative to the start offset of the meta table
					// within a segment
					nDuration = when - (nDurationOffset - nSampleDuration);

					// Don't add the last file to the cache, since we may keep on adding
					// samples as we go
					if (nMetaFileIndex < (metaChunkCount - 1) || (m_Mode == FileAccess.Read))
					{
						if (!trackCache.FileIndexInDurationList.Contains(nMetaFileIndex))
						{
							SampleDuration entry = new SampleDuration(nDurationOffset - nSampleDuration, 
								nMetaFileIndex);

							trackCache.FileIndexInDurationList.Add(nMetaFileIndex);

							trackCache.DurationList.Add(entry);

							trackCache.DurationTable[nMetaFileIndex] = entry;
						}
					}

					// **Special case :** Check if the when variable is less than 
					// or equal to the nDuration offset - this leads to the search for 
					// the sample ID within the meta file boundaries
					if (when <= nDurationOffset)
					{
						// Try to return if cached sample Id represents the sample that
						// is being searched for with the old search criterias
						lock(m_playbackSessions.SyncRoot)
						{
							PlaybackFiles pbFiles = (PlaybackFiles) m_playbackSessions[Thread.CurrentThread];
							
							if ((pbFiles != null)) 
							{
								// Increment timeout
								pbFiles.RefreshTimeout();

								// Flush search cache if the meta-file index has changed
								if ((pbFiles.CurrentPlaybackFile != null) 
									&& (pbFiles.CurrentFileIndex == nMetaFileIndex))
								{
									// The already loaded file is reused only for chunk 0.
									if (nMetaFileIndex == 0)
									{
										return (pbFiles.CurrentPlaybackFile.GetSampleIdFromTime(trackId, 
											nDuration, wantSyncSample));
									}
								}
							}
						}

						return (FindSample(trackId, nMetaFileIndex, nDuration, wantSyncSample, 
							fLoad));
					}
				}

				// Special case, If we have exceeded the last sample time - fall back to the
				// last segment index and try and find a sample
				return (FindSample(trackId, metaChunkCount - 1, nDuration, true, fLoad));
			}
		}

		
		private uint LoadPlaybackFiles(uint trackId, uint sampleId, PlaybackFiles pbFiles, string strMetaName,
			uint nFtblIndex, MediaPlayDir playDir)
		{
			if (pbFiles.CurrentPlaybackFile != null)	
			{
				m_FileTable.CloseMediaFile(pbFiles.CurrentPlaybackFile);

				pbFiles.CurrentPlaybackFile = null;

				pbFiles.CurrentFileIndex = uint.MaxValue;
			}

			pbFiles.CurrentPlaybackFile = GetMediaFile(strMetaName, nFtblIndex);

			// We have a sample ID based on the Meta file name, check if it falls within the file
			if (sampleId >= (pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId) + 
				pbFiles.CurrentPlaybackFile.GetTrackNumberOfSamples(trackId)))
			{
				m_FileTable.CloseMediaFile(pbFiles.CurrentPlaybackFile);

				pbFiles.CurrentPlaybackFile = null;

				// Depending upon the play direction get the next file to load
				// and the first, last sample id respectively
				if (playDir == 0)
				{
					// Get next file index
					nFtblIndex++;

					strMetaName = GetFileLocation(nFtblIndex);

					pbFiles.CurrentPlaybackFile = GetMediaFile(strMetaName, nFtblIndex);

					pbFiles.CurrentFileIndex = nFtblIndex;

					return pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId);
				}
				else
				{
					// Get previous file index
					if ((int) (nFtblIndex -1) >= 0)
					{
						nFtblIndex--;

						strMetaName = GetFileLocation(nFtblIndex);

						pbFiles.CurrentPlaybackFile = GetMediaFile(strMetaName, nFtblIndex);	

						pbFiles.CurrentFileIndex = nFtblIndex;

						return (pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId) +
							    pbFiles.CurrentPlaybackFile.GetTrackNumberOfSamples(trackId) - 1);
					}

					// Can't go any previous, return with the same sample ID
					pbFiles.CurrentPlaybackFile = GetMediaFile(strMetaName, nFtblIndex);

					pbFiles.CurrentFileIndex = nFtblIndex;

					return pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId);
				}
			}

			pbFiles.CurrentFileIndex = nFtblIndex;

			// Sample is in the calculated meta chunk file, return the same sample ID
			return sampleId;
		}

        /// <summary>
        /// Method to read a media sample from the specified track 
        /// of the active MediaFile
        /// </summary>
        /// <param name="trackId">Track number of the media</param>
        /// <param name="sampleId">Sample ID to read</param>
        /// <param name="arrBytes">Data retrieved</param>
        /// <param name="nOffset">Offset within the data buffer</param>
        /// <param name="nDataLen">Output param - length of data retrieved</param>
        /// <param name="startTime">time offset in reference to start of the media</param>
        /// <param name="duration">sample duration in reference to timescale of this track</param>
        /// <param name="fSyncSample">TRUE if this is a sync sample, FALSE otherwise</param>
        /// <returns>Actual number of bytes read</returns>
		public override uint ReadSample(uint trackId, uint sampleId, ref byte[] arrBytes, 
			uint nOffset, out uint nDataLen, out ulong startTime, out ulong duration, 
			out bool fSyncSample)
		{
		    return ReadSample(trackId, sampleId, ref arrBytes, nOffset, MediaPlayDir.PLAY_FORWARD,
                out nDataLen, out startTime, out duration, out fSyncSample);
        }

        public uint ReadSample(uint trackId, uint sampleId, ref byte[] arrBytes, 
            uint nOffset, MediaPlayDir playDir, out uint nDataLen, out ulong startTime, out ulong duration, 
            out bool fSyncSample) 
        {
			uint nBytesRead = 0;
			
			lock(SyncRoot)
			{
				string strMetaFileName = null;
			
				uint nMetaFileIndex = 0;

				lock(m_playbackSessions.SyncRoot)
				{
					PlaybackFiles pbFiles = (PlaybackFiles) m_playbackSessions[Thread.CurrentThread];

					if (pbFiles != null)
					{
						// Refresh timeout
						pbFiles.RefreshTimeout();
						
						// This is the fast path when the sample is in the chunk already loaded for
						// this thread. The chunk-local start time is shifted by the durations of
						// all earlier chunks.
						if ((pbFiles.CurrentPlaybackFile != null) 
							&& (sampleId >= pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId))
							&& (sampleId < (pbFiles.CurrentPlaybackFile.GetFirstTrackSampleID(trackId) + 
							pbFiles.CurrentPlaybackFile.GetTrackNumberOfSamples(trackId))))
						{
							nBytesRead = pbFiles.CurrentPlaybackFile.ReadSample(trackId, sampleId, 
                                ref arrBytes, nOffset, out nDataLen, out startTime, 
                                out duration, out fSyncSample);
							
							startTime += GetAccumulativeTrackDuration(trackId, pbFiles.CurrentFileIndex);

						    // nDataLen and the other out parameters were set by the chunk's
						    // ReadSample.
						    return nBytesRead;
                        }

                        // Fall through if can't find the sample in the current loaded file
					}
                    else
                    {
						// Allocate a new playback file entry for this thread
						pbFiles = AddPlaybackFileEntry();
                    }

					// Get associated Meta File belonging to satisfy the request
					GetMetaFileInformation(trackId, sampleId, out strMetaFileName, ref nMetaFileIndex);
					
					// Unless we have already loaded this file load it
					sampleId = LoadPlaybackFiles(trackId, sampleId, pbFiles, strMetaFileName, nMetaFileIndex, playDir);

					// Sample is now guaranteed to fall into the loaded file, read it now
					nBytesRead = pbFiles.CurrentPlaybackFile.ReadSample(trackId, sampleId, 
						ref arrBytes, nOffset, out nDataLen, out startTime, out duration, out fSyncSample);
					
					startTime += GetAccumulativeTrackDuration(trackId, pbFiles.CurrentFileIndex);

                    return nBytesRead;
				}
			}
        }

		private void GetMetaFileInformation(uint nTrackID, uint nSampleID, out string strMetaFile, ref uint nFtblIndex)
		{
			uint metaChunkCount = m_metaChunkCount.GetValue();

			// hold the file table index that is to be returned
			SampleFile sampleFile = null;

			// Look-up cache table for this sample id first
			TrackCacheInformation trackCache = (TrackCacheInformation) m_trackCache[nTrackID];

			SampleFile sampleKey = new SampleFile(nSampleID);

			// SampleIDList is sorted by start sample ID. The nearest earlier cached chunk seeds
			// the scan.
			if (trackCache.SampleIDList.Count > 0)
			{
				// Look up a previous offset that is close by
				int nIndex = trackCache.SampleIDList.IndexOf(sampleKey);

                if (nIndex < 0)
                {
                    // Complement nIndex to get next closest time
                    nIndex = ~nIndex;

                    // If end of the list is reached then return the last element of the list
                    if (nIndex != trackCache.SampleIDList.Count)
                    {
                        // Next Int is always lesser than the previous int
                        nIndex--;
                    }
                    else
                    {
                        nIndex = trackCache.SampleIDList.Count - 1;
                    }
                }

                // Return early out if index is < 0
                if (nIndex >= 0)
				{
					sampleFile = (SampleFile) trackCache.SampleIDList[nIndex];
				}

				if (sampleFile != null)
				{
					nFtblIndex = sampleFile.FileTableIndex;
				}
			}
		
			for (; nFtblIndex < metaChunkCount; nFtblIndex++)
			{
				MediaAtom	childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nFtblIndex));

				MediaTableProperty	trkTable = (MediaTableProperty) childAtom["Entries"];
					
				// Picks up field references of the inner Atom
				MediaIntegerU32Property	trackIdProp = (MediaIntegerU32Property) trkTable["TrackID"];
					
				MediaIntegerU32Property	sampleIdProp = (MediaIntegerU32Property) trkTable["StartSampleID"];

                uint trackCount = m_trakCount.GetValue();

				for (uint nTrackId = 0; nTrackId < trackCount; nTrackId++)
				{
					if (trackIdProp.GetValue(nTrackId) == nTrackID)
					{
						if (!trackCache.FileIndexInSampleList.Contains(nFtblIndex))
						{
							SampleFile entry = new SampleFile(sampleIdProp.GetValue(nTrackId), nFtblIndex);

							trackCache.SampleIDList.Add(entry);

							trackCache.FileIndexInSampleList.Add(nFtblIndex);
						}

						// See if the specified sample ID falls within this file
						if (sampleIdProp.GetValue(nTrackId) > nSampleID)
						{
							if (nFtblIndex > 0)
							{
								nFtblIndex--;
							}
							else
							{
								throw new ArgumentException("Sample ID is below first sample");
							}

							strMetaFile = GetFileLocation(nFtblIndex);
						
							return;
						}
						else if (sampleIdProp.GetValue(nTrackId) == nSampleID)
						{
							strMetaFile = GetFileLocation(nFtblIndex);

							return;
						}
					}
				}
			}

			// Fall back case if sample ID is greater than last sample recorded
			strMetaFile = GetFileLocation(metaChunkCount - 1);

			nFtblIndex = metaChunkCount - 1;
		}


        public ulong GetCurrentAccumulativeTrackDuration(uint nTrackId)
        {
            ulong nDuration = 0;

            lock(SyncRoot)
            {
                if ((m_Mode == FileAccess.ReadWrite) || (m_Mode == FileAccess.Write))
                {
                    // While recording, the track duration is closed chunks plus the open chunk.
                    // Otherwise it is the stored tinf total.
                    if (m_currentRecordFile != null)
                    {
                        for (int i = 0; i < m_arrTrakInfo.Count; i++)
                        {
                            TrackInformation trInfo = (TrackInformation) m_arrTrakInfo[i];

                            if (trInfo.TrackID == nTrackId)
                            {
                                nDuration = trInfo.TotalTrackDuration;

                                break;
                            }
                        }

                        nDuration += m_currentRecordFile.GetTrackDuration(nTrackId);

                        return nDuration;
                    }
                }

                uint nTrackIndex = GetTrackIDIndex(nTrackId);

                nDuration = m_trackDuration.GetValue(nTrackIndex);
            }

            return nDuration;
        }

		/// <summary>
		/// Method to get the duration of the track specified by
		/// its id
		/// </summary>
		/// <param name="nTrackId"> Track Id whose duration is to be determined
		/// </param>
		/// <returns> The duration of the track </returns>
		public override ulong GetTrackDuration(uint nTrackId)
		{
			int nIndex;

			lock(SyncRoot)
			{
				// With no chunks, the index wraps to uint.MaxValue and the overload below throws.
				nIndex = (int) m_metaChunkCount.GetValue();

				nIndex--;

				return GetTrackDuration((uint) nIndex, nTrackId);
			}
		}

		private ulong GetTrackDuration(uint nTrackId, MediaAtom tkIdAtom, uint nFtblIndex)
		{
			uint trackCount = m_trakCount.GetValue();

			MediaTableProperty trkTable =  (MediaTableProperty) tkIdAtom["Entries"];

			MediaIntegerU32Property trackId = (MediaIntegerU32Property) trkTable["TrackID"];
				
			MediaIntegerU64Property duration = (MediaIntegerU64Property) trkTable["Duration"];

			for (uint n = 0; n < trackCount; n++)
			{
				if (trackId.GetValue(n) == nTrackId)
				{
					// If last sample - return current track duration in record,
					if (nFtblIndex == (m_metaChunkCount.GetValue() - 1))
					{
						if ((m_Mode == FileAccess.Write) || (m_Mode == FileAccess.ReadWrite))
						{
							// get track info from currently recording track
							if (m_currentRecordFile != null)
							{
								return m_currentRecordFile.GetTrackDuration(nTrackId);
							}
						}

						return duration.GetValue(n);
					}
					else
					{
						return duration.GetValue(n);
					}
				}
			}

			throw new ArgumentException("GetTrackDuration::Invalid track ID supplied");
		}

		private ulong GetLastSegmentDuration()
		{
			uint nTrackCount = m_trakCount.GetValue();

			uint nMetaChunkCount = m_metaChunkCount.GetValue();

			ulong[] trkDur = new ulong[nTrackCount];

			uint nCurrentSegmentIndex = m_drefIndex.GetValue(nMetaChunkCount - 1);
				
			// This walks back from the newest row while the rows share its segment and sums each
			// track's durations. The longest track total is the segment's length so far.
			for (int i = (int) nMetaChunkCount - 1; i >= 0; i--)
			{
				MediaAtom childAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", i));

				MediaTableProperty trkTable = (MediaTableProperty) childAtom["Entries"];
					
				MediaIntegerU32Property trackIdProp = (MediaIntegerU32Property) trkTable["TrackID"];
					
				MediaIntegerU64Property durationPrty = (MediaIntegerU64Property) trkTable["Duration"];

				if (nCurrentSegmentIndex != m_drefIndex.GetValue((uint) i))
				{
					break;
				}

				for (uint n = 0; n < nTrackCount; n++)
				{
					trkDur[n] += durationPrty.GetValue(n);
				}
			}

			// Return the max duration among all segments
			ulong nMaxDuration = 0;

			for (int i = 0; i < (int) nTrackCount; i++)
			{
				if (trkDur[i] > nMaxDuration)
				{
					nMaxDuration = trkDur[i];
				}
			}

			return nMaxDuration;
		}

		/// <summary>
		/// Method to get the duration of the track specified by
		/// its id
		/// </summary>
		/// <param name="nFtblIndex"> Index in FTBL to pick values from </param>
		/// <param name="nTrackId"> Track Id whose duration is to be determined
		/// </param>
		/// <returns> The duration of the track </returns>
		private ulong GetTrackDuration(uint nFtblIndex, uint nTrackId)
		{
			uint metaChunkCount = m_metaChunkCount.GetValue();

			// No meta data tables have been created, since this method is called
			// with a non-zero index value OR touches m_metaChunkCount.GetValue() - 1
			if ((metaChunkCount == 0) || ((m_metaChunkCount.GetValue() - 1) < nFtblIndex))
			{
				throw new ArgumentException("GetTrackDuration::Invalid table index supplied");
			}

			MediaAtom tkIdAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nFtblIndex));
            
			uint trackCount = m_trakCount.GetValue();

			MediaTableProperty trkTable =  (MediaTableProperty) tkIdAtom["Entries"];

			MediaIntegerU32Property trackId = (MediaIntegerU32Property) trkTable["TrackID"];

			MediaIntegerU64Property duration = (MediaIntegerU64Property) trkTable["Duration"];

			for (uint n = 0; n < trackCount; n++)
			{
				if (trackId.GetValue(n) == nTrackId)
				{
					// If last sample - return current track duration in record,
					if (nFtblIndex == (metaChunkCount - 1))
					{
						if ((m_Mode == FileAccess.Write) || (m_Mode == FileAccess.ReadWrite))
						{							
							// get track info from currently recording track
							if (m_currentRecordFile != null)
							{
								return m_currentRecordFile.GetTrackDuration(nTrackId);
							}
						}

						return duration.GetValue(n);
					}
					else
					{
						return duration.GetValue(n);
					}
				}
			}

			throw new ArgumentException("GetTrackDuration::Invalid track ID supplied");
		}

		private uint GetSampleID(uint nFtblIndex, uint nTrackId)
		{
			if ((m_metaChunkCount.GetValue() - 1) < nFtblIndex)
			{
				throw new ArgumentException("GetSampleID::Invalid table index supplied");
			}

			MediaAtom tkIDAtom = m_ftblAtom.FindAtom(string.Format("ftbl.tkid[{0}]", nFtblIndex));
			
			uint trackCount = m_trakCount.GetValue();

			if (tkIDAtom != null)
			{
				MediaTableProperty trackTable = (MediaTableProperty) tkIDAtom["Entries"];

				MediaIntegerU32Property trackId = (MediaIntegerU32Property) trackTable["TrackID"];
				
				MediaIntegerU32Property sampleId = (MediaIntegerU32Property) trackTable["StartSampleID"];

				for (uint n = 0; n < trackCount; n++)
				{
					if (trackId.GetValue(n) == nTrackId)
					{
						return sampleId.GetValue(n);
					}
				}

				throw new ArgumentException("Invalid track ID supplied");
			}
			else
			{
				// A missing tkid table is treated as starting at sample 1.
				return 1;
			}
		}

		private ulong GetFileOffset(uint nftblIndex)
		{
			if ((m_metaChunkCount.GetValue() - 1) < nftblIndex)
			{
				throw new ArgumentException("GetFileOffset::Invalid table index supplied");
			}

			return m_fileOffset.GetValue(nftblIndex);
		}

		private string GetFileLocation(uint nFtblIndex)
		{
			uint nDRefIndex = 0;

			string strLocation = null;

			if ((m_metaChunkCount.GetValue() - 1) < nFtblIndex)
			{
				return null;
			}

			nDRefIndex = m_drefIndex.GetValue(nFtblIndex);

			MediaAtom urlAtom = m_drefAtom[nDRefIndex - 1];

			MediaStringProperty locationPrty = (MediaStringProperty) urlAtom["Location"];
			
			strLocation = locationPrty.GetValue();

			if (strLocation.StartsWith("file://"))
			{
				strLocation = strLocation.Substring(7, strLocation.Length - 7);
			}

			return m_strBaseFilePath + Path.DirectorySeparatorChar + strLocation;
		}

		/// <summary>
        /// Method that opens a record/playback object
        /// </summary>
        /// <param name="fileAccess">
        /// Either Read, Write, or Read/Write
        /// </param>
        /// <param name="fOverwrite">
        /// For Write security, overwrite existing file
        /// </param>
        public override void Open(FileAccess fileAccess, bool fOverwrite) 
        {
			lock(SyncRoot)
			{
				// fOverwrite selects Create (truncate) or Open. FileShare.ReadWrite lets other
				// readers and writers open the same index.
				m_FileContainerStream = new FileStream(m_strIndexFileName, 
					(fOverwrite == true ? FileMode.Create : FileMode.Open), fileAccess,
					FileShare.ReadWrite);
				
				m_strBaseFilePath = Path.GetDirectoryName(m_strIndexFileName);
				
				// This is the base path and name without extension, used to build the segment file
				// names.
				m_strFileName = Path.Combine(m_strBaseFilePath, Path.GetFileNameWithoutExtension(m_strIndexFileName));
			}
        }

		/// <summary>
        /// Method that create a record/playback file
        /// </summary>
        /// <param name="strFileName">
        /// File name to create the file with
        /// </param>
        /// <param name="use64bits">
        /// Is this a 64-bit media?
        /// </param>
        /// <param name="segType">
        /// Media segmentation type
        /// </param>
        /// <param name="segmentByteLimit">
        /// Limit on the segment size in bytes
        /// </param>
        /// <param name="segmentDurationLimit">
        /// Limit on the duration of a segment
        /// </param>
        /// <param name="segmentChunkLimit">
        /// Max size a chunk can be in bytes
        /// </param>
        /// <param name="segmentLimit">
        /// Max number of segments
        /// </param>
        /// <param name="preAlarmTime"> Pre-alarm duration </param>
        public override void Create(string strFileName, bool use64bits, MediaSegmentationType segType,
            ulong segmentByteLimit, uint segmentDurationLimit, ulong 
            segmentChunkLimit, uint segmentLimit, uint preAlarmTime, MediaUnits chunkUnits,
			uint nChunkValue, IRecObserver objObserver, bool fPreAlarmMode)
        {
			lock(SyncRoot)
			{
				m_strIndexFileName = strFileName;

				// Meta file is opened for reading and writing 
				// Sample file is opened for read only
				m_Mode = FileAccess.ReadWrite;

				// Segmentation parameters are set at time of creation
				m_nSegmentLimit = segmentLimit;

				m_ChunkUnits = chunkUnits;

				m_ChunkValue = nChunkValue;

				m_durationPerSegment = MediaTime.ConvertTime(segmentDurationLimit, 1, 90000);

                m_RecObserver = objObserver;

				m_chunkPerSegmentBytes = segmentByteLimit;

				m_nPreAlarmTime = preAlarmTime;

				m_fPreAlarmMode = fPreAlarmMode;

				UpdateSegmentationParams();

				// A new recording always truncates any existing index file.
				Open(m_Mode, true);

				m_RootAtom = new FrotAtom();

				m_RootAtom.CurrentMediaFile = this;

				// A new root atom tree is generated in memory. CacheProperties then binds the
				// property fields to it.
				m_RootAtom.Generate();

				CacheProperties();
			}
        }

		/// <summary>
		/// An arraylist of MediaFiles associated with this file
		/// </summary>
		public ArrayList MediaFileNames
		{
			get
			{
				ArrayList arrMediaFileNames = new ArrayList();

				bool fImportedFilFound = false;

				lock(SyncRoot)
				{
					for (uint n = 0; n < m_drefAtom.ChildCount; n++)
					{
						MediaAtom urlAtom = m_drefAtom[n];

						MediaStringProperty strPrty = null;

						strPrty = ((MediaStringProperty) urlAtom["Location"]);

						string strFilename = strPrty.GetValue();

						if (strFilename.StartsWith("file://"))
						{
							strFilename = strFilename.Substring(7, strFilename.Length - 7);
						}

						// Paths are added once each. Imported files are listed in place of the
						// derived .bin name.
						if (!arrMediaFileNames.Contains(Path.Combine(m_strBaseFilePath, strFilename)))
						{
							arrMediaFileNames.Add(Path.Combine(m_strBaseFilePath, strFilename));
						}

						uint nCount = m_trakCount.GetValue();
	
						uint nIndex = 0;

						MediaIntegerU32Property trackList = (MediaIntegerU32Property) m_ftblAtom.FindProperty("ftbl.tinf.Entries.TrackID", ref nIndex);
				
						for (uint i = 0; i < nCount; i++)
						{
							uint trackId = trackList.GetValue(i);

							string strExternalFile = GetImportFileName(trackId);

							if (strExternalFile != null)
							{
								if (!arrMediaFileNames.Contains(Path.Combine(m_strBaseFilePath, strExternalFile)))
								{
									arrMediaFileNames.Add(Path.Combine(m_strBaseFilePath, strExternalFile));
								}

								fImportedFilFound = true;
							}
						}

						if (!fImportedFilFound)
						{
							// The sample file name is derived from the meta file name by swapping
							// the extension to .bin.
							int dotPos = strFilename.LastIndexOf(@".");

							string temp = strFilename.Substring(0, dotPos);
							
							temp += ".bin";

							if (!arrMediaFileNames.Contains(Path.Combine(m_strBaseFilePath, temp)))
							{
								arrMediaFileNames.Add(Path.Combine(m_strBaseFilePath, temp));
							}
						}
					}
				}

				return arrMediaFileNames;
			}
		}

        /// <summary>
        /// Gets the length of this container file .
        /// </summary>
        /// <value> The length. </value>
        /// <remarks>
        /// Note: This does not return the length of the underlying file container stream,
        /// which contain all the data for the media. This is the length of an internal memory
        /// buffer that gets filled up by set position.
        ///
        /// It is not clear if the media file class uses append writies or out of order writes
        /// so this appraoch may not be viable. Setting it to returns the length of the meta file
        /// for tracks.
        /// </remarks>
		public override ulong Length
		{
			get
			{
				// if there is a memory buffer, grab size from that
                if (m_memoryBuffer == null)
                {
                    // While a memory buffer is active (during SaveFile), length and position refer
                    // to it. Otherwise they refer to the index file.
                    return (ulong)m_FileContainerStream.Length;
                }
                else
                {
                    return (ulong)m_memoryBuffer.Length;
                }
			}
		}

		public override long Position
		{
			get
			{
				// if there is a memory buffer - grab the position relative
				// to the memory buffer - this will only happen at save file
				// time
				if (m_memoryBuffer == null)
                {
					return m_FileContainerStream.Position;
                }
				else
				{
					return m_memoryBuffer.Position;
				}
			}

			set
			{
				// if there is a memory buffer - set position relative
				// to the memory buffer - this will only happen at save file
				// time
				if (m_memoryBuffer != null)
				{
					m_memoryBuffer.Position = value;
				}
				else  
				{
					m_FileContainerStream.Position = value;
				}
			}
		}

        #region  streamSelect Methods

		/// <summary>
		/// Method to select the container stream or the memory buffer
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
        public override Stream SelectStream(Stream stream) 
        {
            Stream retval = null;

			lock(SyncRoot)
			{
				// Atom writes go to the memory buffer whenever one is enabled, so the whole meta
				// tree can be written to disk in one pass.
				if (m_memoryBuffer == null) {
					retval = stream == null ? m_FileContainerStream : stream;
				}  
				else {
					retval = m_memoryBuffer;
				}
			}

            return retval;
        }
        #endregion

		/// <summary>
		/// Write the contents of the container stream
		/// </summary>
		/// <param name="abData"></param>
		/// <param name="nDataLen"></param>
		private void WriteToDisk(byte[] abData, long nDataLen)
		{
			long nLengthOffset = 0;
							
			// The whole serialized meta image is written from offset 0.
			m_FileContainerStream.Position = 0;

			// write the bit packet and truncate any excess container space
			m_FileContainerStream.Write(abData, 0, ((int) nDataLen));
                            
			if (m_FileContainerStream.Length != nDataLen)
			{
				nLengthOffset = m_FileContainerStream.Length - nDataLen;
			}
				
			// If the new image is shorter than the file, the leftover tail from an earlier, larger
			// image is cut off.
			if (nLengthOffset > 0)
			{
				m_FileContainerStream.SetLength(nDataLen);
			}
                            
			if (m_FileContainerStream != null)
			{
				m_FileContainerStream.Flush();
			}

			// From now on SaveTrackInformation may patch atoms in place in the file.
			m_fSavedMeta = true;
        }
        #region common methods

        /// <summary>
        /// Method that saves the meta chunk into the file
        /// </summary>
        /// <remarks>
        /// The XP filesystem seems fairly bad about seeking so we container stream
        /// is now buffered and flushed in one call using asynchronous writes.
        /// </remarks>
        /// <param name="fStopRecording">
        /// TRUE if the file save is a save before stopping the recording, FALSE
        /// otherwise
        /// </param>
        /// <param name="fWriteMeta">
        /// TRUE if meta information needs to be preserved
        /// like current frame type, segment number etc
        /// </param>
        public override void SaveFile(bool fStopRecording, bool fWriteMeta)
        {
			lock(SyncRoot)
			{
				try 
				{

					if (m_currentRecordFile != null)
                    {
					    try
					    {
                            // A failure to save the record file is only logged, so the container
                            // meta can still be saved.
                            m_currentRecordFile.SaveFile(fStopRecording, true);
						}
						catch(System.IO.IOException e)
						{
							Galvoza.Core.Logging.LOG.WARN(
								"MediaFileContainer::SaveFile - Failed to save current record file "
								+ e);
						}
                    }

				    try
				    {
                        SaveTrackInformation();

                        if (fWriteMeta)
						{
						    try
						    {
							    // start (or wait) for the write to finish
							    if (m_DiskWriteOp != null)
							    {
								    m_DiskWriter.EndInvoke(m_DiskWriteOp);
								    m_DiskWriteOp = null;
							    }
							    // disable memory buffer so writing writes to container stream
							    EnableMemoryBuffer(null);

							    // The meta tree is written into the memory buffer, then taken out
							    // and written to disk in one operation.
							    FinishWrite();
						    }
						    finally
						    {
                                byte[] abData = null;
                                long nDataLen = DisableMemoryBuffer(out abData);

							    // create delagate to handle the async writes
							    if (m_DiskWriter == null)
							    {
								    m_DiskWriter = new DataDiskWriter(this.WriteToDisk);
							    }

                                // if this is periodic, write it in the background
                                // if we are about to stop, we need to write this
                                // out to disk syncrhonously.

							    if (!fStopRecording)
							    {
								    m_DiskWriteOp = m_DiskWriter.BeginInvoke(abData, nDataLen,
										    null, this);
							    }
							    else
							    {
								    WriteToDisk(abData, nDataLen);
							    }
                            }
						}
						else if (m_FileContainerStream != null)
						{
							m_FileContainerStream.Flush();
						}
					}
					catch(System.IO.IOException e)
					{
						Galvoza.Core.Logging.LOG.WARN(
							"MediaFileContainer::SaveFile - Failed to finish write "
							+ e);
					}
				}
				finally 
				{
					// Stopping switches the container to read mode and tells the observer the end
					// time: start time plus the duration in ticks.
					if (fStopRecording && m_fRecording)
					{
						// Save arch file size to db here
						// should force the rec observer to add the recID to the
						// hashtable 
						string s = @"Stopping Recording {0} Updating DB rec end time";

						object[] args = new object[]{m_strRecID};

						Galvoza.Core.Logging.LOG.INFO_SDK(s, args);

						m_Mode = FileAccess.Read;

						long time = (long)CreationTime +
							(long)MediaTime.ConvertTime(Duration, 90000, 10000000);
							
						RecordInfo recordInfo =
							new RecordInfo(m_RecObserver, m_strRecID, new DateTime(time), RecordOperation.RECOP_FINISHED);

						ThreadPool.QueueUserWorkItem(new WaitCallback(OnRecordObserverActivity), 
							recordInfo);
					}
				}
			}
        }
        #endregion

		public override void Close(bool fClose)
		{
			lock(SyncRoot)
			{
				if ((m_Mode == FileAccess.Write) || (m_Mode == FileAccess.ReadWrite))
				{
					try
					{
						// Close always tries a final synchronous save when writable, and ignores
						// any failure.
						SaveFile(true, true);
					}
					catch 
					{
						//Nothing much - best attempt!
					}
				}

				if (m_currentRecordFile != null)
				{
					m_FileTable.CloseMediaFile(m_currentRecordFile);

					m_currentRecordFile = null;
				}

				// wait till the write is done
				// do after the SaveFile above incase there is a write operation
				// in progress in the meantime
				if (m_DiskWriteOp != null)
				{
					m_DiskWriter.EndInvoke(m_DiskWriteOp);
					m_DiskWriteOp = null;
				}
				

				if (m_BaseStream != null)
				{
					try
					{
						m_BaseStream.Close();
					}
					finally
					{
						m_BaseStream = null;
					}
				}

				if (m_sampleFile != null)
				{
					try
					{
						m_sampleFile.Close();
					}
					finally
					{
						m_sampleFile = null;
					}
				}
				
				if (m_FileContainerStream != null)
				{
					try
					{
						m_FileContainerStream.Close();
					}
					finally
					{
						m_FileContainerStream = null;
					}
				}

				if (m_playbackSessions != null)
				{
					lock (m_playbackSessions.SyncRoot)
					{
						try
						{
							// The timer is stopped first so its callback does not run over
							// sessions while they are being torn down.
							if (m_tmrPlaybackFiles != null)
							{
								m_tmrPlaybackFiles.Dispose();

								m_tmrPlaybackFiles = null;
							}

                            IDictionaryEnumerator enumSession = m_playbackSessions.GetEnumerator();

                            while (enumSession.MoveNext())
							{
								PlaybackFiles pbFiles = (PlaybackFiles) enumSession.Value;

								if (pbFiles.CurrentPlaybackFile != null)
								{
									try
									{
										m_FileTable.CloseMediaFile(pbFiles.CurrentPlaybackFile);

										pbFiles.CurrentPlaybackFile = null;

										pbFiles.CurrentFileIndex = uint.MaxValue;
									}
									catch
									{
										// Ignore and keep moving
									}
								}
							}
						}
						catch
						{
							// Ignore anything 
						}
					}

					m_playbackSessions.Clear();
				}

				if (m_trackCache != null)
				{
					lock (m_trackCache.SyncRoot)
					{
                        foreach (DictionaryEntry cacheVal in m_trackCache)
                        {
                            TrackCacheInformation trackCache = (TrackCacheInformation) cacheVal.Value;

                            try
                            {
                                trackCache.Clear();
                            }
                            catch
                            {
                                // Ignore
                            }
                        }
                    }

					m_trackCache.Clear();
				}

				if (m_arrTrakInfo != null)
				{
					m_arrTrakInfo.Clear();
				}
			}
		}

		public override uint GetNumberOfTracks()
		{
			uint nTracks;

			lock(SyncRoot)
			{
				nTracks = m_tkEntryCount.GetValue();
			}

			return nTracks;
		}

		public override uint GetNumberOfTracks(int mediatype)
		{
			uint nTracks;

			uint numTracks;

			uint count;

			lock(SyncRoot)
			{
				numTracks = m_tkEntryCount.GetValue();

				count = 0;
				
				for (uint i = 0; i < numTracks; i++)
				{
					if (GetTrackType(m_trackId.GetValue(i)) == mediatype)
					{
						count++;
					}
				}
				
				nTracks = count;
			}

			return nTracks;
		}

		/// <summary>
		/// Method to get the total number of samples in the specified track
		/// </summary>
		/// <param name="trackId"> Track Id to look up the track table for
		/// </param>
		/// <returns> The number of samples in the track specified
		/// </returns>
		/// <exception cref="ArgumentException">
		/// Thrown if the trackId is invalid
		/// </exception>
		public override uint GetTrackNumberOfSamples(uint trackId)
		{
			uint numTracks;

			uint count;

			lock(SyncRoot)
			{
				numTracks = m_tkEntryCount.GetValue();							

				for (count = 0; count < numTracks; ++count)
				{
					if (m_trackId.GetValue(count) == trackId)
					{
						return m_trackSampleNumber.GetValue(count);
					}
				}

				throw new ArgumentException("GetTrackNumberOfSamples: Invalid track Id supplied");
			}
		}

		public override int GetTrackType(uint trackId)
		{
			uint numTracks;

			uint count;

			lock(SyncRoot)
			{
				numTracks = m_tkEntryCount.GetValue();
			
				for (count = 0; count < numTracks; ++count)
				{
					if (m_trackId.GetValue(count) == trackId)
					{
						return (int) m_trackType.GetValue(count);
					}
				}

				throw new ArgumentException("GetTrackType: Invalid track Id supplied");
			}
		}

		public override void SetTrackType(uint trackId, int type)
		{
			uint numTracks;

			uint count;

			lock(SyncRoot)
			{
                numTracks = m_tkEntryCount.GetValue();

				for (count = 0; count < numTracks; ++count)
				{
					if (m_trackId.GetValue(count) == trackId)
					{
						m_trackType.SetValue((uint) type, (int) count);
						
						break;
					}
				}
			}
		}

		public void SuspendChunking()
		{
			lock(SyncRoot)
			{
				m_chunkSuspendCount++;

				string s = @"Chunking suspended with count {0}";
				
				object[] args = new object[]{m_chunkSuspendCount};

				// Suspensions nest. Chunking resumes only when every SuspendChunking has a
				// matching ResumeChunking.
				Galvoza.Core.Logging.LOG.INFO_SDK(s, args);
			}
		}

		public void ResumeChunking()
		{
			lock(SyncRoot)
			{
				Galvoza.Core.Logging.LOG.INFO_SDK("Resuming chunking");

				m_chunkSuspendCount--;

				if (m_chunkSuspendCount == 0)
				{
					Galvoza.Core.Logging.LOG.INFO_SDK("Chunk suspend count is 0, will resume chunking");
				}
				else if (m_chunkSuspendCount < 0)
				{
					// Extra resume calls are clamped at 0, so the count never goes negative.
					m_chunkSuspendCount = 0;
				}
				else
				{
					string s = @"Will not resume chunking as suspend count is {0}";

					object[] args = new object[]{m_chunkSuspendCount};

					Galvoza.Core.Logging.LOG.INFO_SDK(s, args);
				}
			}

		}
        
		public override uint GetTrackTimeScale(uint trackId)
		{
			uint numTracks;

			uint nCount;

			lock(SyncRoot)
			{
				numTracks = m_tkEntryCount.GetValue();

				for (nCount = 0; nCount < numTracks; ++nCount)
				{
					if (m_trackId.GetValue(nCount) == trackId)
					{
						return m_trackTimescale.GetValue(nCount);
					}
				}

				throw new ArgumentException("GetTrackTimeScale: Invalid track Id supplied");
			}
		}
		
	}
}
