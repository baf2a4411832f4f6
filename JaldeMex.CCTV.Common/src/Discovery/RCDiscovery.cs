/*
 * Keeps one process-wide discovery object, created lazily under a shared lock and bound to a
 * multicast group, port and TTL. Initialise sets these values before the object is built. Instance
 * builds it with the defaults if nothing has done so yet. Shutdown disposes it and clears it, so a
 * later call builds a new one. Callers who want custom parameters must call Initialise before
 * anything reads Instance.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Galvoza.Core;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Process-wide multicast discovery service.
	/// </summary>
	public sealed class RCDiscovery : RCDiscoveryBase 
	{
		public const string DefaultMulticastAddress	= "239.192.010.003";
		public const short DefaultDiscoveryPort		= 21291;

		//----------------------------------------------------------------------
		// Singleton
		//----------------------------------------------------------------------
		static private RCDiscovery sm_instance = null;
		static private object sm_lock = new object();

		/// <summary>
		/// These hold the defaults until Initialise overwrites them, and the property getters read
		/// them without taking the lock.
		/// </summary>
		static private string sm_multicastAddr = DefaultMulticastAddress;
		static private int sm_discoveryPort = DefaultDiscoveryPort;
		static private int sm_multicastTTL = 5;

		static private RCDiscovery Create()
		{
			IPEndPoint ipepMulticast = new IPEndPoint(IPAddress.Parse(MulticastAddress), DiscoveryPort);
			// The socket listens on every local interface, on the same port that the group is sent
			// to.
			IPEndPoint ipepListen = new IPEndPoint(IPAddress.Any, DiscoveryPort);

            return new RCDiscovery(ipepMulticast, ipepListen, MulticastTTL);
		}

		//----------------------------------------------------------------------
		// Properties
		//----------------------------------------------------------------------
		static public string MulticastAddress
		{
			get
			{
				return (sm_multicastAddr);
			}
		}
		static public int DiscoveryPort
		{
			get
			{
				return (sm_discoveryPort);
			}
		}
		static public int MulticastTTL
		{
			get
			{
				return (sm_multicastTTL);
			}
		}

		/// Initialises the singleton with network parameters; calls made after
		/// the singleton exists are ignored
		static public void Initialise()
		{
			Initialise(DefaultMulticastAddress, DefaultDiscoveryPort, 5);
		}

		static public void Initialise(string multicastAddr, int discoveryPort, int multicastTTL)
		{
			lock (sm_lock)
			{
				if (sm_instance != null)
				{
					// We're already initialised - don't do it again
					return;
				}
				ParamCheck.IsMulticast(multicastAddr);
				ParamCheck.NotNegative(multicastTTL);

				sm_multicastAddr = multicastAddr;
				sm_discoveryPort = discoveryPort;
				sm_multicastTTL = multicastTTL;

				sm_instance = Create();
			}
		}

		static public bool IsInitialised
		{
			get
			{
				lock (sm_lock)
				{
					return (sm_instance != null);
				}
			}
		}

		static public RCDiscovery Instance
		{
			get
			{
				lock (sm_lock)
				{
					// Normal operation
					if (sm_instance == null)
					{
						// Monitor locks are reentrant, so calling Initialise while this thread
						// already holds sm_lock does not deadlock, and this call uses the default
						// parameters.
						Initialise();
					}

					return (sm_instance);
				}
			}
		}

		static public void Shutdown()
		{
			lock (sm_lock)
			{
				if (sm_instance != null)
				{
					// Normal operation
					sm_instance.Dispose();
					// After this clears the object, the next Instance read rebuilds it with the
					// default parameters, because it calls the parameterless Initialise rather
					// than reusing the earlier custom values.
					sm_instance = null;
				}
			}
		}

		private RCDiscovery(IPEndPoint remoteEndpoint, IPEndPoint localEndpoint, int multicastTTL) :
			base(remoteEndpoint, localEndpoint, multicastTTL, true)
		{
		}

		private void Dispose()
		{
			base.BaseDispose();
		}

	}
}
