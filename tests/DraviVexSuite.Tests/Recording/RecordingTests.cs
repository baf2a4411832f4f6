using System;
using System.IO;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Xunit;

namespace DraviVexSuite.Tests.Recording
{
    /// <summary>A source that hands packets to its sinks the way the program's sources do.</summary>
    internal class TestVideoSource : BaseMedSrc
    {
        public TestVideoSource(MediaDescription desc) : base("TestVideoSource", desc) { }

        public void Push(MediaPacket packet) { SendMediaToSinks(packet); }
    }

    public class RecordingTests : IDisposable
    {
        // 25 frames per second at 90 kHz, a key frame every GOP frames
        private const ulong FRAME_TICKS = 3600;
        private const int GOP = 5;

        private readonly string m_dir;

        public RecordingTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "rec030-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_dir, true); } catch { }
        }

        // the file table caches meta chunks by file name only, so each recording gets its own name
        private string NewIndexPath()
        {
            return Path.Combine(m_dir, "cam" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".idx");
        }

        private static MediaDescription VideoDescription()
        {
            return new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H264,
                MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
        }

        /// <summary>Payload of frame n: its number in the first four bytes, 100 + n bytes long.</summary>
        private static byte[] FramePayload(int n)
        {
            byte[] ab = new byte[100 + n];
            BitConverter.GetBytes(n).CopyTo(ab, 0);
            return ab;
        }

        private static MediaPacket FramePacket(MediaDescription desc, int n, ulong ts)
        {
            byte[] ab = FramePayload(n);
            MediaPacket pkt = new MediaPacket(new SrcProfInfo(desc, ts, 0), ab, 0, (uint)ab.Length);
            PacketType type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME;
            if (n % GOP == 0)
                type |= PacketType.PKT_KEYFRAME;
            pkt.Type = type;
            return pkt;
        }

        /// <summary>
        /// Records nFrames frames (frame n at n * ticks) through a MediaRecorder attached to a
        /// source; the recorder holds a frame back until the frame after the next one starts, so the
        /// last two are not written.
        /// </summary>
        private void Record(string strIndex, int nFrames, ulong ticks, ulong nSegBytes,
            uint nSegSeconds, uint nSegLimit, uint nPreAlarm, bool fPreAlarmMode, Action<MediaFileContainer, int> onFrame)
        {
            MediaDescription desc = VideoDescription();
            MediaRecorder recorder = new MediaRecorder(nSegBytes, nSegSeconds, nSegLimit, 0, nPreAlarm, strIndex,
                "rec-test", null, true, true, null, false, fPreAlarmMode);
            MediaFileContainer container = recorder.CreateRecorder();

            TestVideoSource source = new TestVideoSource(desc);
            source.AttachMediaSink(recorder);

            for (int n = 0; n < nFrames; n++)
            {
                if (onFrame != null)
                    onFrame(container, n);
                source.Push(FramePacket(desc, n, 900000 + (ulong)n * ticks));
            }

            recorder.StopRecording();
            container.Close();
        }

        private static MediaFileContainer Open(string strIndex)
        {
            MediaFileContainer container = new MediaFileContainer();
            container.Read(strIndex);
            return container;
        }

        private static int ReadFrameNumber(MediaFileContainer container, uint sampleId, MediaPlayDir dir,
            out ulong startTime, out ulong duration, out bool fSync)
        {
            byte[] ab = new byte[16];
            uint nLen;
            container.ReadSample(1, sampleId, ref ab, 0, dir, out nLen, out startTime, out duration, out fSync);
            // each sample is one packet block: the 16-byte block header, then the payload
            Assert.Equal(PktBlock.MarkerInt, BitConverter.ToInt32(ab, 0));
            int n = BitConverter.ToInt32(ab, PktBlock.DataOffset);
            Assert.Equal(PktBlock.HeadLength + 100 + n, (int)nLen);
            return n;
        }

        [Fact]
        public void RecordingReadsBackSamplesTimesAndSyncFlags()
        {
            string strIndex = NewIndexPath();
            Record(strIndex, 32, FRAME_TICKS, 0, 0, 0, 0, false, null);

            MediaFileContainer container = Open(strIndex);
            try
            {
                Assert.Equal(1u, container.GetNumberOfTracks());
                Assert.Equal(30u, container.GetTrackNumberOfSamples(1));
                Assert.Equal(30 * FRAME_TICKS, container.Duration);

                for (uint id = 1; id <= 30; id++)
                {
                    ulong start, dur;
                    bool fSync;
                    int n = ReadFrameNumber(container, id, MediaPlayDir.PLAY_FORWARD, out start, out dur, out fSync);
                    Assert.Equal((int)id - 1, n);
                    Assert.Equal((ulong)n * FRAME_TICKS, start);
                    Assert.Equal(FRAME_TICKS, dur);
                    Assert.Equal(n % GOP == 0, fSync);
                }

                // a time inside frame 12 gives frame 12, or with a sync sample wanted the key frame 10
                ulong when = 12 * FRAME_TICKS + 100;
                Assert.Equal(13u, container.GetSampleIdFromTime(1, when, false));
                Assert.Equal(11u, container.GetSampleIdFromTime(1, when, true));
            }
            finally
            {
                container.Close();
            }
        }

        private static string SegmentFile(string strIndex, int nSegment, string strExt)
        {
            return Path.Combine(Path.GetDirectoryName(strIndex),
                Path.GetFileNameWithoutExtension(strIndex) + " " + nSegment + strExt);
        }

        /// <summary>Frame numbers of the key frames met walking samples first..last (frame id - 1) in one direction.</summary>
        private static string SyncWalk(MediaFileContainer container, uint first, uint last, MediaPlayDir dir)
        {
            string strKeys = "";
            int step = dir == MediaPlayDir.PLAY_FORWARD ? 1 : -1;
            for (long id = dir == MediaPlayDir.PLAY_FORWARD ? first : last; id >= first && id <= last; id += step)
            {
                ulong start, dur;
                bool fSync;
                int n = ReadFrameNumber(container, (uint)id, dir, out start, out dur, out fSync);
                // times run on across segments
                Assert.Equal((ulong)n * FRAME_TICKS, start);
                if (fSync)
                    strKeys += n + " ";
            }
            return strKeys.Trim();
        }

        [Fact]
        public void DurationLimitSplitsSegmentsAtKeyFramesAndPlaysBothWays()
        {
            // one second per segment: 25 frames, the next segment starts at the next key frame
            string strIndex = NewIndexPath();
            Record(strIndex, 62, FRAME_TICKS, 0, 1, 0, 0, false, null);

            Assert.True(File.Exists(SegmentFile(strIndex, 3, ".bin")));
            Assert.True(File.Exists(SegmentFile(strIndex, 3, ".csm")));
            Assert.False(File.Exists(SegmentFile(strIndex, 4, ".csm")));

            MediaFileContainer container = Open(strIndex);
            try
            {
                Assert.Equal(60u, container.GetTrackNumberOfSamples(1));
                Assert.Equal("0 5 10 15 20 25 30 35 40 45 50 55", SyncWalk(container, 1, 60, MediaPlayDir.PLAY_FORWARD));
                Assert.Equal("55 50 45 40 35 30 25 20 15 10 5 0", SyncWalk(container, 1, 60, MediaPlayDir.PLAY_BACKWARD));

                // the second segment begins with frame 25
                Assert.Equal(26u, container.GetSampleIdFromTime(1, 27 * FRAME_TICKS, true));
            }
            finally
            {
                container.Close();
            }
        }

        [Fact]
        public void ByteLimitStartsNewSegmentOnceExceeded()
        {
            // a sample is 16 + 100 + n bytes: frames 0 to 9 pass 1200 bytes, so frame 10 opens segment 2
            string strIndex = NewIndexPath();
            Record(strIndex, 22, FRAME_TICKS, 1200, 0, 0, 0, false, null);

            Assert.Equal(10 * 116 + 45, (int)new FileInfo(SegmentFile(strIndex, 1, ".bin")).Length);
            Assert.Equal(10 * 116 + 145, (int)new FileInfo(SegmentFile(strIndex, 2, ".bin")).Length);
            Assert.False(File.Exists(SegmentFile(strIndex, 3, ".bin")));
        }

        [Fact]
        public void SegmentCountLimitWrapsAndOverwritesTheOldestSegment()
        {
            // two one-second segments: the third second goes back into segment 1 and drops its frames
            string strIndex = NewIndexPath();
            Record(strIndex, 77, FRAME_TICKS, 0, 1, 2, 0, false, null);

            Assert.False(File.Exists(SegmentFile(strIndex, 3, ".bin")));

            MediaFileContainer container = Open(strIndex);
            try
            {
                Assert.Equal(50u, container.GetTrackNumberOfSamples(1));
                Assert.Equal(50 * FRAME_TICKS, container.Duration);

                // sample ids run on: the oldest left is frame 25, sample 26
                ulong start, dur;
                bool fSync;
                uint first = container.GetSampleIdFromTime(1, 0, true);
                Assert.Equal(26u, first);
                Assert.Equal(25, ReadFrameNumber(container, first, MediaPlayDir.PLAY_FORWARD, out start, out dur, out fSync));
                Assert.True(fSync);
                Assert.Equal(0ul, start);
                Assert.Equal(74, ReadFrameNumber(container, 75, MediaPlayDir.PLAY_FORWARD, out start, out dur, out fSync));
                Assert.Equal(49 * FRAME_TICKS, start);
            }
            finally
            {
                container.Close();
            }
        }

        [Fact]
        public void PreAlarmSegmentsAreFlaggedRolledAndKeptOnAlarm()
        {
            // 30 s of pre-alarm: one-minute segments, two of them kept; one frame a second
            const ulong SECOND = 90000;
            string strIndex = NewIndexPath();
            Record(strIndex, 152, SECOND, 0, 60, 10, 30, true, null);

            MediaFileContainer container = Open(strIndex);
            try
            {
                // the flag survives in the url atoms of the index
                Assert.Equal(2, container.PreAlarmSegmentCount);
                // the third minute went into segment 1, dropping the first
                Assert.False(File.Exists(SegmentFile(strIndex, 3, ".bin")));
                Assert.Equal(90u, container.GetTrackNumberOfSamples(1));
                Assert.Equal(61u, container.GetSampleIdFromTime(1, 0, true));
            }
            finally
            {
                container.Close();
            }

            // an alarm during the second minute ends pre-alarm mode: nothing is flagged or dropped
            strIndex = NewIndexPath();
            Record(strIndex, 152, SECOND, 0, 60, 10, 30, true,
                delegate(MediaFileContainer recording, int n)
                {
                    if (n == 70)
                    {
                        Assert.Equal(2, recording.PreAlarmSegmentCount);
                        recording.PreAlarmMode = false;
                    }
                });

            container = Open(strIndex);
            try
            {
                Assert.Equal(0, container.PreAlarmSegmentCount);
                Assert.True(File.Exists(SegmentFile(strIndex, 3, ".bin")));
                Assert.Equal(150u, container.GetTrackNumberOfSamples(1));
                Assert.Equal(1u, container.GetSampleIdFromTime(1, 0, true));
            }
            finally
            {
                container.Close();
            }
        }

        /// <summary>A read file whose tracks are built again after a trak has lost its stsc atom.</summary>
        private class StscLostFile : MediaFile
        {
            public void RebuildTracksWithoutStsc(string strTrak)
            {
                m_RootAtom.FindAtom(strTrak + ".mdia.minf.stbl").DeleteChildRange("stsc", 1);
                m_tracks.Clear();
                m_trakIds.Clear();
                GenerateTracks();
            }
        }

        [Fact]
        public void TrackThatFailsToBuildLeavesTheOthersFoundByTheirIds()
        {
            // a meta chunk with a video track 1 and an audio track 2, written as the recorder does
            string strCsm = Path.Combine(m_dir, "two-tracks.csm");
            using (FileStream csm = new FileStream(strCsm, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (FileStream bin = new FileStream(Path.Combine(m_dir, "two-tracks.bin"), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                MediaFile file = new MediaFile();
                file.Create(csm, 0, MediaSegmentationType.EXTERNAL, 0, 0, 0, 0, MediaUnits.SIZE_UNITNBR, 1, "written-" + Guid.NewGuid().ToString("N"));
                Assert.Equal(1u, file.AddVideoTrack(90000, FRAME_TICKS, MediaMinorType.MMT_VIDEO_H264, false));
                Assert.Equal(2u, file.AddAudioTrack(8000, 160, MediaMinorType.MMT_AUDIO_G711_ULAW));
                file.AddNewSampleFileInformation(bin, "file://two-tracks.bin");
                file.SaveFile(true, true);
            }

            StscLostFile read = new StscLostFile();
            read.Read(new FileStream(strCsm, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), 0, 0, "read-" + Guid.NewGuid().ToString("N"));
            try
            {
                read.RebuildTracksWithoutStsc("moov.trak[0]");
                Assert.Equal(1u, read.GetNumberOfTracks());
                Assert.Equal(2u, read.GetTrack(2).TrackID);
                Assert.Throws<ArgumentOutOfRangeException>(() => read.GetTrack(1));
            }
            finally
            {
                read.Close();
            }
        }

        [Fact]
        public void AtomTreeIsWrittenAndReadBackAndChecked()
        {
            string strIndex = NewIndexPath();
            Record(strIndex, 62, FRAME_TICKS, 0, 1, 0, 0, false, null);

            MediaFileContainer container = Open(strIndex);
            try
            {
                // one tkid table per meta chunk, addressed by index
                uint nIndex = 0;
                MediaAtom tkid = container.FindAtom("ftbl.tkid[1]");
                Assert.NotNull(tkid);
                Assert.Equal(26u, ((MediaIntegerU32Property)tkid.FindProperty("tkid.Entries.StartSampleID", ref nIndex)).GetValue());
                Assert.NotNull(container.FindAtom("ftbl.tkid[2]"));
                Assert.Null(container.FindAtom("ftbl.tkid[3]"));

                MediaAtom url = container.FindAtom("dref.url [1]");
                Assert.Equal(Path.GetFileName(SegmentFile(strIndex, 2, ".csm")), ((MediaStringProperty)url["Location"]).GetValue());
                Assert.Equal(3u, ((MediaIntegerU32Property)container.FindAtom("dref")["EntryCount"]).GetValue());

                // a meta chunk read on its own: the moov tree points at its sample file
                using (FileStream csm = new FileStream(SegmentFile(strIndex, 2, ".csm"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    MediaFile chunk = new MediaFile();
                    chunk.Read(csm, 0, 0, "chunk-" + Guid.NewGuid().ToString("N"));
                    MediaAtom dref = chunk.FindAtom("moov.trak[0].mdia.minf.dinf.dref");
                    Assert.Equal("file://" + Path.GetFileName(SegmentFile(strIndex, 2, ".bin")), ((MediaStringProperty)dref[0]["Location"]).GetValue());
                    Assert.Same(dref, chunk.GetTrack(1).TrakAtom.FindAtom("trak.mdia.minf.dinf.dref"));
                    Assert.Null(chunk.FindAtom("moov.trak[1]"));
                    Assert.Equal(25u, chunk.GetTrackNumberOfSamples(1));
                }
            }
            finally
            {
                container.Close();
            }

            // an index whose dref atom is gone fails the mandatory-child check
            byte[] ab = File.ReadAllBytes(strIndex);
            int pos = System.Text.Encoding.ASCII.GetString(ab).IndexOf("dref");
            Assert.True(pos > 0);
            ab[pos + 3] = (byte)'X';
            File.WriteAllBytes(strIndex, ab);

            MediaFileContainer broken = new MediaFileContainer();
            try
            {
                MediaFileException ex = Assert.Throws<MediaFileException>(() => broken.Read(strIndex));
                Assert.Contains("dref", ex.Message);
            }
            finally
            {
                broken.Close();
            }
        }
    }
}
