/*
 * Handles "start" and "stop" commands that the access layer routes here by path pattern through
 * the AccHandler attributes, creating media sources for H222 transports, MJPEG files and RFC 2250
 * MPEG-2 video, and file export sinks. Public handlers take addresses or file names from hops of
 * the access target, then call start helpers that check for an existing source, build one,
 * register it and start it, disposing it if Start fails. The H222 and MJPEG handlers then poll
 * GetSource until the source shows up under the access target. For sources, "stop" only answers.
 * The ISourceTable members pass names through GetLocalName before reaching the base table.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Text;

using Galvoza.Shared;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Calder
{
	public class CalderAccess : AccLayerBase, ISourceTable
	{				
		/// <summary>
		/// Answers success without starting anything if a source already answers to the access
		/// target. The transport is keyed by the first 3 + n hops of the command target, where n
		/// counts the non-null nodes. Registration happens inside the lock, so a second command for
		/// the same path gets "Transport source already started". Start then runs outside the lock.
		/// </summary>
		private AccResp H222StartTransport(AccCmd cmd, NetNode local, NetNode remote)
		{
			// Parse parameters
			ResPath opPath = new ResPath(cmd.CommandTarget);

			// Validate
			MPTSTransSource source = null;
			lock(this.SyncRoot)
			{
				IMediaSource existing = GetSource(cmd.AccessTarget);
				if (existing != null)
				{
					return new AccResp(cmd);
				} 

				int nParams = 0;
				if (local != null)
				{
					nParams += 1;
				}
				if (remote != null)
				{
					nParams += 1;
				}

				// Example: unicast passes only a local node, so nParams is 1 and four hops form
				// the key; multicast with both nodes keeps five hops.
				string realPath = opPath.SubPath(0, 3 + nParams);
				BaseMedSrc existingSource = GetSourceRef(GetLocalName(realPath));
				if (existingSource != null)
				{
					return new AccResp(cmd, false, "Transport source already started");
				}

				source = new MPTSTransSource(realPath, local, remote, this);
				AddSource(GetLocalName(realPath), source);
			}
			
			// Start the source
			if(source.Start() == false)
			{
				// The finally disposes the failed source after the failure response is built; any
				// exception from Dispose is swallowed so the caller still gets that response.
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try{source.Dispose();}catch{}
				}
			}
	
			// Return success
			return new AccResp(cmd);
		}

		/// <summary>
		/// Same flow as H222StartTransport, but always keys the source on the first four hops of
		/// the command target and builds it from a file path instead of network nodes.
		/// </summary>
		private AccResp H222StartFileTransport(AccCmd cmd, string filePath)
		{
			// Parse parameters
			ResPath opPath = new ResPath(cmd.CommandTarget);

			// Validate
			MPTSTransSource source = null;
			lock(this.SyncRoot)
			{
				IMediaSource existing = GetSource(cmd.AccessTarget);
				if (existing != null)
				{
					return new AccResp(cmd);
				}

				string realPath = opPath.SubPath(0, 4);
				BaseMedSrc existingSource = GetSourceRef(GetLocalName(realPath));
				if (existingSource != null)
				{
					return new AccResp(cmd, false, "Transport source already started");
				}

				source = new MPTSTransSource(realPath, filePath, this);
				AddSource(GetLocalName(realPath), source);
			}
			
			// Start the source
			if(source.Start() == false)
			{
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try{source.Dispose();}catch{}
				}
			}
	
			// Return success
			return new AccResp(cmd);
		}

		/// <summary>
		/// Registers this access layer under the "/calder" root passed to the base class.
		/// </summary>
		public CalderAccess() : base("/calder")
		{
		}

		/// <summary>
		/// Reads the file as ASCII lines and splits each on '=' into a string array, so "rate=25"
		/// gives {"rate","25"} and a line without '=' gives a one-element array. The loop stops at
		/// end of file or after the first empty line, whose array {""} is still added. An empty
		/// file yields an empty list.
		/// </summary>
		protected ArrayList GetMJPEGConfiguration(string strFilePath)
		{
			FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read);
			string[] equalVal = null;
			ArrayList arrConfig = new ArrayList();
			string recLine = null;
			StreamReader reader = new StreamReader(fileStream, Encoding.ASCII);
			do 
			{
				recLine = reader.ReadLine();
				if(recLine != null)
					equalVal = recLine.Split('=');
						
				if(equalVal != null)
					arrConfig.Add(equalVal);
			} while(recLine != null && (equalVal != null && equalVal[0] != ""));

			reader.Close();
			fileStream.Close();
			return arrConfig;
		}

		/// <summary>
		/// Unlike the H222 helpers, the whole sequence, including reading the configuration file
		/// and Start, runs inside the lock. The source is keyed by the full command target and
		/// added only after Start succeeds, so a source that fails to start is never registered.
		/// </summary>
		private AccResp MJPEGStartFileTransport(AccCmd cmd, string filePath)
		{
			// validations
			lock(this.SyncRoot)
			{
				IMediaSource existing = GetSource(cmd.AccessTarget);
				if (existing != null)
				{
					return new AccResp(cmd);
				}

				BaseMedSrc existingSource = GetSourceRef(GetLocalName(cmd.CommandTarget));
				if (existingSource != null)
				{
					return new AccResp(cmd, false, "Transport source already started");
				}

				// An exception from opening or reading the file leaves this method before any
				// source is built.
				ArrayList fileConfig = GetMJPEGConfiguration(filePath);

				// Create and start our source
				MJPEGSource source = new MJPEGSource(cmd.CommandTarget, filePath, fileConfig, this);
				
				if(source.Start() == false)
				{
					try
					{
						// Return failure
						return new AccResp(cmd, false, "Failed to start source");
					}
					finally
					{
						try{source.Dispose();}catch{}
					}
				}

				// Register the started source
				AddSource(GetLocalName(cmd.CommandTarget), source);

				// Return success
				return new AccResp(cmd);
			}
		}
			

		/// <summary>
		/// Takes hop 2 of the access target as the file name and hands it to
		/// MJPEGStartFileTransport.
		/// </summary>
		[AccHandler("start","/mjpeg/file/*")]
		[AccHandler("stop","/mjpeg/file/*")]
		private AccResp MJPEGFileVideo(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			// Extract file name from the URL
			ResPath target = new ResPath(cmd.AccessTarget);

			string fileName = target[2];
			AccResp resp = MJPEGStartFileTransport(cmd, fileName);
			if(resp.Success == false)
			{
				return resp;
			}

			// Wait for the source
			for(int index = 0; index < 100; index++)
			{
				// Polls up to 100 times with 250 ms sleeps in between, so the handler waits about
				// 25 seconds at most before reporting failure.
				IMediaSource source = GetSource(cmd.AccessTarget);
				if (source != null)
				{
					return new AccResp(cmd);
				}

				Thread.Sleep(250);
			}
		
			// Couldn't find it - could fail
			return new AccResp(cmd, false, "Failed to start source");
		}

		/// <summary>
		/// Requires at least three hops so that hop 2 exists; that hop is the file path given to
		/// H222StartFileTransport.
		/// </summary>
		[AccHandler("start","/h222Transport/file/*")]
		[AccHandler("stop","/h222Transport/file/*")]
		private AccResp H222FileVideo(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			// Extract file name from the URL
			ResPath target = new ResPath(cmd.AccessTarget);
			if (target.HopCount < 3)
			{
				return new AccResp(cmd, false, "Invalid target path");
			}

			string fileName = target[2];
			AccResp resp = H222StartFileTransport(cmd, fileName);
			if(resp.Success == false)
			{
				return resp;
			}

			// Wait for the source
			for(int index = 0; index < 100; index++)
			{
				IMediaSource source = GetSource(cmd.AccessTarget);
				if (source != null)
				{
					return new AccResp(cmd);
				}

				Thread.Sleep(250);
			}
		
			// Couldn't find it - could fail
			return new AccResp(cmd, false, "Failed to start source");
		}

		/// <summary>
		/// Stop disposes and removes a sink only if the one found under the access target is a
		/// FileExportSink, and answers "No action performed" either way. Start needs four hops: hop
		/// 2 picks the format and hop 3 is the URL-escaped output file, so
		/// "/fileexport/sink/mp4/a%20b.mp4" writes MP4 to "a b.mp4".
		/// </summary>
		[AccHandler("stop","/fileexport/sink/*/*")]
		[AccHandler("start","/fileexport/sink/*/*")]
		private AccResp OnStartFileExportSink(AccCmd cmd)
		{
			// Parse the parameters
			ResPath target  = new ResPath(cmd.AccessTarget);

			if (cmd.Name.ToLower() == "stop")
			{
				IMediaSink existingSink = GetSink(cmd.AccessTarget);
				FileExportSink fileExportSink = existingSink as FileExportSink;

				if (fileExportSink != null)
				{
					fileExportSink.Dispose();
					RemoveSink(cmd.AccessTarget);
				}

				return new AccResp(cmd, true, "No action performed");
			}
			else
			{
				if (target.HopCount < 4)
				{
					throw new ArgumentException("OnStartFileExportSink - Not enough arguments supplied");
				}					

				string strFormat = target[2];
				string strOutFile = Uri.UnescapeDataString(target[3]);

				// DVD is only the starting value, since every format not listed throws. Matching
				// is case-sensitive. "multidvd" differs from "dvd" only by adding fileMode
				// MULTI_CLIP to the command before cmd.Params is given to the sink.
				FileFormat fileFormat = FileFormat.DVD;

				switch (strFormat)
				{
					case "jpeg":
						fileFormat = FileFormat.JPEG;
						break;
					case "mp4":
						fileFormat = FileFormat.MP4;
						break;
					case "vcd":
						fileFormat = FileFormat.VCD;
						break;
					case "svcd":
						fileFormat = FileFormat.SVCD;
						break;
					case "multidvd":
						fileFormat = FileFormat.DVD;
						cmd.AddParam("fileMode", FileCreationMode.MULTI_CLIP);
						break;
					case "dvd":
						fileFormat = FileFormat.DVD;
						break;
					case "mov":
						fileFormat = FileFormat.MOV;
						break;
					case "m4a":
						fileFormat = FileFormat.FFMT_M4A;
						break;
					case "asf":
						fileFormat = FileFormat.ASF;
						break;
					case "avi":
						fileFormat = FileFormat.AVI;
						break;
					case "flv":
						fileFormat = FileFormat.FFMT_FLV;
						break;

					default:
						throw new ArgumentException("OnStartFileExportSink - Invalid file type specified");
				}

				// The sink is added under the name it reports as SinkName.
				FileExportSink fileExportSink = new FileExportSink(cmd.AccessTarget, null, fileFormat, strOutFile, cmd.Params);
				AddSink(fileExportSink.SinkName, fileExportSink);

				return new AccResp(cmd);
			}
		}

		/// <summary>
		/// Needs four hops and a local address in hop 2, then starts a transport with only a local
		/// node, which H222StartTransport keys on four hops.
		/// </summary>
		[AccHandler("stop","/h222Transport/unicast/*")]
		[AccHandler("start","/h222Transport/unicast/*")]
		private AccResp H222UnicastVideo(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			// Extract device URL from the request
			ResPath target = new ResPath(cmd.AccessTarget);
			if (target.HopCount < 4)
			{
				return new AccResp(cmd, false, "Invalid target path");
			}

			NetNode local = new NetNode(target[2]);
			if (local.IsLocal == false)
			{
				return new AccResp(cmd, false, "Not a local address");
			}

			// Start our transport
			AccResp resp = H222StartTransport(cmd, local, null);
			if(resp.Success == false)
			{
				return resp;
			}

			// Wait for the source
			for(int index = 0; index < 100; index++)
			{
				IMediaSource source = GetSource(cmd.AccessTarget);
				if (source != null)
				{
					return new AccResp(cmd);
				}

				Thread.Sleep(250);
			}
		
			// Couldn't find it - could fail
			return new AccResp(cmd, false, "Failed to start source");
		}
		
		/// <summary>
		/// Hop 2 may be a local address followed by a multicast address in hop 3, or a multicast
		/// address alone. A failure to parse hop 3 is logged and treated as no multicast address. A
		/// nonzero local port must equal the multicast port: 5000 with 5000 passes, 5000 with 6000
		/// is refused, and local port 0 skips the check.
		/// </summary>
		[AccHandler("start","/h222Transport/multicast/*/*")]
		[AccHandler("stop","/h222Transport/multicast/*/*")]
		private AccResp H222McastVideo(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			NetNode localIp = null;
			NetNode mcastIp = null;
		
			// Extract addresses from the URL
			ResPath target = new ResPath(cmd.AccessTarget);
			if (target.HopCount < 3)
			{
				return new AccResp(cmd, false, "Invalid target path");
			}

			NetNode tgtIp = new NetNode(target[2]);
			if (tgtIp.IsLocal == true)
			{
				localIp = tgtIp;
				try
				{
					mcastIp = new NetNode(target[3]);
					if (mcastIp.IsMulticast == false)
					{
						mcastIp = null;
					}
				}
				catch(Exception ex)
				{
					LOG.WARN("Failed to parse rem address", ex);
					mcastIp = null;
				}
			}
			else if (tgtIp.IsMulticast == true)
			{
				mcastIp = tgtIp;
			}

			if (mcastIp == null)
			{
				return new AccResp(cmd, false, "Need a multicast address");
			}
			else if ((localIp != null && localIp.Port != 0) && localIp.Port != mcastIp.Port)
			{
				return new AccResp(cmd, false, "Local and remote ports must match");
			}
					
			// Start the transport
			AccResp resp = H222StartTransport(cmd, localIp, mcastIp);
			if(resp.Success == false)
			{
				return resp;
			}

			// Wait for the source
			for(int index = 0; index < 100; index++)
			{
				IMediaSource source = GetSource(cmd.AccessTarget);
				if (source != null)
				{
					return new AccResp(cmd);
				}

				Thread.Sleep(250);
			}
		
			// Couldn't find it - could fail
			return new AccResp(cmd, false, "Failed to start source");
		}

		/// <summary>
		/// Answers success at once if a source is already registered under the access target. A
		/// multicast hop 2 is used alone; a local hop 2 needs a multicast hop 3 with a matching
		/// port unless the local port is 0; any other address is refused. The source is built from
		/// the command target, but registered under the full access target before Start.
		/// </summary>
		[AccHandler("stop","/rfc2250/multicast/*/video/source/mpeg2")]
		[AccHandler("start","/rfc2250/multicast/*/*/video/source/mpeg2")]
		[AccHandler("stop","/rfc2250/multicast/*/*/video/source/mpeg2")]
		[AccHandler("start","/rfc2250/multicast/*/video/source/mpeg2")]
		private AccResp Rfc2250MCastMPEG2(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			NetNode localIp = null;
			NetNode mcastIp = null;

			BaseMedSrc source = GetSourceRef(cmd.AccessTarget);
			if (source != null)
			{
				return new AccResp(cmd);
			}

			// Extract addresses from the URL
			ResPath target = new ResPath(cmd.AccessTarget);
			NetNode tgtIp = new NetNode(target[2]);
			if (tgtIp.IsMulticast == true)
			{
				mcastIp = tgtIp;
			}
			else if (tgtIp.IsLocal == true)
			{
				localIp = tgtIp;
				mcastIp = new NetNode(target[3]);
				if (mcastIp.IsMulticast == false)
				{
					return new AccResp(cmd, false, "Not a multicast address");
				}
				else if (localIp.Port != 0 && localIp.Port != mcastIp.Port)
				{
					return new AccResp(cmd, false, "Local and remote ports must match");
				}
			}
			else
			{
				return new AccResp(cmd, false, "Invalid network addresses");
			}

			source = new Rfc2250Mpeg2VidSrc(cmd.CommandTarget, localIp, mcastIp);
			AddSource(cmd.AccessTarget, source);

			// Start the source
			if(source.Start() == false)
			{
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try{source.Dispose();}catch{}
				}
			}
	
			// Return success
			return new AccResp(cmd);
		}

		/// <summary>
		/// Same flow as the multicast handler, with only a local node from hop 2 and no remote
		/// node.
		/// </summary>
		[AccHandler("stop","/rfc2250/unicast/*/video/source/mpeg2")]
		[AccHandler("start","/rfc2250/unicast/*/video/source/mpeg2")]
		private AccResp Rfc2250UCastMPEG2(AccCmd cmd)
		{
			if (cmd.Name.ToLower() == "stop")
			{
				return new AccResp(cmd, true, "No action performed");
			}

			BaseMedSrc source = GetSourceRef(cmd.AccessTarget);
			if (source != null)
			{
				return new AccResp(cmd);
			}

			// Extract the local address from the URL
			ResPath target = new ResPath(cmd.AccessTarget);
			NetNode localIp = new NetNode(target[2]);
			if (localIp.IsLocal == false)
			{
				return new AccResp(cmd, false, "Not a local address");
			}

			source = new Rfc2250Mpeg2VidSrc(cmd.CommandTarget, localIp, null);
			AddSource(cmd.AccessTarget, source);

			// Start the source
			if(source.Start() == false)
			{
				try
				{
					return new AccResp(cmd, false, "Failed to start source");
				}
				finally
				{
					try{source.Dispose();}catch{}
				}
			}
	
			// Return success
			return new AccResp(cmd);
		}

		#region ISourceTable Members

		/// <summary>
		/// Each ISourceTable call converts the caller's name with GetLocalName, so outside callers
		/// reach the same keys as this layer's handlers; GetSources passes straight through.
		/// </summary>
		IMediaSource Galvoza.Core.Media.ISourceTable.GetSource(string name)
		{
			return GetSource(GetLocalName(name));
		}

		ICollection Galvoza.Core.Media.ISourceTable.GetSources()
		{
			return GetSources();
		}

		void Galvoza.Core.Media.ISourceTable.AddSource(string name, IMediaSource source)
		{
			AddSource(GetLocalName(name), source);
		}
		void Galvoza.Core.Media.ISourceTable.RemoveSource(string name)
		{
			RemoveSource(GetLocalName(name));
		}

		#endregion
	}
}
