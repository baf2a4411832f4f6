/*
 * Plays back a time window of a recorded media file, reading samples from track 1 and turning each
 * one into media packets for a single attached sink. The constructor opens the file through the
 * shared file manager, trims the window's end to the recording and builds the media description.
 * StartStreaming, called directly or queued by DoStreamingAsync, then reads samples in order under
 * the instance lock, and SendSample splits each sample into packets using a payload format it
 * detects on the first sample. Callers get progress through a callback, can stop early with
 * CancelExport, and can block on WaitForCompletion, which is signalled when streaming ends or the
 * session is disposed. For a recording still in progress, file chunking is suspended from
 * construction until playback reaches the sample that was current at that time.
 */
namespace Galvoza.SDKs.NMRecordSDK
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Threading;

    using Galvoza.Core;
    using Galvoza.Core.Logging;
    using Galvoza.Core.Media;
    using Galvoza.Core.Media.Recording;
    using Galvoza.Shared;

    /// <summary>
    /// Serves as a media source that accepts at most one sink. Sink and file state is guarded by
    /// m_lock, and StartStreaming holds that lock for the whole playback, so the sink methods and
    /// Dispose wait until streaming finishes.
    /// </summary>
    internal sealed class SegmentSession: IMediaSource, IDisposable
    {
        /// <summary>
        /// Opens the file and prepares the playback window; no samples are read here. The window
        /// must be non-empty (startTime strictly before endTime), and the session keeps a handle
        /// from MedFileMgr that Dispose hands back.
        /// </summary>
        public SegmentSession(
            string          filepath, 
            DateTime        startTime, 
            DateTime        endTime, 
            bool            fIFrameOnly, 
            string          sourceName,
            ProgressUpdateHandler progCallback, 
            object          userParam,
            bool            fFileExport,
            bool            activeRec) 
        {
            if (filepath == null || sourceName == null)
                throw new ArgumentNullException();
            if (startTime >= endTime)
                throw new ArgumentException("End time is before or equal to start time");

            this.m_startTime = startTime;
            this.m_endTime = endTime;
            this.m_sourceName = sourceName;

            this.m_pfnUpdateHandler = progCallback;
            this.m_objUserParam = userParam;
            this.m_fIFrameOnly = fIFrameOnly;

            this.m_activeRec = activeRec;
    
            this.m_mediaFile = MedFileMgr.Instance.GetMediaFile(filepath);
            // A recording still being written has its chunking suspended, and the current sample
            // ID becomes the point at which StartStreaming resumes it; if that lookup throws, the
            // threshold keeps its default of Int32.MaxValue.
            if (this.m_activeRec)
            {
                this.m_mediaFile.SuspendChunking();
                this.m_fSuspended = true;
                try
                {
                    this.m_nSuspendThreshhold = this.m_mediaFile.GetCurrentTrackSampleID(1);
                }
                catch
                {
                }
            }
            // The file stores its creation and end times as raw tick counts; both are turned into
            // local DateTimes so they can be compared with the local times callers pass in.
            this.m_recStart = new DateTime(
                (long)this.m_mediaFile.CreationTime).ToLocalTime();
            this.m_recEnd = new DateTime(
                (long)this.m_mediaFile.EndTime).ToLocalTime();

            // Only a warning and the local parameter are affected here; StartStreaming later
            // treats any start before the recording as offset zero.
            if (startTime < this.m_recStart)
            {
                LOG.WARN_SDK("SegmentSession: {0} Start time {1} is prior to recording start time {2}",
                        filepath, this.m_startTime, this.m_recStart  );
                startTime = this.m_recStart;
            }
            // A finished recording cannot supply data past its end, so the window is shortened to
            // it; an active recording keeps the requested end because the file is still growing.
            if (!activeRec && this.m_recEnd < this.m_endTime)
                this.m_endTime = this.m_recEnd;
    
            this.m_mediaDesc = new MediaDescription(
                    this.m_mediaFile.GetTrackType(1));

            this.m_fThrottle = fFileExport;
        
            String  config;

            // The track's configuration string is attached under a parameter name chosen by codec;
            // JPEG, MJPEG, Mpeg4Part10 and any unlisted type get no parameter, and a null config
            // adds nothing.
            config = this.m_mediaFile.GetMediaConfig(1);
            if (config != null)
            {	
                switch (m_mediaDesc.MinorType) 
                {					
                    case MediaMinorType.Mpeg4Part10:	
                    case MediaMinorType.MMT_VIDEO_JPEG:
                    case MediaMinorType.MMT_VIDEO_MJPEG:
                        break;

                    case MediaMinorType.MMT_VIDEO_DIGIMASTER:
                        m_mediaDesc.AddFormatParameter(
                            "digires", config);
                        break;

                    case MediaMinorType.MMT_VIDEO_HIK:
                        m_mediaDesc.AddFormatParameter(
                            "hikdecconfig", config);
                        break;

                    case MediaMinorType.MMT_VIDEO_H264:
                        m_mediaDesc.AddFormatParameter(
                            "h264fmtp", config);
                        break;

                    case MediaMinorType.MMT_VIDEO_MPEG4:
                    case MediaMinorType.MMT_AUDIO_AAC:
                        m_mediaDesc.AddFormatParameter(
                            "config", config);
                        break;
                    default:
                        break;
                }
            }

            // Statistics are tagged with the disk context because this source reads from a stored
            // file.
            this.m_inSTATS = new InputStats(sourceName);
            this.m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;
        }

        /// <summary>
        /// The finalizer runs the same Dispose, so the file handle is returned to the manager even
        /// when the owner never disposes the session.
        /// </summary>
        ~SegmentSession() { this.Dispose(); }

        /// <summary>
        /// Signalled in StartStreaming's finally block and in Dispose; because it is auto-reset,
        /// one signal releases one waiter.
        /// </summary>
        private AutoResetEvent m_evComplete = new AutoResetEvent(false);

        private object SyncRoot { get { return m_lock; }}


        public DateTime EndTime { get { return this.m_endTime; }}
        public DateTime RecStartTime { get { return this.m_recStart; }}
        public DateTime StartTime 
        { 
            get { return this.m_startTime; }
            set { this.m_startTime = value; }
        }
        /// <summary>
        /// Blocks until a streaming run ends by any path (end of window, cancel, read or send
        /// failure) or until Dispose signals the event.
        /// </summary>
        public void    WaitForCompletion()
        {
            this.m_evComplete.WaitOne();
        }
    
        /// <summary>
        /// Takes no lock, so it can interrupt a StartStreaming run that holds m_lock; the loop
        /// checks the flag before each sample.
        /// </summary>
        public void    CancelExport()
        {
            this.m_fCancel = true;
        }
        
        /// <summary>
        /// Starts playback on a thread-pool thread and returns at once; pair it with
        /// WaitForCompletion to learn when it ends.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2243:AttributeStringLiteralsShouldParseCorrectly")]
        public void    DoStreamingAsync()
        {
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(this.OnStartStreaming));
        }

        private void    OnStartStreaming(Object objState)
        {
            this.StartStreaming();
        }

        /// <summary>
        /// Predicts where playback for dtStart would really begin by finding the sample that covers
        /// that time and returning the end of that sample as a local time. Example: 2 s after
        /// recording start is 20,000,000 ticks, 180,000 in 90 kHz units; a sample found at 180,000
        /// lasting 3,000 gives 183,000, which converts back to about 20,333,333 ticks, i.e.
        /// recStart plus about 2.033 s.
        /// </summary>
        public DateTime GetActualStartTime(DateTime dtStart)
        {
            System.Byte[] pBuffer = null;
            ulong ulSampleTime = 0;
            ulong ulDuration = 0;
            uint ulSize = 0;
            bool fKeyFrame = false;
            uint nFirstSampleID = 0;
            TimeSpan diffStart;

            // A time before the recording counts as offset zero, and offset zero returns dtStart
            // itself, not the recording start.
            diffStart = dtStart - this.m_recStart;

            if (diffStart < TimeSpan.Zero)
            {
                diffStart = TimeSpan.Zero;
            }

            ulong ulStartTime = (ulong)diffStart.Ticks;

            if (ulStartTime == 0)
                return dtStart;

            // Rescales from DateTime ticks (10,000,000 per second) to the 90,000-per-second
            // timescale that sample times use.
            ulong ullStartAdjusted = MediaTime.ConvertTime(
                ulStartTime, 10000000, 90000);

            nFirstSampleID = m_mediaFile.GetSampleIdFromTime(1,
                ullStartAdjusted, true);

            try
            {
                // If the read throws, the error is logged and time and duration stay zero, so the
                // method returns the recording start.
                m_mediaFile.ReadSample(
                    1,
                    nFirstSampleID,
                    ref pBuffer,
                    0,
                    out ulSize,
                    out ulSampleTime,
                    out ulDuration,
                    out fKeyFrame);
            }
            catch (Exception ex)
            {
                LOG.ERROR("Exception while reading from media file", ex);
            }

            ulStartTime = MediaTime.ConvertTime(
                ulSampleTime + ulDuration, 90000, 10000000);

            return new DateTime(this.m_recStart.Ticks + (long)ulStartTime);
        }

        /// <summary>
        /// Reads samples from the start of the window until one ends at or after the window's end,
        /// sending each to the sink and reporting progress. Afterwards m_startTime and m_endTime
        /// hold the real times of the first sample and of the end of the last one read, unless the
        /// run ends through a retry or send failure. The completion event is always set, and
        /// suspended chunking is resumed, in the finally block.
        /// </summary>
        public void    StartStreaming()
        {
            int retries = 0;
            uint wLastSampleID = 0;
            double dStart = 0.0;

            // The lock is held for the whole run, so sink attach and detach, SinkCount, Sinks and
            // Dispose on other threads wait until it returns.
            lock (this.SyncRoot)
            {
                try
                {
                    TimeSpan diffStart = m_startTime - m_recStart;
                    if (diffStart < TimeSpan.Zero)
                    {
                        diffStart = TimeSpan.Zero;
                    }
                    ulong ulStartTime = (ulong)diffStart.Ticks;
                    ulong ullStartAdjusted = MediaTime.ConvertTime(
                        ulStartTime, 10000000, 90000);

                    // Both bounds are turned into offsets from the recording start in 90 kHz units
                    // so they can be compared directly with sample times.
                    TimeSpan diffEnd = m_endTime - m_recStart;
                    ulong ulEndTime = (ulong)diffEnd.Ticks;
                    ulong ullEndAdjusted = MediaTime.ConvertTime(
                        ulEndTime, 10000000, 90000);


                    uint nCurSampleID = this.m_mediaFile.GetSampleIdFromTime(1,
                        ullStartAdjusted, true, true);


                    bool fStartFound = false;

                    ulong ulSampleTime = 0;
                    ulong ulDuration = 0;
                    byte[] buffer = new byte[16384];
                    
                    // Time and duration start at zero, so the first pass always runs when the
                    // window end lies after the recording start; after that the loop stops once
                    // the last sample read reaches the end.
                    while ((ulSampleTime + ulDuration) < ullEndAdjusted && !m_fCancel)
                    {
                        uint wDataSize = 0;
                        bool fFlagsField = false;
                        m_startBlockTime = DateTime.UtcNow;
                        uint nTempSampleID = 0;

                        try
                        {
                            nTempSampleID = m_mediaFile.ReadSample(
                                1, nCurSampleID, ref buffer, 0,
                                out wDataSize, out ulSampleTime,
                                out ulDuration, out fFlagsField);

                            // A returned ID lower than the requested one means the sample is not
                            // available yet.
                            if (nTempSampleID <= nCurSampleID - 1)
                            {
                                // Per the existing comment, a file opened read-only is treated as
                                // having reached the live edge, so the loop simply ends.
                                if (this.m_mediaFile.Mode == FileAccess.Read)
                                    break;  //Something bad is going on.  For opelike reads, this means we have reached the live edge

                                // retries counts consecutive failures on the same sample ID;
                                // moving to a new ID restarts the count, and a fifth failure in a
                                // row ends the run.
                                if (wLastSampleID != nCurSampleID)
                                    retries = 0;
                                if (wLastSampleID == nCurSampleID)
                                    if (++retries > 4)
                                    {
                                        LOG.ERROR_EX("Failed to read sample {0} {1} times - recording stopped!", nCurSampleID, retries);
                                        return;
                                    }

                                wLastSampleID = nCurSampleID;
                                // Waits MAX_WAIT_TIME_MS (500 ms) before re-reading the same
                                // sample, giving the writer time to append it.
                                Thread.Sleep(MAX_WAIT_TIME_MS);
                                continue;
                            }
                            else if (nTempSampleID > nCurSampleID)
                            {
                                // A higher returned ID means the file skipped ahead, so playback
                                // continues from that sample.
                                nCurSampleID = nTempSampleID;
                            }
                        }
                        catch (Exception)
                        {
                            // A read that throws is treated as the end of available data; the loop
                            // exits and m_endTime is still updated below.
                            LOG.WARN_EX("Can't read sample {0} we are at the end!", nCurSampleID);
                            break;
                        }

                        // The first sample read defines the real start: m_startTime moves to its
                        // timestamp, dStart anchors progress, and the sink is told the UTC start;
                        // a sink error, including no sink attached, is ignored.
                        if (!fStartFound)
                        {
                            ulStartTime = MediaTime.ConvertTime(
                                ulSampleTime,
                                90000,
                                10000000);

                            dStart = ulSampleTime;
                            this.m_startTime = this.m_recStart.AddTicks((long)ulStartTime);
                            fStartFound = true;
                            try
                            {
                                m_sink.ControlSink(
                                    MediaSnkCtrl.SET_UTC_STARTTIME,
                                    m_startTime.ToUniversalTime());
                            }
                            catch
                            { }
                        }

                        // Once playback reaches the sample that was current when the session
                        // opened, the file may chunk again.
                        if (this.m_fSuspended && nTempSampleID >= this.m_nSuspendThreshhold)	
                        {
                            this.m_mediaFile.ResumeChunking();
                            this.m_fSuspended = false;
                        }
                        try
                        {
                            // In key-frame-only mode samples without the key-frame flag are read
                            // but not sent. The final argument marks the sample that reaches the
                            // window end so its last packet carries PKT_SEG_LAST.
                            if (!m_fIFrameOnly ||
                                (m_fIFrameOnly && fFlagsField != false))
                            {

                                SendSample(buffer, wDataSize, ulSampleTime,
                                    ulDuration, fFlagsField, ((ulSampleTime + ulDuration) >= ullEndAdjusted));
                            }
                        }
                        catch (Exception ex)
                        {
                            LOG.WARN("Failed to send sample", ex);
                            return;
                        }

                        // Progress is the share of the window covered so far, measured from the
                        // first sample's time. Example: first sample at 0 and window end at
                        // 900,000 (10 s); a sample at 450,000 reports 0.5. A non-positive range
                        // reports 0, and callback exceptions are ignored.
                        if (m_pfnUpdateHandler != null)
                        {
                            double dCur = (double)(ulSampleTime - dStart);
                            double dRange = (double)(ullEndAdjusted - dStart);
                            double dfPCTDone = 0.0;
                            if (dRange > 0.0)
                                dfPCTDone = dCur / dRange;
                            try
                            {
                                UpdateProgress(dfPCTDone);
                            }
                            catch { }
                        }
                        // Sleep(0) gives up the rest of the time slice so other threads can run
                        // between samples.
                        nCurSampleID++;
                        //Explicit sleep to help multithreading
                        Thread.Sleep(0);
                    }
                    // The recorded end becomes the end of the last sample read, which can lie
                    // before the requested end if the loop stopped early.
                    ulStartTime = MediaTime.ConvertTime(
                        ulSampleTime + ulDuration,
                        90000,
                        10000000);
                    this.m_endTime = this.m_recStart.AddTicks((long)ulStartTime);
                }
                finally
                {
                    // Runs on every exit path, so a run that ends before reaching the threshold
                    // sample still lets the file chunk again.
                    if (m_fSuspended)
                    {
                        try
                        {
                            this.m_mediaFile.ResumeChunking();
                        }
                        catch { }
                    }

                    m_evComplete.Set();
                }
            }
        }

        /// <summary>
        /// Takes the fraction as object and unboxes it, so the argument must be a boxed double; it
        /// is forwarded with the caller's user parameter.
        /// </summary>
        private void    UpdateProgress(object objState)
        {
            double  dfPCTD = (double)objState;
            m_pfnUpdateHandler(this.m_objUserParam, dfPCTD);
        }

        /// <summary>
        /// Turns one sample into one or more media packets and sends them to the sink. The first
        /// call chooses the payload layout from the first bytes of the buffer, and every later
        /// sample is parsed with that same layout. Packet timestamps are the sample's end (start
        /// plus duration).
        /// </summary>
        private void    SendSample(
            byte[] buffer, 
            uint dataLen, 
            ulong startTime,
            ulong duration,
            bool keyFrame,
            bool IsLast)
        {
            uint wFlags = 0;
            uint nHeaderLength = 0;
            PktBlock.Code outCode;
            int outLength;
            SrcProfInfo Info = new SrcProfInfo(this.m_mediaDesc,
                startTime + duration, 0);
            Info.PacketFrameDuration = duration;

            // Detection runs once. A valid packet block wins; otherwise the first two bytes pick a
            // length-prefixed layout: 3,0 has a 16-bit length at byte 2 (4-byte header), 4,0 a
            // 32-bit length at byte 2 (6-byte header), 5,0 a 4-byte flags field and a 32-bit
            // length at byte 6 (10-byte header). Anything else, or a zero length, falls through to
            // the single-packet path.
            if (m_initialSend)
            {
                //Check for PKTBLOCK
                if (PktBlock.IsValidBlock(buffer, 0, out outCode, out outLength))
                {
                    this.m_pktBlockUsage = true;
                    this.m_usingTPTK32 = false;
                    this.m_usingTPTK16 = false;
                }
                else if (buffer[0] == 3 && buffer[1] == 0)
                {
                    //TPTK16
                    nHeaderLength = BitConverter.ToUInt16(buffer, 2);
                    // BitConverter reads in host byte order, so the bytes are swapped: on a
                    // little-endian machine the bytes 0x01 0x2C then give 300 rather than 11,265.
                    byte[] arrBigEndian = BitConverter.GetBytes((ushort)nHeaderLength);
                    Array.Reverse(arrBigEndian, 0, 2);
                    nHeaderLength = BitConverter.ToUInt16(arrBigEndian, 0);
                    if (nHeaderLength > 0)
                        this.m_usingTPTK16 = true;
                    this.m_headerLen = 4;
                }
                else if (buffer[0] == 4 && buffer[1] == 0)
                {
                    //TPTK32
                    nHeaderLength = BitConverter.ToUInt32(buffer, 2);
                    byte[] arrBigEndian = BitConverter.GetBytes(nHeaderLength);
                    Array.Reverse(arrBigEndian, 0, 4);
                    nHeaderLength = BitConverter.ToUInt32(arrBigEndian, 0);
                    if (nHeaderLength > 0)
                        this.m_usingTPTK32 = true;
                    this.m_headerLen = 6;
                }
                else if (buffer[0] == 5 && buffer[1] == 0)
                {
                    nHeaderLength = BitConverter.ToUInt32(buffer, 6);
                    byte[] arrBigEndian = BitConverter.GetBytes(nHeaderLength);
                    Array.Reverse(arrBigEndian, 0, 4);
                    nHeaderLength = BitConverter.ToUInt32(arrBigEndian, 0);
                    if (nHeaderLength > 0)
                        this.m_usingTPTK32 = true;
                    this.m_headerLen = 10;
                    // Marks that every sub-packet header in this layout has the 4-byte flags
                    // field, which GetNextHeaderLength must skip before the length.
                    this.m_fFlagsField = true;
                }
                this.m_initialSend = false;
            }
            // Walks the sample as a chain of packet blocks, collecting packets first and sending
            // them only after the whole chain parses; an invalid block anywhere drops the entire
            // sample.
            if (this.m_pktBlockUsage)
            {
                int iTotalRemainingData = (int)dataLen;
                int iOffset = 0;

                System.Collections.ArrayList pMediaPackets = new ArrayList();
                bool fCompress = true;
                do
                {
                    SrcProfInfo startInfo = new SrcProfInfo(Info.Description,Info.Timestamp, Info.SequenceNumber, Info.Flags);
                    startInfo.PacketFrameDuration = duration;
                    if (!PktBlock.IsValidBlock(buffer, iOffset, out outCode, out outLength))
                    {
                        LOG.ERROR_SDK("Invalid packet block found");
                        return;
                    }

                    // A watermark block adds no packet of its own; it is attached to the packet
                    // collected just before it, which is also marked as ending the frame.
                    if (outCode == PktBlock.Code.Watermark)// WM portion
                    {
                        PktBlock watermark = PktBlock.GetBlock(buffer, iOffset);
                        iOffset += watermark.BlockLength;
                        MediaPacket MP = pMediaPackets[pMediaPackets.Count - 1] as MediaPacket;
                        MP.Type |= PacketType.PKT_WATERMARKED;
                        MP.Type |= PacketType.PKT_ENDOFFRAME;
                        MP.Watermark = watermark.Data;
                    }
                    else if (outCode == PktBlock.Code.InlineMetadata)
                    {
                        // Inline metadata becomes its own XML packet flagged as a complete key
                        // frame, so it does not depend on neighbouring packets.
                        PktBlock inlineMeta = PktBlock.GetBlock(buffer, iOffset);
                        MediaPacket meta = new MediaPacket(startInfo,
                            inlineMeta.Data, 0, (uint)inlineMeta.DataLength);
                        meta.Type = PacketType.MetaXml | PacketType.MarkerThisNTP | PacketType.PKT_STARTOFFRAME | PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME;
                        pMediaPackets.Add(meta);
                        iOffset += inlineMeta.BlockLength;
                    }
                    else if (outCode == PktBlock.Code.MediaData || outCode == PktBlock.Code.AudioPayload)
                    {
                        SrcProfInfo tempInfo = startInfo;
                        // Sequence numbers run 1 to 65,535 and then wrap: at 65,535 the sum 65,536
                        // is too large, so 65,534 is subtracted and the next number is 1.
                        tempInfo.SequenceNumber = (this.m_nSeqSend + 1 <= UInt16.MaxValue) ?
                                                  ++this.m_nSeqSend : this.m_nSeqSend -= (UInt16.MaxValue - 1);
                        PktBlock blockPayload = PktBlock.GetBlock(buffer, iOffset);
                        MediaPacket pVideoPacket = new MediaPacket(startInfo,
                            blockPayload.Data, 0,
                            (uint)blockPayload.DataLength, null);
                        if (keyFrame)
                            pVideoPacket.Type |= PacketType.PKT_KEYFRAME;
                        // Only the first media or audio block of the sample is flagged as the
                        // start of the frame.
                        if (fCompress == true)
                        {
                            pVideoPacket.Type |= PacketType.PKT_STARTOFFRAME;
                            fCompress = false;
                        }
                        if (outCode == PktBlock.Code.AudioPayload)
                            pVideoPacket.Type |= PacketType.Audio;
                        // Each packet carries the file's creation time, built from the raw stored
                        // ticks without the local-time conversion used for m_recStart.
                        if (pVideoPacket.MediaParameters["mediastarttime"] == null)
                            pVideoPacket.AddMediaParameter("mediastarttime", new DateTime(
                                (long)this.m_mediaFile.CreationTime));

                        // The block that reaches the end of the sample data closes the frame, and
                        // on the window's last sample also closes the segment.
                        if (iOffset + blockPayload.BlockLength >= iTotalRemainingData)
                        {
                            pVideoPacket.Type |= PacketType.PKT_ENDOFFRAME;
                            if (IsLast)
                            {
                                pVideoPacket.Type |= PacketType.PKT_SEG_LAST;
                            }
                        }
                        pMediaPackets.Add(pVideoPacket);
                        iOffset += blockPayload.BlockLength;
                    }
                    else
                        iOffset += outLength;
                } while (iOffset < iTotalRemainingData);
                // Packets go out in parse order; a sink failure on one is logged and the rest are
                // still sent.
                for (int i = 0; i < pMediaPackets.Count; i++)
                {
                    MediaPacket pMedia = pMediaPackets[i] as MediaPacket;
                    try
                    {
                        m_sink.SendMedia(pMedia);
                    }
                    catch (Exception ex)
                    {
                        LOG.WARN("Failed to send media to sinks", ex);
                    }
                }
                return;
            }
            else if (this.m_usingTPTK16 || this.m_usingTPTK32)
            {
                // Walks the sample as back-to-back sub-packets whose length field counts header
                // plus payload. Example in the 16-bit layout: a length of 1,004 yields a
                // 1,000-byte payload at offset plus 4, and the next header starts 1,004 bytes
                // later.
                long iTotalRemainingData = dataLen;
                uint offset = 0;
                do
                {
                    SrcProfInfo tempInfo = Info;
                    // The sequence counter advances for every sub-packet, including one skipped by
                    // the bounds check below.
                    tempInfo.SequenceNumber = (this.m_nSeqSend + 1 <= UInt16.MaxValue) ?
                                              ++this.m_nSeqSend : this.m_nSeqSend -= (UInt16.MaxValue - 1);

                    if (iTotalRemainingData > 0)
                    {
                        // A zero length, including one from a failed read, stops the sample at
                        // once; the packets already sent stay sent.
                        nHeaderLength = GetNextHeaderLength(
                            buffer, offset, out wFlags);
                        if (nHeaderLength == 0)
                            return;
                    }
                    else if (iTotalRemainingData == 0)
                    {
                        return;
                    }

                    // A sub-packet running past the buffer is not sent, but the offset still moves
                    // past it.
                    if (buffer.LongLength >= offset + nHeaderLength)
                    {
                        MediaPacket pVideoPacket = new MediaPacket(Info,
                            buffer, offset + this.m_headerLen,
                            nHeaderLength - this.m_headerLen, null);
                        if (keyFrame)
                            pVideoPacket.Type |= PacketType.PKT_KEYFRAME;
                        // The flags come from GetNextHeaderLength: a leading 255 byte in the 3,0
                        // and 4,0 layouts, or the flags field in the 5,0 layout.
                        PacketType test = (PacketType)wFlags;
                        if ((test & PacketType.Audio) != 0)
                            pVideoPacket.Type |= PacketType.Audio;
                        if (pVideoPacket.MediaParameters["mediastarttime"] == null)
                            pVideoPacket.AddMediaParameter("mediastarttime", new DateTime(
                                (long)this.m_mediaFile.CreationTime));

                        // Remaining data equal to the full size identifies the first sub-packet as
                        // the frame start; the one that uses up the remainder ends the frame.
                        if (iTotalRemainingData == dataLen)
                        {
                            pVideoPacket.Type |= PacketType.PKT_STARTOFFRAME;
                        }
                        if ((iTotalRemainingData - nHeaderLength) <= 0)
                        {
                            pVideoPacket.Type |= PacketType.PKT_ENDOFFRAME;
                            if (IsLast)
                            {
                                pVideoPacket.Type |= PacketType.PKT_SEG_LAST;
                            }
                        }
                        try
                        {
                            m_sink.SendMedia(pVideoPacket);
                        }
                        catch (Exception ex)
                        {
                            LOG.WARN("Failed to send media to sinks", ex);
                        }
                    }
                    else
                    {
                        LOG.WARN("PlaySession::SendSample - Length does not match data size\n");
                    }
                    offset += nHeaderLength;
                    iTotalRemainingData -= nHeaderLength;
                } while (iTotalRemainingData > 0);
            }
            else
            {
                // Without a recognised layout the whole buffer is one packet.
                SrcProfInfo tempInfo = Info;
                tempInfo.SequenceNumber = (this.m_nSeqSend + 1 <= UInt16.MaxValue) ?
                                        ++this.m_nSeqSend : this.m_nSeqSend -= (UInt16.MaxValue - 1);

                MediaPacket pVideoPacket = new MediaPacket(Info,
                    buffer, 0, dataLen);
                // Here the key-frame flag replaces the packet's type instead of being added to it,
                // and start-of-frame is added afterwards.
                if (keyFrame)
                    pVideoPacket.Type = PacketType.PKT_KEYFRAME;
                pVideoPacket.Type |= PacketType.PKT_STARTOFFRAME;

                // Unlike the other paths this send is not wrapped, so a sink exception reaches
                // StartStreaming, which logs it and ends the run.
                m_sink.SendMedia(pVideoPacket);
                // The counter is taken back from the sent packet's profile information.
                this.m_nSeqSend = pVideoPacket.ProfileInformation.SequenceNumber;
            }
        }

        /// <summary>
        /// Reads the flags and the length field of the sub-packet header that begins at the given
        /// offset; the second parameter is that offset, not a size. Returns 0 if reading the length
        /// fails, which makes SendSample stop.
        /// </summary>
        private uint    GetNextHeaderLength(
            System.Byte[] buffer, 
            uint nDataSize,
            out uint wFlags)
        {
            uint nHeaderLength = 0;
            byte[] arrBigEndian = null;
            wFlags = 0;

            // A first byte of 255 marks the sub-packet as audio; in the flags-field layout this
            // bit is overwritten by the flags read below.
            if (buffer[nDataSize] == 255)
                wFlags |= (uint)PacketType.Audio;

            // In the 5,0 layout the flags sit at offset 2 to 5 and the length at 6 to 9, matching
            // its 10-byte header; otherwise the length sits at offset 2.
            nDataSize += 2; //Skip Extension Code	
            if (this.m_fFlagsField)
            {
                wFlags = BitConverter.ToUInt32(buffer, (int)nDataSize);
                arrBigEndian = BitConverter.GetBytes(wFlags);
                Array.Reverse(arrBigEndian, 0, 4);
                wFlags = BitConverter.ToUInt32(arrBigEndian, 0);
                nDataSize += 4;
            }
            try
            {
                if (this.m_usingTPTK16)
                {
                    nHeaderLength = BitConverter.ToUInt16(buffer, (int)nDataSize);
                    arrBigEndian = BitConverter.GetBytes((ushort)nHeaderLength);
                    Array.Reverse(arrBigEndian, 0, 2);
                    nHeaderLength = BitConverter.ToUInt16(arrBigEndian, 0);
                }
                else if (this.m_usingTPTK32)
                {
                    nHeaderLength = BitConverter.ToUInt32(buffer, (int)nDataSize);
                    arrBigEndian = BitConverter.GetBytes(nHeaderLength);
                    Array.Reverse(arrBigEndian, 0, 4);
                    nHeaderLength = BitConverter.ToUInt32(arrBigEndian, 0);
                }
            }
            catch (Exception ex)
            {
                LOG.WARN(ex);
            }
            return nHeaderLength;
        }

        /// <summary>
        /// No statistics handlers or source control are offered, and MaxSinks reports the
        /// single-sink limit that AttachMediaSink enforces.
        /// </summary>
        public IStatHandler[]          StatHandlers { get { return null; }}

        public int                  MaxSinks { get { return 1; }}

        public IMediaSourceControl SourceControl { get { return null; }}

        /// <summary>
        /// The monitor lock is re-entrant, so AttachMediaSink and Sinks can read this while already
        /// holding SyncRoot.
        /// </summary>
        public int                  SinkCount
        {
            get 
            { 
                int result;

                lock (this.SyncRoot)
                    result = (this.m_sink == null) ? 0 : 1;

                return result;
            }
        }
        
        public string               SourceName { get { return this.m_sourceName; }}

        /// <summary>
        /// The sink registers this source before it is stored, so a failing RegisterSource leaves
        /// the session with no sink.
        /// </summary>
        public void AttachMediaSink(IMediaSink mediaSink)
        {
            { 
                lock (this.SyncRoot)
                {

                    if (this.SinkCount > 0)
                        throw new InvalidOperationException("Cannot attach any more sinks to this source");
                    mediaSink.RegisterSource(this);
                    this.m_sink = mediaSink;
                }
            }
        }
       
        public MediaDescription     Description { get { return this.m_mediaDesc; }}

        /// <summary>
        /// Unregisters whichever sink is currently stored; the argument is not consulted.
        /// </summary>
        public void DetachMediaSink(IMediaSink mediaSink)
        {
            lock (this.SyncRoot)
            {
                this.m_sink.UnregisterSource(this);
                this.m_sink = null;
            }
        }

        /// <summary>
        /// Returns a fresh array holding zero or one sink, so callers can enumerate it without
        /// holding the lock.
        /// </summary>
        public ICollection          Sinks
        {
            get 
            { 
                ICollection result;

                lock (this.SyncRoot)
                {
                    if (this.SinkCount > 0)
                    {
                        IMediaSink[] t = new IMediaSink[1];
                        t[0] = this.m_sink;
                        result = t;
                    }
                    else
                    {
                        result = new IMediaSink[0];
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Resumes chunking if still suspended, returns the file to the manager, disposes the
        /// statistics and releases any WaitForCompletion caller. Each resource is nulled after
        /// release, so a second call skips it, and exceptions are logged rather than thrown.
        /// </summary>
        public void                 Dispose()
        {
            try
            {
                lock (this.SyncRoot)
                {
                    if (this.m_mediaFile != null)
                    {
                        try { if (m_fSuspended) this.m_mediaFile.ResumeChunking(); }catch { }
                        try
                        {
                            MedFileMgr.Instance.ReleaseMediaFile(m_mediaFile);
                            m_mediaFile = null;
                        }
                        catch { }
                    }
                    if (m_inSTATS != null)
                    {
                        this.m_inSTATS.Dispose();
                        this.m_inSTATS = null;
                    }

                    // The event is set before closing so a thread blocked in WaitForCompletion is
                    // released.
                    if (m_evComplete != null)
                    {
                        this.m_evComplete.Set();
                        this.m_evComplete.Close();
                        this.m_evComplete = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WARN("Exception when disposing", ex);
            }
        }

        private const int           MAX_READ_ATTEMPTS = 4;
        /// <summary>
        /// Delay between re-reads of a sample the writer has not yet supplied.
        /// </summary>
        private const int           MAX_WAIT_TIME_MS = 500;
        /// <summary>
        /// Sample ID at which suspended chunking resumes; the default of Int32.MaxValue stays in
        /// place when the current ID could not be read.
        /// </summary>
        private long                m_nSuspendThreshhold = Int32.MaxValue;

        /// <summary>
        /// Returned by SyncRoot and guards the sink, file handle, statistics and completion event.
        /// </summary>
        private object              m_lock = new object();
        private IMediaSink          m_sink;
        private MediaFileContainer  m_mediaFile;
        private DateTime            m_startTime;
        private DateTime            m_endTime;
        private DateTime            m_recStart;
        private DateTime            m_recEnd;
        private MediaDescription    m_mediaDesc;
        private string              m_sourceName;
        private ProgressUpdateHandler m_pfnUpdateHandler;
        private object              m_objUserParam = null;
        private bool                m_fThrottle;
        private bool                m_fIFrameOnly;
        private bool                m_activeRec;
        private bool                m_fSuspended;
        private bool                m_pktBlockUsage;
        private bool                m_usingTPTK16;
        private bool                m_usingTPTK32;
        /// <summary>
        /// Bytes that come before the payload in each sub-packet of the length-prefixed layouts: 4,
        /// 6 or 10.
        /// </summary>
        private uint                m_headerLen;
        private DateTime            m_lastUpdateTime = DateTime.UtcNow;
        /// <summary>
        /// True until the first SendSample call has chosen the payload layout.
        /// </summary>
        private bool                m_initialSend = true;
        /// <summary>
        /// Last sequence number given out; it persists across samples so numbering continues for
        /// the whole session.
        /// </summary>
        private ushort              m_nSeqSend;
        private bool                m_fFlagsField;
        /// <summary>
        /// Set by CancelExport and checked at the top of each read loop pass.
        /// </summary>
        private bool                m_fCancel;
        private InputStats          m_inSTATS;
        private DateTime            m_startBlockTime;
    }
}
