using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A tag marking a point in a recording or a playback: its time, who made it, its type and
    /// either plain text data or typed tag information (RCRecTagDataBase).
    /// </summary>
    [Serializable]
    public sealed class RCRecTag : RCObject
    {
        DateTime m_timestampUtc;
        DateTime m_createdUtc;
        string m_userID;
        string m_tagType;
        string m_data;
        RCRecTagDataBase m_tagInfo;
        IRCClip m_clip;
        bool m_isRecTag;

        /// <summary>
        /// Creates a tag holding text data.
        /// </summary>
        /// <param name="timestampUtc">Point in the recording the tag marks</param>
        /// <param name="createdUtc">When the tag was made</param>
        /// <param name="userID">User who made it, may be null</param>
        /// <param name="tagType">Tag type</param>
        /// <param name="data">Tag text</param>
        /// <param name="clip">Clip or recording tagged (RCRecClip or RCDevRec)</param>
        /// <param name="isRecTag">True when made while recording, false during playback</param>
        public RCRecTag(DateTime timestampUtc, DateTime createdUtc, string userID, string tagType, string data,
            IRCClip clip, bool isRecTag)
        {
            ParamNotNull(clip);

            m_timestampUtc = timestampUtc;
            m_createdUtc = createdUtc;
            m_userID = userID;
            m_tagType = tagType;
            m_data = data;
            m_clip = clip;
            m_isRecTag = isRecTag;
        }

        /// <summary>
        /// Creates a tag holding typed tag information (event or gap); its text data is empty.
        /// </summary>
        public RCRecTag(DateTime timestampUtc, DateTime createdUtc, string userID, string tagType,
            RCRecTagDataBase tagInfo, IRCClip clip, bool isRecTag)
            : this(timestampUtc, createdUtc, userID, tagType, String.Empty, clip, isRecTag)
        {
            m_tagInfo = tagInfo;
        }

        /// <summary>
        /// Gets the point in the recording the tag marks
        /// </summary>
        public DateTime TimestampUTC
        {
            get { return m_timestampUtc; }
        }

        /// <summary>
        /// Gets when the tag was made
        /// </summary>
        public DateTime CreatedUTC
        {
            get { return m_createdUtc; }
        }

        public string UserID
        {
            get { return m_userID; }
        }

        public string TagType
        {
            get { return m_tagType; }
        }

        public string Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Gets the typed tag information, or null for a text tag
        /// </summary>
        public RCRecTagDataBase TagInformation
        {
            get { return m_tagInfo; }
        }

        /// <summary>
        /// Gets the clip or recording tagged
        /// </summary>
        public IRCClip Clip
        {
            get { return m_clip; }
        }

        /// <summary>
        /// Gets if the tag was made while recording (rather than during playback)
        /// </summary>
        public bool IsRecTag
        {
            get { return m_isRecTag; }
        }
    }
}
