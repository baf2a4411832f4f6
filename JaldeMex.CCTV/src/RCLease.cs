using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A claim on a resource that allows only a limited number of users at once. A lease on
    /// such a resource expires unless it is renewed before ExpiryUtc.
    /// </summary>
    [Serializable]
    public sealed class RCLease : RCObject
    {
        /// <summary>
        /// How long a lease holds from its grant or last renewal.
        /// </summary>
        static readonly TimeSpan sm_leasePeriod = TimeSpan.FromSeconds(30);

        string m_leaseID;
        string m_resourceID;
        bool m_expires;
        DateTime m_expiryUtc;

        /// <summary>
        /// Creates a new lease on a resource; it expires only when the resource requires a lease.
        /// </summary>
        public RCLease(IRCResource resource)
        {
            ParamNotNull(resource);
            m_leaseID = GetNewID();
            m_resourceID = resource.ResourceID;
            m_expires = resource.RequiresLease;
            m_expiryUtc = m_expires ? DateTime.UtcNow + sm_leasePeriod : DateTime.MaxValue;
        }

        /// <summary>
        /// Renews a lease: same lease and resource, expiry a full period from now.
        /// </summary>
        public RCLease(RCLease existing)
        {
            ParamNotNull(existing);
            m_leaseID = existing.m_leaseID;
            m_resourceID = existing.m_resourceID;
            m_expires = existing.m_expires;
            m_expiryUtc = m_expires ? DateTime.UtcNow + sm_leasePeriod : DateTime.MaxValue;
        }

        public string LeaseID
        {
            get { return m_leaseID; }
        }

        public string ResourceID
        {
            get { return m_resourceID; }
        }

        /// <summary>
        /// Gets if the lease runs out at ExpiryUtc unless renewed
        /// </summary>
        public bool Expires
        {
            get { return m_expires; }
        }

        public DateTime ExpiryUtc
        {
            get { return m_expiryUtc; }
        }
    }
}
