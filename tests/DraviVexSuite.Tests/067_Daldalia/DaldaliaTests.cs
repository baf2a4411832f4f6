using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Daldalia;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMRecordSDK;
using Galvoza.Shared.Data;
using Xunit;

namespace DraviVexSuite.Tests.Daldalia
{
	/// <summary>
	/// The capture card layer (/westwood) on a machine with no capture device (the DirectShow
	/// stand-in), and its csrec file export sink, whose files the record server imports.
	/// </summary>
	public class DaldaliaTests
	{
		[Fact]
		public void VideoStartFailsWhereNoCaptureDeviceIsFound()
		{
			WestwoodAccess access = new WestwoodAccess();
			Assert.Equal("/westwood", access.AccName);
			Assert.Equal(0, access.CaptureCount);

			// As 054 starts input 0; the source is built, finds no device and is dropped.
			string strTarget = "/localhost/video/source/mpeg4/0";
			AccResp resp = access.SendCommand(new AccCmd("start", strTarget));
			Assert.False(resp.Success);
			Assert.Equal("Failed to start source", resp.Message);
			Assert.Null(access.GetMediaSource(strTarget));
		}

		[Fact]
		public void CsrecExportsOfARecordingsWindowImportAndPlayItsFrames()
		{
			string dir = Path.Combine(Path.GetTempPath(), "daldalia-" + Guid.NewGuid().ToString("N"));
			string importDir = Path.Combine(dir, "Imported");
			Directory.CreateDirectory(importDir);
			// A file name relative to the working directory: a path's separators would be hops of the target.
			string strFile = "daldalia-" + Guid.NewGuid().ToString("N") + ".csrec";
			string strTarget = "/fileexport/sink/csrec/" + strFile;
			PropertyTable props = new PropertyTable();
			props.GetOrSet("recFileStore", Path.Combine(dir, "Recordings"));
			props.GetOrSet("recNoThrottle", true);
			IRecDbInternal db = (IRecDbInternal)RecordServerParts.New("FileDatabase", props, dir, new SafeLock());
			IDisposable player = (IDisposable)RecordServerParts.New("Player", props, dir, db, 8, new SafeLock());
			IDisposable recorder = (IDisposable)RecordServerParts.New("Recorder", props, dir, db, 8, player, new SafeLock());
			try
			{
				string recid = RecordServerParts.Record(recorder, 60);
				NmrRecSet recset = db.GetRecordingInfo(recid, false, true);
				for (int i = 0; i < 200 && !recset.Recs[0].HasFinished; i++)
				{
					Thread.Sleep(50);
					recset = db.GetRecordingInfo(recid, false, true);
				}
				NmrRecSet.RecsRow rec = recset.Recs[0];
				// The window from the file's start (its first frame), as the segment source reads it.
				MediaFileContainer file = new MediaFileContainer();
				file.Read(rec.Location);
				DateTime recStart = new DateTime((long)file.CreationTime).ToLocalTime();
				file.Close();

				// The sink driven as the recorder's ExportSegment drives the one the router hands it, which
				// hands the recording's information at the end, and as 032's ExportClient drives it, which
				// hands none; here for 0.5 s to 1.5 s of the recording.
				WestwoodAccess access = new WestwoodAccess();
				foreach (NmrRecSet handed in new NmrRecSet[] { db.GetRecordingInfo(recid, false, true), null })
				{
					File.Delete(strFile);
					Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
					IMediaSink sink = access.GetMediaSink(strTarget);
					IMediaSource src = (IMediaSource)RecordServerParts.New("SegmentSession", rec.Location, recStart.AddSeconds(0.5),
						recStart.AddSeconds(1.5), false, rec.Source, null, null, true, !rec.HasFinished);
					src.AttachMediaSink(sink);
					RecordServerParts.Call(src, "SegmentSession", "StartStreaming");
					if (handed != null) sink.ControlSink(MediaSnkCtrl.ExportCancel, handed);
					src.DetachMediaSink(sink);
					((IDisposable)src).Dispose();
					Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);

					// Imported as 047's ImportClip imports a clip, and played back.
					string newId = ((INmrRecorder)recorder).ImportSession(strFile, importDir, null, null);
					IMediaSource play = (IMediaSource)RecordServerParts.Call(player, "IPlayerInternal", "CreatePlaybackSource", newId, newId, null);
					RecordServerParts.FrameSink frames = new RecordServerParts.FrameSink();
					play.AttachMediaSink(frames);
					play.SourceControl.Start();
					for (int i = 0; i < 200 && !play.SourceControl.Stopped; i++)
						Thread.Sleep(50);
					RecordServerParts.Call(player, "IPlayerInternal", "StopPlaybackSource", newId);

					// From the key frame before 0.5 s (frame 10) to 1.5 s, less the two frames a recorder holds back.
					Assert.Equal(Enumerable.Range(10, 26).Select(n => new KeyValuePair<int, int>(n, 100 + n)), frames.Frames);
				}
			}
			finally
			{
				recorder.Dispose();
				player.Dispose();
				db.Dispose();
				File.Delete(strFile);
				try { Directory.Delete(dir, true); } catch { }
			}
		}
	}
}
