using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMRecordSDK;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using Xunit;
using static DraviVexSuite.Tests.Fakes.RecordServerRig;

namespace DraviVexSuite.Tests.RecordServer
{
	/// <summary>
	/// The record server (Galvoza.SDKs.NMRecordSDK.Server) behind NMRServerLib. Its start is refused by the licence check, so the
	/// tests build the components the Server object would build (file database, recorder, player)
	/// and drive them as the router's access layer would.
	/// </summary>
	public class RecordServerTests : IDisposable
	{
		// RecordServerRig.Record's frames: 25 a second at 90 kHz, a key frame every GOP frames
		private const ulong FRAME_TICKS = 3600;
		private const int GOP = 5;

		private readonly string m_dir;
		private readonly List<IDisposable> m_owned = new List<IDisposable>();

		public RecordServerTests()
		{
			m_dir = Path.Combine(Path.GetTempPath(), "rec035-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			for (int i = m_owned.Count - 1; i >= 0; i--)
			{
				try { m_owned[i].Dispose(); } catch { }
			}
			try { Directory.Delete(m_dir, true); } catch { }
		}

		#region helpers

		private IRecDbInternal NewFileDatabase(IPropertyTable props)
		{
			IRecDbInternal db = (IRecDbInternal)New("FileDatabase", props, m_dir, new SafeLock());
			m_owned.Add(db);
			return db;
		}

		/// <summary>Keeps the frame number (first payload bytes) and flags of each packet, and the controls.</summary>
		private class CaptureSink : BaseMedSink
		{
			public readonly List<KeyValuePair<int, PacketType>> Frames = new List<KeyValuePair<int, PacketType>>();
			public readonly List<KeyValuePair<MediaSnkCtrl, object>> Controls = new List<KeyValuePair<MediaSnkCtrl, object>>();

			public CaptureSink() : base("/test/capture/sink") { }

			protected override bool ImplCanHandle(MediaDescription desc) { return true; }

			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
			{
				lock (Controls) Controls.Add(new KeyValuePair<MediaSnkCtrl, object>(ctrl, data));
			}

			protected override void ImplSendMedia(MediaPacket p)
			{
				lock (Frames) Frames.Add(new KeyValuePair<int, PacketType>(BitConverter.ToInt32(p.PayLoadDataCopy, 0), p.Type));
			}

			public int Count { get { lock (Frames) return Frames.Count; } }

			public KeyValuePair<int, PacketType>[] Since(int n) { lock (Frames) return Frames.Skip(n).ToArray(); }

			public bool HasControl(MediaSnkCtrl ctrl) { lock (Controls) return Controls.Any(c => c.Key == ctrl); }

			public bool WaitFor(Func<bool> cond)
			{
				for (int i = 0; i < 100 && !cond(); i++)
					Thread.Sleep(50);
				return cond();
			}
		}

		/// <summary>
		/// The recording's row once its end time is in: the file's end reaches the database from the thread pool.
		/// </summary>
		private static NmrRecSet.RecsRow Finished(IRecDbInternal db, string recid)
		{
			NmrRecSet.RecsRow rec = db.GetSessionInfo(recid).Recs[0];
			for (int i = 0; i < 200 && !rec.HasFinished; i++)
			{
				Thread.Sleep(50);
				rec = db.GetSessionInfo(recid).Recs[0];
			}
			return rec;
		}

		#endregion

		[Fact]
		public void InitialiseIsRefusedByTheLicenceCheck()
		{
			string config = Path.Combine(m_dir, "nmr.config");

			Assert.Throws<System.ComponentModel.LicenseException>(() => NMRServerLib.Initialise(config, false));

			// nothing was started, so there is no server to hand out
			Assert.Throws<InvalidOperationException>(() => NMRServerLib.GetServerInterface());
		}

		[Fact]
		public void FileDatabaseKeepsRecordingsNotesAndParamsInItsXmlFile()
		{
			PropertyTable props = new PropertyTable();
			IRecDbInternal db = NewFileDatabase(props);
			string id = Guid.NewGuid().ToString("N");
			DateTime start = new DateTime(2024, 3, 1, 10, 0, 0);

			db.CreateRecording(id, "created", Path.Combine(m_dir, id + ".rec"), "/cam/video/source/1",
				new NamedValue[] { new NamedValue("recChunkCount", 5) });
			Assert.True(db.UpdateRecording(id, start, false, "/other"));
			db.AddMetaData(id, "live note", NmrMetaFlags.ACTIVE);
			db.CompleteRecording(id, "ended", start.AddMinutes(5), false);
			// a note added once the recording has finished is kept and marked inactive
			db.AddMetaData(id, "late note", NmrMetaFlags.ACTIVE);
			db.Dispose();

			string file = Path.Combine(m_dir, "nmrdbx.xml");
			Assert.True(File.Exists(file));
			// the temporary and backup copies are gone once the file is in place
			Assert.Single(Directory.GetFiles(m_dir, "nmrdbx.xml*"));

			db = NewFileDatabase(new PropertyTable());
			NmrRecSet set = db.GetSessionInfo(id);
			NmrRecSet.RecsRow rec = set.Recs[0];
			Assert.Equal("/cam/video/source/1", rec.Source);
			Assert.Equal(start, rec.StartTime);
			Assert.True(rec.HasStarted);
			Assert.True(rec.HasFinished);
			Assert.Equal("5", set.ExtData.FindByNameRecID("recChunkCount", id).Value);

			Dictionary<string, NmrMetaFlags> notes = set.MetaData.Cast<NmrRecSet.MetaDataRow>().ToDictionary(m => m.MetaData, m => NMRClientLib.ConvertMFlags(m.Flags));
			Assert.Equal(NmrMetaFlags.START | NmrMetaFlags.PERSIST, notes["created"]);
			Assert.Equal(NmrMetaFlags.ACTIVE, notes["live note"]);
			Assert.Equal(NmrMetaFlags.END, notes["ended"]);
			Assert.Equal(NmrMetaFlags.INACTIVE | NmrMetaFlags.PERSIST, notes["late note"]);

			// notes are selected by the flags they share with the query
			NmrRecSet persisted = db.GetSessionMetaData(id, DateTime.MinValue, DateTime.MaxValue, null, NmrMetaFlags.PERSIST);
			Assert.Equal(new[] { "created", "late note" }, persisted.MetaData.Cast<NmrRecSet.MetaDataRow>().Select(m => m.MetaData).OrderBy(s => s));
			Assert.Single(db.GetSessionsByState(false, true, null, "^/cam/", null, NmrMetaFlags.ALL).Recs);
			Assert.Empty(db.GetSessionsByState(true, false, null, null, null, NmrMetaFlags.ALL).Recs);
		}

		[Fact]
		public void FileDatabaseKeepsACopyOfAFileItCannotReadBeforeSavingOverIt()
		{
			IRecDbInternal db = NewFileDatabase(new PropertyTable());
			string id = Guid.NewGuid().ToString("N");
			db.CreateRecording(id, "created", Path.Combine(m_dir, id + ".rec"), "/cam/video/source/1", null);
			db.Dispose();

			// a file cut short, as a power cut during a copy leaves it
			string file = Path.Combine(m_dir, "nmrdbx.xml");
			string text = File.ReadAllText(file);
			string cut = text.Substring(0, text.IndexOf(id) + id.Length);
			File.WriteAllText(file, cut);

			NewFileDatabase(new PropertyTable()).Dispose();

			string[] kept = Directory.GetFiles(m_dir, "nmrdbx.xml-unreadable-*");
			Assert.Single(kept);
			Assert.Equal(cut, File.ReadAllText(kept[0]));
		}

		[Fact]
		public void RecDbConvertMapsRecordingsBetweenClientAndStorageRows()
		{
			NmrRecSet rs = new NmrRecSet();
			string id = Guid.NewGuid().ToString("N");
			DateTime start = new DateTime(2024, 3, 1, 10, 0, 0);
			NmrRecSet.RecsRow rec = rs.Recs.AddRecsRow(id, "/data/r.rec", start, start, start.AddHours(1), true, true, "/cam/1");
			rs.ExtData.AddExtDataRow(rec, "recChunkCount", "int32", "5");
			rs.MetaData.AddMetaDataRow(rec, start.AddMinutes(1),
				NMRClientLib.ConvertMFlags(NmrMetaFlags.START | NmrMetaFlags.PERSIST | NmrMetaFlags.FROM_DATABASE), "in range");
			rs.MetaData.AddMetaDataRow(rec, start.AddHours(2),
				NMRClientLib.ConvertMFlags(NmrMetaFlags.RESTART | NmrMetaFlags.FROM_RECORDER), "after end");

			TimeZone tz = TimeZone.CurrentTimeZone;
			RecDbSet db = (RecDbSet)Call(null, "RecDbConvert", "ConvertRecSet", rs, tz, "host1");
			RecDbSet.RecordingsRow dbRec = db.Recordings.FindByRecID(new Guid(id));
			Assert.Equal(tz.ToUniversalTime(start), dbRec.StartUTC);
			Assert.Equal("host1", dbRec.CreatorID);
			Assert.Equal(new[] { "Source.string:/cam/1", "recChunkCount.int32:5" },
				dbRec.GetRecordParamsRows().Select(p => p.Name + ":" + p.Value));
			RecDbSet.RecordMetaDataRow first = dbRec.GetRecordMetaDataRows().Single(m => m.StringValue == "in range");
			Assert.True(first.Persist);
			Assert.Equal("internal:start", first.Category);
			Assert.Equal("internal:db", first.AuthorID);

			// back again: the flags are rebuilt, with the note's place against the recording's span
			NmrRecSet back = (NmrRecSet)Call(null, "RecDbConvert", "ConvertRecSet", db, tz);
			Assert.Equal("/cam/1", back.Recs[0].Source);
			Assert.Equal(start.AddHours(1), back.Recs[0].EndTime);
			Assert.Equal("5", back.ExtData.FindByNameRecID("recChunkCount", id).Value);
			Dictionary<string, NmrMetaFlags> notes = back.MetaData.Cast<NmrRecSet.MetaDataRow>().ToDictionary(m => m.MetaData, m => NMRClientLib.ConvertMFlags(m.Flags));
			Assert.Equal(NmrMetaFlags.START | NmrMetaFlags.PERSIST | NmrMetaFlags.FROM_DATABASE | NmrMetaFlags.ACTIVE, notes["in range"]);
			Assert.Equal(NmrMetaFlags.RESTART | NmrMetaFlags.FROM_RECORDER | NmrMetaFlags.INACTIVE, notes["after end"]);

			// a query's flags become the SQL filters: all bits filter nothing
			object all = Call(null, "RecDbConvert", "ConvertQueryFlags", NmrMetaFlags.ALL);
			Type q = all.GetType();
			Assert.False((bool)q.GetField("SearchOnPersist").GetValue(all));
			Assert.Null(q.GetField("Categories").GetValue(all));
			object some = Call(null, "RecDbConvert", "ConvertQueryFlags",
				NmrMetaFlags.PERSIST | NmrMetaFlags.INACTIVE | NmrMetaFlags.END | NmrMetaFlags.RESTART | NmrMetaFlags.FROM_PLAYER);
			Assert.True((bool)q.GetField("SearchOnPersist").GetValue(some));
			Assert.True((bool)q.GetField("SearchOnActive").GetValue(some));
			Assert.False((bool)q.GetField("Active").GetValue(some));
			Assert.Equal(new[] { "internal:end", "internal:restart" }, (string[])q.GetField("Categories").GetValue(some));
			Assert.Equal(new[] { "internal:player" }, (string[])q.GetField("Authors").GetValue(some));
		}

		[Fact]
		public void RecordingPlaysBackPausesStepsChangesSpeedAndMakesASegment()
		{
			PropertyTable props = new PropertyTable();
			props.GetOrSet("recFileStore", Path.Combine(m_dir, "Recordings"));
			// the frames come faster than real time: keep their own times
			props.GetOrSet("recNoThrottle", true);
			IRecDbInternal db = NewFileDatabase(props);
			object player = New("Player", props, m_dir, db, 8, new SafeLock());
			m_owned.Add((IDisposable)player);
			object recorder = New("Recorder", props, m_dir, db, 8, player, new SafeLock());
			m_owned.Add((IDisposable)recorder);

			// 60 frames: the recorder holds the last two back
			string recid = Record(recorder, db, 60);
			NmrRecSet.RecsRow rec = Finished(db, recid);
			Assert.True(rec.HasStarted);
			Assert.True(rec.HasFinished);
			Assert.Equal("/test/video/source/1", rec.Source);
			Assert.True(File.Exists(rec.Location));

			IMediaSource play = (IMediaSource)Call(player, "IPlayerInternal", "CreatePlaybackSource", recid, "play1", null);
			CaptureSink sink = new CaptureSink();
			play.AttachMediaSink(sink);
			IMediaSourceControl ctl = play.SourceControl;
			Assert.Equal(MediaMinorType.MMT_VIDEO_H264, play.Description.MinorType);

			ctl.Start();
			Assert.True(sink.HasControl(MediaSnkCtrl.STARTED));
			Assert.True(sink.WaitFor(() => sink.Count >= 5));
			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, sink.Since(0).Take(5).Select(f => f.Key));
			PacketType frame = PacketType.PKT_KEYFRAME | PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME;
			Assert.Equal(frame, sink.Frames[0].Value & frame);
			Assert.Equal(frame & ~PacketType.PKT_KEYFRAME, sink.Frames[1].Value & frame);

			// paused: nothing more comes until asked for
			ctl.Paused = true;
			Assert.True(sink.HasControl(MediaSnkCtrl.PAUSED));
			Thread.Sleep(200);
			int n = sink.Count;
			int last = sink.Frames[n - 1].Key;
			Thread.Sleep(300);
			Assert.Equal(n, sink.Count);

			// one frame forward
			ctl.Control("playSkipOneFrameFW", null);
			Assert.Equal(new[] { last + 1 }, sink.Since(n).Select(f => f.Key));

			// back an I-frame: key frames are sent again, flagged to resync the decoder
			n = sink.Count;
			ctl.Control("playSkipOneIFrameBW", null);
			KeyValuePair<int, PacketType>[] back = sink.Since(n);
			Assert.NotEmpty(back);
			Assert.True(back[0].Key <= last && back[0].Key % GOP == 0);
			Assert.Equal(PacketType.PKT_KEYFRAME | PacketType.PKT_RESYNC, back[0].Value & (PacketType.PKT_KEYFRAME | PacketType.PKT_RESYNC));
			Assert.True(ctl.Paused);

			// a new speed resumes the play and is passed to the sinks
			ctl.Speed = 2.0;
			Assert.Equal(2.0, ctl.Speed);
			Assert.False(ctl.Paused);
			Assert.True(sink.HasControl(MediaSnkCtrl.UNPAUSED));
			Assert.Contains(sink.Controls.ToArray(), c => c.Key == MediaSnkCtrl.SPEED_CHANGED && (double)c.Value == 2.0);

			// the play stops by itself at the end of the recording
			Assert.True(sink.WaitFor(() => ctl.Stopped));
			Assert.Equal(57, sink.Frames.Max(f => f.Key));
			Assert.True(sink.HasControl(MediaSnkCtrl.Flush));
			Call(player, "IPlayerInternal", "StopPlaybackSource", "play1");

			// a segment of the recording from 0.5 s to 1.5 s is a recording of its own
			DateTime recStart = rec.StartTime;
			Task<string> seg = Task.Run(() => ((INmrRecorder)recorder).CreateSegment(recid, recStart.AddSeconds(0.5), recStart.AddSeconds(1.5)));
			Assert.True(seg.Wait(20000));
			NmrRecSet.RecsRow segRec = Finished(db, seg.Result);
			NmrRecSet segSet = db.GetSessionInfo(seg.Result);
			Assert.True(segRec.HasFinished);
			Assert.Equal(recid, segSet.ExtData.FindByNameRecID("recSegRecID", seg.Result).Value);
			Assert.Equal("/test/video/source/1", segRec.Source);

			MediaFileContainer container = new MediaFileContainer();
			try
			{
				container.Read(segRec.Location);
				// it begins at the key frame before 0.5 s (frame 10) and takes the frames to 1.5 s,
				// less the two its recorder holds back
				uint count = container.GetTrackNumberOfSamples(1);
				byte[] ab = new byte[16];
				uint len;
				ulong time, dur;
				bool sync;
				container.ReadSample(1, 1, ref ab, 0, MediaPlayDir.PLAY_FORWARD, out len, out time, out dur, out sync);
				Assert.True(sync);
				Assert.Equal(10, BitConverter.ToInt32(ab, PktBlock.DataOffset));
				container.ReadSample(1, count, ref ab, 0, MediaPlayDir.PLAY_FORWARD, out len, out time, out dur, out sync);
				Assert.Equal(35, BitConverter.ToInt32(ab, PktBlock.DataOffset));
				Assert.Equal(25 * FRAME_TICKS, time);
			}
			finally
			{
				container.Close();
			}
		}

		[Fact]
		public void ExportToAnAbsolutePathCreatesTheFileThroughEachSinkAndFailsInAMissingFolder()
		{
			using (RecordServerRig rig = new RecordServerRig())
			{
				string recid = rig.Record(30);
				NmrRecSet.RecsRow rec = rig.Database.GetSessionInfo(recid).Recs[0];

				// csrec through /westwood, mp4 through /calder; each path is a folder of the user's choosing
				foreach (FileFormat format in new[] { FileFormat.FFMT_CSREC, FileFormat.FFMT_MP4 })
				{
					string file = Path.Combine(m_dir, "exports", "clip." + format);
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					rig.Recorder.ExportSession(recid, file, rec.StartTime, rec.EndTime, null, null,
						format, SignalFormat.SIGFMT_NOT_USED, "export-" + format, null);
					Assert.True(File.Exists(file) && new FileInfo(file).Length > 0, file);

					file = Path.Combine(m_dir, "missing", "clip." + format);
					Assert.Throws<InvalidOperationException>(() => rig.Recorder.ExportSession(recid, file, rec.StartTime, rec.EndTime,
						null, null, format, SignalFormat.SIGFMT_NOT_USED, "missing-" + format, null));
				}
			}
		}

		[Fact]
		public void AnImportThatFailsThrowsAlsoWhenItsFilesAreKept()
		{
			using (RecordServerRig rig = new RecordServerRig())
			{
				string recid = rig.Record(30);
				MemoryStream export = new MemoryStream();
				rig.Recorder.ExportSessionToStream(recid, export, null, null);
				byte[] ab = export.ToArray();
				string dir = Path.Combine(m_dir, "imported");
				Directory.CreateDirectory(dir);

				// the stream ends inside its last file, a .bin chunk (whose part is kept)
				Assert.Throws<EndOfStreamException>(() => rig.Recorder.ImportSessionFromStream(
					new MemoryStream(ab, 0, ab.Length - 14), dir, null, null, null, true));
				// no export at all, its files to be kept
				Assert.Throws<ArgumentException>(() => rig.Recorder.ImportSessionFromStream(
					new MemoryStream(new byte[64]), dir, null, null, null, false));
			}
		}
	}
}
