/*
 * Handles access commands under "/deerpark" by creating and registering Deerpark media sources.
 * These are MJPEG sources built from a configuration file or from unicast or multicast UDP
 * addresses, and MP4 encoded-file sources; h222Transport commands are instead forwarded to
 * "/calder" through the router. Each source-creating method checks for an existing source, builds
 * the new one and registers it while holding SyncRoot. The file and multicast start handlers then
 * poll GetSource on the access target every 250 ms until the source appears or the wait runs out.
 * Stop commands on the MJPEG and MP4 routes succeed without doing anything, and the ISourceTable
 * members convert names with GetLocalName before using the base table.
 */
using System;
using System.Collections;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Shared;

namespace Galvoza.Deerpark
{
	/// <summary>
	/// Access layer for Deerpark sources.
	/// </summary>
	internal class DeerparkAccess : AccLayerBase, ISourceTable
	{
		/// <summary>
		/// Number of 250 ms polls the MP4 and multicast start handlers make for the new source; 80
		/// polls give a wait of about 20 seconds.
		/// </summary>
		private static int SOURCE_WAIT_TIME = 80;		

		/// <summary>
		/// Passes "/deerpark" as this layer's path to the base access layer.
		/// </summary>
		public DeerparkAccess() : base("/deerpark")
		{
		}

		/// <summary>
		/// Wrapper for GetSource which tries to start the source if it is not already running
		/// </summary>
		/// <param name="name">source to retrieve</param>
		/// <returns></returns>
		private BaseMedSrc GetSourceRef(string name)
		{
			BaseMedSrc source = null;
			// The source is returned only when it is found and its Start returns true. A source
			// whose Start returns false or throws is removed from the table under the local form
			// of its SourceName, so later lookups by that name find nothing, and null is returned.
			source = GetSource(name) as BaseMedSrc;
			if (source != null)
			{
				try
				{
					LOG.INFO_SDK("Starting source '{0}'", name);
					if (source.Start()) return source;
					RemoveSource(GetLocalName(source.SourceName));
				}
				catch
				{
					//clean up
					RemoveSource(GetLocalName(source.SourceName));
				}
			}
			return null;
		}

		/// <summary>
		/// Reads a name=value file line by line into a list of string arrays split on '='; a line
		/// "vprmi=5" becomes {"vprmi","5"}, and extra '=' signs give extra fields. Reading stops at
		/// end of file or after the first line whose first field is empty, such as a blank line,
		/// whose one-element array is still added; an empty file gives an empty list.
		/// </summary>
		protected ArrayList GetFileConfiguration(string strFilePath)
		{
			System.IO.FileStream fs = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			string[] aValues = null;
			ArrayList outputList = new ArrayList();
			string readLine = null;
			System.IO.StreamReader sr = new System.IO.StreamReader(fs);

			do
			{
				readLine = sr.ReadLine();
				if (readLine != null) aValues = readLine.Split('=');
				if (aValues != null)
				{
					outputList.Add(aValues);
				}
			}
			while ((readLine != null) && (aValues != null && (aValues[0] != "")));
			sr.Close();
			fs.Close();

			return outputList;
		}

		private AccResp MJPEGStartFileTransport(AccCmd cmd, string filePath)
		{
			MJPEGSource fileSrc = null;
			// The existence checks, creation and registration all run under SyncRoot, so
			// concurrent calls of this method cannot both pass the checks and add a source.
			lock (SyncRoot)
			{
				// An existing source under the access target counts as success, so repeating a
				// start command returns success without creating another source.
				IMediaSource existingSource = GetSource(cmd.AccessTarget);
				if (existingSource != null)
				{
					return new AccResp(cmd);
				}

				// GetSourceRef also tries to start a source already registered under the command
				// target's local name. Only when that start succeeds is the request refused;
				// otherwise that entry has been removed and a new source is built.
				if (GetSourceRef(GetLocalName(cmd.CommandTarget)) != null)
				{
					return new AccResp(cmd, false, "Transport source already started");
				}

				//read configuration from the file
				ArrayList configInfo = GetFileConfiguration(filePath);
				fileSrc = new MJPEGSource(cmd.CommandTarget, filePath, configInfo, this);
				// The source is started before it is added, so one that fails to start is disposed
				// and never enters the table.
				if (!fileSrc.Start())
				{
					try
					{
						return new AccResp(cmd, false, "Failed to start source");
					}
					finally
					{
						// Dispose runs after the failure response has been built, and any
						// exception it throws is swallowed so the caller still gets that response.
						try{fileSrc.Dispose();}catch{}
					}
				}

				AddSource(GetLocalName(cmd.CommandTarget), fileSrc);
				return new AccResp(cmd);
			}
		}
        
        [AccHandler("start", "/mjpeg/file/*")]
        [AccHandler("stop", "/mjpeg/file/*")]
		private AccResp MJPEGFileVideo(AccCmd cmd)
		{
            if (cmd.Name.ToLower() == "stop")
            {
                return new AccResp(cmd, true, "No action performed");
            }

            ResPath accPath = new ResPath(cmd.AccessTarget);			
            // For a target such as "/mjpeg/file/X", the segment at index 2 (X) is taken as the
            // configuration file path.
            string filePath = accPath[2];

			AccResp cmdResp = MJPEGStartFileTransport(cmd, filePath);
            if (!cmdResp.Success)
            {
                return cmdResp;
            }

            //wait for source to start
            for (int i = 0; i < 100; ++i)
            {
                // Polls up to 100 times at 250 ms, about 25 seconds, for the source under the
                // access target; SyncRoot is not held while sleeping.
                if (GetSource(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }
                System.Threading.Thread.Sleep(250);
            }
            return new AccResp(cmd, false, "Failed to start source");
        }
        
        [AccHandler("start", "/mp4/file/*/*")]
        [AccHandler("start", "/mp4/file/*/*/*/source/*")]
        [AccHandler("stop", "/mp4/file/*/*")]
        [AccHandler("stop", "/mp4/file/*/*/*/source/*")]
		private AccResp EncodedFileSourceStart(AccCmd cmd)
		{
            if (cmd.Name.ToLower() == "stop")
            {
                return new AccResp(cmd, true, "No action performed");
            }
			ResPath accPath = new ResPath(cmd.AccessTarget);
			// Four to seven hops covers both routes: "/mp4/file/a/b" has 4 hops and
			// "/mp4/file/a/b/c/source/d" has 7.
			if (accPath.HopCount < 4 || accPath.HopCount > 7) return new AccResp(cmd, false, "Invalid target path");
			string filePath = accPath[2];

			LOG.INFO_SDK("Opening encoded file {0}", filePath);

			AccResp cmdResp = EncodedFileStartTransport(cmd, filePath);
            if (!cmdResp.Success)
            {
                return cmdResp;
            }

            //wait for source to start
            for (int i = 0; i < SOURCE_WAIT_TIME; ++i)
            {
                // Same polling as the MJPEG file handler, but bounded by SOURCE_WAIT_TIME instead
                // of 100.
                if (GetSource(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }
                System.Threading.Thread.Sleep(250);
            }
            return new AccResp(cmd, false, "Failed to start source");
        }

		private AccResp EncodedFileStartTransport(AccCmd cmd, string filePath) 
		{
			// The EncodedFileSrc is registered without a call to Start here; the calling handler
			// then polls GetSource on the access target.
			EncodedFileSrc fileSrc = null;
			ResPath tPath = new ResPath(cmd.CommandTarget);
            lock (SyncRoot)
            {
                IMediaSource existingSource = GetSource(cmd.AccessTarget);
                if (existingSource != null)
                {
                    return new AccResp(cmd);
                }

                //get the source name without the filename & source
                string strSrc = tPath.SubPath(0, 5);
                // A source already registered under this five-hop prefix of the command target is
                // first restarted through GetSourceRef. If that start succeeds the request is
                // refused; if it fails, the entry has been removed and creation goes on.
                if (GetSourceRef(GetLocalName(strSrc)) != null)
                {
                    return new AccResp(cmd, false, "Source already started!");
                }

                // The format hop at index 1 of the command target accepts "mp4", "mp4a" or "mp4v"
                // in any case, all mapped to FileFormat.MP4. Any other value fails before a source
                // is created.
                string strFormat = tPath[1];
                FileFormat subType;
                switch (strFormat.ToLower())
                {
                    case "mp4a":
                    case "mp4v":
                    case "mp4":
                        subType = FileFormat.MP4;
                        break;
                    default:
                        return new AccResp(cmd, false, "Invalid File Format Specified!");
                }
                
                // fiFREmulation defaults to true and recUtcStartTime to DateTime.MinValue when the
                // command has no parameter of that name with the expected type.
                bool fiFREmulation = true;
                if (cmd.HasParam("fiFREmulation", typeof(bool)))
                {
                    fiFREmulation = (bool)cmd["fiFREmulation"];
                }

                DateTime recUtcStartTime = DateTime.MinValue;
                if (cmd.HasParam("recUtcStartTime", typeof(DateTime)))
                {
                    recUtcStartTime = (DateTime)cmd["recUtcStartTime"];
                }

                fileSrc = new EncodedFileSrc(strSrc, filePath, (int)subType,
                    MediaMajorType.MMT_VIDEO, 0, fiFREmulation, 0, this, recUtcStartTime);

                // Added under the local name of the same five-hop prefix that the check above
                // looks up.
                AddSource(GetLocalName(strSrc), fileSrc);
            }

            return new AccResp(cmd);
		}

        [AccHandler("start", "/unicast/*/video/source/mjpeg")]
        [AccHandler("stop", "/unicast/*/video/source/mjpeg")]
        private AccResp MJPEGUnicastVideo(AccCmd cmd)
        {
            if (cmd.Name.ToLower() == "stop")
            {
                return new AccResp(cmd, true, "No action performed");
            }
            ResPath accPath = new ResPath(cmd.AccessTarget);
            // The access target needs at least five hops. Index 1 must parse to a NetNode whose
            // IsLocal is true; it becomes the local address, and no remote address is given.
            if (accPath.HopCount < 5)
            {
                return new AccResp(cmd, false, "Invalid target path");
            }

            NetNode local = new NetNode(accPath[1]);
            if (!local.IsLocal)
            {
                return new AccResp(cmd, false, "Not a local address");
            }
            return MJPEGStart(cmd, local, null);            
        }

        private AccResp MJPEGStart(AccCmd cmd, NetNode local, NetNode remote)
        {
            // The source is registered under the access target inside the lock and then started
            // outside it; a failed start disposes it and reports failure.
            MJPEGSource src = null;
            lock(SyncRoot)
            {
                //check if a source already exists
                if(GetSourceRef(cmd.AccessTarget) != null)
                    return new AccResp(cmd);
                //check for additional configuration strings
                ArrayList configInfo = new ArrayList();
                // Every command parameter whose name starts with "Deerpark" becomes a key/value
                // pair with its first nine characters removed, so "Deerpark.vprmi" with value 5
                // gives {"vprmi","5"}. Such names need at least nine characters, or Substring
                // throws.
                foreach(AccParam param in cmd.Params)
                {
                    if(param.Name.StartsWith("Deerpark"))
                    {
                        string confString = param.Name.Substring(9,param.Name.Length - 9);
                        configInfo.Add(new string[] {confString,param.Value.ToString()});
                    }
                }
                src = new MJPEGSource(cmd.CommandTarget, local, remote, configInfo, this);
                AddSource(cmd.AccessTarget,src);
            }
            if (!src.Start())
            {
                try
                {
                return new AccResp(cmd, false, "Failed to start source");
                }
                finally
                {
                    // Exceptions from Dispose are swallowed so the failure response is still
                    // returned.
                    try{src.Dispose();}catch{}
                }
            }
            return new AccResp(cmd);
        }
        [AccHandler("start", "/multicast/*/*/video/source/mjpeg")]
        [AccHandler("start", "/multicast/*/video/source/mjpeg")]
        [AccHandler("stop", "/multicast/*/*/video/source/mjpeg")]
        [AccHandler("stop", "/multicast/*/video/source/mjpeg")]
        private AccResp MjpegMcastVideo(AccCmd cmd)
        {
            if (cmd.Name.ToLower() == "stop")
            {
                return new AccResp(cmd, true, "No action performed");
            }
            NetNode localNode = null;
            NetNode remoteNode = null;
            ResPath accPath = new ResPath(cmd.AccessTarget);

            // Two shapes are accepted. Index 1 is either a local address followed by a multicast
            // group at index 2, or index 1 is itself the multicast group and no local address is
            // given.
            if (accPath.HopCount < 5)
            {
                return new AccResp(cmd, false, "Invalid target path");
            }
            
            NetNode local = new NetNode(accPath[1]);
            if (local.IsLocal)
            {
                localNode = local;
                // A second hop that fails to parse or is not multicast leaves no remote address,
                // and the request then fails below.
                try
                {
                    remoteNode = new NetNode(accPath[2]);
                    if (!remoteNode.IsMulticast)
                        remoteNode = null;
                }
                catch(Exception e)
                {
                    LOG.WARN("Failed to parse rem address", e);
                    remoteNode = null;
                }
            }
            else if (local.IsMulticast)
            {
                remoteNode = local;
            }
            if (remoteNode == null)
            {
                return new AccResp(cmd, false, "Need a multicast address");
            }
            // A local port of 0 passes; otherwise it must equal the group port, so 5000 with 5000
            // passes and 5000 with 6000 fails.
            if (localNode != null
                && localNode.Port != 0 && localNode.Port != remoteNode.Port)
            {
                return new AccResp(cmd, false, "Local and remote ports must match");
            }
            
            AccResp cmdResp = MJPEGStart(cmd, localNode, remoteNode);
            if (!cmdResp.Success)
            {
                return cmdResp;
            }

            //wait for source to start
            for (int i = 0; i < SOURCE_WAIT_TIME; ++i)
            {
                // Same SOURCE_WAIT_TIME polling as the MP4 handler.
                if (GetSource(cmd.AccessTarget) != null)
                {
                    return new AccResp(cmd);
                }
                System.Threading.Thread.Sleep(250);
            }
            return new AccResp(cmd, false, "Failed to start source");
        }

        [AccHandler("start", "/h222Transport/unicast/*")]
        [AccHandler("stop", "/h222Transport/unicast/*")]
        private AccResp H222UnicastVideo(AccCmd cmd)
        {
            // Start and stop are both forwarded by name to the same target prefixed with
            // "/calder", and that response is returned unchanged.
            ResPath accPath = new ResPath(cmd.AccessTarget);
            string target = "/calder" + cmd.AccessTarget;
            AccResp response = Router.SendCommand(cmd.Name, target);
            return response;
        }

        [AccHandler("start", "/h222Transport/multicast/*/*")]
        [AccHandler("stop", "/h222Transport/multicast/*/*")]
        private AccResp H222McastVideo(AccCmd cmd)
        {
            // Same forwarding as the unicast handler, for the multicast h222Transport targets.
            ResPath accPath = new ResPath(cmd.AccessTarget);
            string target = "/calder" + cmd.AccessTarget;
            AccResp response = Router.SendCommand(cmd.Name, target);
            return response;
        }

		public override IMediaSource GetMediaSource(string target)
		{
			// h222Transport sources are looked up through the router under the "/calder" prefix;
			// every other target uses the base lookup.
			if(target.StartsWith("/h222Transport"))
			{
				return Router.GetMediaSource("/calder" + target);
			}
			else
			{
				return base.GetMediaSource(target);
			}
		}
		#region ISourceTable Members

		IMediaSource ISourceTable.GetSource(string name)
		{
			// Each ISourceTable member converts the given name with GetLocalName before calling
			// the matching base-table method.
			return GetSource(GetLocalName(name));
		}

		System.Collections.ICollection ISourceTable.GetSources()
		{
			// The source collection is returned without any name conversion.
			return GetSources();
		}

		void ISourceTable.AddSource(string name, IMediaSource source)
		{
			AddSource(GetLocalName(name), source);
		}

		void ISourceTable.RemoveSource(string name)
		{
			RemoveSource(GetLocalName(name));
		}

		#endregion
	}
}
