using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A playback of a device recording (RCDevRec), as RCRecPlay is of a recorder clip.
    /// </summary>
    [Serializable]
    public class RCDevPlayback : RCObject, IRCPlayback, IRCTarget, IRCResource
    {
        #region Private data

        private string m_playID;
        private string m_target;
        private RCDevRec m_recording;
        private RCParam[] m_params;

        #endregion

        /// <summary>
        /// Create the container for a playback of a recording.
        /// </summary>
        /// <param name="recording">The recording played</param>
        /// <param name="target">Where the playback stream is reached</param>
        /// <param name="playID">Unique ID for this playback</param>
        /// <param name="parameters">Parameters for the stream, may be null</param>
        public RCDevPlayback(RCDevRec recording, string target, string playID, RCParam[] parameters)
        {
            RCObject.ParamNotNull(recording);
            RCObject.ParamNotNullOrEmpty(target);
            RCObject.ParamNotNullOrEmpty(playID);

            m_recording = recording;
            m_target = target;
            m_playID = playID;
            m_params = parameters == null ? new RCParam[] { } : parameters.Clone() as RCParam[];
        }

        /// <summary>
        /// Read the playback's ID
        /// </summary>
        public string PlayID
        {
            get { return m_playID; }
        }

        /// <summary>
        /// Read the recording played
        /// </summary>
        public RCDevRec Recording
        {
            get { return m_recording; }
        }

        /// <summary>
        /// The recording as exposed through IRCPlayback
        /// </summary>
        IRCClip IRCPlayback.Clip
        {
            get { return m_recording; }
        }

        #region IRCTarget Members

        string IRCTarget.Target
        {
            get { return m_target; }
        }

        RCParam[] IRCTarget.Parameters
        {
            get { return m_params.Clone() as RCParam[]; }
        }

        #endregion

        #region IRCResource Members

        /// <summary>
        /// As RCRecPlay: no lease, any number of playbacks of a device at once.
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
            get { return m_recording.Device.DeviceID; }
        }

        string IRCResource.Name
        {
            get { return "Recording"; }
        }

        #endregion
    }
}
