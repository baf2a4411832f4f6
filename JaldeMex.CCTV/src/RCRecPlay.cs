using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A playback of a recorded clip.
    /// </summary>
    [Serializable]
    public class RCRecPlay : RCObject, IRCPlayback, IRCTarget, IRCResource
    {
        #region Private data

        private string m_playID;
        private string m_target;
        private RCRecClip m_clip;
        private string m_resourceID;
        private RCParam[] m_params;
        private bool m_isRemote;

        #endregion

        /// <summary>
        /// Create a remote playback in relation to the local one
        /// </summary>
        /// <param name="existing">The existing RC Rec Playback instance</param>
        /// <param name="serverIp">The ip address of the local server (the source of the mediastreaming)</param>
        /// <param name="port">The port to access streaming resources on the local server</param>
        /// <returns></returns>
        public static RCRecPlay MakeRemote(RCRecPlay existing, string serverIp, int port)
        {
            // An already remote playback is returned unchanged, so calling this again never adds
            // the stream prefix a second time.
            if (existing.m_isRemote)
                return existing;

            // The remote target wraps the local path. For example, local
            // "/recorder/video/source/C1/P1" with server "srv" and port 8554 becomes
            // "/mediastream/RTSP/TCP/srv:8554/video/source/recorder/video/source/C1/P1". The
            // resource ID and empty params come from the constructor.
            return new RCRecPlay(existing.PlayID, existing.Clip)
            {
                    m_target = String.Format(
                        "/mediastream/RTSP/TCP/{0}:{1}/video/source{2}",
                        serverIp, port, existing.m_target),
                        m_isRemote = true
            };
        }

        /// <summary>
        /// Create the container for a playback with id and that source.
        /// </summary>
        /// <param name="playID">Unique ID for this playback</param>
        /// <param name="clip">The input source</param>
        public RCRecPlay(string playID, RCRecClip clip)
        {
            RCObject.ParamNotNullOrEmpty(playID);
            RCObject.ParamNotNull(clip);

            m_playID = playID;
            m_clip = clip;
            m_isRemote = false;

            m_params = new RCParam[] { };

            // The resource ID is the clip's device ID, so every playback of one device reports the
            // same resource.
            m_resourceID = clip.Device.DeviceID;
            m_target = String.Format("/recorder/video/source/{0}/{1}", m_clip.ClipID, m_playID);
        }

        /// <summary>
        /// Read the playback's ID
        /// </summary>
        public string PlayID
        {
            get { return m_playID; }
        }

        /// <summary>
        /// Read the playback's clip
        /// </summary>
        public RCRecClip Clip
        {
            get { return m_clip; }
        }

        /// <summary>
        /// The clip as exposed through IRCPlayback
        /// </summary>
        IRCClip IRCPlayback.Clip
        {
            get { return m_clip; }
        }

        #region IRCPlayback Members

        /// <summary>
        /// Accessor for the target as a property
        /// </summary>
        string IRCTarget.Target
        {
            get { return m_target; }
        }

        /// <summary>
        /// Acessor for the target's parameters
        /// </summary>
        RCParam[] IRCTarget.Parameters
        {
            // A copy is returned, so callers cannot alter the stored parameter array.
            get { return m_params.Clone() as RCParam[]; }
        }

        #endregion

        #region IRCResource Members

        /// <summary>
        /// No lease is required and the count is unbounded, so any number of playbacks of a device
        /// can run at once.
        /// </summary>
        int IRCResource.MaxLeaseCount
        {
            get { return int.MaxValue; }
        }

        bool IRCResource.RequiresLease
        {
            get { return false; }
        }

        string IRCResource.ResourceID
        {
            get { return m_resourceID; }
        }

        string IRCResource.Name
        {
            get { return "Recording"; }
        }

        #endregion
    }
}
