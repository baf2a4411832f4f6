using System;
using System.Collections;
using System.Collections.Generic;
using Galvoza.Core.Access;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media;

namespace Galvoza.Linlithgow
{
    /// <summary>
    /// Interface to linlithgow service.
    /// </summary>
    class LinlithgowAccess : AccLayerBase, ISourceTable
    {
        /// <summary>
        /// Create a new instance of this access layer.
        /// </summary>
        public LinlithgowAccess()
            : base("/linlithgow")
        {
        }

        /// <summary>
        /// Handle requests to start or stop a local source.
        /// </summary>
        /// <param name="cmd">The original access request.</param>
        /// <returns></returns>
        [AccHandler("start", "/*/*/video/source/*/*")]
        [AccHandler("start", "/*/video/source/*/*")]
        [AccHandler("stop", "/*/*/video/source/*/*")]
        [AccHandler("stop", "/*/video/source/*/*")]
        AccResp HandleLiveSource(AccCmd cmd)
        {
            //Sort out stopping first
            if (cmd.Name == "stop")
                return new AccResp(cmd);

            //Parse the target into component parts
            ResPath target = new ResPath(cmd.AccessTarget);

            //Check that there are enough hops
            if (target.HopCount < 5)
                return new AccResp(cmd, false, "Invalid target path");

            //Retreive the net node component from the reference
            NetNode sourceNode = null;
            // The source node is always the first hop; the hop count check above guarantees index
            // 0 exists.
            sourceNode = new NetNode(target[0]);

            NetNode destNode = null;
            // Six or more hops means the path carries a destination node in the second hop; with
            // exactly five there is none and destNode stays null.
            if (target.HopCount > (5))
            {
                // Only the destination must be on this machine; the source node may be remote.
                destNode = new NetNode(target[1]);
                //Check that the socket is local
                if (!destNode.IsLocal)
                    return new AccResp(cmd, false, "Not a local address!");

            }//if
            
            //Create the media source
            AccResp crtResp = CreateSource(cmd, destNode, sourceNode);
            // A failed creation response is passed back unchanged so its message reaches the
            // caller.
            if (!crtResp.Success)
                return crtResp;

            return new AccResp(cmd, true);
        }

        /// <summary>
        /// Create a new media source.
        /// </summary>
        /// <param name="cmd">The original access request.</param>
        /// <param name="local">Local/dest end of reference.</param>
        /// <param name="remote">Remote/source end of reference.</param>
        /// <returns>A response to the request.</returns>
        AccResp CreateSource(AccCmd cmd, NetNode local, NetNode remote)
        {
            return new AccResp(cmd);
        }

        /// <summary>
        /// Patterns are matched against the whole target; GetSourceRef decides whether the named
        /// source is held here.
        /// </summary>
        [AccHandler("startstream", "/*/*/*/video/source/*")]
        [AccHandler("startstream", "/*/*/video/source/*")]
        AccResp HandleSourceStart(AccCmd cmd)
        {
            //Is this our local source?
            if (GetSourceRef(cmd.AccessTarget) == null)
                return new AccResp(cmd, false, String.Format(
                    @"Cannot start source it does not exist: {0}", cmd.AccessTarget));

            // Any target that resolves to a held source is answered with a default response.
            return new AccResp(cmd);
        }

        /// <summary>
        /// Each table member maps the external name to a local one first, so lookups, adds and
        /// removals agree on the key.
        /// </summary>
        IMediaSource ISourceTable.GetSource(string name)
        {
            return GetSource(GetLocalName(name));
        }

        /// <summary>
        /// No name mapping is needed when returning every source.
        /// </summary>
        ICollection ISourceTable.GetSources()
        {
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
    }//LinlithgowAccess
}//Galvoza.Linlithgow
