// Test helper: the record server's recorder (Galvoza.SDKs.NMRecordSDK.Server) over its file database in a temporary folder, as its Server
// object builds them, and the access router holding the file export layers (Galvoza.Daldalia /westwood for csrec, Galvoza.Calder /calder
// for the other formats). The router's licence is refused here, so the router is built past its constructor
// (the check), with the fields its initialisers set, and is shut down again on Dispose. Its static members build,
// call and feed the record server's internal parts for the tests that build them themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Galvoza.Calder;
using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Daldalia;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMRecordSDK;

namespace DraviVexSuite.Tests.Fakes
{
	internal sealed class RecordServerRig : IDisposable
	{
		private const string NS = "Galvoza.SDKs.NMRecordSDK.";
		private const BindingFlags ALL = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public readonly string Dir = Path.Combine(Path.GetTempPath(), "rig035-" + Guid.NewGuid().ToString("N"));
		public readonly IRecDbInternal Database;
		public readonly INmrRecorder Recorder;
		public readonly IDisposable Player;

		private class VideoSource : BaseMedSrc
		{
			public VideoSource(MediaDescription desc) : base("/test/video/source/1", desc) { }

			public void Push(MediaPacket packet) { SendMediaToSinks(packet); }
		}

		public RecordServerRig()
		{
			AccRouter router = (AccRouter)FormatterServices.GetUninitializedObject(typeof(AccRouter));
			typeof(AccRouter).GetField("m_layers", ALL).SetValue(router, new Hashtable());
			typeof(AccRouter).GetField("m_assems", ALL).SetValue(router, new List<string>());
			typeof(AccRouter).GetField("m_lock", ALL).SetValue(router, new object());
			router.RegisterAccessLayer(new WestwoodAccess());
			router.RegisterAccessLayer(new CalderAccess());
			typeof(AccRouter).GetField("sm_instance", ALL).SetValue(null, router);

			Directory.CreateDirectory(Dir);
			PropertyTable props = new PropertyTable();
			props.GetOrSet("recFileStore", Path.Combine(Dir, "Recordings"));
			props.GetOrSet("recNoThrottle", true);
			Database = (IRecDbInternal)New("FileDatabase", props, Dir, new SafeLock());
			Player = (IDisposable)New("Player", props, Dir, Database, 8, new SafeLock());
			Recorder = (INmrRecorder)New("Recorder", props, Dir, Database, 8, Player, new SafeLock());
		}

		public static object New(string type, params object[] args)
		{
			return Activator.CreateInstance(typeof(NMRServerLib).Assembly.GetType(NS + type, true), ALL, null, args, null);
		}

		/// <summary>A member of one of the server's internal interfaces or classes.</summary>
		public static object Call(object target, string type, string method, params object[] args)
		{
			// the overload whose parameters take the arguments
			MethodInfo mi = typeof(NMRServerLib).Assembly.GetType(NS + type, true).GetMethods(ALL)
				.Single(m => m.Name == method && m.GetParameters().Length == args.Length
					&& m.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
			try
			{
				return mi.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>
		/// Records nFrames H.264 frames, 25 a second with a key frame every fifth, frame n's number in
		/// its first payload bytes and 100 + n bytes long, into a new recording sink of the recorder,
		/// the way a started source feeds it.
		/// </summary>
		public static string Record(object recorder, IRecDbInternal db, int nFrames)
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
			// the start reaches the database from the thread pool, and only while the recording runs
			for (int i = 0; i < 100 && !db.GetSessionInfo(recid).Recs[0].HasStarted; i++)
				Thread.Sleep(50);
			Call(recorder, "IRecorderInternal", "StopRecordingSink", recid, null);
			source.DetachMediaSink(sink);
			return recid;
		}

		/// <summary>Records nFrames frames, as the static Record does, and waits for the recording's end.</summary>
		public string Record(int nFrames)
		{
			string recid = Record(Recorder, Database, nFrames);
			for (int i = 0; i < 200 && !Database.GetSessionInfo(recid).Recs[0].HasFinished; i++)
				Thread.Sleep(50);
			return recid;
		}

		/// <summary>Keeps each played frame's number (first payload bytes) and length.</summary>
		public sealed class FrameSink : BaseMedSink
		{
			public readonly List<KeyValuePair<int, int>> Frames = new List<KeyValuePair<int, int>>();

			public FrameSink() : base("/test/frame/sink") { }

			protected override bool ImplCanHandle(MediaDescription desc) { return true; }

			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }

			protected override void ImplSendMedia(MediaPacket p)
			{
				byte[] ab = p.PayLoadDataCopy;
				lock (Frames) Frames.Add(new KeyValuePair<int, int>(BitConverter.ToInt32(ab, 0), ab.Length));
			}
		}

		public void Dispose()
		{
			((IDisposable)Recorder).Dispose();
			Player.Dispose();
			Database.Dispose();
			AccRouter.Shutdown();
			try { Directory.Delete(Dir, true); } catch { }
		}
	}
}
