using System;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.Client
{
	public static class RCClientLib
	{
		#region Private

		/// <summary>
		/// This table is also the lock object. Its key is the service type's FullName and its value
		/// is the client type that handles it.
		/// </summary>
		private static TypeTable sm_serviceHandlers = new TypeTable();

        private static object SyncRoot
        {
            get { return sm_serviceHandlers; }
        }

        /// <summary>
        /// Callers must hold SyncRoot or call this from inside it. A second registration for the
        /// same service name throws and does not replace the first.
        /// </summary>
        private static void PrivReg(Type serviceType, Type clientType)
        {
            // Both types are checked against the expected base types before anything is added.
            ParamCheck.IsInstanceOf(serviceType, typeof(IRCClientService));
            ParamCheck.IsInstanceOf(clientType, typeof(RCServiceClient));

            lock (SyncRoot)
            {
                if (sm_serviceHandlers.ContainsKey(serviceType.FullName))
                {// a handler already exists
                    throw new InvalidOperationException("Service type has already been registered");
                }

                sm_serviceHandlers.Add(serviceType.FullName, clientType);
            }
        }

		private static void CheckInit()
		{
			if (!IsInitialised)
			{
				throw new InvalidOperationException("Library has not yet been initialised");
			}
		}

		#endregion


		#region Library Properties

		/// <summary>
		/// Gets a value indicating whether or not the library has been initialised
		/// </summary>
		/// <returns>true if library has been initialised or false otherwise</returns>
        public static bool IsInitialised
        {
            // The library counts as initialised once any handler is registered, so no separate
            // flag is kept.
            get
            {
                bool value;

                lock (SyncRoot)
                {
                    value = sm_serviceHandlers.Count > 0;
                }

                return value;
            }
        }

		#endregion


		#region Init/End library

		/// <summary>
		/// Intialises the Client Library
		/// </summary>
		public static void Initialise()
		{
			// The check and all registrations run under one lock. That stops two threads from both
			// initialising, which would make the second one throw on duplicate registration.
			lock (SyncRoot)
			{
				if (IsInitialised)
				{
                    LOG.INFO(true, "Library has already been initialised");
					return;
				}
				
				LOG.INFO(true, "*********************************************************");
				LOG.INFO(true, "** Initialising Client Library");
				LOG.INFO(true, "** Client Library Build Number:\t{0}", AssemblyVersion.Version);
				LOG.INFO(true, "** Client Library Build Date:\t\t{0}", AssemblyVersion.VersionDate);
				LOG.INFO(true, "** Client Library Version:\t\t\t{0}", AssemblyVersion.VersionString);
				LOG.INFO(true, "** Interface Library Version:\t\t{0}", RCInterfaceLib.Version);
				LOG.INFO(true, "*********************************************************");

                // registrations for all the core services
                PrivReg(typeof(IRCAlarmManager), typeof(RCAlarmClient));
                // Two audit service interfaces map to the same client type. Each registration is
                // keyed by its own service name, so they do not clash.
                PrivReg(typeof(IRCAuditTrail2), typeof(RCAuditClient));
                PrivReg(typeof(IRCAuditTrail), typeof(RCAuditClient));
                PrivReg(typeof(IRCBroadcaster), typeof(RCBroadcastClient));
                PrivReg(typeof(IRCDeviceManager), typeof(RCDeviceClient));
                PrivReg(typeof(IRCDeviceServiceManager), typeof(RCDeviceServiceClient));
                PrivReg(typeof(IRCMapService), typeof(RCMapClient));
                PrivReg(typeof(IRCRecorder), typeof(RCRecorderClient));
                PrivReg(typeof(IRCUserManager), typeof(RCUserClient));
			}   // lock(SyncRoot)



		}


		/// <summary>
		/// Only works after Initialise. Duplicates throw, including ones that clash with the core
		/// registrations.
		/// </summary>
		public static void RegisterHandler(Type serviceType, Type clientType)
		{
			lock (SyncRoot)
			{
				CheckInit();
                PrivReg(serviceType, clientType);
			}
		}

		/// <summary>
		/// Gets the date the programming library was built
		/// </summary>
		/// <value>The date the programming library was built</value>
		public static DateTime VersionDate
		{
			get { return AssemblyVersion.VersionDate; }
		}

		/// <summary>
		/// Gets the version of the programming libary as a string
		/// </summary>
		/// <value>The version of the programming libary as a string</value>
		public static string VersionString
		{
			get { return AssemblyVersion.VersionString; }
		}

		/// <summary>
		/// Gets the version of the programming libary
		/// </summary>
		/// <value>The version of the programming libary</value>
		public static Version Version
		{
			get { return AssemblyVersion.Version; }
		}

		/// <summary>
		/// Gets the version of the SDK that the client library
		/// is built around.
		/// </summary>
		public static Version SDKVersion
		{
			get { return Galvoza.Shared.SDKVersion.Version; }
		}

		/// <summary>
		/// Returns null for an unregistered service name, and throws if the library has not been
		/// initialised.
		/// </summary>
		internal static Type GetHandler(string serviceType)
		{
			ParamCheck.NotNullOrEmpty(serviceType);

			lock (SyncRoot)
			{
				CheckInit();

				if (sm_serviceHandlers.ContainsKey(serviceType) == false)
				{
					return null;
				}

				return sm_serviceHandlers[serviceType];
			}
		}

		#endregion
	}
}
