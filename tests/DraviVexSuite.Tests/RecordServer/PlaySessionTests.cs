using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Media;
using Xunit;

namespace DraviVexSuite.Tests.RecordServer
{
	/// <summary>
	/// The record server's play session (Galvoza.SDKs.NMRecordSDK.Server) and its playback thread, driven through the player
	/// as in RecordServerTests.
	/// </summary>
	public class PlaySessionTests
	{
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

		[Fact]
		public void PlayingAgainAfterTheEndKeepsOnePlaybackThreadAndNoneAfterThePlayIsDeleted()
		{
			using (RecordServerRig rig = new RecordServerRig())
			{
				string recid = rig.Record(20);
				IMediaSource play = (IMediaSource)RecordServerRig.Call(rig.Player, "IPlayerInternal", "CreatePlaybackSource", recid, "play1", null);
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
				RecordServerRig.Call(rig.Player, "IPlayerInternal", "StopPlaybackSource", "play1");
				Assert.False(sink.Overlap);
				Assert.All(sink.Threads, t => Assert.True(t.Join(2000)));
			}
		}
	}
}
