using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// What a server asks of a login: the algorithm a password is hashed with and the cookie
    /// mixed into the hash (see RCPassHasher).
    /// </summary>
    [Serializable]
    public sealed class RCAuthInfo : RCObject
    {
        string m_hashAlgorithm;
        string m_hashCookie;

        /// <param name="hashAlgorithm">One of the RCPassHasher algorithms; null or empty when
        /// no login is needed</param>
        /// <param name="hashCookie">Cookie mixed into the hash</param>
        public RCAuthInfo(string hashAlgorithm, string hashCookie)
        {
            m_hashAlgorithm = hashAlgorithm;
            m_hashCookie = hashCookie;
        }

        public string HashAlgorithm
        {
            get { return m_hashAlgorithm; }
        }

        public string HashCookie
        {
            get { return m_hashCookie; }
        }

        /// <summary>
        /// Gets if a login must give credentials, that is if an algorithm is set
        /// </summary>
        public bool AuthRequired
        {
            get { return !string.IsNullOrEmpty(m_hashAlgorithm); }
        }
    }
}
