using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Recording;
using Galvoza.Daldalia;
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

			// As JaldeMex.CCTV.ZenviTix.DraviVex starts input 0; the source is built, finds no device and is dropped.
			string strTarget = "/localhost/video/source/mpeg4/0";
			AccResp resp = access.SendCommand(new AccCmd("start", strTarget));
			Assert.False(resp.Success);
			Assert.Equal("Failed to start source", resp.Message);
			Assert.Null(access.GetMediaSource(strTarget));
		}

		[Fact]
		public void CsrecExportsOfARecordingsWindowImportAndPlayItsFrames()
		{
			using (RecordServerRig rig = new RecordServerRig())
			{
				string importDir = Path.Combine(rig.Dir, "Imported");
				Directory.CreateDirectory(importDir);
				// A file name relative to the working directory: a path's separators would be hops of the target.
				string strFile = "daldalia-" + Guid.NewGuid().ToString("N") + ".csrec";
				string strTarget = "/fileexport/sink/csrec/" + strFile;
				string recid = rig.Record(60);
				NmrRecSet.RecsRow rec = rig.Database.GetRecordingInfo(recid, false, true).Recs[0];
				// The window from the file's start (its first frame), as the segment source reads it.
				MediaFileContainer file = new MediaFileContainer();
				file.Read(rec.Location);
				DateTime recStart = new DateTime((long)file.CreationTime).ToLocalTime();
				file.Close();

				// The sink driven as the recorder's ExportSegment drives the one the router hands it, which
				// hands the recording's information at the end, and as Galvoza.SDKs.NMAccessSDK's ExportClient drives it, which
				// hands none; here for 0.5 s to 1.5 s of the recording.
				WestwoodAccess access = new WestwoodAccess();
				foreach (NmrRecSet handed in new NmrRecSet[] { rig.Database.GetRecordingInfo(recid, false, true), null })
				{
					File.Delete(strFile);
					Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
					IMediaSink sink = access.GetMediaSink(strTarget);
					IMediaSource src = (IMediaSource)RecordServerRig.New("SegmentSession", rec.Location, recStart.AddSeconds(0.5),
						recStart.AddSeconds(1.5), false, rec.Source, null, null, true, !rec.HasFinished);
					src.AttachMediaSink(sink);
					RecordServerRig.Call(src, "SegmentSession", "StartStreaming");
					if (handed != null) sink.ControlSink(MediaSnkCtrl.ExportCancel, handed);
					src.DetachMediaSink(sink);
					((IDisposable)src).Dispose();
					Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);

					// Imported twice as JaldeMex.CCTV.Server.Recording's ImportClip imports a clip; the second import plays once the first is deleted.
					string first = rig.Recorder.ImportSession(strFile, importDir, null, null);
					string newId = rig.Recorder.ImportSession(strFile, importDir, null, null);
					rig.Recorder.DeleteSession(first);
					IMediaSource play = (IMediaSource)RecordServerRig.Call(rig.Player, "IPlayerInternal", "CreatePlaybackSource", newId, newId, null);
					RecordServerRig.FrameSink frames = new RecordServerRig.FrameSink();
					play.AttachMediaSink(frames);
					play.SourceControl.Start();
					for (int i = 0; i < 200 && !play.SourceControl.Stopped; i++)
						Thread.Sleep(50);
					RecordServerRig.Call(rig.Player, "IPlayerInternal", "StopPlaybackSource", newId);

					// From the key frame before 0.5 s (frame 10) to 1.5 s.
					Assert.Equal(Enumerable.Range(10, 28).Select(n => new KeyValuePair<int, int>(n, 100 + n)), frames.Frames);
				}
				File.Delete(strFile);
			}
		}

		[Fact]
		public void ACsrecSinkWhoseFileCantBeCreatedDisposesWithoutThrowing()
		{
			// A start into a missing folder: the sink's constructor throws, and its finalizer disposes it.
			// Built on an object of its own here, so that the dispose is seen (the test host swallows a finalizer's exception).
			Type type = typeof(WestwoodAccess).Assembly.GetType("Galvoza.Daldalia.CSRecordSink");
			object sink = FormatterServices.GetUninitializedObject(type);
			Assert.Throws<TargetInvocationException>(() => type.GetConstructors()[0].Invoke(sink,
				new object[] { "/fileexport/sink/csrec/clip", Path.Combine("missing-" + Guid.NewGuid(), "clip.csrec"), null }));
			((IDisposable)sink).Dispose();
		}
	}
}
