using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Scheduler;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Base class for all NetDevice implementations
	/// All instances are configured by and share configuration information with an associated JaldeMex.CCTV.RCDevice instance
	/// </summary>
	public abstract class RCNetDeviceBase : BaseAsync, IRCNetDevice
	{
		/// <summary>
		/// Delay between reconnect attempts after communication is lost.
		/// </summary>
		const int DEVICE_RECONNECT_TIME_MS = 30000;
		/// <summary>
		/// Default interval between IsDeviceAlive checks.
		/// </summary>
		const int DEVICE_KEEPALIVE_TIME_MS = 20000;
		/// <summary>
		/// Default delay before the first IsDeviceAlive check.
		/// </summary>
		const int DEVICE_INITIALIZATION_TIME_MS = 1000;
		
		//This variable determines the resolution of the Scheduler timer, and therefore the amount of "accurracy" or "jitter" that 
		//can be expected in scheduler events. All NetDevice instances share a single Scheduler whose timer has this interval resolution. The
		//default value is set to 1000ms
		static int SCHEDULE_CHECK_TIME = 1000;

		//Simple count of how many NetDevice instances are in existence; used to determine when all instances have been destroyed,
		//letting the static member variables be cleaned up properly.
		static int sm_nInstanceCount = 0;
		static readonly object sm_instanceLock = new object();

		protected RCNetDeviceBase(RCDevice device)
		{
			ParamCheck.NotNull(device);
			m_device = device;
			GetStringParam("PelviVel.Devices.Param.ComplexType.String");
			// The stored ComplexType must equal the DeviceType of the single RCNetDeviceAttribute
			// on the concrete class. A mismatch, or a missing or repeated attribute, stops
			// construction before the instance is counted.
			if (GetStringParam("PelviVel.Devices.Param.ComplexType.String") != GetDeviceType(this.GetType()))
			{
				LOG.ERROR(true,"Device types do not match");
				throw new ArgumentException("Device types do not match");
			}

			// A device with no stored network address is rejected here, so later code can rely on
			// NetworkAddress being present at construction.
			if (NetworkAddress == null)
				throw new ArgumentException("No network address found");
			
			// The first live instance creates the shared scheduler, and Dispose of the last one
			// shuts it down. The count is the only thing tying the scheduler's lifetime to the
			// instances.
			lock (sm_instanceLock)
			{
				if (Interlocked.Increment(ref sm_nInstanceCount) == 1)
					sm_netDevSched = new RCScheduler(SCHEDULE_CHECK_TIME); //Default interval.
			}
			
			//Define Subtype as a param so it is stored with the device parameters and serialized to a DB
			m_device.Add(new RCParam("PelviVel.Devices.Param.SubType.String",this.SubType));
	
			LOG.INFO(true,"RCNetDeviceBase constructed");
		}

		static string GetDeviceType(Type type)
		{
			object[] deviceTypes = type.GetCustomAttributes(typeof(RCNetDeviceAttribute),true);
			if (deviceTypes.Length == 0)
				throw new ArgumentException("Class does not have RCNetDeviceAttribute applied");

			if (deviceTypes.Length > 1)
				throw new ArgumentException("Class has more than one RCNetDeviceAttribute applied");

			return (deviceTypes[0] as RCNetDeviceAttribute).DeviceType;
		}

		protected string GetStringParam(string name)
		{
			using (SyncRoot.Enter() )
			{
				string result = m_device.GetStringValue(name,null);
				return result;
			}

		}

		static string GetSubType(Type type)
		{
			object[] deviceTypes = type.GetCustomAttributes(typeof(RCNetDeviceAttribute),true);
			if (deviceTypes.Length == 0)
				throw new ArgumentException("Class does not have RCNetDeviceAttribute applied");
			
			if (deviceTypes.Length > 1)
				throw new ArgumentException("Class has more than one RCNetDeviceAttribute applied");
			
			return (deviceTypes[0] as RCNetDeviceAttribute).SubType;
		}

		/// <summary>
		/// Gets or creates a 'dummy' parameter
		/// If the parameter already exists, it is returned (i.e."GetParam")
		/// If the parameter is new, it is added to the list of parameters 
		/// associated with this device before being returned.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected RCParam DefVal(string name, object value)
		{
			// An existing parameter wins and the given value is ignored. Only a missing name
			// stores the default.
			RCParam rv = GetParam(name);
			if (rv == null)
			{
				rv = new RCParam(name,value);
				SetParam(rv);
			}
			return rv;
		}
		/// <summary>
		/// Gets the hosted service of the given Service Type on this NetDevice
		/// </summary>
		/// <returns></returns>
		public IRCNetDevService GetService(Type serviceType)
		{
			using (SyncRoot.Enter())
			{
				// An unregistered type yields null rather than an exception.
				return m_services.ContainsKey(serviceType) ? m_services[serviceType] : null;
			}
		}
		
		sealed class ServiceTable : Dictionary<Type, RCNetServiceBase>
		{
			public ServiceTable()
			{
			}
		}
		
		ServiceTable m_services = new ServiceTable();
		#region Service Support

		#region Protected Service Methods

		protected void RegisterService(RCNetServiceBase service)
		{
			ParamCheck.NotNull(service);
			using (SyncRoot.Enter() )
			{
				LOG.INFO(true,"Registering service type: {0}->{1}",service.ServiceType,service);
				// Each service type may be registered once; a second registration throws and
				// leaves the table unchanged.
				if (m_services.ContainsKey(service.ServiceType))
				{
					LOG.ERROR(true,"Service of type '{0}' has already been registered",service.ServiceType);
					throw new InvalidOperationException("Service has already been registered");
				}
				m_services.Add (service.ServiceType,service);
				// The host is set while still under the lock, so no lookup sees a registered
				// service without its host.
				service.SetHostDevice(this);
			}
		}

		#endregion

		#endregion

		#region Event Support
		const string DeviceEventName = "DeviceEventName"; 
		public event RCNetDeviceEventHandler Event
		{
			add{AddHandler(DeviceEventName,value);}
			remove{RemoveHandler(DeviceEventName,value);}
		}
		
		public bool IsHandlingEvent(RCNetDeviceEventHandler handler)
		{
			return IsHandlingEvent(DeviceEventName,handler);
		}

		
		protected internal void RaiseEvent(RCEvent e)
		{
			// No events are queued once disposal has begun.
			if ( IsDisposed || IsDisposing)
				return; //nothing to raise, just return
			
			// Handlers are invoked asynchronously, so the caller does not wait on subscribers.
			CallEventAsync(DeviceEventName,new RCNetDeviceEventArgs(e));
		}

		protected internal void RaiseEvent(string devID, string eventType)
		{
			RCEvent e = new RCEvent(
				eventType,
				DeviceFriendlyName,
				"UnknownLocation",
				"UnknownUsername",
				devID
			);
			RaiseEvent(e);
		}
		


		public string[] GetRaisableEvents(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);
			if (deviceID == DeviceID)
				return GetMainRaisableEvents();
			else
			{
				foreach (IRCNetDevService service in ListServices())
				{
					IRCDeviceSource ds = service as IRCDeviceSource;
					if (ds != null)
					{
						int index = ds.GetDeviceIndex(deviceID);
						if (index >=0)
						{
							IRCDeviceEventSource s2 = ds as IRCDeviceEventSource;
							// A service that knows the device but is not an event source yields an
							// empty list rather than an error.
							return s2 != null ? s2.GetRaisableEvents(index) : new string[0];
						}
					}
				}
				// Only the main device ID and IDs known to a hosted IRCDeviceSource are accepted.
				throw new ArgumentException("Cannot GetRaisableEvents for unknown device " + deviceID,"deviceID");
			}
		}

		StringList m_eventsToRaise;

		public string[] GetEventsToRaise(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);
			if (deviceID == DeviceID)
			{
				// Until set explicitly, the main device raises every event it can raise.
				if (m_eventsToRaise == null) 
					m_eventsToRaise = new StringList(GetRaisableEvents(DeviceID));
				return m_eventsToRaise.ToArray();
			}
			else
			{
				foreach (IRCNetDevService service in ListServices())
				{
					IRCDeviceSource ds = service as IRCDeviceSource;
					if (ds != null)
					{
						int index = ds.GetDeviceIndex(deviceID);
						if (index >=0)
						{
							IRCDeviceEventSource s2 = ds as IRCDeviceEventSource;
							return s2 != null ? s2.GetEventsToRaise(index) : new string[0];
						}
					}
				}
				throw new ArgumentException("Cannot GetEventsToRaise for unknown device " + deviceID,"deviceID");
			}

		}
		public void SetEventsToRaise(string deviceID, string[] eventsToRaise)
		{
			ParamCheck.NotNullOrEmpty(deviceID);
			ParamCheck.NotNull(eventsToRaise);
			// Requested names that are not currently raisable are dropped. For example, raisable
			// {A,B} and requested {A,C} give {A}.
			List<string> currentEvents = new List<string>(GetRaisableEvents(deviceID));
			List<string> actualEvents = new List<string>(eventsToRaise);
			foreach (string etr in eventsToRaise)
			{
				if (! currentEvents.Contains(etr))
				{
					LOG.WARN(true,"Removing event {0} from EventsToRaise: It is not in the current set of RaisableEvents for device {1}",etr,deviceID);
					// List.Remove drops one occurrence per call. A name repeated in the request is
					// seen once per repeat, so every copy of an unknown name is removed.
					actualEvents.Remove(etr);
				} //if
			} //foreach
			OnEventsToRaiseChanged(deviceID,actualEvents.ToArray());
		}


		protected virtual void OnEventsToRaiseChanged(string deviceID, string[] eventsToRaise)
		{
			
			// The first service that claims the device index receives the list. An ID that no
			// service knows is ignored here without error.
			if (deviceID == m_device.DeviceID)
			{
				m_eventsToRaise = new StringList(eventsToRaise);
			}
			else
			{
				foreach (IRCNetDevService service in ListServices())
				{
					IRCDeviceEventSource es = service as IRCDeviceEventSource;
					if (es != null)
					{
						int index = es.GetDeviceIndex(deviceID);
						if (index >=0)
						{
							es.SetEventsToRaise(index,eventsToRaise);
							return;
						}
					}
				}
			}	

			
		}
		protected virtual string[] GetMainRaisableEvents() {return new string[0];}


		public IRCServerEventSink EventSink
		{
			get {return GetEventSink();}
		}

		protected virtual IRCServerEventSink GetEventSink()
		{
			return null;
		}
		#endregion



		#region Progress Support
		sealed class ProgressTable : Dictionary<string,RCProgress>
		{
			public ProgressTable()
			{
			}
		}
		ProgressTable m_progress = new ProgressTable();

		/// <summary>
		/// Adds a new ongoing operation to be represented by an RCProgress instance
		/// </summary>
		/// <param name="progressID"></param>
		/// <param name="progress"></param>
		protected internal void AddProgress(string progressID, RCProgress progress)
		{
			ParamCheck.NotNull(progress);ParamCheck.NotNullOrEmpty(progressID);
			LOG.DEBUG(true,"Adding progress '{0}'",progressID);
			using (SyncRoot.Enter() )
			{
				// IDs must be unique while registered; remove one before reusing its ID.
				if (m_progress.ContainsKey(progressID))
					throw new ArgumentException("Progress ID has already been used");
				m_progress.Add(progressID,progress);
			}
		}

		protected internal void UpdateProgress(string progressID, RCProgress progress)
		{
			ParamCheck.NotNull(progress);ParamCheck.NotNullOrEmpty(progressID);
			LOG.DEBUG(true,"Updating progress '{0}'",progressID);
			using (SyncRoot.Enter() )
			{
				// Updating an unknown ID is silently ignored, so it cannot create a new entry.
				if (m_progress.ContainsKey(progressID))
					m_progress[progressID] = progress;
			}
		}

		protected internal RCProgress GetProgress(string progressID)
		{
			ParamCheck.NotNullOrEmpty(progressID);
			using (SyncRoot.Enter())
			{
				if (m_progress.ContainsKey(progressID))
					return m_progress[progressID];
			}
			// An unknown ID yields null.
			return null;
		}
		
		/// <summary>
		/// Deletes the RCProgress instance associated with this operation.
		/// </summary>
		/// <param name="progressID"></param>
		protected internal void RemoveProgress(string progressID)
		{
			LOG.DEBUG(true,"Removing progress '{0}'",progressID);
			// Removing an unknown ID is a no-op.
			using (SyncRoot.Enter())
				m_progress.Remove(progressID);

		}
		#endregion Progress Support

		#region Parameter Support
		public string DeviceTypeID
		{
			get {return GetStringParam("PelviVel.Devices.Param.ComplexType.String");}
		}
		
		public string DeviceSubType
		{
			get {return GetStringParam("PelviVel.Devices.Param.SubType.String");}
		}
		
		public string DeviceFriendlyName
		{			
			get 
			{
				string friendlyName = GetStringParam("PelviVel.Devices.Param.ComplexFriendlyType.String"); 
				// A missing friendly name becomes an empty string, so event text never carries
				// null.
				return friendlyName != null ? friendlyName : "";
			}
		}		

		public string DeviceID 
		{
			get { return m_device.DeviceID;}
		}
		
		public string FullName
		{	
			get {return m_device.FullName;}
		}

		public string Name 
		{
			get {return m_device.Name;}	
		}


		public string NetworkAddress
		{
			get { return GetStringParam("PelviVel.Devices.Param.NetworkAddress.String");}
		}

		protected int NetworkPort
		{
			get 
			{
				RCParam networkPort = GetParam("PelviVel.Devices.Param.NetworkPort.Integer");
				if (networkPort != null && networkPort.IsInteger)
					return networkPort.AsInt32;
				else
					return -1;
			
			}
		}

		protected string FullNetworkAddress
		{
			get
			{
				// A port of -1 means the parameter is missing or not an integer. Address "cam1"
				// with port 554 gives "cam1:554"; with no port it gives just "cam1".
				if (NetworkPort != -1)
				    return String.Format("{0}:{1}",NetworkAddress,NetworkPort);
				else
					return NetworkAddress;
			}
		}
		protected string Username 
		{
			get {return GetStringParam("PelviVel.Devices.Param.Username.String");}
		}

		protected string Password
		{
			get {return GetStringParam("PelviVel.Devices.Param.Password.String");}
		}

		public string SubType
		{
			get {return GetSubType(this.GetType());}
		}

		public RCDevice DeviceInfo
		{
			get
			{
				RCDevice devCopy = new RCDevice(DeviceID,m_device.DeviceType,m_device.Target,m_device.FullName,
				                                m_device.Description,m_device.ContainerID ,GetRaisableEvents(DeviceID));
				devCopy.EventsToRaise = GetEventsToRaise(this.DeviceID);

				// The copy shares the same RCParam objects, so changes to a parameter through the
				// copy are seen by this device.
				foreach (RCParam p in m_device)
					devCopy[p.FullName] = p; //don't clone params
			
				return devCopy;
			}
		}
		

		RCDevice m_device; //Not readonly, since some sub-classes may wish to change this structure

		/// <summary>
		/// Sets or adds a param into the stored parameter list.
		/// </summary>
		/// <param name="param"></param>
		internal void SetParam(RCParam param)
		{
			using (SyncRoot.Enter())
				m_device[param.FullName] = param;
		}
		
		internal RCParam GetParam(string name)
		{
			RCParam p;
			using (SyncRoot.Enter())
				p = m_device[name];
			return p;
		}
		internal RCCodecType CodecType
		{
			get 
			{	
				string codecString = GetStringParam("PelviVel.Devices.Param.Codec.String");
				try
				{
					// Parsing ignores case. A null, empty or unknown stored value falls back to
					// DEFAULT instead of throwing.
					return (RCCodecType)Enum.Parse(typeof(RCCodecType),codecString,true);
				}
				catch{return RCCodecType.DEFAULT;}
			}
		}
		
		internal RCTransportType TransportType
		{
			get
			{
				string transportString = GetStringParam("PelviVel.Devices.Param.Transport.String");
				try
				{
					// Same rule as CodecType: ignore case and fall back to DEFAULT on any parse
					// failure.
					return (RCTransportType)Enum.Parse(typeof(RCTransportType),transportString,true);
				}
				catch{return RCTransportType.DEFAULT;}
			}
		}
		#endregion Parameter Support

		#region Use-or-Lose Support

		static RCScheduler sm_netDevSched;


		RCScheduleArgs m_reconnSchedArgs;
		RCScheduleArgs m_keepAliveSchedArgs;

		bool IsKeepAliveEnabled
		{
			get {return m_keepAliveSchedArgs != null;}
		}

		void OnKeepAliveCheck(RCScheduleArgs schedArgs)
		{
			// On failure the keep-alive is not rescheduled; the reconnect loop takes over instead.
			// m_keepAliveSchedArgs keeps its old value, so IsKeepAliveEnabled still reports true
			// for the reconnect path.
			if (! IsDeviceAlive)
				OnConnectionLost();
			else if (IsKeepAliveEnabled)
				m_keepAliveSchedArgs = sm_netDevSched.Schedule(DateTime.UtcNow.AddMilliseconds(m_nKeepAliveTimeMS),
	                            OnKeepAliveCheck,this); //if failed, don't schedule another event for timeslot
		}

		void OnDeviceReconnect(RCScheduleArgs schedArgs)
		{

			bool successfulReconnect = false;
			// The scheduler passes this instance as state, so device is the same object as this.
			RCNetDeviceBase device = schedArgs.State as RCNetDeviceBase;
			LOG.INFO(true,"Attempting to re-establish communication with device {0} with ID {1}!",device.DeviceFriendlyName,device.DeviceID);;
			try
			{
				// An exception from the subclass counts as a failed attempt, so a faulty device is
				// retried every DEVICE_RECONNECT_TIME_MS (30000 ms) until it succeeds.
				successfulReconnect = DoDeviceReconnect();
			}
			catch
			{
				successfulReconnect = false; // no op -- just to be safe
			}

		    if(successfulReconnect)
			{
				// Clearing this lets the next loss raise CommsLost again.
				m_reconnSchedArgs = null;
				RCEvent e = new RCEvent(
			                        "PelviVel.Devices.Event.CommsRestored",
			                        DeviceFriendlyName,
			                        "UnknownLocation",
			                        "UnknownUsername",
			                        DeviceID
			                       );
			   RaiseEvent(e);

			   // The stale keep-alive handle is cleared first because StartKeepaliveCheck only
			   // schedules when both handles are null.
			   if(IsKeepAliveEnabled)
			   {
				   m_keepAliveSchedArgs = null;
				   StartKeepaliveCheck();
			   }

			}
			else
			{
				//if reconnect-attempt failed, schedule another reconnect attempt
				if (sm_netDevSched != null)
					m_reconnSchedArgs = sm_netDevSched.Schedule(DateTime.UtcNow.AddMilliseconds(DEVICE_RECONNECT_TIME_MS),
			                            OnDeviceReconnect,this); //if failed, don't schedule another event for timeslot
			}
		}
		
		/// <summary>
		/// Stops a keepalive check if one is in progress
		/// </summary>
		protected internal void StopKeepaliveCheck()
		{
			using (SyncRoot.Enter())
			{
			if (m_keepAliveSchedArgs != null)
			{
				sm_netDevSched.Cancel(m_keepAliveSchedArgs);
				m_keepAliveSchedArgs = null;
			}
			} //using
		}
		
		/// <summary>
		/// Schedule a keep-alive check on the hosting device with the default interval.
		/// </summary>
		protected internal void StartKeepaliveCheck() {StartKeepaliveCheck(m_nKeepAliveTimeMS);}
		
		/// <summary>
		/// Schedule a keep-alive check on the hosting device with a specific interval.
		/// </summary>
		protected internal void StartKeepaliveCheck(int nKeepAliveTimeMS) { StartKeepaliveCheck(nKeepAliveTimeMS,DEVICE_INITIALIZATION_TIME_MS);}
		
		/// <summary>
		/// Schedule a keep-alive check on the hosting device with a specific interval after an initial delay.
		/// 
		/// </summary>
		/// <param name="nInitializeTimeMS">The number of milliseconds to wait before making the first call to IsDeviceAlive</param>
		/// <param name="nKeepAliveTimeMS">The number of milliseconds to wait before each successive call to IsDeviceAlive</param>
		protected internal void StartKeepaliveCheck(int nKeepAliveTimeMS, int nInitializeTimeMS)
		{
			using (SyncRoot.Enter())
			{
				// Both periods must be positive; zero or negative values throw before any state
				// changes.
				if (nKeepAliveTimeMS <= 0) throw new ArgumentException(String.Format("StartKeepaliveCheck: Invalid keep alive period specified {0}",nKeepAliveTimeMS));
				if (nInitializeTimeMS <= 0) throw new ArgumentException(String.Format("StartKeepaliveCheck: Invalid initialization period specified {0}",nInitializeTimeMS));
				m_nKeepAliveTimeMS = nKeepAliveTimeMS;
				// Nothing is scheduled while a keep-alive or a reconnect is pending, so repeated
				// calls never stack checks. The new interval still replaces the stored one and
				// takes effect at the next reschedule.
				if (m_keepAliveSchedArgs == null && m_reconnSchedArgs == null)
				{
					//If this is the first connect attempt, keep calling back at a high rate
					//until connection is established, then switch to the default delay rate
					if (m_fInitial)
					{
						m_keepAliveSchedArgs = sm_netDevSched.Schedule(TimeSpan.FromMilliseconds(nInitializeTimeMS),
				                            OnKeepAliveCheck,this); //if failed, don't schedule another event for timeslot
						m_fInitial = false;
					}
					else
					{

						m_keepAliveSchedArgs = sm_netDevSched.Schedule(DateTime.UtcNow.AddMilliseconds(m_nKeepAliveTimeMS),
				                            OnKeepAliveCheck,this); //if failed, don't schedule another event for timeslot

					}
				}

			}
		}
		int m_nKeepAliveTimeMS = DEVICE_KEEPALIVE_TIME_MS; //Default value
		bool m_fInitial = true;

		/// <summary>
		/// The default reports the device as always alive, so the keep-alive never fires CommsLost
		/// unless a subclass overrides it.
		/// </summary>
		protected internal virtual bool IsDeviceAlive {get{return true;}}
		/// <summary>
		/// This method is intended to re-establish communication with a device that 
		/// has "lost" its connection. This method is called at the rate specified with 
		/// the StartKeepAliveCheck method.
		/// </summary>
		/// <returns></returns>
		protected internal virtual bool DoDeviceReconnect() { return false;} 

		protected internal void OnConnectionLost()
		{
			using (SyncRoot.Enter())
			{
				// A pending reconnect doubles as the "already lost" flag. CommsLost is raised once
				// per outage, and repeated calls do nothing until a reconnect succeeds and clears
				// it.
				if (m_reconnSchedArgs == null)
				{
					RCEvent e = new RCEvent(
						"PelviVel.Devices.Event.CommsLost",
						DeviceFriendlyName,
						"UnknownLocation",
						"UnknownUsername",
						DeviceID
					);
					RaiseEvent(e);
		
					//be sure that duplicate "device lost" events are not raised
					if (sm_netDevSched != null)
						m_reconnSchedArgs = sm_netDevSched.Schedule(DateTime.UtcNow.AddMilliseconds(DEVICE_RECONNECT_TIME_MS),
		                                            OnDeviceReconnect,this); //if failed, don't schedule another event for timeslot			
				}
			}
		}
		#endregion

		public IRCNetDevService[] ListServices()
		{
			RCNetServiceBase[] services;
			using (SyncRoot.Enter())
			{
				// A snapshot taken under the lock lets callers iterate and call into services
				// without holding SyncRoot.
				services = new RCNetServiceBase[m_services.Count];
				m_services.Values.CopyTo(services,0);
			}
			return services;
		}
		
		
		public void GetDeviceStructure(List<RCDevice> devs)
		{
			// Services that are not device sources contribute nothing to the structure.
			foreach (IRCNetDevService service in ListServices())
			{
				IRCDeviceSource ds = service as IRCDeviceSource;
				if (ds != null)
					ds.GetDeviceStructure(devs);
			}
		}
		
		protected override void Dispose(bool isDisposing) 
		{
			try
			{
				if (isDisposing)
				{
					StopKeepaliveCheck();
					// Pending scheduler callbacks are cancelled before the services are shut down
					// and the table is cleared.
					if (m_reconnSchedArgs != null)
					{
						sm_netDevSched.Cancel(m_reconnSchedArgs);
						m_reconnSchedArgs = null;
					}
					//dispose of all my services	
					foreach(RCNetServiceBase s in m_services.Values)
						s.Shutdown();
					m_services.Clear();
					
					//Cleanup singleton support if this is the last instance
					lock (sm_instanceLock)
					{
						// When the last instance goes, the shared scheduler is shut down and released.
						// The next constructed instance then creates a fresh one.
						if (Interlocked.Decrement(ref sm_nInstanceCount) <= 0)
						{
							sm_netDevSched.Shutdown();
							sm_netDevSched = null;
						}
					}
				}
			}
			finally
			{
				// The base cleanup runs even if service shutdown throws.
				base.Dispose(isDisposing);
			}
		}

		protected static RCDevice GetRCDevice(string deviceID)
		{
			return RCNetDevMgr.Instance.GetRCDevice(deviceID);
		}
	}
}
