using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galvoza.Core.Media;
using Galvoza.SDKs.NMRecordSDK;

namespace DraviVexSuite.Tests.Daldalia
{
	/// <summary>
	/// The record server's (035) internal parts, built and called as the Server object and the
	/// recorder build and call them, behind the licence check that refuses the server's start.
	/// </summary>
	internal static class RecordServerParts
	{
		private const string NS = "Galvoza.SDKs.NMRecordSDK.";
		private static readonly Assembly sm_asm = typeof(NMRServerLib).Assembly;

		public static object New(string type, params object[] args)
		{
			return Activator.CreateInstance(sm_asm.GetType(NS + type, true),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
		}

		/// <summary>A member of one of the server's internal interfaces or classes.</summary>
		public static object Call(object target, string type, string method, params object[] args)
		{
			MethodInfo mi = sm_asm.GetType(NS + type, true).GetMethods(
				BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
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

		private sealed class VideoSource : BaseMedSrc
		{
			public VideoSource(MediaDescription desc) : base("/test/video/source/1", desc) { }
			public void Push(MediaPacket packet) { SendMediaToSinks(packet); }
		}

		/// <summary>
		/// Records nFrames H.264 frames, 25 a second with a key frame every fifth, frame n's number in
		/// its first payload bytes and 100 + n bytes long, into a new recording sink of the recorder.
		/// </summary>
		public static string Record(object recorder, int nFrames)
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
	}
}
