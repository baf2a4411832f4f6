/*
 * Runs one server's part in choosing a pool master, driven by a poll timer that fires each second.
 * On each tick the master sends its info, and any other member queries the master; once no master
 * info has arrived within PingTimeout, that member starts an election. A member that sees a vote
 * joins in with its own vote, which is its weighting plus a random fraction. It then tracks the
 * highest vote and its sender, and after ElectionTimeout takes that sender as master and raises
 * ElectedMaster or ElectedSlave. The timer and the message handlers change master state inside
 * SyncRoot.
 */
using System;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Discovery;
using System.Globalization;
using System.Net;
using System.Threading;

namespace JaldeMex.CCTV.ServerPool
{
    /// <summary>
    /// Defines a member of a server pool that considers itself a server. A server pool
    /// member also participates in an election to determine the master of the group
    /// if the master dies.
    /// </summary>
    public class RCPoolServer : RCPoolBase
    {
        /// <summary>
        /// Handlers are stored by name through the base class and raised from this class with
        /// CallEventAsync.
        /// </summary>
        public event EventHandler ElectedMaster
        {
            add { AddHandler(ElectedMasterEvent, value); }
            remove { RemoveHandler(ElectedMasterEvent, value); }
        }

        public event EventHandler ElectedSlave
        {
            add { AddHandler(ElectedSlaveEvent, value); }
            remove { RemoveHandler(ElectedSlaveEvent, value); }
        }

        public event EventHandler Election
        {
            add { AddHandler(ElectionEvent, value); }
            remove { RemoveHandler(ElectionEvent, value); }
        }

        public event EventHandler MasterChanged
        {
            add { AddHandler(MasterChangedEvent, value); }
            remove { RemoveHandler(MasterChangedEvent, value); }
        }

        /// <summary>
        /// Only the current master stores a new value and sends it as an update. On other members
        /// the set is ignored, and the value instead comes from received master info.
        /// </summary>
        public string MasterInfo
        {
            get { return m_masterInfo; }
            set
            {
                using(SyncRoot.Enter())
                {
                    if(m_masterInfo != value && IsMaster)
                    {
                        m_masterInfo = value;
                        SendCommand(MasterInfoUpdate, m_masterInfo, null);
                    }
                }
            }
        }

        /// <summary>
        /// The poll period is half of this, so a timeout at the 2 s minimum spans about two ticks.
        /// </summary>
        public static readonly TimeSpan MinTimeout = TimeSpan.FromMilliseconds(2000);

        private const string ElectionEvent = "Election";
        private const string ElectedMasterEvent = "ElectedMaster";
        private const string ElectedSlaveEvent = "ElectedSlave";
        private const string MasterChangedEvent = "MasterChanged";

        private Timer m_pollTimer;
        private string m_masterInfo;
        private int m_weighting = 0;
        private IPEndPoint m_masterAddr;
        private Guid m_masterID;
        /// <summary>
        /// Starts at construction, so a new member waits a full PingTimeout for master info before
        /// it starts an election.
        /// </summary>
        private DateTime m_lastPingReceived = DateTime.UtcNow;
        private DateTime m_electionStarted;
        private bool m_inElection;
        private double m_highestVote;
        private IPEndPoint m_currentWinner;
        /// <summary>
        /// Lets a tick return at once while an earlier tick still holds it.
        /// </summary>
        private SimpleMutex m_pollMutex = new SimpleMutex();
        private Random m_random = new Random();

        private TimeSpan m_pingTimeout = MinTimeout;
        private TimeSpan m_electionTimeout = MinTimeout;


        public RCPoolServer(Guid poolID, IPEndPoint multicast, IPEndPoint localEndpoint, int multicastTtl, string name) :
            base(poolID, multicast, localEndpoint, multicastTtl, name)
        {
            // The first tick comes after 1000 ms and then every 1000 ms. The period stays fixed
            // whatever PingTimeout or ElectionTimeout are set to.
            m_pollTimer = new Timer(OnPollTimer, null, 
                (int)MinTimeout.TotalMilliseconds / 2, 
                (int)MinTimeout.TotalMilliseconds / 2);
        }

        public int Weighting
        {
            get { return m_weighting; }
            set { m_weighting = value; }
        }
        
        public IPAddress MasterAddress
        {
            get
            {
                using(SyncRoot.Enter())
                    return m_masterAddr == null ? null : m_masterAddr.Address;
            }
        }
        
        private bool IsMaster
        {
            // False while no master is known, because m_masterAddr is then null.
            get { return LocalAddress.Equals(m_masterAddr); }
        }

        public TimeSpan PingTimeout
        {
            get { return m_pingTimeout; }
            set
            {
                // Each timeout is checked against MinTimeout before it is stored.
                ParamCheck.GreaterThan(value, MinTimeout);
                m_pingTimeout = value;
            }
        }

        public TimeSpan ElectionTimeout
        {
            get { return m_electionTimeout; }
            set
            {
                ParamCheck.GreaterThan(value, MinTimeout);
                m_electionTimeout = value;
            }
        }

        private void OnPollTimer(Object /* ignored */ state)
        {
            if (!m_pollMutex.Acquire())
            {
                LOG.DEBUG(true, "Already polling");
                return;
            }

            using(SyncRoot.Enter())
            {
                if(IsDisposed)
                {
                    LOG.WARN(true, "Election has been disposed");
                    return;
                }
                try
                {
                    // The master only announces itself and does no timeout checks of its own.
                    if(IsMaster)
                    {
                        SendCommand(MasterInfoMsg, m_masterInfo, null);
                        return;
                    }

                    // Before any master info arrives m_masterAddr is null, so the query below goes
                    // out with no destination.
                    if(!m_inElection)
                    {
                        // With a 2 s timeout and the last master info at time t, a tick at t + 2.5
                        // s finds t + 2 s already past and starts an election.
                        if(m_lastPingReceived.Add(m_pingTimeout) < DateTime.UtcNow)
                        {
                            LOG.WARN(true, "Lost contact with master so starting election");
                            StartElection();
                            return;
                        }
                        // poke the master regularly
                        SendCommand(MasterQuery, null, m_masterAddr);
                        return;
                    }
                    LOG.DEBUG(true, "In election");
                    // The window is measured from the latest StartElection call, so a restart
                    // during an election extends it.
                    if(m_electionStarted.Add(m_electionTimeout) < DateTime.UtcNow)
                    {
                        LOG.DEBUG(true, "Election has finished");
                        // The winner is the sender of the highest vote heard, this member
                        // included. It is never null because StartElection seeds it with
                        // LocalAddress.
                        m_masterAddr = m_currentWinner;
                        m_inElection = false;
                        if(IsMaster)
                        {
                            LOG.INFO(true, "Elected master");
                            SendCommand(MasterInfoMsg, m_masterInfo, null);
                            CallEventAsync(ElectedMasterEvent);
                        }
                        else
                        {
                            LOG.INFO(true, "Elected Slave");
                            CallEventAsync(ElectedSlaveEvent);
                        }
                    }
                }
                finally
                {
                    m_pollMutex.Release();
                }
            }
        }

        protected override void HandleMasterQuery(RCDiscoveryCmd cmd)
        {
            using(SyncRoot.Enter())
            {
                if(IsMaster)
                {
                    // Replies only to the member that asked.
                    SendCommand(MasterInfoMsg, m_masterInfo, cmd.FromAddress);
                }
            }
        }

        protected override void HandleElectionVote(RCDiscoveryCmd cmd)
        {
            using(SyncRoot.Enter())
            {
                LOG.DEBUG(true, "Received an election vote: {0}", cmd.CommandData);
                // A vote from another member pulls this one into the election, and its own vote is
                // cast before the incoming vote is compared.
                if(!m_inElection)
                {
                    LOG.DEBUG(true, "Starting a new election");
                    StartElection();
                }
                // The vote text is formatted with the invariant culture on the sender and is parsed
                // here the same way. A vote that is not a number is ignored.
                double vote;
                if(!double.TryParse(cmd.CommandData, NumberStyles.Float, CultureInfo.InvariantCulture, out vote))
                {
                    LOG.WARN(true, "Ignoring unreadable election vote: {0}", cmd.CommandData);
                    return;
                }
                // The comparison is strict, so on an exact tie the vote seen first keeps the win.
                // Votes from weighting 2 fall in [2,3) and always beat weighting 1 votes in [1,2).
                if(vote > m_highestVote)
                {
                    m_highestVote = vote;
                    m_currentWinner = cmd.FromAddress;
                }
            }
        }

        protected override void HandleMasterInfoUpdate(RCDiscoveryCmd cmd)
        {
            // Updates sent when the master changes its info are handled the same way as the
            // periodic info.
            HandleMasterInfo(cmd);
        }

        protected override void HandleMasterInfo(RCDiscoveryCmd cmd)
        {
            using(SyncRoot.Enter())
            {
                // Info from another member while this one is master means there are two masters.
                // This member restarts the election, and its vote draws in members not already in
                // one.
                if(IsMaster)
                {
                    LOG.WARN(true, "Multiple masters detected, starting election");
                    StartElection();
                    return;
                }

                // The change counts only when the sender's address or service ID differs. The ping
                // time and info are refreshed either way, which keeps the poll from starting an
                // election.
                bool changed = !cmd.FromAddress.Equals(m_masterAddr);
                changed |= !cmd.FromServiceID.Equals(m_masterID);

                m_masterAddr = cmd.FromAddress;
                m_masterID = cmd.FromServiceID;
                m_lastPingReceived = DateTime.UtcNow;
                m_masterInfo = cmd.CommandData;

                if(changed)
                {
                    LOG.INFO(true, "Master with info {0} is now at {1}", m_masterInfo, cmd.FromAddress);
                    CallEventAsync(MasterChangedEvent);
                }
            }
        }

        /// <summary>
        /// The timer is disposed only on explicit disposal, and the base class is disposed even if
        /// that step throws.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if(isDisposing)
                {
                    m_pollTimer.Dispose();
                    m_pollTimer = null;
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        public void StartElection()
        {
            using(SyncRoot.Enter())
            {
                LOG.INFO(true, "Starting an election or switching into election mode.");
                // Clearing the master makes IsMaster false, so each tick takes the election branch
                // until the window closes.
                m_inElection = true;
                m_electionStarted = DateTime.UtcNow;
                m_masterAddr = null;
                m_masterID = Guid.Empty;
                m_currentWinner = LocalAddress;
                // NextDouble lies in [0,1), so the weighting sets the rank and the fraction only
                // separates members with equal weightings.
                m_highestVote = m_weighting + m_random.NextDouble();
                LOG.INFO(true, "Sending election vote: {0}", m_highestVote);
                // The "R" format keeps the exact double, so receivers compare the same value that
                // was stored here.
                SendCommand(ElectionVote, m_highestVote.ToString("R", CultureInfo.InvariantCulture), null);
                CallEventAsync(ElectionEvent);
            }
        }
    }
}
