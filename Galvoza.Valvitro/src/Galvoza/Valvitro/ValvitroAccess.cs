/*
 * Handles start and stop commands under the "/valvitro" root, turning resource paths into media
 * sources: HTTP camera sources (ValvitroSrc in pull or push mode) or local file sources
 * (ValvitroFileSrc). Each start handler takes SyncRoot, returns success at once if a source is
 * already registered for the target, otherwise parses the path and optional credentials, builds
 * the source and registers it with AddSource. The source is then started outside the lock, and a
 * failed start is answered with a failure response while the source is disposed. Stop commands are
 * acknowledged without any work in these handlers.
 */
using System;

using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;

namespace Galvoza.Valvitro
{
	// Creates the root resource to have us manage the Acc commands below
	public class ValvitroAccess : AccLayerBase
	{
		public ValvitroAccess():base("/valvitro")
		{
		}


		#region RESTful HTTP+JPEG Client 

		/// <summary>
		/// Path layout: segment 0 is the remote host and SubPath(4) is the part after the "jpeg"
		/// segment, which the source sends as its request string.
		/// </summary>
		[AccHandler("stop","/*/video/source/jpeg/*")]
		[AccHandler("start","/*/video/source/jpeg/*")]
		private AccResp HandlePullJPEGStream(AccCmd cmd)
		{
			// Stop only returns success; no source is stopped or removed by this method.
			if (cmd.Name == "stop")
			{
				return new AccResp(cmd);
			}

			BaseMedSrc mediaSrc = null;

			// The check and the AddSource call share one lock, so two concurrent starts for the
			// same target cannot both create a source.
			lock(SyncRoot)
			{
				// A repeated start for a target that already has a source succeeds without
				// touching the existing one.
				if (this.GetSourceRef(cmd.AccessTarget) != null)
				{
					AccResp ok = new AccResp(cmd);
					return ok;
				}

				ResPath resp = new ResPath(cmd.AccessTarget);
				NetNode remAddr = new NetNode(resp[0]);

				string cgiString = resp.SubPath(4);

                string username = null;
                string password = null;

                if (cmd.HasParam("username", typeof(System.String)))
                {
                    username = (string)cmd["username"];
                }
                if (cmd.HasParam("password", typeof(System.String)))
                {
                    password = (string)cmd["password"];
                }
                // Only when both are empty strings are they reset to null; a missing parameter is
                // already null, and one empty with one non-empty value is passed on as given.
                if (username == String.Empty && password == String.Empty)
                {
                    username = null;
                    password = null;
                }

				// CLIENT_PULL transfer mode, channel reuse on, and -1 as the frame rate argument.
				mediaSrc = new ValvitroSrc(cmd.CommandTarget, HTTP_TRANSFER_MODE.CLIENT_PULL, true, remAddr, -1, username, password, cgiString);

				base.AddSource(cmd.AccessTarget, mediaSrc);
			}

			// Start runs outside the lock, so other commands on this layer are not held while it
			// runs.
			if (!mediaSrc.Start())
			{
				try
				{
					// The failure response is built before the finally runs Dispose, and any
					// exception from Dispose is swallowed so this response still returns.
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try
					{
						mediaSrc.Dispose();
					}
					catch
					{}
				}
			}
			else
			{
				return new AccResp(cmd);
			}
		}

		/// <summary>
		/// Same flow as HandlePullJPEGStream, but the source is built with SERVER_PUSH transfer
		/// mode.
		/// </summary>
		[AccHandler("start","/*/video/source/mjpeg/*")]
		[AccHandler("stop","/*/video/source/mjpeg/*")]
		private AccResp HandleLiveMJPEGStream(AccCmd cmd)
		{
			if (cmd.Name == "stop")
			{
				return new AccResp(cmd);
			}

			BaseMedSrc mediaSrc = null;

			lock(SyncRoot)
			{
				if (this.GetSourceRef(cmd.AccessTarget) != null)
				{
					AccResp ok = new AccResp(cmd);
					return ok;
				}

				ResPath resp = new ResPath(cmd.AccessTarget);
				NetNode remAddr = new NetNode(resp[0]);

				string cgiString = resp.SubPath(4);

                string username = null;
                string password = null;

                if (cmd.HasParam("username", typeof(System.String)))
                {
                    username = (string)cmd["username"];
                }
                if (cmd.HasParam("password", typeof(System.String)))
                {
                    password = (string)cmd["password"];
                }
                if (username == String.Empty && password == String.Empty)
                {
                    username = null;
                    password = null;
                }

				mediaSrc = new ValvitroSrc(cmd.CommandTarget, HTTP_TRANSFER_MODE.SERVER_PUSH, true, remAddr, -1, username, password, cgiString);

				base.AddSource(cmd.AccessTarget, mediaSrc);
			}

			if (!mediaSrc.Start())
			{
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try
					{
						mediaSrc.Dispose();
					}
					catch
					{}
				}
			}
			else
			{
				return new AccResp(cmd);
			}
		}


		#endregion


		#region Local Files

		/// <summary>
		/// Path layout: segment 0 is "file" or "multifile", segment 1 the file path, and segment 6
		/// the read mode ("once" or "repeat").
		/// </summary>
		[AccHandler("start","/file/*/video/source/jpeg/*/*")]
		[AccHandler("start","/multifile/*/video/source/jpeg/*/*")]
		[AccHandler("stop","/multifile/*/video/source/jpeg/*/*")]
		[AccHandler("stop","/file/*/video/source/jpeg/*/*")]
		private AccResp HandleReadJPEGFiles(AccCmd cmd)
		{
			if (cmd.Name == "stop")
			{
				return new AccResp(cmd);
			}

			BaseMedSrc mediaSrc = null;

			lock(SyncRoot)
			{
				if (this.GetSourceRef(cmd.AccessTarget) != null)
				{
					return new AccResp(cmd);
				}

				ResPath resp = new ResPath(cmd.AccessTarget);
				string sourceType = resp[0];

				bool fMulti	= false;
				string filePath = resp[1];
				string fileFilter = "*.jpg";
				string readMode = resp[6];
				// Any other first segment is answered with a failure response before a source is
				// built.
				switch (sourceType)
				{
					case "file":
						fMulti = false;
						break;
					case "multifile":
						fMulti = true;
						// may have a file filter
						int pos = filePath.IndexOf("*.");
						if (pos > 0)
						{
							fileFilter = filePath.Substring(pos);
							filePath = filePath.Remove(pos);
						}
						filePath = System.IO.Path.GetDirectoryName(filePath);
						break;
					default:
						return new AccResp(cmd, false, "Failed to start source, source type of " + sourceType + " not supported!");
				}

                string username = null;
                string password = null;

                if (cmd.HasParam("username", typeof(System.String)))
                {
                    username = (string)cmd["username"];
                }
                if (cmd.HasParam("password", typeof(System.String)))
                {
                    password = (string)cmd["password"];
                }
                if (username == String.Empty && password == String.Empty)
                {
                    username = null;
                    password = null;
                }

				// A framerate must be passed as a double to be used; 0 turns off pacing in
				// ValvitroFileSrc, and a negative value makes its constructor throw inside this
				// lock, before AddSource.
				double fps = 25;
				if (cmd.HasParam("framerate", typeof(System.Double)))
				{
					fps = (double)cmd["framerate"];
				}

				// A read mode other than "once" or "repeat" leaves SINGLE, also for multifile
				// paths.
				ValvitroFileSrc.ReadMode mode = ValvitroFileSrc.ReadMode.SINGLE;
				if (fMulti)
				{
					switch (readMode)
					{
						case "once":
							mode = ValvitroFileSrc.ReadMode.MULTI;
							break;
						case "repeat":
							mode = ValvitroFileSrc.ReadMode.MULTI_REPEAT;
							break;
					}
				}
				else
				{
					switch (readMode)
					{
						case "once":
							mode = ValvitroFileSrc.ReadMode.SINGLE;
							break;
						case "repeat":
							mode = ValvitroFileSrc.ReadMode.SINGLE_REPEAT;
							break;
					}
				}
				mediaSrc = new ValvitroFileSrc(cmd.CommandTarget, mode, fps, username, password, filePath, fileFilter);

				base.AddSource(cmd.AccessTarget, mediaSrc);
			}

			if (!mediaSrc.Start())
			{
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try
					{
						mediaSrc.Dispose();
					}
					catch
					{}
				}
			}
			else
			{
				return new AccResp(cmd);
			}
		}

		#endregion
	}
}
