using System;
using System.Text;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;

namespace Galvoza.Dalmeny
{
	/// <summary>
	/// Provides access to network video devices.
	/// </summary>
	public class DalmenyAccess : AccLayerBase
	{
		// ---------------------------------------------------------------
		//							Fields
		// ---------------------------------------------------------------
		
		/// <summary>
		/// Name of access layer.
		/// </summary>
		private const string ACC_LAYER_NAME = "dalmeny";

		#region Construction
		// ---------------------------------------------------------------
		//							Construction
		// ---------------------------------------------------------------

		/// <summary>
		/// Initializes a new instance of the <see cref="DalmenyAccess"/> class.
		/// </summary>
		public DalmenyAccess()
			:base("/dalmeny")
		{
		}
		#endregion

		#region IMediaSource GetMediaSource
		// ---------------------------------------------------------------
		//							IMediaSource GetMediaSource
		// ---------------------------------------------------------------

		/// <summary>
		/// Gets the media source localated at the specified target.
		/// </summary>
		/// <param name="orgTarget">The org target.</param>
		/// <returns></returns>
		public override IMediaSource GetMediaSource(string orgTarget)
		{
			string target;
			// The target is built and the disposed check made under SyncRoot, so disposal cannot
			// interleave with the lookup.
			lock (SyncRoot)
			{
				target = GetModifiedTarget(orgTarget, true);
				CheckDisposed();
				return Router.GetMediaSource(target);
			}
		}//GetMediaSource
		#endregion
		// ---------------------------------------------------------------
		//							GetModifiedTarget
		// ---------------------------------------------------------------

		/// <summary>
		/// Gets the modified target.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="withAccess">if set to <c>true</c> [with access].</param>
		/// <returns></returns>
		private string GetModifiedTarget(string target, bool withAccess)
		{
			// The target is read as hops: hop 0 is the camera node, hop 3 the stream name, hop 4 a
			// numeric format id, anything past hop 4 is passed on as a query.
			ResPath path = new ResPath(target);

			NetNode node = new NetNode(path[0]);
			// int.Parse throws if hop 4 is missing or not a number; the command handlers turn that
			// into a failed response.
			int streamFormatId = int.Parse(path[4]);
			string streamName = path[3];

			if (node.Port == 0)
			{
				// A node given without a port gets 554, the standard RTSP port.
				node.Port = 554;
			}
			string hop5 = null;
			if (path.HopCount > 5)
			{
				// Only the first character of the remainder changes from '/' to '?', so "/a/b"
				// becomes "?a/b"; later slashes stay.
				hop5 = path.SubPath(5);
				StringBuilder sb = new StringBuilder(hop5);
				sb.Replace('/', '?', 0, 1);
				hop5 = sb.ToString();
			}

			string modTarget = null;
			if (withAccess)
			{
				// The mediastream prefix routes the request to the media streaming service.
				modTarget = string.Format("/mediastream/RTSP/UDP/{0}/video/source/{1}", node, streamName);
			}
			else
			{
				modTarget = string.Format("/RTSP/UDP/{0}/video/source/{1}", node, streamName);
			}
			if (hop5 == null)
			{
				return modTarget;
			}
			return modTarget + hop5;
		}

		#region StartStopVideo
		// ---------------------------------------------------------------
		//							StartStopVideo
		// ---------------------------------------------------------------

		/// <summary>
		///  access/start /path/video/source/mpeg4/0
		/// </summary>
		/// <param name="cmd">The command.</param>
		/// <returns></returns>
		[AccHandler("start", "/*/video/source/mpeg4/*")]
		[AccHandler("stop", "/*/video/source/mpeg4/*")]
		[AccHandler("start", "/*/video/source/mjpeg/*")]
		[AccHandler("stop", "/*/video/source/mjpeg/*")]
		[AccHandler("start", "/*/video/source/h264/*")]
		[AccHandler("stop", "/*/video/source/h264/*")]
		private AccResp StartStopVideo(AccCmd cmd)
		{
			try
			{
				// Adjust path and downstream command
				string modTarget = GetModifiedTarget(cmd.AccessTarget, true);
				// The command name (start or stop) is kept unchanged; only the target is
				// rewritten.
				AccCmd subCmd = new AccCmd(cmd.Name, modTarget);

				// srcType tells the streaming service which source type handles this stream.
				subCmd.AddParam("srcType", "dalmenysrc");

			
				//Send command
				AccResp resp = Router.SendCommand(subCmd); //blocks

				return resp;
			}
			catch (Exception ex)
			{
				// Any failure, including a malformed target, becomes a failed response rather than
				// an exception to the caller.
				return new AccResp(cmd, false, "Exception caught in StartStopVideo:" + ex.ToString() );
			}
		}
		#endregion

		#region StartMediaStream
		/// <summary>
		/// starts a media stream
		/// </summary>
		/// <param name="cmd">The command.</param>
		/// <returns></returns>
		[AccHandler("startstream", "/*/video/source/mpeg4/*")]
		[AccHandler("startstream", "/*/video/source/mjpeg/*")]
		[AccHandler("startstream", "/*/video/source/h264/*")]
		private AccResp StartMediaStream(AccCmd cmd)
		{
			try
			{
				// Adjust path and downstream command
				string modTarget = GetModifiedTarget(cmd.AccessTarget, true);
				AccCmd subCmd = new AccCmd(cmd.Name, modTarget);

				subCmd.AddParam("srcType", "dalmenysrc");

			
				//Send command
				AccResp resp = Router.SendCommand(subCmd); //blocks

				return resp;
			}
			catch (Exception ex)
			{
				// Any failure, including a malformed target, becomes a failed response rather than
				// an exception to the caller.
				return new AccResp(cmd, false, "Exception caught in StartMediaStream:" + ex.ToString());
			}
		}
		#endregion
	}//end class
}//end namespace
