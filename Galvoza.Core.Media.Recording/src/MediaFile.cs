/*
 * Holds an atom-tree media container in memory together with its tracks. It either parses one from
 * a stream or builds an empty one for recording, then writes samples and metadata back to disk.
 * ReadFromFile parses the root atom from m_BaseOffset and GenerateTracks turns each moov.trak into
 * a MediaTrack, while Create builds a fresh tree and AddTrack appends trak atoms with newly
 * allocated ids. Tracks are found by id through FindTrackIndex, and trak atoms by position in the
 * parallel m_trakIds list. Every low-level read and write goes through SelectStream, so while
 * SaveFile has a memory buffer enabled the serialized metadata lands in memory and is then written
 * at m_BaseOffset. Most members lock the instance itself through SyncRoot.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace Galvoza.Core.Media.Recording
{
    ///<summary>Generic media file abstraction layer wrapper. Can be derived to support
    ///native quicktime, mpeg-4 and 3gp or other file types. The class provided here is
    ///used as a container or repository for the underlying encoded media samples as
    /// well as the meta-data (if any) associated with the media samples. Underlying
    /// implementations are expected to override all functions that require specific
    /// implementation/file format handling.
    ///</summary>
    public class MediaFile
    {
        #region Delegates
        /// <summary>
        /// Signature of WriteToDisk, held as a delegate so SaveFile can run the metadata write
        /// through BeginInvoke and Flush can wait for it with EndInvoke.
        /// </summary>
        protected delegate void DataDiskWriter(byte[] abData, long nDataLen);
        #endregion

        #region Protected Attributes
        protected string m_strRecID;
        /// <summary>
        /// Root of the atom tree, built by ReadFromFile or by Create; every atom path such as
        /// moov.trak[0].mdia is resolved from here.
        /// </summary>
        protected MediaAtom m_RootAtom;
        protected bool m_use64bits;
        /// <summary>
        /// Track ids in the order of the moov.trak atoms, so a position in this list is the trak
        /// index MakeTrackName uses. GenerateTracks adds an id even when building its MediaTrack
        /// fails, so this list can be longer than m_tracks.
        /// </summary>
        protected ArrayList m_trakIds;
        /// <summary>
        /// MediaTrack objects that were actually built, searched by their TrackID in
        /// FindTrackIndex; Close sets it to null.
        /// </summary>
        protected ArrayList m_tracks;
        protected FileStream m_BaseStream;                      // base file for the stream (metadata stream)
        protected string m_strFileName;
        /// <summary>
        /// When non-null, SelectStream sends every read and write here instead of to the file
        /// streams, and Length and Position report on it too; SaveFile switches it on and off
        /// around FinishWrite.
        /// </summary>
        protected MemoryStream m_memoryBuffer;
        protected FileAccess m_Mode;
        /// <summary>
        /// Size of the metadata region ReadFromFile parses; zero means from m_BaseOffset to the end
        /// of the stream.
        /// </summary>
        protected ulong m_nFileLength;
        /// <summary>
        /// Chunk rule handed to every track, with m_ChunkValue as its amount: a sample count for
        /// SIZE_UNITNBR, seconds for TIME_SECONDS, or a byte limit for SIZE_BYTES.
        /// </summary>
        protected MediaUnits m_ChunkUnits;
        protected uint m_ChunkValue;
        /// <summary>
        /// In SELFREF mode Open makes this the same object as m_BaseStream, and AddTrack gives it
        /// to each new track.
        /// </summary>
        protected FileStream m_sampleFile;                      // base file for the streamed data
        protected string m_strCurrentSampleFileUrl;
        /// <summary>
        /// The three segment limits are stored by Create only when the segmentation type is not
        /// SELFREF.
        /// </summary>
        protected ulong m_durationPerSegment;
        protected ulong m_chunksPerSegment;
        protected ulong m_chunkPerSegmentBytes;
        protected ulong m_LastDuration;
        protected MediaWrapFlags m_wWrap;
        protected uint m_nSegmentLimit;
        protected uint m_segmentPointer;
        protected bool m_fPreAlarmMode;
        protected uint m_nPreAlarmTime;
        protected uint m_nPreAlarmSegLimit;
        protected bool m_fForceNewSegment;
        protected uint m_nPreSegmentCount;
        /// <summary>
        /// WriteToDisk rewrites the metadata from this offset every time, and ReadFromFile starts
        /// parsing here.
        /// </summary>
        protected ulong m_BaseOffset;                           // base offset for the stream (metadata stream)
        protected string m_strBaseFilePath;
        protected IRecObserver m_RecObserver;
        protected MediaSegmentationType m_SegmentationType;
        /// <summary>
        /// Next id AllocTrackId hands out; ids start at 1 and are never allowed past 65535.
        /// </summary>
        protected uint m_NextTrackId = 1;
        protected bool m_fIFrameOnly;
        /// <summary>
        /// Cached by CacheProperties from moov.mvhd; Timescale and Duration read and write through
        /// these, so they stay null until Create or Read has run.
        /// </summary>
        protected MediaIntegerU32Property m_TimeScaleProperty;
        protected MediaIntegerU64Property m_DurationProperty;
        protected MediaIntegerU64Property m_CreationTime;
        protected DataDiskWriter m_DiskWriter;
        /// <summary>
        /// Pending background metadata write started by SaveFile; Flush, SaveFile and WriteSample
        /// wait for it to end before using the streams.
        /// </summary>
        protected IAsyncResult m_DiskWriteOp;
        #endregion

        #region Constructor
        /// <summary>
        /// Only the two track lists are made here; the streams and the atom tree stay null until
        /// Create or Read runs.
        /// </summary>
        public MediaFile()
        {
            m_trakIds = new ArrayList();
            m_tracks = new ArrayList();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Monitor locks are re-entrant, so a method holding this lock can call other locked
        /// members such as Flush, FindAtom or GetTrackTimeScale on the same thread without
        /// blocking.
        /// </summary>
        public Object SyncRoot
        {
            get
            {
                return this;
            }
        }
        
        /// <summary>
        /// Reads and writes go through the same lock as the rest of the object, so they are
        /// serialized with the other locked members.
        /// </summary>
        protected bool ForceNewSegment
        {
            get
            {
                bool fReturnValue;
                lock (this.SyncRoot)
                {
                    fReturnValue = this.m_fForceNewSegment;
                }
                return fReturnValue;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    // The value passed in is stored, so this setter can both set and clear the flag.
                    this.m_fForceNewSegment = value;
                }
            }
        }

        /// <summary>
        /// Stored under the lock; nothing in this class reads it back except this getter.
        /// </summary>
        public uint PreAlarmTime
        {
            get
            {
                uint nPreAlarmTime;

                lock (this.SyncRoot)
                {
                    nPreAlarmTime = this.m_nPreAlarmTime;
                }
                return nPreAlarmTime;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this.m_nPreAlarmTime = value;
                }
            }
        }

        /// <summary>
        /// Create(string, ...) sets this from its segmentLimit argument, while Create(FileStream,
        /// ...) resets it to 0.
        /// </summary>
        public uint SegmentCountLimit
        {
            get
            {
                uint nSegment;
                lock (this.SyncRoot)
                {
                    nSegment = this.m_nSegmentLimit;
                }
                return (nSegment);
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this.m_nSegmentLimit = value;
                }
            }
        }
        /// <summary>
        /// Holds the per-segment duration limit Create stores for files that are not SELFREF;
        /// setting it here replaces that value.
        /// </summary>
        public ulong DurationPerSegmentLimit
        {
            get
            {
                ulong nTimePerSegment;
                lock (this.SyncRoot)
                {
                    nTimePerSegment = this.m_durationPerSegment;
                }
                return (nTimePerSegment);
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this.m_durationPerSegment = value;
                }
            }
        }

        /// <summary>
        /// Backed by m_chunkPerSegmentBytes, the byte limit Create stores for files that are not
        /// SELFREF.
        /// </summary>
        public ulong BytesPerSegmentLimit
        {
            get
            {
                ulong nBytes;

                lock (this.SyncRoot)
                {
                    nBytes = this.m_chunkPerSegmentBytes;
                }
                return nBytes;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    this.m_chunkPerSegmentBytes = value;
                }
            }
        }
        /// <summary>
        /// While the memory buffer is enabled this is the size of what has been serialized into it
        /// so far, not the file size; otherwise m_BaseStream must be open.
        /// </summary>
        public virtual ulong Length
        {
            get
            {
                ulong nLen;
                lock (this.SyncRoot)
                {
                    nLen = (ulong)((this.m_memoryBuffer != null) ? this.m_memoryBuffer.Length : this.m_BaseStream.Length);
                }
                return nLen;
            }
        }

        /// <summary>
        /// A single flag for the whole file, taken from the fIFrameOnly argument of the most recent
        /// AddVideoTrack call.
        /// </summary>
        public bool IFrameOnlyVideo
        {
            get
            {
                return this.m_fIFrameOnly;
            }
        }
        public virtual string BaseFilePath
        {
            get
            {
                return this.m_strBaseFilePath;
            }

        }
        /// <summary>
        /// Follows the same choice as Length: the memory buffer's position when one is enabled,
        /// else the base stream's, for both get and set.
        /// </summary>
        public virtual long Position
        {
            get
            {
                long lPosition;
                lock (this.SyncRoot)
                {
                    lPosition = (this.m_memoryBuffer != null) ? this.m_memoryBuffer.Position : this.m_BaseStream.Position;
                }
                return lPosition;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    if (this.m_memoryBuffer != null)
                    {
                        this.m_memoryBuffer.Position = value;
                    }
                    else
                    {
                        this.m_BaseStream.Position = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read for both Read overloads, ReadWrite for both Create overloads; Close uses it to
        /// decide whether to close the streams.
        /// </summary>
        public FileAccess Mode
        {
            get
            {
                return this.m_Mode;
            }
        }
        /// <summary>
        /// Goes through the cached mvhd Duration property, so it needs CacheProperties to have run;
        /// UpdateDuration uses this to grow the value.
        /// </summary>
        public virtual ulong Duration
        {
            get
            {
                return m_DurationProperty.GetValue();
            }
            set
            {
                m_DurationProperty.SetValue(value);
            }
        }
        /// <summary>
        /// Reads and writes through m_CreationTime, so that property must be set before this is
        /// used.
        /// </summary>
        public ulong CreationTime
        {
            get
            {
                return m_CreationTime.GetValue();
            }
            set
            {
                m_CreationTime.SetValue(value);
            }
        }
        /// <summary>
        /// Rescales Duration from a base of 90000 to a base of 10000000 before adding it to
        /// CreationTime: a Duration of 180000 adds 180000 * 10000000 / 90000 = 20000000.
        /// </summary>
        public ulong EndTime
        {
            get
            {
                ulong endTime = CreationTime + MediaTime.ConvertTime(Duration, 90000, 10000000);
                return endTime;
            }
        }
        /// <summary>
        /// Uses the cached mvhd TimeScale property; ConvertFromMovieDuration converts from this
        /// value.
        /// </summary>
        public uint Timescale
        {
            get
            {
                uint TimeScale;
                lock (this.SyncRoot)
                {
                    TimeScale = m_TimeScaleProperty.GetValue();
                }
                return TimeScale;
            }
            set
            {
                lock (this.SyncRoot)
                {
                    m_TimeScaleProperty.SetValue(value);
                }
            }
        }
        public string FileName
        {
            get
            {
                return m_strFileName;
            }
        }
        /// <summary>
        /// Hands out m_BaseStream directly, without going through SelectStream or the memory
        /// buffer.
        /// </summary>
        public Stream BaseStream
        {
            get
            {
                return m_BaseStream;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Given an array, the stream wraps it, is writable and publicly visible so GetBuffer works
        /// later, but cannot grow past the array's length; given null it is an empty, growable
        /// buffer. Any buffer already enabled is replaced.
        /// </summary>
        public void EnableMemoryBuffer(byte[] arrBytes)
        {
            lock (this.SyncRoot)
            {
                if (arrBytes != null)
                {
                    this.m_memoryBuffer = new MemoryStream(arrBytes, 0, arrBytes.Length, true, true);
                }
                else
                {
                    this.m_memoryBuffer = new MemoryStream();
                }
            }
        }

        /// <summary>
        /// Hands out the buffer's underlying array and returns its used length; the array can be
        /// longer than that length, so callers must go by the returned count. With no buffer
        /// enabled it returns -1 and a null array.
        /// </summary>
        public long DisableMemoryBuffer(out byte[] abMeta)
        {
            long nLen = -1;
            abMeta = null;
            byte[] arrData = null;
            lock (this.SyncRoot)
            {
                if (this.m_memoryBuffer != null)
                {
                    arrData = this.m_memoryBuffer.GetBuffer();
                    nLen = this.m_memoryBuffer.Length;

                    // From here on SelectStream, Length and Position fall back to the file
                    // streams.
                    this.m_memoryBuffer.Close();
                    this.m_memoryBuffer = null;
                    abMeta = arrData;
                }
            }
            return nLen;


        }
        #endregion

        #region Generic FileReference Handling
        ///<summary>Open the media file for read-only, write-only or read-write access</summary>
        public virtual void Open(FileAccess fileAccess, bool fOverwrite)
        {
            // FileMode.Create makes or truncates the file while FileMode.Open needs it to exist;
            // FileShare.ReadWrite lets other handles read and write the file while it is open.
            lock (this.SyncRoot)
            {
                if (fOverwrite)
                {
                    this.m_BaseStream = new FileStream(m_strFileName, FileMode.Create, fileAccess, FileShare.ReadWrite);
                }
                else
                {
                    this.m_BaseStream = new FileStream(m_strFileName, FileMode.Open, fileAccess, FileShare.ReadWrite);
                }

                // SELFREF keeps the samples in this same file, so the sample stream is the base
                // stream and there is no separate URL; AddTrack then adds a data reference with no
                // Location.
                if (this.m_SegmentationType == MediaSegmentationType.SELFREF)
                {
                    this.m_sampleFile = this.m_BaseStream;
                    this.m_strCurrentSampleFileUrl = null;
                }
                
            }
        }



        #endregion


        #region Track Management

        /// <summary>
        /// The per-track accessors share one pattern: under the lock, find the MediaTrack by id and
        /// return one of its values.
        /// </summary>
        public virtual uint GetCurrentTrackSampleID(uint nTrackId)
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)m_tracks[FindTrackIndex(nTrackId)]).CurrentSampleID;
            }
            return nReturnVal;
        }
        /// <summary>
        /// Same lookup as GetCurrentTrackSampleID, returning the track's FirstSampleID instead.
        /// </summary>
        public uint GetFirstTrackSampleID(uint nTrackId)
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)m_tracks[FindTrackIndex(nTrackId)]).FirstSampleID;
            }
            return nReturnVal;
        }

        /// <summary>
        /// Parses the metadata region into a fresh atom tree and then builds the tracks;
        /// m_BaseStream, m_BaseOffset and m_nFileLength must be set first, as both Read overloads
        /// do.
        /// </summary>
        public virtual void ReadFromFile()
        {
            lock (this.SyncRoot)
            {
                ulong nReadSize;

                // Passing null selects m_BaseStream, or the memory buffer when one is enabled.
                SetPosition(m_BaseOffset, null);

                // form a root atom to hold the file
                m_RootAtom = MediaAtom.CreateAtom(null);
                // With a stream Length of 5000, m_BaseOffset 1000 and no size given, 4000 bytes
                // are parsed and the root atom ends at 5000.
                if (m_nFileLength == 0)
                    nReadSize = Length - m_BaseOffset;
                else
                    nReadSize = m_nFileLength;
                // The root needs its owning file and its byte range set before ReadAtom, which
                // reads inside that range.
                m_RootAtom.CurrentMediaFile = this;
                m_RootAtom.StartPosition = m_BaseOffset;
                m_RootAtom.AtomSize = nReadSize;
                m_RootAtom.EndPosition = m_BaseOffset + nReadSize;
                m_RootAtom.ReadAtom();

                // GenerateTracks searches the parsed tree, so it has to come after ReadAtom.
                GenerateTracks();
            }
        }
        /// <summary>
        /// Scans moov.trak[0], moov.trak[1] and onward until an index is missing, recording each
        /// track id and building a MediaTrack for it. It appends to m_trakIds and m_tracks without
        /// clearing them, so running it twice on the same tree adds every id and track again.
        /// </summary>
        public void GenerateTracks()
        {
            uint nTrack;
            uint nTrakIdIndex = 0;
            string strTrack;
            MediaAtom ptrack;
            MediaIntegerU32Property TrakIdProperty;
            MediaTrack objTrack;
            MediaIntegerU32Property StartIdProperty;
            uint nStartSample;
            lock (this.SyncRoot)
            {
                nTrack = 0;
                while (true)
                {
                    strTrack = null;

                    // The third trak atom, for example, is looked up as moov.trak[2].
                    strTrack = string.Format("moov.trak[{0}]", nTrack);
                    ptrack = m_RootAtom.FindAtom(strTrack);
                    if (ptrack == null)
                    {
                        break;
                    }

                    TrakIdProperty = null;


                    TrakIdProperty = (MediaIntegerU32Property)ptrack.FindProperty("trak.tkhd.TrackID", ref nTrakIdIndex);


                    if (TrakIdProperty != null)
                    {

                        // Recorded before the track is built, so positions in m_trakIds keep
                        // matching the trak index even if building fails below.
                        this.m_trakIds.Add(TrakIdProperty.GetValue());

                        objTrack = null;                        
                        // Any failure while building this track, such as a missing stsc StartId,
                        // skips the track but still records its id in m_trakIds. FindTrackIndex
                        // finds the other tracks by their own ids, so they still line up.
                        try
                        {
                            StartIdProperty = (MediaIntegerU32Property)ptrack.FindProperty("trak.mdia.minf.stbl.stsc.StartId", ref nTrakIdIndex);
                            // The start sample is one below the stored StartId, so a StartId of 1
                            // gives 0.
                            nStartSample = StartIdProperty.GetValue() - 1;
                            objTrack = new MediaTrack(this, ptrack, nStartSample, null, false);
                            
                            if (m_ChunkUnits == MediaUnits.SIZE_UNITNBR)
                            {
                                objTrack.SamplesPerChunk = m_ChunkValue;
                            }
                            else if (m_ChunkUnits == MediaUnits.TIME_SECONDS)
                            {
                                // Seconds are rescaled to the track's own timescale: 2 seconds at
                                // a timescale of 90000 gives a chunk duration of 180000.
                                objTrack.DurationPerChunk = MediaTime.ConvertTime(m_ChunkValue, 1, objTrack.MediaTimescale);
                            }
                            else if (m_ChunkUnits == MediaUnits.SIZE_BYTES)
                            {
                                objTrack.ByteSizeLimit = m_ChunkValue;
                            }
                            this.m_tracks.Add(objTrack);
                        }
                        catch (System.Exception)
                        {
                            /* Eat the exception */
                        }
                    }
                    else
                    {
                        // A trak with no TrackID ends the scan with an exception; the tracks
                        // already found stay in m_trakIds and m_tracks.
                        throw new System.InvalidOperationException("GenerateTracks::No Track Header Exists");
                    }
                    nTrack++;
                }
            }
        }

        /// <summary>
        /// Shorthand with start sample 0, no chunk buffer and no import.
        /// </summary>
        public uint AddAudioTrack(uint timeScale, ulong sampleDuration, MediaMinorType audType)
        {
            return (AddAudioTrack(timeScale, sampleDuration, audType, 0, null, false));
        }

        public virtual uint AddAudioTrack(uint timeScale,
                        ulong sampleDuration,
                        MediaMinorType audType,
                        uint nStartSampleID,
                        byte[] arrChunkBuffer)
        {
            // Same as the full overload with fImport false.
            return (AddAudioTrack(timeScale, sampleDuration, audType, nStartSampleID, arrChunkBuffer, false));
        }

        public virtual uint AddAudioTrack(uint timeScale,
                        ulong sampleDuration,
                        MediaMinorType audType,
                        uint nStartSampleID,
                        byte[] arrChunkBuffer,
                        bool fImport)
        {
            uint nTrackId=0;
            lock (this.SyncRoot)
            {
                // FixedSampleDuration is set while the lock is still held, so no other locked
                // member can see the new track without it.
                nTrackId = AddTrack(audType, timeScale, nStartSampleID, arrChunkBuffer, fImport);
                ((MediaTrack)m_tracks[FindTrackIndex(nTrackId)]).FixedSampleDuration = sampleDuration;
            }
            return nTrackId;
        }

        public uint AddVideoTrack(uint timeScale,
                                ulong sampleDuration,
                                MediaMinorType videoType,
                                bool fIFrameOnly)
        {
            // Shorthand with start sample 0, no chunk buffer and no import.
            return AddVideoTrack(timeScale, sampleDuration, videoType, 0, null, fIFrameOnly, false);
        }
        public virtual uint AddVideoTrack(uint timeScale,
                        ulong sampleDuration,
                        MediaMinorType videoType,
                        uint nStartSampleID,
                        byte[] arrChunkBuffer,
                        bool fIFrameOnly)
        {
            return AddVideoTrack(timeScale, sampleDuration, videoType, nStartSampleID, arrChunkBuffer, fIFrameOnly, false);
        }
        public virtual uint AddVideoTrack(uint timeScale,
                        ulong sampleDuration,
                        MediaMinorType videoType,
                        uint nStartSampleID,
                        byte[] arrChunkBuffer,
                        bool fIFrameOnly,
                        bool fImport)
        {
            uint nTrackId;

            lock (this.SyncRoot)
            {
                // Set before the track is added, so IFrameOnlyVideo already holds this track's
                // flag when AddTrack runs.
                this.m_fIFrameOnly = fIFrameOnly;
                nTrackId = AddTrack(videoType, timeScale, nStartSampleID, arrChunkBuffer, fImport);
                ((MediaTrack)m_tracks[FindTrackIndex(nTrackId)]).FixedSampleDuration = sampleDuration;
            }
            return nTrackId;

        }
        #endregion

        /// <summary>
        /// Counts samples per millisecond of track duration times 1000: the duration is rescaled to
        /// a timescale of 1000, so 250 samples over 10000 gives 250 / 10000 * 1000 = 25.0. A zero
        /// duration gives 0 rather than dividing by zero.
        /// </summary>
        public float GetTrackFrameRate(uint trackId)
        {
            float fFrameRate;

            lock (this.SyncRoot)
            {
                uint nSampleCount = GetTrackNumberOfSamples(trackId);
                ulong nMediaDuration  = this.ConvertFromTrackDuration(trackId, GetTrackDuration(trackId), 1000);
                // The Video track Duration is stored in the Media Timebase
                if (nMediaDuration == 0)
                {
                    fFrameRate = 0;
                }
                else
                {
                    fFrameRate = (float)(nSampleCount / (double)nMediaDuration * 1000);
                }
            }
            return fFrameRate;
        }

        /// <summary>
        /// Blocks until a background metadata write started by SaveFile has finished; EndInvoke
        /// also rethrows any exception that write raised.
        /// </summary>
        public void Flush()
        {
            lock (this.SyncRoot)
            {
                if (this.m_DiskWriteOp != null)
                {
                    this.m_DiskWriter.EndInvoke(this.m_DiskWriteOp);
                    this.m_DiskWriteOp = null;
                }
            }
        }
        /// <summary>
        /// Writes the metadata in the background and keeps recording.
        /// </summary>
        public void SaveFile()
        {
            this.SaveFile(false, true);
        }

        /// <summary>
        /// The metadata block always overwrites the region that starts at m_BaseOffset. It is
        /// written whole, so nDataLen must not exceed int.MaxValue. The sample file is flushed by
        /// SaveFile before this runs, on the recording thread that writes it (a flush from the
        /// background write could lose samples written meanwhile), so m_sampleFile must be set.
        /// </summary>
        private void WriteToDisk(byte[] abData, long nDataLen)
        {
            // The position is reset on each call, so the metadata block replaces what was written
            // there before.
            this.m_BaseStream.Position = (long)this.m_BaseOffset;
            this.m_BaseStream.Write(abData, 0, (int)nDataLen);
            // Flushed before returning, so the metadata has left the stream's buffer by the time
            // the write is reported finished.
            this.m_BaseStream.Flush();
        }
        /// <summary>
        /// Serializes the metadata into a memory buffer through FinishWrite and writes it at
        /// m_BaseOffset. The write runs on a background delegate when recording goes on, or on this
        /// thread when fStopRecording is set. With fWriteMeta false the method does nothing.
        /// </summary>
        public virtual void SaveFile(bool fStopRecording, bool fWriteMeta)
        {
            byte[] arrBytes;
            long nLen;
            bool fSerialised = false;
            lock (this.SyncRoot)
            {
                if (fWriteMeta)
                {
                    try
                    {
                        // A previous background write must end first, since it also uses
                        // m_BaseStream and the same m_DiskWriter.
                        if (this.m_DiskWriteOp != null)
                        {
                            this.m_DiskWriter.EndInvoke(this.m_DiskWriteOp);
                            this.m_DiskWriteOp = null;
                        }
                        // While this growable buffer is enabled, every write FinishWrite makes
                        // through SelectStream is redirected into it instead of the file.
                        EnableMemoryBuffer(null);
                        FinishWrite();
                        fSerialised = true;
                    }
                    finally
                    {
                        arrBytes = null;
                        nLen = -1;
                        // This runs in finally so that the memory buffer is always switched off
                        // even when FinishWrite throws. Otherwise later I/O would keep going to
                        // memory. Nothing is written to disk unless FinishWrite completed.
                        nLen = DisableMemoryBuffer(out arrBytes);
                        if (this.m_DiskWriter == null)
                            this.m_DiskWriter = new DataDiskWriter(this.WriteToDisk);

                        // The sample file is flushed even when serialization failed, because this
                        // runs in the finally block.
                        this.m_sampleFile.Flush();
                        // When recording goes on, m_DiskWriteOp keeps the background write so the
                        // next Flush, WriteSample or SaveFile waits for it; when stopping, the
                        // write is done before SaveFile returns.
                        if (fSerialised && !fStopRecording)
                            this.m_DiskWriteOp = this.m_DiskWriter.BeginInvoke(arrBytes, nLen, null, this);
                        else if (fSerialised)
                            this.WriteToDisk(arrBytes, nLen);
                    }
                }
            }
        }

        /// <summary>
        /// Passes one recording event to the observer carried in the RecordInfo. Anything that is
        /// not a RecordInfo, has no observer, or has a RecType outside the four handled cases is
        /// ignored. Exceptions from the observer are swallowed so they never reach the caller.
        /// </summary>
        protected void OnRecordObserverActivity(object objValue)
        {
            RecordInfo objRecordInfo = objValue as RecordInfo;
            if (objRecordInfo == null || objRecordInfo.Observer == null)
                return;

            try
            {
                switch (objRecordInfo.RecType)
                {
                    case RecordOperation.RECOP_REC_META:
                        objRecordInfo.Observer.OnRecMeta(objRecordInfo.RecordFileName, objRecordInfo.MetaCategory, objRecordInfo.MetaData, objRecordInfo.MetaTime);
                        break;
                    case RecordOperation.RECOP_NEW_CHUNK:
                        objRecordInfo.Observer.OnChunkStarted(objRecordInfo.RecordFileName, objRecordInfo.RecordTime);
                        break;
                    case RecordOperation.RECOP_FINISHED:
                        objRecordInfo.Observer.OnFileEnd(objRecordInfo.RecordFileName, objRecordInfo.RecordTime);
                        break;
                    case RecordOperation.RECOP_RESTART:
                        objRecordInfo.Observer.OnRecRestart(objRecordInfo.RecordFileName, objRecordInfo.RecordTime);
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }
        public void Close()
        {
            // Closes the streams as well as the tracks.
            this.Close(true);
        }
        /// <summary>
        /// Waits for a pending metadata write, then closes the streams only when fClose is true or
        /// the file was opened for reading, so Close(false) on a recording leaves them open. Every
        /// track is closed in both cases. Afterwards m_tracks is null, so track operations can no
        /// longer be used on this object.
        /// </summary>
        public virtual void Close(bool fClose)
        {
            int i;
            lock (this.SyncRoot)
            {
                this.Flush();
                if (fClose || (this.m_Mode == FileAccess.Read))
                {
                    if (this.m_BaseStream != null)
                    {
                        try
                        {
                            this.m_BaseStream.Close();
                        }
                        finally
                        {
                            // Cleared in finally so the reference is dropped even when Close
                            // throws.
                            this.m_BaseStream = null;
                        }
                    }
                    // The sample stream is closed separately only when it is a different object
                    // from m_BaseStream at this point.
                    if ((this.m_sampleFile != null) && (this.m_sampleFile != this.m_BaseStream))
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
                }

                // Each track is closed inside its own try, so one failing track does not stop the
                // others from being closed.
                for (i = 0; i < this.m_tracks.Count; i++)
                {
                    try
                    {
                        MediaTrack track = (MediaTrack)this.m_tracks[i];

                        track.Close();
                    }
                    catch
                    {
                        //swallow the exception because something bad happened and these are not usable anyway.
                    }
                }
                this.m_tracks.Clear();
                this.m_tracks = null;
            }
        }

        // Track management
        private uint AddTrack(MediaMinorType type,
                                uint timeScale,
                                uint nSampleID,
                                byte[] arrChunkBuffer,
                                bool fImport
    )
        {
            uint nTrackId = 0;

            lock (this.SyncRoot)
            {
                MediaAtom ptrak;
                uint nIndex = 0;
                // The new trak is appended as the last child of moov, so its trak index equals the
                // position its id takes in m_trakIds.
                ptrak = AddChildAtom("moov", "trak");

                MediaAtom patom;
                MediaIntegerU32Property value;
                MediaTrack track;


                // The id must be allocated and written to tkhd before the track is created, because
                // the track reads it back from there and later lookups find the track by it.
                nTrackId = AllocTrackId();
                m_trakIds.Add(nTrackId);
                // Update the track id and media handler type
                patom = null;

                patom = ptrak;
                value = (MediaIntegerU32Property)patom.FindProperty("trak.tkhd.TrackID", ref nIndex);

                value.SetValue(nTrackId);

                MediaIntegerU32Property prop;


                prop = (MediaIntegerU32Property)patom.FindProperty("trak.mdia.hdlr.HandlerType", ref nIndex);


                // The minor media type is written as the track's handler type.
                prop.SetValue((uint)type, (int)nIndex);

                value = (MediaIntegerU32Property)patom.FindProperty("trak.mdia.mdhd.TimeScale", ref nIndex);
                // A timescale of 0 is written to mdhd as 1000.
                value.SetValue((timeScale != 0) ? timeScale : 1000);

                track = null;


                track = new MediaTrack(this, ptrak, nSampleID, arrChunkBuffer, fImport);

                // The same chunk rule as in GenerateTracks, except that seconds are converted with
                // the timeScale argument.
                if (m_ChunkUnits == MediaUnits.SIZE_UNITNBR)
                {
                    track.SamplesPerChunk = m_ChunkValue;
                }
                else if (m_ChunkUnits == MediaUnits.TIME_SECONDS)
                {
                    track.DurationPerChunk = MediaTime.ConvertTime(m_ChunkValue, 1, timeScale);
                }
                else if (m_ChunkUnits == MediaUnits.SIZE_BYTES)
                {
                    track.ByteSizeLimit = m_ChunkValue;
                }

                this.m_tracks.Add(track);
                // Only SELFREF tracks get a data reference and a sample stream here; in other
                // modes they receive the sample stream later through AddNewSampleFileInformation.
                if (m_SegmentationType == MediaSegmentationType.SELFREF)
                {
                    AddDataReference(nTrackId, this.m_strCurrentSampleFileUrl);
                    track.CurrentSampleFile = this.m_sampleFile;
                }
            }
            return nTrackId;
        }

        /// <summary>
        /// Rescales a movie-timescale duration to timeScale: 3000 at a movie timescale of 1000
        /// becomes 270000 at 90000.
        /// </summary>
        public ulong ConvertFromMovieDuration(ulong duration, uint timeScale)
        {
            return MediaTime.ConvertTime(duration, Timescale, timeScale);
        }

        /// <summary>
        /// The From methods convert from the track's timescale to timeScale, and the To methods
        /// convert the other way; each looks the track up by id, so an unknown id throws.
        /// </summary>
        public ulong ConvertFromTrackTimestamp(uint trackId, ulong timeStamp, uint timeScale)
        {
            return MediaTime.ConvertTime(timeStamp, GetTrackTimeScale(trackId), timeScale);
        }
        public ulong ConvertToTrackTimestamp(uint trackId, ulong timeStamp, uint timeScale)
        {
            return MediaTime.ConvertTime(timeStamp, timeScale, GetTrackTimeScale(trackId));
        }
        public ulong ConvertFromTrackDuration(uint trackId, ulong duration, uint timeScale)
        {
            return MediaTime.ConvertTime(duration, GetTrackTimeScale(trackId), timeScale);
        }
        public ulong ConvertToTrackDuration(uint trackId, ulong duration, uint timeScale)
        {
            return MediaTime.ConvertTime(duration, timeScale, GetTrackTimeScale(trackId));
        }
        /// <summary>
        /// Counts built MediaTrack objects, which can be fewer than the trak atoms when
        /// GenerateTracks skipped one.
        /// </summary>
        public virtual uint GetNumberOfTracks()
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = (uint)this.m_tracks.Count;
            }
            return nReturnVal;
        }
        /// <summary>
        /// mediatype is compared with each track's TrackType cast to int.
        /// </summary>
        public virtual uint GetNumberOfTracks(int mediatype)
        {
            uint nCount;

            lock (this.SyncRoot)
            {
                nCount = 0;
                int i;
                for (i = 0; i < m_tracks.Count; i++)
                {
                    if (mediatype == (int)((MediaTrack)m_tracks[i]).TrackType)
                    {
                        nCount++;
                    }
                }

            }
            return nCount;
        }
        /// <summary>
        /// Appends refTrackId to the reference list named by trefName and raises its entry count;
        /// both properties must exist under that name.
        /// </summary>
        public void AddTrackReference(string trefName, uint refTrackId)
        {
            MediaIntegerU32Property CountProperty;
            MediaIntegerU32Property TrackIdProperty;

            lock (this.SyncRoot)
            {
                CountProperty = null;
                TrackIdProperty = null;
                GetTrackReferenceProperties(trefName, ref CountProperty, ref TrackIdProperty);

                TrackIdProperty.AddValue(refTrackId);
                CountProperty.IncrementValue();
            }
        }
        /// <summary>
        /// Returns the 1-based position of refTrackId in the reference list, or 0 when it is
        /// absent: with entries 7, 9 and 12, looking up 9 returns 2.
        /// </summary>
        public uint FindTrackReference(string trefName, uint refTrackId)
        {
            MediaIntegerU32Property CountProperty;
            MediaIntegerU32Property TrackIdProperty;
            uint i;
            lock (this.SyncRoot)
            {
                CountProperty = null;
                TrackIdProperty = null;

                GetTrackReferenceProperties(trefName, ref CountProperty, ref TrackIdProperty);

                for (i = 0; i < CountProperty.GetValue(); i++)
                {
                    if (refTrackId == TrackIdProperty.GetValue(i))
                    {
                        i++;
                        return i;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds one url entry to the track's dref atom and raises its EntryCount by one.
        /// </summary>
        public void AddDataReference(uint trackId, string url)
        {
            lock (this.SyncRoot)
            {
                MediaAtom ptrack;

                ptrack = FindAtom(MakeTrackName(trackId, "mdia.minf.dinf.dref"));

                // Increment the dref count
                MediaIntegerU32Property EntryCountProperty = (MediaIntegerU32Property)ptrack["EntryCount"];

                EntryCountProperty.IncrementValue();

                MediaAtom urlAtom = AddChildAtom(ptrack, "url ");
                // A null or empty url leaves the entry's Location unset, which is what SELFREF
                // tracks get because Open cleared their URL.
                if ((url != null) && (url.Length > 0))
                {
                    MediaStringProperty LocationProperty = (MediaStringProperty)urlAtom["Location"];
                    // set the URL
                    LocationProperty.SetValue(url);
                }
            }
        }
        /// <summary>
        /// Sample ids are passed to the track as given; the track decides how it reads them.
        /// </summary>
        public uint GetSampleSize(uint trackId, uint sampleId)
        {
            uint nSampleSize=0;
            lock (this.SyncRoot)
            {
                nSampleSize = ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).GetSampleSize(sampleId);
            }
            return nSampleSize;
        }
        /// <summary>
        /// Returns the largest sample size the track reports.
        /// </summary>
        public uint GetTrackMaxSampleSize(uint trackId)
        {
            uint nSampleSize=0;
            lock (this.SyncRoot)
            {
                nSampleSize = ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).MaxSampleSize;
            }
            return nSampleSize;
        }
        /// <summary>
        /// The track picks the sample for the time given; wantSyncSample is passed on unchanged.
        /// </summary>
        public virtual uint GetSampleIdFromTime(uint trackId, ulong when, bool wantSyncSample)
        {
            uint nReturnVal = 0;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).GetSampleIdFromTime(when, wantSyncSample);
            }
            return nReturnVal;
        }
        /// <summary>
        /// GetSampleTimes fills in both values; only the start time is returned here.
        /// </summary>
        public virtual ulong GetSampleTime(uint trackId, uint sampleId)
        {
            ulong nSampleDuration = 0;
            ulong nSampleTime = 0;
            lock (this.SyncRoot)
            {
                ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).GetSampleTimes(sampleId, out nSampleTime, out nSampleDuration);
            }
            return nSampleTime;
        }

        /// <summary>
        /// Same call as GetSampleTime, returning the duration instead.
        /// </summary>
        public virtual ulong GetSampleDuration(uint trackId, uint sampleId)
        {
            ulong nSampleDuration = 0;
            ulong nSampleTime = 0;
            lock (this.SyncRoot)
            {
                ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).GetSampleTimes(sampleId, out nSampleTime, out nSampleDuration);
            }
            return nSampleDuration;
        }

        /// <summary>
        /// Asks the track whether the sample is a sync sample.
        /// </summary>
        public virtual bool GetSampleSync(uint trackId, uint sampleId)
        {
            bool fReturnVal=false;
            lock (this.SyncRoot)
            {
                fReturnVal = ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).IsASyncSample(sampleId);
            }
            return fReturnVal;
        }
        /// <summary>
        /// Reads one sample into arrBytes from nOffset onward and returns whatever the track's
        /// ReadSample returns, together with its size, timing and sync flag.
        /// </summary>
        public virtual uint ReadSample(uint trackId,
                                uint sampleId,
                                ref byte[] arrBytes,
                                uint nOffset,
                                out uint nDataLen,
                                out ulong startTime,
                                out ulong duration,
                                out bool fSyncSample)
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).ReadSample(sampleId, ref arrBytes, nOffset, out nDataLen, out startTime, out duration, out fSyncSample);
            }
            return nReturnVal;
        }
        /// <summary>
        /// Gives every track a new sample stream and file name; unlike most members this takes no
        /// lock.
        /// </summary>
        public void AddNewSampleFileInformation(FileStream sampleStream, string strSampleFileName)
        {
            m_sampleFile = sampleStream;
            for (int i = 0; i < m_tracks.Count; i++)
            {
                ((MediaTrack)m_tracks[i]).NewSegmentInfo(m_sampleFile, strSampleFileName);
            }


        }
        /// <summary>
        /// Waits for any background metadata write before the sample goes to its track, so the two
        /// never run together; in SELFREF mode the tracks were given the base stream as their
        /// sample stream.
        /// </summary>
        public virtual void WriteSample(
                            uint trackId,
                            byte[] arrBytes,
                            uint numBytes,
                            ulong duration,
                            bool isSyncSample)
        {
            lock (this.SyncRoot)
            {
                this.Flush();
                ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).WriteSample(
                            arrBytes,
                            numBytes,
                            duration,
                            isSyncSample);
            }
        }

        private FileStream CreateNewSampleFile(uint nFileNbr)
        {
            int nIndex = this.m_strFileName.LastIndexOf(".");
            string basename = null;

            if (nIndex > 0)
                basename = this.m_strFileName.Substring(0, nIndex);
            else
                basename = this.m_strFileName;

            string filename = basename + " " + nFileNbr.ToString() + ".bin";
            string strSampleFileUrl = "file://" + filename;

            FileStream sampleStream = new FileStream(filename,
                                                    FileMode.Create,
                                                    FileAccess.ReadWrite,
                                                    FileShare.ReadWrite);

            m_strCurrentSampleFileUrl = strSampleFileUrl;
            return sampleStream;
        }

        /// <summary>
        /// Opens the named file read-only, parses it and caches the movie header properties, in
        /// that order.
        /// </summary>
        public virtual void Read(string strFileName)
        {
            lock (this.SyncRoot)
            {
                this.m_strFileName = strFileName;
                this.m_Mode = FileAccess.Read;
                Open(this.m_Mode, false);
                ReadFromFile();
                CacheProperties();
            }
        }

        /// <summary>
        /// Parses metadata already held in metaStream at nFileOffset, nFileSize bytes long, with 0
        /// meaning to the end. The stream is used as it is without being reopened, and m_sampleFile
        /// stays unset.
        /// </summary>
        public void Read(FileStream metaStream, ulong nFileOffset, ulong nFileSize, string strFileName)
        {
            lock (this.SyncRoot)
            {
                this.m_BaseStream = metaStream;
                this.m_BaseOffset = nFileOffset;
                this.m_nFileLength = nFileSize;
                this.m_strFileName = strFileName;
                // BaseFilePath is taken from the directory of the metadata stream's file.
                this.m_strBaseFilePath = System.IO.Path.GetDirectoryName(metaStream.Name);
                this.m_Mode = FileAccess.Read;

                ReadFromFile();
                CacheProperties();
            }
        }

        /// <summary>
        /// Starts a new recording on a metadata stream the caller opened, at nFileOffset; the
        /// segment count limit is reset to 0 and no observer is kept.
        /// </summary>
        public void Create(FileStream metaStream,
                            ulong nFileOffset,
                            MediaSegmentationType segType,
                            ulong segmentByteLimit,
                            uint segmentDurationLimit,
                            ulong segmentChunkLimit,
                            uint segmentLimit,
                            MediaUnits chunkUnits,
                            uint nChunkValue,
                            string strFileName)
        {
            lock (this.SyncRoot)
            {
                this.m_BaseStream = metaStream;
                this.m_BaseOffset = nFileOffset;
                this.m_strFileName = strFileName;
                this.m_strBaseFilePath = System.IO.Path.GetDirectoryName(metaStream.Name);
                this.m_Mode = FileAccess.ReadWrite;
                this.m_use64bits = false;
                this.m_SegmentationType = segType;
                this.m_nSegmentLimit = 0;
                this.m_RecObserver = null;
                this.m_ChunkUnits = chunkUnits;
                this.m_ChunkValue = nChunkValue;

                this.m_RootAtom = MediaAtom.CreateAtom(null);
                this.m_RootAtom.CurrentMediaFile = this;
                // CacheProperties must come after Generate so Timescale and Duration find the new
                // mvhd.
                this.m_RootAtom.Generate();
                this.CacheProperties();
                if (this.m_SegmentationType == MediaSegmentationType.SELFREF)
                {
                    // SELFREF keeps the samples in this file, so an mdat atom is inserted as the
                    // root's first child.
                    InsertChildAtom(this.m_RootAtom, "mdat", 0);

                }
                else
                {
                    this.m_durationPerSegment = segmentDurationLimit;
                    this.m_chunksPerSegment = segmentChunkLimit;
                    this.m_chunkPerSegmentBytes = segmentByteLimit;
                }
            }
        }


        /// <summary>
        /// Creates or truncates the named file through Open, then builds an empty tree for
        /// recording.
        /// </summary>
        public virtual void Create(string strFileName,
                                bool use64bits,
                                MediaSegmentationType segType,
                                ulong segmentByteLimit,
                                uint segmentDurationLimit,
                                ulong segmentChunkLimit,
                                uint segmentLimit,
                                uint preAlarmTime,
                                MediaUnits chunkUnits,
                                uint chunkValue,
                                
                                IRecObserver objObserver,
                                bool fPreAlarmMode)
        {
            lock (this.SyncRoot)
            {
                this.m_strFileName = strFileName;
                this.m_Mode = FileAccess.ReadWrite;
                this.m_use64bits = use64bits;
                this.m_SegmentationType = segType;
                this.m_nSegmentLimit = segmentLimit;
                this.m_RecObserver = objObserver;

                // m_SegmentationType has to be set before Open, because Open uses it to decide
                // whether the base stream also serves as the sample stream.
                Open(m_Mode, true);

                this.m_ChunkUnits = chunkUnits;
                this.m_ChunkValue = chunkValue;

                this.m_RootAtom = MediaAtom.CreateAtom(null);
                this.m_RootAtom.CurrentMediaFile = this;
                this.m_RootAtom.Generate();
                this.CacheProperties();
                if (this.m_SegmentationType == MediaSegmentationType.SELFREF)
                {
                    InsertChildAtom(this.m_RootAtom, "mdat", 0);
                }
                else
                {
                    this.m_durationPerSegment = segmentDurationLimit;
                    this.m_chunksPerSegment = segmentChunkLimit;
                    this.m_chunkPerSegmentBytes = segmentByteLimit;
                }
            }
        }

        /// <summary>
        /// Duration only grows: with a current value of 500, passing 300 leaves it and returns 500,
        /// while passing 800 stores and returns 800.
        /// </summary>
        public ulong UpdateDuration(ulong duration)
        {
            ulong currentDuration = 0;
            lock (this.SyncRoot)
            {
                currentDuration = this.Duration;
                if (duration > currentDuration)
                {
                    this.Duration = duration;
                    return duration;
                }
            }
            return currentDuration;
        }

        #region Non derivable common functions
        /// <summary>
        /// Builds an atom path for the track from its position in m_trakIds: the second track's
        /// dref becomes moov.trak[1].mdia.minf.dinf.dref.
        /// </summary>
        private string MakeTrackName(uint trackId, string name)
        {
            ushort index = FindTrakAtomIndex(trackId);
            string trackName = null;
            if (name == null || name.Length < 0)
            {
                trackName = string.Format("moov.trak[{0}]", index);
            }
            else
            {
                trackName = string.Format("moov.trak[{0}].{1}", index, name);
            }
            return trackName;
        }
        /// <summary>
        /// Maps a track id to its trak index by its position in m_trakIds; id 0 and unknown ids
        /// throw MediaFileException.
        /// </summary>
        private ushort FindTrakAtomIndex(uint trackId)
        {
            int nIndex;
            lock (this.SyncRoot)
            {
                if (trackId != 0)
                {
                    for (nIndex = 0; nIndex < m_trakIds.Count; nIndex++)
                    {
                        if ((uint)m_trakIds[nIndex] == trackId)
                        {
                            return (ushort)nIndex;
                        }
                    }
                }
            }
            throw new MediaFileException("Track id doesn't exist", "FindTrakAtomIndex");
        }

        /// <summary>
        /// Keeps the mvhd TimeScale and Duration properties so Timescale and Duration avoid a path
        /// lookup each time; it must run after every new root atom, as both Create and both Read
        /// overloads do.
        /// </summary>
        protected virtual void CacheProperties()
        {
            uint nIndex = 0;
            m_TimeScaleProperty = (MediaIntegerU32Property)m_RootAtom.FindProperty("moov.mvhd.TimeScale", ref nIndex);

            m_DurationProperty = (MediaIntegerU64Property)m_RootAtom.FindProperty("moov.mvhd.Duration", ref nIndex);

        }
        /// <summary>
        /// Asks the root atom to write its header while the lock is held.
        /// </summary>
        public void BeginWrite()
        {
            lock (this.SyncRoot)
            {
                m_RootAtom.WriteAtomHeader();
            }
        }
        /// <summary>
        /// Finishes every track before the root atom's CompleteWrite; SaveFile calls this with the
        /// memory buffer enabled.
        /// </summary>
        public void FinishWrite()
        {
            int nIndex;
            lock (this.SyncRoot)
            {
                for (nIndex = 0; nIndex < this.m_tracks.Count; nIndex++)
                {
                    ((MediaTrack)this.m_tracks[nIndex]).FinishWrite();
                }
                this.m_RootAtom.CompleteWrite();
            }
        }
        /// <summary>
        /// Returns the track's SampleNumber as its sample count; GetTrackFrameRate divides this by
        /// the duration.
        /// </summary>
        public virtual uint GetTrackNumberOfSamples(uint trackId)
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).SampleNumber;
            }
            return nReturnVal;
        }
        public virtual int GetTrackType(uint trackId)
        {
            int nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = (int)((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).TrackType;
            }
            return nReturnVal;
        }
        /// <summary>
        /// The type is stored on the track as a uint.
        /// </summary>
        public virtual void SetTrackType(uint trackId, int type)
        {
            lock (this.SyncRoot)
            {
                ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).TrackType = (uint)type;
            }
        }

        
        /// <summary>
        /// Every timestamp and duration conversion above reads the track's timescale through this.
        /// </summary>
        public virtual uint GetTrackTimeScale(uint trackId)
        {
            uint nReturnVal;
            lock (this.SyncRoot)
            {
                nReturnVal = ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).MediaTimescale;
            }
            return nReturnVal;
        }
        public void SetTrackTimeScale(uint trackId, uint val)
        {
            lock (this.SyncRoot)
            {
                ((MediaTrack)this.m_tracks[FindTrackIndex(trackId)]).MediaTimescale = val;
            }
        }

        /// <summary>
        /// Same as GetTrack, so an unknown id throws.
        /// </summary>
        public MediaTrack this[uint trackId]
        {
            get
            {
                return this.GetTrack(trackId);
            }
        }
        public MediaTrack GetTrack(uint trackId)
        {
            MediaTrack objTrack;
            lock (this.SyncRoot)
            {
                objTrack = (MediaTrack)this.m_tracks[FindTrackIndex(trackId)];
            }
            return objTrack;
        }
        /// <summary>
        /// Resolves the parent by path with FindAtom; a null or empty name means the root.
        /// </summary>
        protected MediaAtom AddChildAtom(String parentName, String childName)
        {
            return AddChildAtom((FindAtom(parentName)), childName);
        }
        /// <summary>
        /// Appends at the end by inserting at index ChildCount.
        /// </summary>
        protected MediaAtom AddChildAtom(MediaAtom parentAtom, string childName)
        {
            return InsertChildAtom(parentAtom, childName, parentAtom.ChildCount);
        }
        protected MediaAtom InsertChildAtom(String parentName, string childName, uint index)
        {
            return InsertChildAtom(FindAtom(parentName), childName, index);
        }
        /// <summary>
        /// The child is created before the lock is taken and is only inserted and generated under
        /// it.
        /// </summary>
        protected MediaAtom InsertChildAtom(MediaAtom parentAtom, string strChildName, uint index)
        {
            MediaAtom childAtom = MediaAtom.CreateAtom(strChildName);
            lock (this.SyncRoot)
            {
                parentAtom.InsertChildAtom(childAtom, (int)index);
                childAtom.Generate();
            }
            return childAtom;
        }
        protected MediaAtom AddDescendantAtoms(string ancestorName, string descendantNames)
        {
            return AddDescendantAtoms((FindAtom(ancestorName)), descendantNames);
        }
        /// <summary>
        /// Walks descendantNames one name at a time with MediaAtomName, reusing each child that
        /// already exists and adding the missing ones, then returns the deepest atom. When no name
        /// is found at all it returns null, not the ancestor.
        /// </summary>
        protected MediaAtom AddDescendantAtoms(MediaAtom ancestorAtom, string descendantNames)
        {
            MediaAtom patom = ancestorAtom;
            MediaAtom pchild = null;
            string pname;
            lock (this.SyncRoot)
            {
                while (true)
                {
                    pname = MediaAtomName.NameFirst(descendantNames);
                    if (pname == null)
                    {
                        break;
                    }
                    descendantNames = MediaAtomName.NameAfterFirst(descendantNames);

                    pchild = patom.FindChildAtom(pname);

                    if (pchild == null)
                    {
                        pchild = AddChildAtom(patom, pname);
                    }

                    patom = pchild;
                }
            }
            return pchild;
        }
        /// <summary>
        /// After id 65535 is handed out, the next call throws and m_NextTrackId stays at 65536.
        /// </summary>
        private uint AllocTrackId()
        {
            uint newTrackId = m_NextTrackId;
            if (newTrackId <= ushort.MaxValue)
            {
                m_NextTrackId++;
                return newTrackId;
            }
            throw new MediaFileException("Too many tracks exists", "AllocTrackId");
        }
        public int FindTrackIndex(uint trackId)
        {
            // The track is found by the id it carries, not by id - 1, since a track that failed to
            // build in GenerateTracks leaves no entry in m_tracks. An unknown id maps to -1, which
            // makes the ArrayList indexer throw.
            for (int i = 0; i < m_tracks.Count; i++)
            {
                // No lock is taken here; each caller in this class already holds SyncRoot.
                if (((MediaTrack)m_tracks[i]).TrackID == trackId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A null or empty name returns the root atom itself.
        /// </summary>
        public MediaAtom FindAtom(string strName)
        {
            MediaAtom atom = null;
            lock (this.SyncRoot)
            {
                if (strName == null || (strName == string.Empty))
                {
                    atom = this.m_RootAtom;
                }
                else
                {
                    atom = this.m_RootAtom.FindAtom(strName);
                }
            }
            return atom;
        }
        /// <summary>
        /// Returns the track's MediaDuration, which GetTrackFrameRate rescales with the track's
        /// timescale.
        /// </summary>
        public virtual ulong GetTrackDuration(uint trackId)
        {
            ulong nTrackDuration;
            lock (this.SyncRoot)
            {
                nTrackDuration = ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).MediaDuration;
            }
            return nTrackDuration;
        }

        /// <summary>
        /// Returns the value AddAudioTrack or AddVideoTrack set from sampleDuration.
        /// </summary>
        public ulong GetTrackFixedSampleDuration(uint trackId)
        {
            ulong nFixedDuration;
            lock (this.SyncRoot)
            {
                nFixedDuration = ((MediaTrack)m_tracks[FindTrackIndex(trackId)]).FixedSampleDuration;
            }
            return nFixedDuration;
        }

        /// <summary>
        /// Looks up trefName.EntryCount and trefName.Entries.TrackID from the root, passing the
        /// same nIndex to both lookups.
        /// </summary>
        public void GetTrackReferenceProperties(string trefName, ref MediaIntegerU32Property CountProperty, ref MediaIntegerU32Property TrackIdProperty)
        {
            string strProperty = null;
            uint nIndex = 0;
            strProperty = String.Format("{0}.{1}", trefName, "EntryCount");
            lock (this.SyncRoot)
            {
                CountProperty = (MediaIntegerU32Property)m_RootAtom.FindProperty(strProperty, ref nIndex);

                strProperty = String.Format("{0}.{1}", trefName, "Entries.TrackID");

                TrackIdProperty = (MediaIntegerU32Property)m_RootAtom.FindProperty(strProperty, ref nIndex);
            }
        }
        /// <summary>
        /// Like every helper below, this goes through SelectStream, so while the memory buffer is
        /// enabled it works on the buffer whatever stream is passed.
        /// </summary>
        public virtual ulong GetPosition(Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            return (ulong)s.Position;
        }
        public virtual void SetPosition(ulong pos, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            s.Position = (long)pos;
        }
        /// <summary>
        /// An enabled memory buffer wins over any stream passed in; without one, null means
        /// m_BaseStream.
        /// </summary>
        public virtual Stream SelectStream(Stream stream)
        {
            Stream s = null;
            lock (this.SyncRoot)
            {
                if (this.m_memoryBuffer == null)
                {
                    s = (stream == null) ? m_BaseStream : stream;
                }
                else
                {
                    s = this.m_memoryBuffer;
                }
            }
            return s;
        }
        /// <summary>
        /// Integers are converted with BitConverter, so their bytes follow the byte order of the
        /// machine running the code.
        /// </summary>
        public virtual ushort ReadU16(Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            byte[] arrBytes = new byte[2];
            s.Read(arrBytes, 0, 2);
            return BitConverter.ToUInt16(arrBytes, 0);
        }
        /// <summary>
        /// Writes exactly 2 bytes; WriteU32 and WriteU64 write 4 and 8 bytes the same way.
        /// </summary>
        public virtual void WriteU16(ushort nVal, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            s.Write(BitConverter.GetBytes(nVal), 0, 2);
        }
        public virtual uint ReadU32(Stream stream)
        {
            Stream s= null;
            s = SelectStream(stream);
            byte[] arrBytes = new byte[4];
            s.Read(arrBytes, 0, 4);
            return BitConverter.ToUInt32(arrBytes, 0);
        }
        public virtual void WriteU32(uint nVal, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            s.Write(BitConverter.GetBytes(nVal), 0, 4);
        }
        public virtual ulong ReadU64(Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            byte[] arrBytes = new byte[8];
            s.Read(arrBytes, 0, 8);
            return BitConverter.ToUInt64(arrBytes, 0); ;
        }
        public virtual void WriteU64(ulong nVal, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            s.Write(BitConverter.GetBytes(nVal), 0, 8);
        }

        /// <summary>
        /// SelectStream runs again here, so the stream passed and the memory buffer state must
        /// match those of the BeginWriteBytes call, or EndWrite goes to a different stream.
        /// </summary>
        public virtual void EndWriteBytes(IAsyncResult ar, Stream stream)
        {
            Stream s = null;

            s = SelectStream(stream);
            s.EndWrite(ar);

        }
        /// <summary>
        /// No callback or state object is given, so the result is collected only through
        /// EndWriteBytes.
        /// </summary>
        public virtual IAsyncResult BeginWriteBytes(byte[] arrBytes, int nOffset, int nLength, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);

            return s.BeginWrite(arrBytes, nOffset, nLength, null, null);

        }

        /// <summary>
        /// Returns nLength as the written count, since Stream.Write either writes all the bytes or
        /// throws.
        /// </summary>
        public virtual uint WriteBytes(byte[] arrBytes, int nOffset, int nLength, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            s.Write(arrBytes, nOffset, nLength);

            return (uint)nLength;
        }
 
        /// <summary>
        /// Returns what Read reports, which can be fewer than nLength near the end of the stream.
        /// </summary>
        public virtual uint ReadBytes(byte[] arrBytes, int nOffset, int nLength, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            return (uint)s.Read(arrBytes, nOffset, nLength);
        }
        /// <summary>
        /// Reads a string laid out by SL: a length prefix of one, two or four bytes or none, the
        /// bytes themselves, and an optional terminator. With no layout it expects a one-byte
        /// length and UTF8 text, so the bytes 03 61 62 63 give "abc".
        /// </summary>
        public virtual String ReadString(StringLayout SL, Stream stream)
        {
            Stream s = null;
            s = SelectStream(stream);
            byte[] arrBytes = null;


            bool fNullTerminated = false;
            uint nLength = 0;
            String pretStr = null;

            LengthEncodingFormat lengthEncoding;
            StringEncoding stringEncoding;

            byte[] arrEndBytes;
            ArrayList pList = null;
            if (SL != null)
            {
                fNullTerminated = SL.NullTerminate;
                lengthEncoding = SL.LengthEncoding;
                stringEncoding = SL.StringEncoding;
            }
            else // no string layout specified
            {
                fNullTerminated = false;
                lengthEncoding = LengthEncodingFormat.OneByteEncoded;
                stringEncoding = StringEncoding.UTF8;
            }
            int nTempByte;
            switch (lengthEncoding)
            {
                case LengthEncodingFormat.NoEncoding:
                    // A fixed length is used only when there is no prefix; a FixedLength of 0
                    // leaves nLength at 0, so the text is read up to a terminator.
                    if (SL.FixedLength != 0)
                    {
                        nLength = SL.FixedLength;
                    }
                    break;
                case LengthEncodingFormat.OneByteEncoded:
                    nLength = (uint)s.ReadByte();
                    break;
                case LengthEncodingFormat.TwoByteEncoded:

                    nLength = this.ReadU16(s);
                    break;
                case LengthEncodingFormat.FourByteEncoded:

                    nLength = this.ReadU32(s);
                    break;
                default:
                    break;
            }

            // A zero length with no terminator stands for an absent string and gives null, so an
            // empty string written by WriteString reads back as null.
            if ((nLength == 0) && !fNullTerminated)
            {
                return null;
            }

            // Only seekable streams can be checked, since Length needs seeking.
            if ((lengthEncoding != LengthEncodingFormat.NoEncoding) && s.CanSeek && (nLength > s.Length - s.Position))
            {
                throw new MediaFileException("String length exceeds remaining data", "ReadString");
            }


            // If there is a value for "length",
            if (nLength != 0)
            {
                arrBytes = new byte[nLength];

                s.Read(arrBytes, 0, (int)nLength);

                // With a known length the terminator, one byte or two for UNICODE, is consumed so
                // the stream is left just past the string.
                if (fNullTerminated)
                {
                    switch (stringEncoding)
                    {
                        case StringEncoding.ASCII:
                        case StringEncoding.UTF7:
                        case StringEncoding.UTF8:
                            s.ReadByte();
                            break;
                        case StringEncoding.UNICODE:
                            s.ReadByte();
                            s.ReadByte();
                            break;
                    }
                }
            }
            else
            {
                //if length is 0, then just keep reading till the terminator is found.
                nTempByte = 0;
                pList = new ArrayList();
                switch (stringEncoding)
                {
                    case StringEncoding.ASCII:
                    case StringEncoding.UTF7:
                    case StringEncoding.UTF8:
                        // Reading stops at a zero byte or at the end of the stream, where ReadByte
                        // returns -1; the terminator is not kept.
                        while ((nTempByte = s.ReadByte()) > 0)
                        {
                            pList.Add((byte)nTempByte);
                        }
                        break;
                    case StringEncoding.UNICODE:

                        arrEndBytes = new byte[2];
                        // UNICODE text is read in 2-byte units until a zero pair or a short read.
                        for (; ; )
                        {
                            if (s.Read(arrEndBytes, 0, 2) < 2)
                                break;
                            if ((arrEndBytes[0] == 0) && (arrEndBytes[1] == 0))
                                break;

                            pList.Add(arrEndBytes[0]);
                            pList.Add(arrEndBytes[1]);
                        }

                        break;
                    default:
                        break;
                }
                arrBytes = new byte[pList.Count];
                pList.CopyTo(0, arrBytes, 0, pList.Count);
            }

            // Any encoding value other than these four leaves the result null.
            switch (stringEncoding)
            {
                case StringEncoding.ASCII:
                    pretStr = System.Text.Encoding.ASCII.GetString(arrBytes, 0, arrBytes.Length);
                    break;
                case StringEncoding.UTF7:
                    pretStr = System.Text.Encoding.UTF7.GetString(arrBytes, 0, arrBytes.Length);
                    break;
                case StringEncoding.UNICODE:
                    pretStr = System.Text.Encoding.Unicode.GetString(arrBytes, 0, arrBytes.Length);
                    break;

                case StringEncoding.UTF8:
                    pretStr = System.Text.Encoding.UTF8.GetString(arrBytes, 0, arrBytes.Length);
                    break;
            }
            return pretStr;
        }

        /// <summary>
        /// Writes strA in the layout of strLayout: a length prefix holding the encoded byte count
        /// without the terminator, then the bytes, then zero bytes as terminator. "abc" with a
        /// one-byte length, UTF8 and a terminator gives 03 61 62 63 00. With no layout it writes a
        /// one-byte length and ASCII text, which ReadString's UTF8 default reads back unchanged.
        /// </summary>
        public virtual void WriteString(String strA, StringLayout strLayout, Stream stream)
        {
            Stream s = null;
            if (strA == null)
                strA = String.Empty;
            s = SelectStream(stream);
            byte[] arrWordBytes = null;
            byte[] arrTemp = null;
            int nPaddingOffset = 0;
            #region StringLayout Parameter Setup
            // If no string layout is specified, then we default to a single byte ASCII encoded
            // with no null terminator. The length defaults to being written as a single byte preceding
            // the actual string.
            bool fNullTerminated = false;
            LengthEncodingFormat LengthEncoding;
            StringEncoding willStringEncoding;

            if (strLayout != null)
            {
                fNullTerminated = strLayout.NullTerminate;

                LengthEncoding = strLayout.LengthEncoding;
                willStringEncoding = strLayout.StringEncoding;
            }
            else
            {
                fNullTerminated = false;
                willStringEncoding = StringEncoding.ASCII;
                LengthEncoding = LengthEncodingFormat.OneByteEncoded;
            }
            #endregion
            uint nStrLen = 0;
            // An empty string encodes no bytes, so only a 0 length prefix is written and no
            // terminator, whatever the layout asks for.
            if (strA != String.Empty)
            {
                switch (willStringEncoding)
                {
                    case StringEncoding.ASCII:
                        arrWordBytes = System.Text.Encoding.ASCII.GetBytes(strA);
                        // nPaddingOffset is the terminator width: two bytes for UNICODE, one for
                        // the others.
                        nPaddingOffset = 1;
                        break;
                    case StringEncoding.UNICODE:
                        arrWordBytes = System.Text.Encoding.Unicode.GetBytes(strA);
                        nPaddingOffset = 2;
                        break;

                    case StringEncoding.UTF7:
                        arrWordBytes = System.Text.Encoding.UTF7.GetBytes(strA);
                        nPaddingOffset = 1;
                        break;
                    case StringEncoding.UTF8:
                        arrWordBytes = System.Text.Encoding.UTF8.GetBytes(strA);
                        nPaddingOffset = 1;
                        break;
                }
                nStrLen = (uint)arrWordBytes.Length;
            }
            switch (LengthEncoding)
            {
                case LengthEncodingFormat.OneByteEncoded:
                    // Lengths count encoded bytes, so a 200-character UNICODE string, 400 bytes
                    // long, fails this check.
                    if (nStrLen > byte.MaxValue)
                    {
                        throw new ArgumentOutOfRangeException("StringLayout: string length exceeds1 byte capacity");
                    }

                    s.WriteByte((byte)nStrLen);
                    break;

                case LengthEncodingFormat.TwoByteEncoded:
                    if (nStrLen > ushort.MaxValue)
                    {
                        throw new ArgumentOutOfRangeException("StringLayout: string length exceeds2 byte capacity");
                    }
                    // This passes s so the prefix goes to the same stream as the string bytes.
                    this.WriteU16((ushort)nStrLen, s);
                    break;

                case LengthEncodingFormat.FourByteEncoded:
                    // No range check is needed because nStrLen is already a uint.
                    this.WriteU32(nStrLen, s);
                    break;

                // With no prefix, the reader needs a fixed length or a terminator to find where
                // the string ends.
                case LengthEncodingFormat.NoEncoding:
                    break;
            }

            if (arrWordBytes != null)
            {
                if (fNullTerminated)
                {
                    // The extra bytes of a newly created array are zero, and they form the
                    // terminator.
                    arrTemp = new byte[arrWordBytes.Length + nPaddingOffset];
                    arrWordBytes.CopyTo(arrTemp, 0);
                    arrWordBytes = arrTemp;
                }
                this.WriteBytes(arrWordBytes, 0, arrWordBytes.Length, s);
            }
        }

        #endregion

    }
}
