using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

using JaldeMex.CCTV.Discovery;

using Galvoza.NetMedEx.Utility;



namespace JaldeMex.CCTV.ServerPool
{
	/// <summary>
	/// Base class for both master and client Pool service elements.
	/// </summary>
	public abstract class RCPoolBase : RCDiscoveryBase, IRCDiscoverable
	{

		/// <summary>
		/// Constructs using the specified pool identifier and multicast address for discovery.
		/// </summary>
		/// <param name="poolID">Identifier for the pool.</param>
		/// <param name="multicast">Multicast socket to use for multicast discovery (NOTE: must not be a 'local'- or 'any'- address)</param>
		/// <param name="localEndpoint">Local address to bind the unicast datagram socket to.</param>
		/// <param name="multicastTtl">Multicast TTL for multicast packets sent by this pool</param>
		/// <param name="name">User-defined name for the pool - for logging purposes only</param>
		/// <exception cref="System.SocketException">Thrown if local or multicast sockets could not be created or bound.</exception>
		/// <exception cref="System.ArgumentException">Thrown if local address and multicast address are equal.</exception>
		public RCPoolBase(Guid poolID, IPEndPoint multicast, IPEndPoint localEndpoint, int multicastTtl, string name)
			: base(multicast, localEndpoint, multicastTtl, true)
		{
			ParamCheck.False(poolID == Guid.Empty);
			m_poolID = poolID;

			//Create a random ID for this pool element
			m_endpointID = Guid.NewGuid();

			RegisterDiscoverable(this);
		}


		#region Protected Members

		/// <summary>
		/// Determines the unique identifier for this Pool.
		/// </summary>
		protected Guid PoolID { get { return m_poolID; } }

		/// <summary>
		/// Sends a command to a single host or all registered hosts (if host is <see langword="null" />).
		/// </summary>
		/// <param name="command">Command to send.</param>
		/// <param name="data">Optional data string attached to command (maybe null).</param>
		/// <param name="host">Host to send command to (if <see langword="null" /> then added hosts will be used).</param>
		protected void SendCommand(string command, string data, IPEndPoint host)
		{
			long longCmd;
			switch(command)
			{
				case MasterQuery: longCmd = 0L; break;
				case ElectionVote: longCmd = 1L; break;
				case MasterInfoMsg: longCmd = 2L; break;
				case MasterInfoUpdate: longCmd = 3L; break;
				default: return;
			}

			//multicast or single?
			if(host == null)
			{
				//issue a broadcast
				SendCommand(this, PoolID, longCmd, data);

				//send to all added
				foreach(IPEndPoint pep in m_hostList)
				{
					SendCommand(command, data, pep);
				}
			}
			else SendCommand(this, PoolID, longCmd, data, host);
		}
		#endregion



		#region Public Members
		/// <summary>
		/// Shuts down this Pool discovery element.
		/// </summary>
		public void Shutdown() { BaseDispose(); }

		/// <summary>
		/// Adds a host to the list for pool operations.
		/// </summary>
		/// <param name="address">IP address to add</param>
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="address" /> is <see cref="IPAddress.Any"/> or <see cref="IPAddress.Loopback" />.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="address" /> is <see langword="null" />.
		/// </exception>
		public void AddHost(IPAddress address)
		{
			ParamCheck.NotNull(address);
			if(address.Equals(IPAddress.Loopback) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.Broadcast))
			{
				LOG.ERROR(true, "Cannot add host '{0}'", address);
				throw new ArgumentException("Invalid host address specified: " + address);
			}
			using(SyncRoot.Enter())
			{
				//NOTE: we add a new address based on the port + current (? maybe) local address
				//	the user may want to specify ip+port combo as parameters but, for most cases
				//	port + address combo will suffice
				IPEndPoint pep = new IPEndPoint(address, LocalAddress.Port);
				if(!m_hostList.Contains(pep)) m_hostList.Add(pep);
			}
		}


		/// <summary>
		/// Convenience method for adding a host via IP address.
		/// </summary>
		/// <param name="ipAddress">String representation of an IP address</param>
		/// <seealso cref="IPAddress.Parse"/>
		/// <exception cref="FormatException">Thrown if <paramref name="ipAddress"/> is an invalid format.</exception>
		public void AddHost(string ipAddress)
		{
			AddHost(IPAddress.Parse(ipAddress));
		}


		/// <summary>
		/// Removes a host previously added with <see cref="AddHost(IPAddress)" />, or does nothing if host is not contained within the list.
		/// </summary>
		/// <param name="address">IP address to remove.</param>
		public void RemoveHost(IPAddress address)
		{
			IPEndPoint pep = new IPEndPoint(address, LocalAddress.Port);
			using(SyncRoot.Enter())
			{
				if(m_hostList.Contains(pep)) m_hostList.Remove(pep);
			}
		}


		/// <summary>
		/// Convenience method to remove a host via string representation of IP address.
		/// </summary>
		/// <param name="ipAddress">String representation of an IP address</param>
		/// <seealso cref="IPAddress.Parse"/>
		/// <exception cref="FormatException">Thrown if <paramref name="ipAddress"/> is an invalid format.</exception>
		public void RemoveHost(string ipAddress)
		{
			RemoveHost(IPAddress.Parse(ipAddress));
		}
		#endregion

		#region IRCDiscoverable Members

		Guid IRCDiscoverable.ServiceType { get { return PoolID; } }
		Guid IRCDiscoverable.ServiceID { get { return m_endpointID; } }
		string IRCDiscoverable.ServiceData { get { return null; } }
		void IRCDiscoverable.HandleCommand(RCDiscoveryCmd cmd)
		{
			string cmdStr = string.Empty;
			switch(cmd.CommandID)
			{
				case 0L: cmdStr = MasterQuery; break;
				case 1L: cmdStr = ElectionVote; break;
				case 2L: cmdStr = MasterInfoMsg; break;
				case 3L: cmdStr = MasterInfoUpdate; break;
			}

			switch(cmdStr)
			{
				case MasterQuery: HandleMasterQuery(cmd); break;
				case ElectionVote: HandleElectionVote(cmd); break;
				case MasterInfoMsg: HandleMasterInfo(cmd); break;
				case MasterInfoUpdate: HandleMasterInfoUpdate(cmd); break;
				default: LOG.WARN(true, "Received unknown command: {0}", cmdStr); break;
			}
		}

		#endregion

		#region Private Members
		protected const string MasterQuery = "MasterQuery";
		protected const string ElectionVote = "ElectionVote";
		protected const string MasterInfoMsg = "MasterInfoMsg";
		protected const string MasterInfoUpdate = "MasterInfoUpdate";
		Guid m_endpointID;
		Guid m_poolID;

		protected abstract void HandleMasterQuery(RCDiscoveryCmd cmd);
		protected abstract void HandleElectionVote(RCDiscoveryCmd cmd);
		protected abstract void HandleMasterInfo(RCDiscoveryCmd cmd);
		protected abstract void HandleMasterInfoUpdate(RCDiscoveryCmd cmd);
		List<IPEndPoint> m_hostList = new List<IPEndPoint>();
		#endregion
	}
}
