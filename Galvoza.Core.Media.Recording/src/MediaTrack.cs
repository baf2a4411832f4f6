using System;
using System.IO;

using Galvoza.Core;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;


namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Media Track class
    /// </summary>

	public class MediaTrack
	{
        

		/// <summary>
		/// Construct a new track
		/// </summary>
		/// <param name="mdiaFile">the media file with which this track is associated</param>
		/// <param name="trkAtom">the root (trak) track atom</param>
		/// <param name="nStartSampleID">the sample id at which writing is to start</param>
		/// <param name="arrChunkBuffer">the chunk buffer to be used for writing</param>
		/// <param name="fImport">true if we are importing track from a file</param>
		public MediaTrack(MediaFile mdiaFile, MediaAtom trkAtom, uint nStartSampleID,
			byte[] arrChunkBuffer, bool fImport)
		{
			bool	fValid	= true;
			this.m_mdiaFile		= mdiaFile;
			this.m_trkAtom		= trkAtom;
			this.m_writeSampleId	= nStartSampleID;
			this.m_writeChunkId		= 0;
			this.m_fImportTrack		= fImport;


			// get some basic atom data
			MediaIntegerU32Property		intProp	= null;
			uint	nIndex	= 0;

			// sample description id
			this.m_SampleDescriptionID	= 1;

			// track id
			intProp	= (MediaIntegerU32Property)m_trkAtom.FindProperty("trak.tkhd.TrackID", ref nIndex);
			if (intProp != null)
			{
				this.m_trackID		= intProp.GetValue();
			}

			// track timescale
			m_timeScaleProperty	= (MediaIntegerU32Property)m_trkAtom.FindProperty("trak.mdia.mdhd.TimeScale", ref nIndex);
			if (m_timeScaleProperty != null)
			{
				// initialize chunk duration based on timescale just in case
				// chunks limits are in media 
				m_durationPerChunk	= m_timeScaleProperty.GetValue();
			}
			else
			{
				fValid	= false;
			}

			m_trakDurationProperty	= (MediaIntegerU64Property)m_trkAtom.FindProperty("trak.tkhd.Duration", ref nIndex);
			if (m_trakDurationProperty == null)
			{
				fValid	= false;
			}

			m_mediaDurationProperty	= (MediaIntegerU64Property)m_trkAtom.FindProperty("trak.mdia.mdhd.Duration", ref nIndex);
			if (m_mediaDurationProperty == null)
			{
				fValid	= false;
			}

			m_handlerType	= (MediaIntegerU32Property)m_trkAtom.FindProperty("trak.mdia.hdlr.HandlerType", ref nIndex);
			if (m_handlerType == null)
			{
				fValid	= false;
			}


			// size of samples
			m_StszFixedSampleSizeProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsz.FixedSampleSize", ref nIndex);
			if (m_StszFixedSampleSizeProperty == null)
			{
				fValid	= false;
			}

			m_StszSampleCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsz.SampleCount", ref nIndex);
			if (m_StszSampleCountProperty == null)
			{
				fValid	= false;
			}

			m_dataReferenceCount	= (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.dinf.dref.EntryCount", ref nIndex);
			if (m_dataReferenceCount == null)
			{
				fValid	= false;
			}

			m_StszSampleSizeProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsz.Entries.SampleSize", ref nIndex);
			if (m_StszSampleSizeProperty == null)
			{
				fValid	= false;
			}


			// chunk properties
			m_StscCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsc.EntryCount", ref nIndex);
			if (m_StscCountProperty == null)
			{
				fValid	= false;
			}

			m_StscFirstChunkProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsc.Entries.FirstChunk", ref nIndex);
			if (m_StscFirstChunkProperty == null)
			{
				fValid	= false;
			}

			m_StscSamplesPerChunkProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsc.Entries.SamplesPerChunk", ref nIndex);
			if (m_StscSamplesPerChunkProperty == null)
			{
				fValid	= false;
			}

			m_StscSampleDescrIndexProperty= (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsc.Entries.SampleDescriptionIndex", ref nIndex);
			if (m_StscSampleDescrIndexProperty == null)
			{
				fValid	= false;
			}

			m_StscFirstSampleProperty= (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stsc.Entries.FirstSample", ref nIndex);
			if (m_StscFirstSampleProperty == null)
			{
				fValid	= false;
			}
			m_StscFirstSampleProperty.Offset = m_writeSampleId;


			// chunk offset properties
			m_ChunkCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.co64.EntryCount", ref nIndex);
			if (m_ChunkCountProperty != null)
			{
				m_ChunkOffsetProperty= (MediaIntegerU64Property)m_trkAtom.FindProperty(
					"trak.mdia.minf.stbl.co64.Entries.ChunkOffset", ref nIndex);
				if (m_ChunkOffsetProperty == null)
				{
					fValid	= false;
				}
			}

			// sample time table properties
			m_SttsCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stts.EntryCount", ref nIndex);
			if (m_SttsCountProperty == null)
			{
				fValid	= false;
			}

			m_SttsSampleCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stts.Entries.SampleCount", ref nIndex);

			m_SttsSampleDeltaProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stts.Entries.SampleDelta", ref nIndex);

			// sync sample properties
			m_StssCountProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
				"trak.mdia.minf.stbl.stss.EntryCount", ref nIndex);
			//
			// because stss is optional
			//
			if (m_StssCountProperty != null)
			{
				m_StssSampleProperty = (MediaIntegerU32Property)m_trkAtom.FindProperty(
					"trak.mdia.minf.stbl.stss.Entries.SampleNumber", ref nIndex);
			}


			if (!fValid)
			{
				throw new ArgumentException("Invalid track", "MediaTrack::MediaTrack");
			}
		}


		/// <summary>
		/// Retrieve track's sync root object
		/// </summary>
		public object SyncRoot { get { return this; } }


		/// <summary>
		/// Retrieve current write sample id
		/// </summary>
		public uint CurrentSampleID
		{
			get
			{
				uint result; 
				lock(SyncRoot)
				{
					result = m_writeSampleId;
				}
				return result;
			}
		}


		/// <summary>
		/// Retrieve first sample id
		/// </summary>
		public uint FirstSampleID
		{
			get
			{
				uint result; 
				lock(SyncRoot)
				{
					result = (m_StscFirstSampleProperty.Count > 0 ? 
						m_StscFirstSampleProperty.GetValue() : 1);
				}
				return result;
			}
		}


		/// <summary>
		/// Retrieve average bit rate of track
		/// </summary>
		public uint AvgBitRate
		{
			get
			{
				uint result;
				lock(SyncRoot)
				{
					if (MediaDuration == 0)
					{
						return 0;
					}

					ulong	nDur	= MediaTime.ConvertTime(this.MediaDuration, this.MediaTimescale, 1);
					if ((this.MediaDuration % this.MediaTimescale) != 0)
					{
						nDur	+= 1;
					}

					result	= (uint)(this.TotalOfSampleSizes * 8 / nDur);
				}
				return result;
			}
		}


		/// <summary>
		/// Retrieve total byte count of all samples in track
		/// </summary>
		public ulong TotalOfSampleSizes
		{
			get
			{
				lock(SyncRoot)
				{
					uint	nFixedSizeSample	= m_StszFixedSampleSizeProperty.GetValue();
					if (nFixedSizeSample != 0)
					{
						return (ulong)nFixedSizeSample * this.SampleNumber;
					}
					
					ulong	nSampleTotal	= 0;
					uint	nSampleCount	= m_StszSampleSizeProperty.Count;
					for (uint nSample = 1; nSample <= nSampleCount; nSample++)
					{
						uint	nSampleSize	= m_StszSampleSizeProperty.GetValue(nSample - 1);
						nSampleTotal	+= nSampleSize; 
					}
					return nSampleTotal;
				}
			}
		}


		/// <summary>
		/// Retrieve file containing this track
		/// </summary>
		public MediaFile File { get { return m_mdiaFile; } }

		/// <summary>
		/// Retrieve maximum bit rate of track
		/// </summary>
		public uint MaxBitRate
		{
			get
			{
				uint	nMaxBitRate	= 0;
				lock(SyncRoot)
				{
					uint	nTimescale	= this.MediaTimescale;
					uint	sampleNumber	= this.SampleNumber;

					uint	nMaxTotalBytes	= 0;
					uint	nTotalBytes		= 0;

					ulong	nLastStartTime	= 0;

					uint	nStartSampleId	= m_StscFirstSampleProperty.Offset;
					for (uint sampleId = nStartSampleId + 1; sampleId <= (nStartSampleId + sampleNumber); sampleId++)
					{
						uint	nSampleSize	= 0;
						ulong	startTime	= 0;
						ulong	duration	= 0;

						nSampleSize	= GetSampleSize(sampleId);
						GetSampleTimes(sampleId, out startTime, out duration);

						if (startTime < (nLastStartTime + nTimescale))
						{
							nTotalBytes	+= nSampleSize;
						}
						else
						{
							if (nTotalBytes > nMaxTotalBytes)
							{
								nMaxTotalBytes	= nTotalBytes;
							}

							nLastStartTime	= startTime - (startTime % nTimescale);
							nTotalBytes		= nSampleSize;
						}
					}

					if (nTotalBytes > nMaxTotalBytes)
					{
						nMaxTotalBytes	= nTotalBytes;
					}

					nMaxBitRate	= nMaxTotalBytes * 8;
				}
				return nMaxBitRate;
			}
		}


		/// <summary>
		/// Retrieve maximum sample size in track
		/// </summary>
		public uint MaxSampleSize
		{
			get
			{
				uint	nMaxSize	= 0;
				lock(SyncRoot)
				{
					uint	nFixedSizeSample	= m_StszFixedSampleSizeProperty.GetValue();
					if (nFixedSizeSample != 0)
					{
						return nFixedSizeSample;
					}

					uint	nSampleCount	= m_StszSampleSizeProperty.Count;
					for (uint nSample = 1; nSample <= nSampleCount; nSample++)
					{
						uint	nSampleSize	= m_StszSampleSizeProperty.GetValue(nSample - 1);
						if (nSampleSize > nMaxSize)
						{
							nMaxSize	= nSampleSize;
						}
					}
				}
				return nMaxSize;
			}
		}


		/// <summary>
		/// Retrieve or set track type
		/// </summary>
		public uint TrackType
		{
			get
			{
				return m_handlerType.GetValue();
			}
			set
			{
				m_handlerType.SetValue(value);
			}
		}


		public FileStream CurrentSampleFile { get { return m_currentSampleFile; } set { m_currentSampleFile = value; } }
		public uint SegmentChunks { get { return m_segmentChunks; } }
		public uint SegmentBytes { get { return m_segmentBytes; } }

		/// <summary>
		/// Retrieve or set track timescale
		/// </summary>
		public uint MediaTimescale
		{
			get
			{
				return m_timeScaleProperty.GetValue();
			}
			set
			{
				m_timeScaleProperty.SetValue(value);
			}
		}


		/// <summary>
		/// Retrieve chunk count in track
		/// </summary>
		public uint ChunkNumber	{ get { return m_ChunkOffsetProperty.Count; } }


		/// <summary>
		/// Retrieve duration of track in media time
		/// </summary>
		public ulong MediaDuration	{	get { return m_mediaDurationProperty.GetValue(); } }


		/// <summary>
		/// Retrieve number of samples in track
		/// </summary>
		public uint SampleNumber
		{
			get
			{
				return m_StszSampleCountProperty.GetValue();
			}
		}


		/// <summary>
		/// Indicate whether chunk is full
		/// </summary>
		public bool IsChunkFull
		{
			get
			{
				bool result;
				lock(SyncRoot)
				{
					if (m_nBytesLimit != 0)
					{
						result = m_chunkBufferSize >= m_nBytesLimit;
					}
					else if (m_samplesPerChunk != 0)
					{
						result = m_chunkSamples >= m_samplesPerChunk;
					}
					else
					{
						result = m_chunkDuration >= m_durationPerChunk;
					}
				}
				return result;
			}
		}


		/// <summary>
		/// Retrieve track id
		/// </summary>
		public uint TrackID
		{
			get
			{
				return m_trackID;
			}
		}


		/// <summary>
		/// Retrieve or set sample count used for chunk limit
		/// </summary>
		public uint SamplesPerChunk
		{
			get
			{
				return m_samplesPerChunk;
			}
			set
			{
				m_samplesPerChunk	= value;
			}
		}


		/// <summary>
		/// Retrieve or set duration limit used for chunk limit
		/// </summary>
		public ulong DurationPerChunk
		{
			get
			{
				return m_durationPerChunk;
			}
			set
			{
				m_durationPerChunk	= value;
			}
		}


		/// <summary>
		/// Retrieve or set byte size limit used for chunk limit
		/// </summary>
		public ulong ByteSizeLimit
		{
			get
			{
				return m_nBytesLimit;
			}
			set
			{
				m_nBytesLimit	= value;
			}
		}


		/// <summary>
		/// Retrieve or set sample duration to be used for all
		/// subsequently written samples in track. Presence of
		/// this value will force "raw" timescale.
		/// </summary>
		public ulong FixedSampleDuration
		{
			get
			{
				ulong	result;
				lock(SyncRoot)
				{
					uint	nEntryCount	= m_SttsCountProperty.GetValue();
					if (nEntryCount == 0)
					{
						result	= m_fixedSampleDuration;
					}
					else if (nEntryCount != 1)
					{
						result	= MediaRecorder.INVALID_SAMPLEID;
					}
					else
					{
						result	= m_SttsSampleDeltaProperty.GetValue();
					}
				}
				return result;
			}
			set
			{
				lock(SyncRoot)
				{
					uint	nEntryCount	= m_SttsCountProperty.GetValue();
					if (nEntryCount != 0)
					{
						throw new InvalidOperationException("Setting fixed duration time is only allowed prior to sample writing");
					}

					m_fixedSampleDuration	= value;
				}
			}
		}


		/// <summary>
		/// Retrieve root track atom
		/// </summary>
		public MediaAtom TrakAtom { get { return m_trkAtom; } }


		public uint ReadSample(uint sampleId, ref byte[] arrBytes, uint nOffset,
			out uint nDataLen, out ulong StartTime, out ulong Duration, out bool IsSyncSample)
		{
			FileStream	sampleFile;

			lock(SyncRoot)
			{
				sampleId	= ValidateSampleId(sampleId);

				if (arrBytes != null)
				{
					sampleFile = GetSampleFile(sampleId);
					if (sampleFile == null)
					{
						throw new System.IO.IOException("MediaTrack::ReadSample - Sample is located in an inaccessible file");
					}
					

					uint	nDataSize;
					try
					{
						nDataLen = nDataSize = GetSampleSize(sampleId);
					}
					catch(Exception ex)
					{
						throw new System.IO.IOException("MediaTrack::ReadSample - unable to read sample size.", ex);
					}

					if (nDataSize + nOffset > (ulong)arrBytes.LongLength)
					{
						arrBytes	= ResizeBuffer(arrBytes, nOffset, nDataSize + nOffset);
					}
					long nFileOffset = (long)GetSampleFileOffset(sampleId);
					if(nFileOffset + nDataSize > sampleFile.Length)
					{
						if(m_segmentBytes > sampleFile.Length)
						{
							if(m_currentSampleFile != null)
							{
								m_currentSampleFile.Flush();
							}
						}
						else
						{
							throw new EndOfStreamException("Cannot seek beyond the end of the stream");
						}
					}
					sampleFile.Position = nFileOffset;
					sampleFile.Read(arrBytes, (int)nOffset, (int)nDataSize);
				}
				else
				{
					nDataLen = 0;
					IsSyncSample	= IsASyncSample(sampleId);

					GetSampleTimes(sampleId, out StartTime, out Duration);

					return sampleId;
				}

				GetSampleTimes(sampleId, out StartTime, out Duration);
				IsSyncSample	= IsASyncSample(sampleId);
			}
			
			return sampleId;
		}


		/// <summary>
		/// Add atom as child of another
		/// </summary>
		/// <param name="strParent">parent atom name</param>
		/// <param name="strChildName">name of child to be added</param>
		public MediaAtom AddAtom(string strParent, string strChildName)
		{
			MediaAtom	newAtom		= MediaAtom.CreateAtom(strChildName);
			MediaAtom	parentAtom	= m_trkAtom.FindAtom(strParent);

			parentAtom.AddChildAtom(newAtom);

			newAtom.Generate();

			return newAtom;
		}


		private byte[] ResizeBuffer(byte[] abBuffer, long nExistingDataSize, long newSize)
		{
			byte[] newBuffer = new byte[newSize];
				
			if (nExistingDataSize > 0)
			{
				Array.Copy(abBuffer, 0, newBuffer, 0, Math.Min(nExistingDataSize,newSize));
			}

			return newBuffer;
		}
		
		
		public void WriteSampleAsync(byte[] arrBytes, uint nDataSize, ulong nDuration,
			bool fSyncSample)
		{
			if (arrBytes == null || nDataSize == 0)
			{
				throw new ArgumentException("No sample data", "MediaTrack::WriteSample");
			}

			lock(SyncRoot)
			{
				// flush previous sample if writing asynchronously
				if (nDuration == MediaRecorder.INVALID_SAMPLE_DURATION)
				{
					nDuration	= this.FixedSampleDuration;
				}
				FlushSampleBuffer();

				// save data for use in next flush
				this.m_nLastSampleChunkOffset		= m_mdiaFile.GetPosition(m_currentSampleFile);
				this.m_nLastSampleBytes		= nDataSize;
				this.m_nLastSampleDuration	= nDuration;
				this.m_fLastSampleIsSync	= fSyncSample;

				// update last sample write completion
				m_arLastWrite	= m_mdiaFile.BeginWriteBytes(arrBytes, 0, (int)nDataSize, m_currentSampleFile);
			}
		}


		private void FlushSampleBuffer()
		{
			if (m_arLastWrite != null)
			{
				try
				{
					m_mdiaFile.EndWriteBytes(m_arLastWrite, m_currentSampleFile);
				}
				finally
				{
					m_arLastWrite	= null;
				}

				// update writing information
				this.m_chunkBufferSize += this.m_nLastSampleBytes;
				this.m_chunkSamples++;
				this.m_writeSampleId++;
				this.m_chunkDuration += m_nLastSampleDuration;

				// update track info
				UpdateSampleSizes(
					m_writeSampleId,
					m_nLastSampleBytes);
				UpdateSampleTimes(
					m_nLastSampleDuration);
				UpdateSyncSamples(
					m_writeSampleId,
					m_fLastSampleIsSync);
				UpdateSampleToChunk(
					m_writeSampleId,
					++m_writeChunkId,
					m_chunkSamples);
				UpdateChunkOffsets(
					m_nLastSampleChunkOffset);
				UpdateDurations(
					m_nLastSampleDuration);

				// update segment info
				this.m_segmentBytes += this.m_nLastSampleBytes;

				// update info for next chunk
				this.m_chunkSamples		= 0;
				this.m_chunkDuration	= 0;
				this.m_segmentChunks++;
			}
		}


		/// <summary>
		/// Write sample to track
		/// </summary>
		/// <param name="arrBytes">chunk buffer to write</param>
		/// <param name="nDataSize">bytes in buffer</param>
		/// <param name="nDuration">duration of sample</param>
		/// <param name="fSyncSample">true to indicate sync sample</param>
		public void WriteSample(byte[] arrBytes, uint nDataSize, ulong nDuration, bool fSyncSample)
		{
			if (arrBytes == null || nDataSize == 0)
			{
				throw new ArgumentException("No sample data", "MediaTrack::WriteSample");
			}

			lock(SyncRoot)
			{
				// update information
				this.m_chunkBufferSize += nDataSize;
				this.m_chunkSamples++;
				this.m_writeSampleId++;
				this.m_chunkDuration += nDuration;

				UpdateSampleSizes(
					m_writeSampleId,
					nDataSize);
				UpdateSampleTimes(
					nDuration);
				UpdateSyncSamples(
					m_writeSampleId,
					fSyncSample);

				// write chunk
				WriteChunkBuffer(arrBytes, 0, nDataSize);
				UpdateDurations(nDuration);
			}
		}


		private void WriteChunkBuffer(byte[] arrData, uint nOffset, uint nDataSize)
		{
			lock(SyncRoot)
			{
				ulong	nChunkOffset	= m_mdiaFile.GetPosition(m_currentSampleFile);

				// now write data and remember file position
				m_mdiaFile.WriteBytes(arrData, (int)nOffset, (int)nDataSize, m_currentSampleFile);

				// update component parts
				UpdateSampleToChunk(
					m_writeSampleId,
					++m_writeChunkId,
					m_chunkSamples);
				UpdateChunkOffsets(
					nChunkOffset);

				this.m_segmentBytes	+= nDataSize;

				// update for next chunk
				this.m_chunkBufferSize	= 0;
				this.m_chunkSamples		= 0;
				this.m_chunkDuration	= 0;
				this.m_segmentChunks++;
			}
		}


		public void Close()
		{
			// whatever is in the buffer pipeline needs to go
			lock(SyncRoot)
			{
				FlushSampleBuffer();

				// free up handles
				if (m_lastSampleFile != null)
				{
					m_lastSampleFile.Close();
					m_lastSampleFile	= null;
				}
				if (m_DurationCache != null)
				{
					m_DurationCache.Clear();
					m_DurationCache	= null;
				}

				if (m_IDCache != null)
				{
					m_IDCache.Clear();
					m_IDCache	= null;
				}

				if (m_SampleChunkIndexList != null)
				{
					m_SampleChunkIndexList.Clear();
					m_SampleChunkIndexList	= null;
				}

				if (m_ChunkIndexList != null)
				{
					m_ChunkIndexList.Clear();
					m_ChunkIndexList	= null;
				}
	
				if (m_ChunkIndexList != null)
				{
					m_ChunkIndexList.Clear();
					m_ChunkIndexList	= null;
				}


				if (m_SyncSampleTable != null)
				{
					m_SyncSampleTable.Clear();
					m_SyncSampleTable	= null;
				}
				if (m_SyncSampleList != null)
				{
					m_SyncSampleList.Clear();
					m_SyncSampleList	= null;
				}
				if (m_SampleDurationList != null)
				{
					m_SampleDurationList.Clear();
					m_SampleDurationList	= null;
				}


				m_mdiaFile	= null;
				m_currentSampleFile	= null;
				m_dataReferenceCount= null;
				m_timeScaleProperty= null;
				m_trakDurationProperty= null;
				m_mediaDurationProperty= null;
				m_trackModificationProperty= null;
				m_StszFixedSampleSizeProperty= null;
				m_StszSampleCountProperty= null;
				m_StszSampleSizeProperty= null;
				m_StscCountProperty= null;
				m_StscFirstChunkProperty= null;
				m_StscSamplesPerChunkProperty= null;
				m_StscSampleDescrIndexProperty= null;
				m_StscFirstSampleProperty= null;
				m_ChunkCountProperty= null;
				m_ChunkOffsetProperty= null;
				m_SttsCountProperty= null;
				m_SttsSampleCountProperty= null;
				m_SttsSampleDeltaProperty= null;
				m_StssCountProperty= null;
				m_StssSampleProperty = null;
			}
		}


		/// <summary>
		/// Create new sample file and reference with incoming url
		/// </summary>
		/// <param name="newSampleFile">the new sample file stream</param>
		/// <param name="strCurrentSampleFileUrl">the url</param>
		public void NewSegmentInfo(FileStream newSampleFile, string strCurrentSampleFileUrl)
		{
			
			lock(SyncRoot)
			{
				FlushSampleBuffer();

				if (m_currentSampleFile != null)
				{
					m_currentSampleFile.Close();
					m_currentSampleFile	= null;
				}

				m_segmentChunks		= 0;
				m_segmentBytes		= 0;
				m_mdiaFile.AddDataReference(m_trackID, strCurrentSampleFileUrl);

				m_currentSampleFile		= newSampleFile;
			}
		}


        /// <summary>
        /// Validate sample number relative to track writing request
        /// </summary>
        /// <param name="sampleId">sample id being requested for write</param>
        /// <returns>sample id being used for write</returns>
        private uint ValidateSampleId(uint sampleId)
        {
            if (m_mdiaFile != null && m_mdiaFile.Mode != FileAccess.Read)
            {
                if (sampleId > m_writeSampleId)
                {
                    LOG.WARN_EX("MediaTrack::ValidateSampleId - Attempting to request sampleId beyond the end {0} Setting to {1}", sampleId, m_writeSampleId);
                    sampleId = m_writeSampleId;
                }
            }
            return sampleId;
        }


		/// <summary>
		/// Retrieve size in byte of given sample
		/// </summary>
		/// <param name="sampleId">sample id</param>
		/// <returns>size of sample in bytes</returns>
		public uint GetSampleSize(uint sampleId)
		{
			uint	nFixedSize	= m_StszFixedSampleSizeProperty.GetValue();
			if (nFixedSize != 0)
			{
				return nFixedSize;
			}
			else	// non-fixed size
			{
				uint	nSampleIndex	= sampleId - m_StscFirstSampleProperty.Offset - 1;
				return m_StszSampleSizeProperty.GetValue(nSampleIndex);
			}
		}
		
		/// <summary>
		/// Override and determine what is to be done to terminate the
		/// writing portion of the track
		/// </summary>
		public virtual void FinishWrite()
		{
			FlushSampleBuffer();
		}

		
		/// <summary>
		/// Retrieve sample table index to be found reading a sample with given id
		/// </summary>
		/// <param name="sampleId">sample id</param>
		/// <returns>sample table index</returns>
		public uint GetSampleStscIndex(uint sampleId)
		{
			uint	nIndex		= 0;
			uint	nEntries	= 0;
			SampleChunkIndex	sampleChunk	= null;

			// chunks
			nEntries	= m_StscCountProperty.GetValue();
			if (nEntries == 0)
			{
				throw new ArgumentException("No data chunks exist",	"GetSampleStscIndex");
			}

			// so we don't have to look up sample ids from the begining all over again
			lock(SyncRoot)
			{
				SampleChunkIndex	scIndex	= new SampleChunkIndex(sampleId);
				if (m_ChunkIndexList.Count > 0)
				{
					int	indexOf	= m_ChunkIndexList.IndexOf(scIndex);
					if (indexOf < 0)
					{
						indexOf	= ~indexOf;
						if (indexOf != m_ChunkIndexList.Count)
						{
							indexOf--;
						}
						else
						{
							indexOf	= m_ChunkIndexList.Count - 1;
						}
					}
					if (indexOf >= 0)
					{
						sampleChunk	= (SampleChunkIndex)m_ChunkIndexList[indexOf];
					}

					if (sampleChunk != null)
					{
						nIndex	= sampleChunk.nIndex;
					}
				}

				while (nIndex < nEntries)
				{
					if (sampleId < m_StscFirstSampleProperty.GetValue(nIndex))
					{
						if (nIndex > 0)
						{
							nIndex--;

							if(m_SampleChunkIndexList.Contains(nIndex))
							{
								break;
							}

							// update cache
							SampleChunkIndex	sci	= new SampleChunkIndex(sampleId);
							sci.nIndex	= nIndex;
							m_SampleChunkIndexList.Add(nIndex);
							m_ChunkIndexList.Add(sci);

							break;
						}
						else
						{
							throw new ArgumentException("GetSampleStscIndex: Invalid sample ID", "SampleID lower than FIRST valid Id");
						}
					}

					nIndex++;
				}

				if (nIndex == nEntries)
				{
					nIndex--;
					if(!m_SampleChunkIndexList.Contains(nIndex))
					{
						// update cache
						SampleChunkIndex	sci	= new SampleChunkIndex(sampleId);
						sci.nIndex	= nIndex;
						m_SampleChunkIndexList.Add(nIndex);
						m_ChunkIndexList.Add(sci);
					}
				}
			}

			return nIndex;
		}


		/// <summary>
		/// Update properties tracking sample information
		/// </summary>
		/// <param name="sampleId">id of sample to update</param>
		/// <param name="numBytes">number of bytes in sample</param>
		/// <remarks>Implies track is writable</remarks>
        public void UpdateSampleSizes(uint sampleId, uint numBytes)
        { 
			if (sampleId == 1 && m_fInitial)	// first time in
			{
				// fixed to start and we're an import
				m_StszFixedSampleSizeProperty.SetValue(numBytes);
				m_fInitial	= false;
				return;
			}

            uint nFixedSize	= m_StszFixedSampleSizeProperty.GetValue();
            if (nFixedSize == 0)	// adding to non-fixed table
            {
                m_StszSampleSizeProperty.AddValue(numBytes);
                m_StszSampleCountProperty.IncrementValue();
            }
            else if (numBytes != nFixedSize)	// converting from fixed to non-fixed
            {
                m_StszFixedSampleSizeProperty.SetValue(0);

                uint	firstSampleId	= (m_StscFirstSampleProperty.Count > 0) ? m_StscFirstSampleProperty.GetValue() : 1;
                for (uint nSample = firstSampleId; nSample < sampleId; nSample++)
                {
                    m_StszSampleSizeProperty.AddValue(nFixedSize);
                    m_StszSampleCountProperty.IncrementValue();
                }

				// write new size for non-fixed index
                m_StszSampleSizeProperty.AddValue(numBytes);

				// tally the sample count
                m_StszSampleCountProperty.IncrementValue();
            }
        }


		/// <summary>
		/// Return physical file where sample is located
		/// </summary>
		/// <param name="sampleId">id of sample</param>
		/// <returns>file atom where sample exists</returns>
		private FileStream GetSampleFile(uint sampleId)
		{
			if (m_lastSampleFile != null)
			{
				return m_lastSampleFile;
			}

			MediaAtom	drefAtom	= m_trkAtom.FindAtom("trak.mdia.minf.dinf.dref");
			MediaAtom	urlAtom		= drefAtom[this.m_SampleDescriptionID - 1];

			FileStream	fileStream	= null;

			MediaStringProperty	strProp = (MediaStringProperty)urlAtom["Location"];
			String	strUrl	= strProp.GetValue();
			if (strUrl.StartsWith("file://"))
			{
				strUrl	= strUrl.Substring(7, strUrl.Length - 7);
				
				string	strPath	= m_mdiaFile.BaseFilePath + System.IO.Path.DirectorySeparatorChar + strUrl;
				if (!IsWithinFolder(m_mdiaFile.BaseFilePath, strPath))
				{
					fileStream = null;
					LOG.WARN(string.Format("GetSampleFile - File outside of base folder {0}\n", strPath));
				}
				else
				{
					try
					{
						fileStream	= new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					}
					catch(FileNotFoundException)
					{
						fileStream = null;
						LOG.WARN(string.Format("GetSampleFile - File Not Found {0}\n", strPath));
					}
				}
			}

			m_lastSampleFile	= fileStream;
			return fileStream;		
		}


		/// <summary>
		/// Indicate whether a path resolves to a location inside a folder
		/// </summary>
		/// <param name="strFolder">the folder</param>
		/// <param name="strPath">the path to check</param>
		/// <returns>true if path lies inside folder</returns>
		private static bool IsWithinFolder(string strFolder, string strPath)
		{
			string	strRoot	= System.IO.Path.GetFullPath(strFolder + System.IO.Path.DirectorySeparatorChar);
			string	strFull	= System.IO.Path.GetFullPath(strPath);
			return strFull.StartsWith(strRoot, StringComparison.OrdinalIgnoreCase);
		}


		/// <summary>
		/// Calculate offset of sample within file
		/// </summary>
		/// <param name="sampleId">id of sample</param>
		/// <returns>offset into file</returns>
		private ulong GetSampleFileOffset(uint sampleId)
		{
			try 
			{
				uint	stsc_index		= GetSampleStscIndex(sampleId);
				uint	first_chunk		= m_StscFirstChunkProperty.GetValue(stsc_index);
				uint	first_sample	= m_StscFirstSampleProperty.GetValue(stsc_index);
				uint	samples_per_chunk	= m_StscSamplesPerChunkProperty.GetValue(stsc_index);
			
			
				uint	chunkId			= first_chunk + (sampleId - first_sample) / samples_per_chunk;
				ulong	sample_offset	= m_ChunkOffsetProperty.GetValue(chunkId - m_StscFirstChunkProperty.Offset - 1);
			
				uint	remainder_of_samples = (sampleId - first_sample) % samples_per_chunk;
				uint	first_sample_in_chunk = sampleId - remainder_of_samples;

				uint	total_bytes = 0;

				for (uint index = first_sample_in_chunk; index < sampleId; index++)
				{
					total_bytes += GetSampleSize(index);
				}

				return sample_offset + total_bytes;
			} 
			catch (Exception exception) 
			{
				LOG.ERROR(exception.ToString());
				throw new System.IO.IOException("MediaTrack::GetSampleFileOffset - unable to compute sample offset.", exception);
			}
		}
		
		
		/// <summary>
		/// Update sample table information with new chunk size
		/// </summary>
		/// <param name="sampleId">sample id that we're up to</param>
		/// <param name="chunkId">the new chunk id being used</param>
		/// <param name="samplesPerChunk">new chunk size</param>
		private void UpdateSampleToChunk(uint sampleId, uint chunkId, uint samplesPerChunk)
		{	
			uint	stsc_index	= m_StscCountProperty.GetValue();
			if (stsc_index != 0)
			{
				// check and see if we need to update third parameter
				if ( (samplesPerChunk == m_StscSamplesPerChunkProperty.GetValue(stsc_index - 1)) &&
					 m_StscSampleDescrIndexProperty.GetValue(stsc_index - 1) == this.m_SampleDescriptionID)
				{
					return;
				}
			}

			// update sample-to-chunk table data
			m_StscFirstChunkProperty.AddValue(chunkId);
			m_StscSamplesPerChunkProperty.AddValue(samplesPerChunk);
			m_StscSampleDescrIndexProperty.AddValue(this.m_SampleDescriptionID);
			m_StscFirstSampleProperty.AddValue(sampleId - samplesPerChunk + 1);

			// increment count of chunks
			m_StscCountProperty.IncrementValue();
		}
		
		
		/// <summary>
		/// Update chunk offset for recent chunk
		/// </summary>
		/// <param name="chunkOffset">offset of the chunk</param>
		private void UpdateChunkOffsets(ulong chunkOffset)
		{
			m_ChunkOffsetProperty.AddValue(chunkOffset);
			m_ChunkCountProperty.IncrementValue();
		}

		
		/// <summary>
		/// Retrieve start time and duration information of a given sample
		/// </summary>
		/// <param name="sampleId">sample to be queried</param>
		/// <param name="startTime">frame begining time</param>
		/// <param name="duration">life of a frame</param>
		public void GetSampleTimes(uint sampleId, out ulong startTime, out ulong duration)
		{
			// duration entries
			uint	nDurationEntries	= m_SttsCountProperty.GetValue();
			// first sample for track so we can use it below
			uint	nFirstSampleId		= (m_StscFirstSampleProperty.Count > 0 ? m_StscFirstSampleProperty.GetValue() : 1);

			// time elapsed prior to our sample
			ulong	elapsed				= 0;

			uint	nSampleCount		= 0;
			uint	nDelta				= 0;

			// samples (on this pass we're just interested in index and elapsed time
			uint		nTsIndex			= 0;

			// cache lookup
			SampleTimes		cachedSample	= null;


			// so we don't have to look up sample ids from the begining all over again
			{
				SampleTimes	stClosest	= new SampleTimes(sampleId);
				if (m_DurationCache.Count > 0 && m_IDCache.Count > 0)
				{
					cachedSample	= (SampleTimes)m_DurationCache[stClosest];
					if (cachedSample != null)
					{
						if (cachedSample.nSampleId == sampleId)
						{
							startTime	= cachedSample.nStartTime;
							duration	= cachedSample.nDuration;
							return;
						}
						else
						{
							nTsIndex	= cachedSample.nTsIndex;
							nFirstSampleId = cachedSample.nSampleCount;
							elapsed	= cachedSample.nElapsed;
						}
					}
					else
					{
						int	indexOf	= m_IDCache.IndexOf(stClosest);
						if (indexOf < 0)
						{
							indexOf	= ~indexOf;
							if (indexOf != m_IDCache.Count)
							{
								indexOf--;
							}
							else
							{
								indexOf	= m_IDCache.Count - 1;
							}
						}
						if (indexOf >= 0)
						{
							cachedSample	= (SampleTimes)m_IDCache[indexOf];
						}

						if (cachedSample != null)
						{
							nTsIndex	= cachedSample.nTsIndex;
							nFirstSampleId = cachedSample.nSampleCount;
							elapsed	= cachedSample.nElapsed;
						}

					}
				}

				while (nTsIndex < nDurationEntries)
				{
					// get number of samples and the delta they have in common with the next sample (all samples have this of course)
					nSampleCount	= m_SttsSampleCountProperty.GetValue(nTsIndex);
					nDelta			= m_SttsSampleDeltaProperty.GetValue(nTsIndex);

					// is the sample we're trying to scrutinize in this set?
					if (sampleId <= (nFirstSampleId + nSampleCount - 1))
					{
						// just this source
						startTime = sampleId - nFirstSampleId;
						startTime = startTime * nDelta;
						startTime = startTime + elapsed;
						duration = nDelta;

						if ((sampleId % DURATION_CACHE_MOD) == 0)
						{
							// for non-linear lookups
							SampleTimes		st	= new SampleTimes(sampleId);
							SampleIdDuration	sid	= new SampleIdDuration(startTime);
							st.nDuration			= duration;
							st.nStartTime			= startTime;
							st.nTsIndex				= sid.nIndex = nTsIndex;
							st.nSampleCount			= sid.nSampleCount = nFirstSampleId;
							st.nElapsed				= sid.nElapsed = elapsed;
							
							m_SampleDurationList.Add(sid);
							m_DurationCache.Add(st, st);
							m_IDCache.Add(st);
						}

						return;
					}
					else
					{
						// increment prior samples
						nFirstSampleId += nSampleCount;
						// accumulate duration time
						elapsed += nSampleCount * nDelta;

						// next set
						nTsIndex++;
					}
				}

				startTime = elapsed;
				duration = nDelta;
			}
		}
		
		/// <summary>
		/// Retrieve sample index based upon timestamp.
		/// </summary>
		/// <param name="when">a ulong representing the amount of time that has elapsed in a timeline</param>
		/// <param name="fWantSyncSample">indicates whether to return sample id that is a sync sample or not</param>
		/// <returns>sample id of the sample at given time in track</returns>
		public uint GetSampleIdFromTime(ulong when, bool fWantSyncSample)
		{
			// duration entries
			uint	nDurationEntries	= m_SttsCountProperty.GetValue();
			// first sample for track so we can use it below
			uint	firstSampleId		= (m_StscFirstSampleProperty.Count > 0 ? m_StscFirstSampleProperty.GetValue() : 1);

			// time elapsed prior to our sample
			ulong	elapsed				= 0;

			// samples (on this pass we're just interested in index and elapsed time
			uint	nIndex				= 0;

			// lookup
			SampleIdDuration		id	= new SampleIdDuration(when);
			SampleIdDuration		cachedId	= null;

			if (m_SampleDurationList.Count > 0)
			{
				int	indexOf	= m_SampleDurationList.IndexOf(id);
				if (indexOf < 0)
				{
					indexOf	= ~indexOf;
					if (indexOf != m_SampleDurationList.Count)
					{
						indexOf--;
					}
					else
					{
						indexOf	= m_SampleDurationList.Count - 1;
					}
				}
				if (indexOf >= 0)
				{
					cachedId	= (SampleIdDuration)m_SampleDurationList[indexOf];
				}
				
				if (cachedId != null)
				{
					nIndex	= cachedId.nIndex;
					firstSampleId = cachedId.nSampleCount;
					elapsed	= cachedId.nElapsed;
				}
			}


			while (nIndex < nDurationEntries)
			{
				// get number of samples and the delta they have in common with the next sample (all samples have this of course)
				uint	nSampleCount	= m_SttsSampleCountProperty.GetValue(nIndex);
				uint	delta			= m_SttsSampleDeltaProperty.GetValue(nIndex);

				// ticks elapsed since eh?
				ulong	nTimeElapsed = when - elapsed;

				// is the sample we're trying to scrutinize in this set?
				if (nTimeElapsed <= (nSampleCount * delta))
				{
					uint	nSampleId	= firstSampleId;
					if (delta != 0)
					{
						nSampleId	+= (uint)(nTimeElapsed / delta);
					}

					if (fWantSyncSample)
					{
						return GetSyncSample(nSampleId);
					}
					else
					{
						return nSampleId;
					}
				}
				else
				{
					// increment prior samples
					firstSampleId += nSampleCount;
					// accumulate duration time
					elapsed += nSampleCount * delta;

					// next set
					nIndex++;
				}
			}


			if (!fWantSyncSample)
			{
				return firstSampleId - 1;
			}
			else
			{
				return GetSyncSample(firstSampleId - 1);
			}
		}
		
		
		/// <summary>
		/// Update track table properties with sample start time and duration information
		/// </summary>
		/// <param name="duration">duration of a sample</param>
        public void UpdateSampleTimes(ulong duration)
        {
            uint    index       = m_SttsCountProperty.GetValue();

            ulong  linearTest	= (index != 0) ? m_SttsSampleDeltaProperty.GetValue(index-1) : 0;
            ulong  deltaValue	= duration - linearTest;

            if ((index != 0) && deltaValue == 0)
            {
                m_SttsSampleCountProperty.IncrementValue(1, index-1);
            }
            else
            {
                m_SttsSampleCountProperty.AddValue(1);
                m_SttsSampleDeltaProperty.AddValue((uint)duration);
                m_SttsCountProperty.IncrementValue();
            }
        }


		/// <summary>
		/// Indicate whether sample is a sync sample
		/// </summary>
		/// <param name="sampleId">sample id to check</param>
		/// <returns>true if sample is a sync sample</returns>
		public bool IsASyncSample(uint sampleId)
		{
			if (m_StssCountProperty == null)
			{
				return true;
			}
			
			uint	i		= 0;

			SyncSampleIndex	ssi	= null;
			if (m_SyncSampleTable.Count > 0 && m_SyncSampleList.Count > 0)
			{
				if (m_SyncSampleTable[sampleId] != null)
				{
					return true;
				}

				SyncSampleIndex	cssi	= new SyncSampleIndex(sampleId);
				int	indexOf	= m_SyncSampleList.IndexOf(cssi);
				if (indexOf < 0)
				{
					indexOf	= ~indexOf;
					if (indexOf != m_SyncSampleList.Count)
					{
						indexOf--;
					}
					else
					{
						indexOf	= m_SyncSampleList.Count - 1;
					}
				}
				if (indexOf >= 0)
				{
					ssi	= (SyncSampleIndex)m_SyncSampleList[indexOf];
				}
				if (ssi != null)
				{
					i	= ssi.nIndex;
				}
			}

			uint	nSampleCount	= m_StssCountProperty.GetValue();
			while (i < nSampleCount)
			{
				uint	syncSample	= m_StssSampleProperty.GetValue(i);
				if (sampleId == syncSample)
				{
					// make add to cache
					SyncSampleIndex	ssi2	= new SyncSampleIndex(sampleId);
					ssi2.nIndex	= i;
					m_SyncSampleTable.Add(sampleId, ssi2);
					m_SyncSampleList.Add(ssi2);
					return true;
				}
				else if (sampleId < syncSample)
				{
					break;

				}

				i++;
			}

			return false;
		}
		
		
		/// <summary>
		/// Retrieve sample id for sync sample prior to given sample
		/// </summary>
		/// <remarks>May result in recursive calls</remarks>
		/// <param name="sampleId">the given sample</param>
		/// <returns>sync sample closest prior to given sample</returns>
		public uint GetSyncSample(uint sampleId)
		{
			if (m_StssCountProperty == null)
			{
				return sampleId;
			}

			uint	nSampleCount	= m_StssCountProperty.GetValue();
			uint	sampleNum		= 0;
			uint	i				= 0;

			SyncSampleIndex	ssi	= null;
			if (m_SyncSampleTable.Count > 0 && m_SyncSampleList.Count > 0)
			{
				if (m_SyncSampleTable[sampleId] != null)
				{
					return sampleId;
				}

				SyncSampleIndex	cssi	= new SyncSampleIndex(sampleId);
				
				int	indexOf	= m_SyncSampleList.IndexOf(cssi);
				if (indexOf < 0)
				{
					indexOf	= ~indexOf;
					if (indexOf != m_SyncSampleList.Count)
					{
						indexOf--;
					}
					else
					{
						indexOf	= m_SyncSampleList.Count - 1;
					}
				}
				if (indexOf >= 0)
				{
					ssi	= (SyncSampleIndex)m_SyncSampleList[indexOf];
				}
				if (ssi != null)
				{
					i	= ssi.nIndex;
				}
			}
			
			while (i < nSampleCount)
			{
				sampleNum	= m_StssSampleProperty.GetValue(i);

				if (sampleId <= sampleNum)
				{
					if (sampleId == sampleNum)
					{
						// make add to cache
						SyncSampleIndex	ssi2	= new SyncSampleIndex(sampleId);
						ssi2.nIndex	= i;
						m_SyncSampleTable.Add(sampleId, ssi2);
						m_SyncSampleList.Add(ssi2);
						return sampleNum;
					}
					else
					{
						if (i > 0)
						{
							return m_StssSampleProperty.GetValue(--i);
						}
						else
						{
							return 0;
						}
					}
				}

				i++;
			}
			
			if (nSampleCount > 0)
			{
				return m_StssSampleProperty.GetValue(nSampleCount - 1);
			}
			else
			{
				return 0;
			}
		}
		
		
		/// <summary>
		/// Update sync sample tables with new data
		/// </summary>
		/// <param name="sampleId">if of sample for upadting</param>
		/// <param name="fSyncSample">flag indicating whether or not this sample is a sync sample</param>
		public void UpdateSyncSamples(uint sampleId, bool fSyncSample)
		{
			if (fSyncSample && m_StssCountProperty != null)
			{
				m_StssSampleProperty.AddValue(sampleId);

				m_StssCountProperty.IncrementValue();
			}
		}

		
		/// <summary>
		/// Update file's duration
		/// </summary>
		/// <param name="sampleDuration">duration to be updated</param>
		private void UpdateDurations(ulong sampleDuration)
		{
			// update track meadia duration property
			ulong	trackMediaDuration	= m_mediaDurationProperty.GetValue();
			m_mediaDurationProperty.SetValue(trackMediaDuration + sampleDuration);

			// update track duration
			ulong	trackDuration	= ToMovieDuration(sampleDuration);

			trackMediaDuration	= m_trakDurationProperty.GetValue();
			m_trakDurationProperty.SetValue(trackMediaDuration + trackDuration);

			// update movie duration if needed
			m_mdiaFile.UpdateDuration(
				m_trakDurationProperty.GetValue());
		}
		
		
		/// <summary>
		/// Convert a duration from media to movie time
		/// </summary>
		/// <param name="Duration">duration to convert</param>
		/// <returns>duration converted to movie time</returns>
		public ulong ToMovieDuration(ulong Duration)
		{
			if (m_mdiaFile.Timescale != m_timeScaleProperty.GetValue())
			{
				return Duration * m_mdiaFile.Timescale / m_timeScaleProperty.GetValue();
			}
			else
			{
				return Duration;
			}
		}
		
		
		/// <summary>
		/// Retrieve index of sample table for a given chunk
		/// </summary>
		/// <param name="chunkId">the chunk</param>
		/// <returns>sample table index</returns>
		public uint GetChunkStscIndex(uint chunkId)
		{
			uint	entries	= m_StscCountProperty.GetValue();
			for (uint i = 0; i < entries; i++) 
			{
				if (chunkId < m_StscFirstChunkProperty.GetValue(i))
				{
					if (i > 0) 
					{
						return i - 1;
					}
					else
					{
						return 0;
					}
				}
			}

			return 0;
		}
		
		
		/// <summary>
		/// Retrieve start time of a chunk
		/// </summary>
		/// <param name="chunkId">id of chunk</param>
		/// <returns>chunk start time</returns>
		public ulong GetChunkTime(uint chunkId)
		{
			uint	chunkStsc			= GetChunkStscIndex(chunkId);
			uint	firstChunk			= m_StscFirstChunkProperty.GetValue(chunkStsc);
			uint	firstSample			= m_StscFirstSampleProperty.GetValue(chunkStsc);
			uint	samplesPerChunk		= m_StscSamplesPerChunkProperty.GetValue(chunkStsc);
			uint	sampleId	= firstSample +
									((chunkId - firstChunk) * samplesPerChunk);

			ulong	startTime	= 0;
			ulong	duration	= 0;

			GetSampleTimes(sampleId,
							out startTime,
							out duration);

			return startTime;
		}
		
		
		/// <summary>
		/// Retrieve length of given chunk
		/// </summary>
		/// <param name="chunkId">chunk id</param>
		/// <returns>length of chunk in bytes</returns>
		public uint GetChunkSize(uint chunkId)
		{
			uint	chunkStsc			= GetChunkStscIndex(chunkId);
			uint	firstChunk			= m_StscFirstChunkProperty.GetValue(chunkStsc);
			uint	firstSample			= m_StscFirstSampleProperty.GetValue(chunkStsc);
			uint	samplesPerChunk		= m_StscSamplesPerChunkProperty.GetValue(chunkStsc);
			uint	sampleId	= firstSample +
									((chunkId - firstChunk) * samplesPerChunk);

			uint	chunkSize	= 0;
			for (uint i = 0;
					i < samplesPerChunk; i++)
			{
				chunkSize += GetSampleSize(sampleId + i);
			}
			return chunkSize;
		}

        protected MediaFile m_mdiaFile;
		
		protected MediaAtom						m_trkAtom;
		protected uint							m_trackID;		
		protected MediaIntegerU32Property		m_handlerType;
        protected FileStream m_lastSampleFile;

        // stsz initialisation
        protected bool m_fInitial = false;

		// writing fields
        protected uint m_writeSampleId;
        protected uint m_writeChunkId;
		protected ulong                          m_fixedSampleDuration;
        protected uint m_chunkBufferSize;
        protected uint m_chunkSamples;
        protected ulong m_chunkDuration;
        protected FileStream m_currentSampleFile;
        protected uint m_segmentChunks;
        protected uint m_segmentBytes;
		protected uint							m_SampleDescriptionID;

		// chunk limits
		protected uint							m_samplesPerChunk;
		protected ulong							m_durationPerChunk;
		protected ulong							m_nBytesLimit;
		protected ulong                          m_nSampleFileOffset;
		protected bool							m_fImportTrack;


		// property tables for <minf/dinf/dref>
		protected MediaIntegerU32Property			m_dataReferenceCount;
		
		// property tables for <mdia/mdhd>
		protected MediaIntegerU32Property			m_timeScaleProperty;
		protected MediaIntegerU64Property			m_trakDurationProperty;
		protected MediaIntegerU64Property			m_mediaDurationProperty;
		protected MediaIntegerU32Property			m_trackModificationProperty;
		
		// property tables for <mdia/minf/stbl/stsz>
		protected MediaIntegerU32Property			m_StszFixedSampleSizeProperty;
		protected MediaIntegerU32Property			m_StszSampleCountProperty;
		protected MediaIntegerU32Property			m_StszSampleSizeProperty;
		
		// property tables for <mdia/minf/stbl/stsc>
		protected MediaIntegerU32Property			m_StscCountProperty;
		protected MediaIntegerU32Property			m_StscFirstChunkProperty;
		protected MediaIntegerU32Property			m_StscSamplesPerChunkProperty;
		protected MediaIntegerU32Property			m_StscSampleDescrIndexProperty;
		protected MediaIntegerU32Property			m_StscFirstSampleProperty;
		
		// property tables for <mdia/minf/stbl/co64>
		protected MediaIntegerU32Property			m_ChunkCountProperty;
		protected MediaIntegerU64Property			m_ChunkOffsetProperty;
		
		// property tables for <mdia/minf/stbl/stts>
		protected MediaIntegerU32Property			m_SttsCountProperty;
		protected MediaIntegerU32Property			m_SttsSampleCountProperty;
		protected MediaIntegerU32Property			m_SttsSampleDeltaProperty;
		
		// property tables for <mdia/minf/stbl/stss>
		protected MediaIntegerU32Property			m_StssCountProperty;
		protected MediaIntegerU32Property			m_StssSampleProperty;
		
		protected IAsyncResult							m_arLastWrite;
		protected uint							m_nLastSampleBytes;
		protected ulong							m_nLastSampleDuration;
		protected bool							m_fLastSampleIsSync;
		protected ulong							m_nLastSampleChunkOffset;

		protected uint							m_lastStsdIndex	= 0xffffffff;
		public static readonly uint DURATION_CACHE_MOD	= 100;
		protected System.Collections.Hashtable				m_DurationCache	= new System.Collections.Hashtable();
		protected SortableList					m_IDCache	= new SortableList();
		protected SortableList					m_SampleChunkIndexList	= new SortableList();
		protected SortableList					m_ChunkIndexList	= new SortableList();

		protected System.Collections.Hashtable					m_SyncSampleTable	= new System.Collections.Hashtable();
		protected SortableList					m_SyncSampleList	= new SortableList();

		protected SortableList					m_SampleDurationList	= new SortableList();
	}
}
