using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMRecordSDK;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using Xunit;

namespace DraviVexSuite.Tests.RecordServer
{
	/// <summary>
	/// The record server's play session (035) and its playback thread, driven through the player
	/// as in RecordServerTests.
	/// </summary>
	public class PlaySessionTests : IDisposable
	{
		private const string NS = "Galvoza.SDKs.NMRecordSDK.";

		private static readonly Assembly sm_asm = typeof(NMRServerLib).Assembly;
		private readonly string m_dir;
		private readonly List<IDisposable> m_owned = new List<IDisposable>();

		public PlaySessionTests()
		{
			m_dir = Path.Combine(Path.GetTempPath(), "play035-" + Guid.NewGuid().ToString("N"));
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

		private static object New(string type, params object[] args)
		{
			return Activator.CreateInstance(sm_asm.GetType(NS + type, true),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
		}

		private static object Call(object target, string type, string method, params object[] args)
		{
			MethodInfo mi = sm_asm.GetType(NS + type, true).GetMethod(method);
			try
			{
				return mi.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		private class VideoSource : BaseMedSrc
		{
			public VideoSource(MediaDescription desc) : base("/test/video/source/1", desc) { }

			public void Push(MediaPacket packet) { SendMediaToSinks(packet); }
		}

		/// <summary>
		/// Keeps the threads that deliver the frames, other than the test's own (a start backwards
		/// primes the decoder on the caller's thread), and whether one came while another of them
		/// was still alive. The first frame after a stop is held until Release is set.
		/// </summary>
		private class ThreadSink : BaseMedSink
		{
			public readonly List<Thread> Threads = new List<Thread>();
			public readonly ManualResetEvent Held = new ManualResetEvent(false);
			public readonly ManualResetEvent Release = new ManualResetEvent(false);
			public bool Overlap;
			private readonly Thread m_test = Thread.CurrentThread;
			private bool m_fFlushed;

			public ThreadSink() : base("/test/thread/sink") { }

			protected override bool ImplCanHandle(MediaDescription desc) { return true; }

			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
			{
				if (ctrl == MediaSnkCtrl.Flush)
					m_fFlushed = true;
			}

			protected override void ImplSendMedia(MediaPacket p)
			{
				if (Thread.CurrentThread == m_test)
					return;
				lock (Threads)
				{
					if (!Threads.Contains(Thread.CurrentThread))
						Threads.Add(Thread.CurrentThread);
					Overlap |= Threads.Any(t => t != Thread.CurrentThread && t.IsAlive);
				}
				if (m_fFlushed && !Held.WaitOne(0))
				{
					Held.Set();
					Release.WaitOne(5000);
				}
			}

			public bool WaitFor(Func<bool> cond)
			{
				for (int i = 0; i < 100 && !cond(); i++)
					Thread.Sleep(50);
				return cond();
			}
		}

		/// <summary>Records nFrames H.264 frames, a key frame every fifth, as RecordServerTests does.</summary>
		private static string Record(object recorder, int nFrames)
		{
			string recid = Guid.NewGuid().ToString("N");
			IMediaSink sink = (IMediaSink)Call(recorder, "IRecorderInternal", "CreateRecordingSink",
				recid, null, "video", "/test/video/source/1", null, false);

			MediaDescription desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H264,
				MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
			VideoSource source = new VideoSource(desc);
			source.AttachMediaSink(sink);
			for (int n = 0; n < nFrames; n++)
			{
				byte[] ab = new byte[100 + n];
				BitConverter.GetBytes(n).CopyTo(ab, 0);
				MediaPacket pkt = new MediaPacket(new SrcProfInfo(desc, 900000 + (ulong)n * 3600, 0), ab, 0, (uint)ab.Length);
				pkt.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | (n % 5 == 0 ? PacketType.PKT_KEYFRAME : 0);
				source.Push(pkt);
			}

			Call(recorder, "IRecorderInternal", "StopRecordingSink", recid, null);
			source.DetachMediaSink(sink);
			return recid;
		}

		[Fact]
		public void PlayingAgainAfterTheEndKeepsOnePlaybackThreadAndNoneAfterThePlayIsDeleted()
		{
			PropertyTable props = new PropertyTable();
			props.GetOrSet("recFileStore", Path.Combine(m_dir, "Recordings"));
			props.GetOrSet("recNoThrottle", true);
			IRecDbInternal db = (IRecDbInternal)New("FileDatabase", props, m_dir, new SafeLock());
			m_owned.Add(db);
			object player = New("Player", props, m_dir, db, 8, new SafeLock());
			m_owned.Add((IDisposable)player);
			object recorder = New("Recorder", props, m_dir, db, 8, player, new SafeLock());
			m_owned.Add((IDisposable)recorder);
			string recid = Record(recorder, 20);
			for (int i = 0; i < 200 && !db.GetSessionInfo(recid).Recs[0].HasFinished; i++)
				Thread.Sleep(50);

			IMediaSource play = (IMediaSource)Call(player, "IPlayerInternal", "CreatePlaybackSource", recid, "play1", null);
			ThreadSink sink = new ThreadSink();
			play.AttachMediaSink(sink);
			IMediaSourceControl ctl = play.SourceControl;

			// played backwards to its start, the play stops itself; its thread then hands over one
			// more frame, held here while the play is started again
			ctl.Start(-1);
			Assert.True(sink.Held.WaitOne(5000));
			Assert.True(ctl.Stopped);
			Task start = Task.Run(() => ctl.Start());
			start.Wait(300);
			sink.Release.Set();
			Assert.True(start.Wait(5000));
			Assert.True(sink.WaitFor(() => sink.Threads.Count > 1));

			ctl.Stop();
			Call(player, "IPlayerInternal", "StopPlaybackSource", "play1");
			Assert.False(sink.Overlap);
			Assert.All(sink.Threads, t => Assert.True(t.Join(2000)));
		}
	}
}
