using System;

using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Welvara
{
	/// <summary>
	/// Access layer of the Welvara IP cameras: /welvara/&lt;camera&gt;/video/source/mpeg4/&lt;n&gt;
	/// is the camera's MPEG-4 stream (a WelvaraSource), whose control serves its PTZ;
	/// /welvara/&lt;camera&gt;/ptz/sink/&lt;n&gt; takes PTZ commands for it (a WelvaraPtzSink).
	/// </summary>
	public class WelvaraAccess : AccLayerBase
	{
		private const ushort MIN_MEDIA_PORT = 55529;
		private const ushort MAX_MEDIA_PORT = 55728;

		private static ushort sm_mediaPort;

		public WelvaraAccess() : base("/welvara")
		{
		}

		/// <summary>
		/// Local UDP ports for the RTP the cameras send, as LorvaliaAccess hands them out: from a
		/// random start in [MIN_MEDIA_PORT, MAX_MEDIA_PORT), one up per call, back to
		/// MIN_MEDIA_PORT after MAX_MEDIA_PORT.
		/// </summary>
		internal static ushort NewMediaPort
		{
			get
			{
				if (sm_mediaPort == 0)
				{
					Random r = new Random();
					sm_mediaPort = (ushort)r.Next(MIN_MEDIA_PORT, MAX_MEDIA_PORT);
				}
				else if (sm_mediaPort > MAX_MEDIA_PORT)
				{
					sm_mediaPort = MIN_MEDIA_PORT;
				}

				return sm_mediaPort++;
			}
		}

		/// <summary>
		/// start registers the camera's source (the stream opens with startstream, once a sink is
		/// attached); stop leaves it to close when its last sink goes.
		/// </summary>
		[AccHandler("start", "/*/video/source/mpeg4/*")]
		[AccHandler("stop", "/*/video/source/mpeg4/*")]
		private AccResp OnLiveVideo(AccCmd cmd)
		{
			if (cmd.Name == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			lock (SyncRoot)
			{
				if (GetSourceRef(cmd.AccessTarget) != null)
				{
					return new AccResp(cmd);
				}

				ResPath path = new ResPath(cmd.AccessTarget);
				NetNode controlAddr = new NetNode(path[0]);

				WelvaraSource source = new WelvaraSource(cmd.CommandTarget, controlAddr, ConnectionProtocol.UDP);
				AddSource(cmd.AccessTarget, source);
			}

			return new AccResp(cmd, true);
		}

		/// <summary>
		/// start registers the camera's PTZ sink (a WelvaraPtzSink); stop disposes it and takes it
		/// out of the table.
		/// </summary>
		[AccHandler("start", "/*/ptz/sink/*")]
		[AccHandler("stop", "/*/ptz/sink/*")]
		private AccResp OnStartPTZ(AccCmd cmd)
		{
			lock (SyncRoot)
			{
				IMediaSink sink = GetSink(cmd.AccessTarget);
				if (cmd.Name == "stop")
				{
					if (sink == null)
					{
						return new AccResp(cmd, false, "Stop command failed.");
					}
					((IDisposable)sink).Dispose();
					RemoveSink(cmd.AccessTarget);
					return new AccResp(cmd, true, "Stop command sucessful.");
				}
				if (sink != null)
				{
					return new AccResp(cmd);
				}

				ResPath path = new ResPath(cmd.AccessTarget);
				AddSink(cmd.AccessTarget, new WelvaraPtzSink(cmd.CommandTarget, new NetNode(path[0])));
			}

			return new AccResp(cmd, true, "Start command sucessful.");
		}

		[AccHandler("startstream", "/*/video/source/mpeg4/*")]
		private AccResp OnStartStream(AccCmd cmd)
		{
			if (GetSourceRef(cmd.AccessTarget) == null)
			{
				return new AccResp(cmd, false, string.Format("Cannot start source it does not exist: {0}", cmd.AccessTarget));
			}
			return new AccResp(cmd);
		}
	}
}
