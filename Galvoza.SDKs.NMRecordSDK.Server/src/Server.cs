using System;
using System.Reflection;
using System.Collections;

using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Access;

using Galvoza.Core.Validate;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Galvoza.SDKs.NMRecordSDK
{
	/// <summary>
	/// The main NMR SDK server object. This is the highest level component - it wraps the
	/// player and recorder components which in turn use the lower level database.
	/// </summary>
	/// <remarks>
	/// The Server object is the one that must be created first as it set up most of the base
	/// parameters that will be used.
	/// </remarks>
	[LicenseProvider(typeof(GalvozaLicenseProvider))]
	internal sealed class Server : ComponentBase, IServerInternal
	{
		#region Private fields
		
		private static INetMediaLicense sm_license; // Licensing object
		
		private IRecorderInternal m_rec;
		private IPlayerInternal m_play;
		private IRecDbInternal m_db;
		private IPropertyTable m_props;
		private ArrayList m_events = new ArrayList();
		private ArrayList m_eventSinks = new ArrayList();

		#endregion
		
		#region Construction
		
		/// <summary>
		/// Constructs a new Server object
		/// </summary>
		/// <param name="props">The global property table</param>
		/// <param name="location">This server object's base file store (must be unique)</param>
		/// <param name="useRTSP">Initialises the RTSP server on the configured address, or 0.0.0.0:554 by default.</param>
		/// <param name="connectStr">Optional connection string for the sql database. If not specified
		/// a file based database is used.</param>
		/// <param name="database">Optional database component to use instead of creating one.</param>
		public Server(
			IPropertyTable props,
			string location, 
			bool useRTSP,
			string connectStr,
			IRecDbInternal database): base(props, new SafeLock(), location)
		{			
			LOG.INFO_SDK("Initialising new NMR Server object");
			
			LOG.INFO_SDK("Obtaining License");
			// Validation runs before the props null check, so a missing licence fails first even
			// when props is null.
			sm_license = System.ComponentModel.LicenseManager.Validate(typeof(Server), this) as INetMediaLicense;
			
			int playerMemCount = 1024;
			int recMemCount = 1024;

			if(props == null)
			{
				throw new ArgumentNullException("props");
			}
			
			// hook into command router 
			LOG.INFO_SDK("Registering for events from the command router");
			// Subscribed before the history setting is written just below; an event arriving in
			// between would read that setting before it exists.
			Router.OnEvent += new AccEventHandler(OnRouterEvent);
			
			this.m_props = props;
			// Writes the default into the table so OnRouterEvent can later read the key without a
			// fallback.
			TimeSpan evtHistory = (TimeSpan)m_props.GetOrSet(SPROPS.EVENTHIST, TimeSpan.FromMinutes(10.0));
			LOG.INFO_SDK("Event history is {0} min", evtHistory.TotalMinutes);
			
			LOG.INFO_SDK("Creating database");
			// A supplied database wins over the connection string; an empty or null string selects
			// the file store.
			if(database != null)
			{
				// Init was given a specific database component
				m_db = database;
			}
			else if(connectStr == null || connectStr == string.Empty)
			{
				// No connection string - use file based database
				m_db = new FileDatabase(props, location, new SafeLock ());
			}
			else
			{	
				// Use SQL database
				m_db = new SqlRecDatabase(props, location, connectStr, new SafeLock ());
			}	

			LOG.INFO_SDK("Creating player");
			m_play = new Player(props, location, m_db, playerMemCount, new SafeLock ());

			LOG.INFO_SDK("Creating recorder");
			// Recorder is built after the player because it takes the player as an argument.
			m_rec = new Recorder(props, location, m_db, recMemCount, m_play , new SafeLock ());
			
			//////////////////////////////////////////////////
			// Create the access layer

			RecAccess acc = new RecAccess(m_play, m_rec, SyncRoot);
			Router.RegisterAccessLayer(acc, null);
			// Registered globally so Dispose can release it through DisposeGlobal.
			RecAccess.SetGlobal(acc);

			//////////////////////////////////////////////////
			// Start the RTSP playback server
			LOG.INFO_SDK("Configuring RTSP playback server");

			// A failed listen only logs a warning; construction still succeeds without RTSP.
			if(useRTSP)
			{
				string addr = (string)m_props.GetOrSet(SPROPS.RTSPADDR, "0.0.0.0:554");
				
				AccCmd cmd = new AccCmd("listen", "/mediastream/RTSP/TCP/" + addr + "/Server");
				LOG.INFO_SDK("Initialising RTSP server");
				AccResp resp = Router.SendCommand(cmd);
				if (resp.Success == false)
				{
					LOG.WARN_SDK("Failed to start RTSP server");
					LOG.WARN_SDK(resp.Message);
				}
			}
		}
		
		private void OnRouterEvent(AccEvent evt)
		{
			LOG.DEBUG_SDK("Command router event received: {0}, {1} ", evt.Name, evt.Source);
			
			// Setup the id and the name
			NmrEvent newEvt = new NmrEvent();
			newEvt.Name = evt.Name;
			newEvt.TimeStamp = evt.TimeStamp;
			newEvt.Message = (string)evt["message"];
			newEvt.ID = evt.Source;

			// Cast assumes the event history property still holds a TimeSpan; if it was deleted or
			// set to another type through SetProps, this throws inside the router callback.
			DateTime ageThreshold = DateTime.Now - (TimeSpan)Props[SPROPS.EVENTHIST];
			
			// The same lock guards both the history and the sink list, so sinks are called while
			// it is held; a sink that calls PollEvents or registers a sink from another thread
			// will wait on this lock.
			lock(m_events.SyncRoot)
			{
				// Eliminate any of the events in the list that are too old
				ArrayList newList = new ArrayList();
				
				// The list is rebuilt rather than edited in place so that removing old entries
				// does not shift indexes mid loop. Example: with a ten minute history at 12:00, an
				// event stamped 11:49 is dropped and one at 11:51 is kept.
				for(int i=0; i<m_events.Count; i++)
				{
					// Only NmrEvent objects are ever added, so the as cast yields a non null value
					// here.
					NmrEvent evti = m_events[i] as NmrEvent;
					
					if(evti.TimeStamp >= ageThreshold)
					{
						// Add the event to the list
						newList.Add(evti);
					}
				}
				
				m_events.Clear();
				m_events.AddRange(newList);
				
				// Add new event
				m_events.Add(newEvt);

				// Dispatch event to sinks
				for(int i=0; i<m_eventSinks.Count; i++)
				{
					(m_eventSinks[i] as INmrEventSink).SendEvent(this, newEvt);
				}
			}
		}
		
		#endregion
		
		#region Destruction / Dispose
		
		/// <summary>
		/// Shuts down the server, stopping the RTSP service and closing down components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Access layer is released before the components it wraps are disposed.
				RecAccess.DisposeGlobal();
				
				m_play.Dispose();
				m_rec.Dispose();
				m_db.Dispose();
				
				RecAccess.DisposeGlobal();
				
				// Reads the address again so the stop command matches the one used for listen, if
				// the setting was not changed meanwhile.
				string addr = (string)Props.GetOrSet(SPROPS.RTSPADDR, "0.0.0.0:554");
				Router.SendCommand("stop", "/mediastream/RTSP/TCP/" + addr + "/Server");
				
				// The licence is static, so disposing one server disposes the licence shared with
				// any other instance.
				if(sm_license != null)
				{
					sm_license.Dispose();
				}
			}
		}
		
		#endregion
		
		#region Component retreival methods
		
		INmrRecorder INmrServer.GetRecorder()
		{
			LOG.INFO_SDK("Getting recorder component interface");
			
			INmrRecorder ret;

			using(SyncRoot.Enter())
			{
				CheckDisposed();
				
				ret = m_rec;
			}
			
			return ret;
		}

		INmrPlayer INmrServer.GetPlayer()
		{
			LOG.INFO_SDK("Getting playback component interface ");
			
			INmrPlayer ret;

			using(SyncRoot.Enter())
			{
				CheckDisposed();
				ret = m_play;
			}
			
			return ret;
		}

		INmrDatabase INmrServer.GetDatabase()
		{
			LOG.INFO_SDK("Getting database component interface");

			INmrDatabase ret;
			
			using(SyncRoot.Enter())
			{
				CheckDisposed();
				ret = m_db;
			}
			
			return ret;
		}
		
		NmrEvent[] INmrServer.PollEvents(DateTime since)
		{
			// Reads under the events lock only, not SyncRoot, so polling does not contend with
			// property calls. The since bound is inclusive.
			CheckDisposed();
			
			ArrayList ret = new ArrayList ();
			
			lock(m_events.SyncRoot)
			{
				foreach (NmrEvent evtn in m_events)
				{
					if(evtn.TimeStamp >= since)
					{
						ret.Add(evtn);
					}
				}
			}
			
			LOG.DEBUG_SDK("Returning " + ret.Count + " events");
			// Returns an empty array, never null, when nothing matches.
			return ret.ToArray(typeof(NmrEvent)) as NmrEvent[];
		}
		
		void INmrServer.RegisterEventSink(INmrEventSink sink)
		{
			LOG.INFO_SDK("Registering event sink");
			lock(m_events.SyncRoot)
			{
				m_eventSinks.Add(sink);
			}
		}
		
		void INmrServer.UnregisterEventSink(INmrEventSink sink)
		{
			LOG.INFO_SDK("Unregistering event sink");
			lock(m_events.SyncRoot)
			{
				m_eventSinks.Remove(sink);
			}
		}
		
		#endregion
		
		#region IPropContainer Members

		void IPropContainer.DeleteProp(string name)
		{
			LOG.INFO_SDK("Deleting property: {0}", name);

			using(SyncRoot.Enter())
			{
				CheckDisposed();
				m_props.Remove(name);
			}
		}

		NamedValue[] IPropContainer.ListProps()
		{
			LOG.INFO_SDK("Listing properties");
		
			using(SyncRoot.Enter())
			{
				CheckDisposed();
				return m_props.GetProperties();
			}
		}

		void IPropContainer.SetProps(NamedValue[] props)
		{
			LOG.INFO_SDK("Setting {0} properties", props.Length);
		
			using(SyncRoot.Enter())
			{
				CheckDisposed();
				
				// Each property is set independently; one failure is logged and the rest are still
				// applied.
				foreach (NamedValue prop in props)
				{
					LOG.DEBUG_SDK("Prop: " + prop.Name + " val: " + prop.ValueString);

					try
					{
						m_props[prop.Name] = prop.Value;
					}
					catch(Exception ex)
					{
						LOG.WARN("Got exception", ex);
						LOG.WARN_SDK("Failed to set prop: " + prop.Name);
					}
				}
			} // End lock
		}

		NamedValue[] IPropContainer.GetProps(string[] names)
		{
			LOG.INFO_SDK("Getting {0} properties", names.Length);
			
			ArrayList retVal = new ArrayList ();

			using(SyncRoot.Enter())
			{
				CheckDisposed();
				
				foreach (string name in names)
				{
					LOG.DEBUG_SDK("Getting property: " + name);
					
					try
					{
						// Names that throw on lookup are left out, so the result can be shorter
						// than names.
						retVal.Add(new NamedValue (name, m_props[name]));	
					}
					catch (Exception ex)
					{
						LOG.WARN("Failed to get property: " + name, ex);
					}
				}
			} // End lock
						
			LOG.INFO_SDK("Returning {0} properties", retVal.Count);

			return retVal.ToArray(typeof(NamedValue)) as NamedValue[];
		}

		#endregion
		
		#region ICsLicInfo Members

		string ICsLicInfo.LicenseString
		{
			get
			{
				return "NMRecordSDK";
			}
		}

		#endregion
				
	}
}
