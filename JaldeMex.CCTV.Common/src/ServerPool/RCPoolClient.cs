using System;
using System.Net;

using JaldeMex.CCTV.Discovery;


namespace JaldeMex.CCTV.ServerPool
{
	/// <summary>
	/// Enables 'client' pooling operations.
	/// </summary>
	/// <remarks>
	/// All public members of this class are thread-safe.
	/// </remarks>
	public class RCPoolClient : RCPoolBase
	{
		/// <summary>
		/// Constructs using the specified pool identifier and multicast address for discovery.
		/// </summary>
		/// <param name="poolID">Identifier for the pool.</param>
		/// <param name="multicast">Multicast socket to use for multicast discovery (NOTE: must not be a 'local'- address)</param>
		/// <param name="localEndpoint">Local address to bind the unicast datagram socket to</param>
		/// <param name="multicastTtl">Multicast TTL for multicast packets sent by this pool</param>
		/// <param name="name">User-defined name for the pool - for logging purposes only</param>
		/// <exception cref="System.SocketException">Thrown if local or multicast sockets could not be created or bound.</exception>
		/// <exception cref="System.ArgumentException">Thrown if local address and multicast address are equal.</exception>
		public RCPoolClient(Guid poolID, IPEndPoint multicast, IPEndPoint localEndpoint, int multicastTtl, string name)
			: base(poolID, multicast, localEndpoint, multicastTtl, name)
		{
			m_endpointID = Guid.NewGuid();
		}


		#region Overrides
		/// <summary/>
		protected override void HandleElectionVote(RCDiscoveryCmd cmd)
		{
			using(SyncRoot.Enter())
			{
				LOG.DEBUG(true, "Received an election vote");

				if(!m_inElection)
				{
					//no master set
					m_inElection = true;
					m_masterAddr = null;
					m_masterID = Guid.Empty;
					m_masterInfo = null;

					//event
					CallEventAsync(ElectionEvent);
				}
			}
		}

		/// <summary/>
		protected override void HandleMasterInfo(RCDiscoveryCmd cmd)
		{
			using(SyncRoot.Enter())
			{
				m_inElection = false;

				bool masterChanged = !cmd.FromAddress.Equals(m_masterAddr) || !cmd.FromServiceID.Equals(m_masterID);
				if(masterChanged)
				{
					m_masterAddr = cmd.FromAddress;
					m_masterID = cmd.FromServiceID;
					m_masterInfo = cmd.CommandData;

					LOG.INFO(true, "Master has changed to {0} with info '{1}'", m_masterAddr, m_masterInfo);

					//event
					CallEventAsync(MasterChangedEvent);
				}
			}
		}

		/// <summary/>
		protected override void HandleMasterQuery(RCDiscoveryCmd cmd) { /* not concerned if server has a master or not */ }

		/// <summary/>
		protected override void HandleMasterInfoUpdate(RCDiscoveryCmd cmd)
		{
			using(SyncRoot.Enter())
			{
				//lets not mess with things when we know we're in an election...
				if(m_inElection)
				{
					LOG.WARN(true, "Received info update while in election, discarding");
					return;
				}

				bool masterChanged = !cmd.FromAddress.Equals(m_masterAddr) || !cmd.FromServiceID.Equals(m_masterID);
				if(masterChanged)
				{
					//we didn't know our master (but this should be followed by a masterinfo msg shortly; but handle it anyway)
					HandleMasterInfo(cmd);
				}
				else if(m_masterInfo != cmd.CommandData)
				{
					LOG.DEBUG(true, "Master info has been updated");

					m_masterInfo = cmd.CommandData;
					CallEventAsync(MasterInfoUpdatedEvent);
				}
					
			}
		}
		#endregion

		#region Public Members
		/// <summary/>
		public void FindMaster()
		{
			using(SyncRoot.Enter())
			{
				SendCommand(MasterQuery, null, null);
			}
		}

		/// <summary/>
		public bool HasMaster
		{
			get
			{
				using(SyncRoot.Enter())
				{
					return !InElection && m_masterAddr != null;
				}
			}
		}

		/// <summary/>
		public IPAddress MasterAddress
		{
			get
			{
				using(SyncRoot.Enter())
				{
					if(!HasMaster) return null;
					return m_masterAddr.Address;
				}
			}
		}

		/// <summary/>
		public string MasterInfo
		{
			get
			{
				using(SyncRoot.Enter())
				{
					if(!HasMaster) return null;
					return m_masterInfo;
				}
			}
		}


		/// <summary/>
		public bool InElection
		{
			get
			{
				using(SyncRoot.Enter())
				{
					return m_inElection;
				}
			}
		}

		/// <summary>
		/// Raised when pool has started a new election - NOTE: events are raised asynchronously.
		/// </summary>
		public event EventHandler Election { add { AddHandler(ElectionEvent, value); } remove { RemoveHandler(ElectionEvent, value); } }

		/// <summary>
		/// Raised when the pool master has changed - NOTE: events are raised asynchronously.
		/// </summary>
		public event EventHandler MasterChanged { add { AddHandler(MasterChangedEvent, value); } remove { RemoveHandler(MasterChangedEvent, value); } }

		/// <summary>
		/// Raised when the pool master has updated its info - NOTE: events are raised asynchronously.
		/// </summary>
		public event EventHandler MasterInfoUpdated { add { AddHandler(MasterInfoUpdatedEvent, value); } remove { RemoveHandler(MasterInfoUpdatedEvent, value); } }

		#endregion

		#region Private Members
		private const string ElectionEvent = "Election";
		private const string MasterChangedEvent = "MasterChanged";
		private const string MasterInfoUpdatedEvent = "MasterInfoUpdated";
		private Guid m_endpointID;
		private IPEndPoint m_masterAddr;
		private Guid m_masterID;
		private bool m_inElection; //defaults to false

		private string m_masterInfo;
		#endregion
	}
}
