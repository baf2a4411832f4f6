/*
 * Records incoming server events in an audit store and manages named audit profiles, each a param
 * group under PelviVel.Audit.Profiles that holds the list of event types to record. When hosted,
 * the service either reloads the stored current profile's event list or, if no profile exists yet,
 * creates five default profiles with cumulative event lists and selects the full one.
 * m_eventsToAudit, copied from the current profile's params, is what HandledEvents reports, and
 * SendEvent writes each delivered event to the store. The IRCAuditTrail and IRCAuditTrail2 members
 * authenticate the token, then delegate to the store or to the private profile helpers, raising
 * audit events for queries, clears and profile changes.
 */
using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// Audit service; records each incoming event in the store when its type is listed in the
	/// current profile, and manages the profiles themselves as params under the
	/// PelviVel.Audit.Profiles group.
	/// </summary>
	[RCEvent( "PelviVel.Audit.Event.QueryExecuted", "PelviVel.Audit.Event.CurrentProfileChanged" )]
	[RCEvent( new string[] {
		"PelviVel.Audit.Event.ProfileAdded",
		"PelviVel.Audit.Event.ProfileRemoved",
		"PelviVel.Audit.Event.ProfileUpdated"
	},
	PropagateToClient = true )]
	public class RCAuditTrailer : RCClientServiceBase, IRCAuditTrail2, IRCAuditTrail, IRCServerEventSink
	{
		#region [private] data members: store & auditable events

		// The constructor rejects null through ParamCheck. Every query, count, clear and added
		// entry goes through this store, and Dispose closes it when the store asks to be closed.
		private IRCAuditStore m_store;

		// Array copy of the current profile's event types, returned as HandledEvents. It is null
		// until a profile is loaded, and it is set back to null when the chosen profile has no
		// events param, as the default full profile does.
		private String[] m_eventsToAudit;

		#endregion

		/// <summary>
		/// Create a new Trailer, writing its entries to the provided audit store
		/// </summary>
		/// <param name="auditStore">audit store</param>
		/// <exception cref="System.ArgumentNullException">if the argument is null</exception>
		public RCAuditTrailer(IRCAuditStore auditStore) : base( sm_info )
		{
			ParamCheck.NotNull(auditStore);
			m_store = auditStore;
			LOG.INFO(true, "RCAuditTrailer initialised using {0} database", this.m_store.GetType().FullName);
		}

		#region [private] properties: IThis interface

		// Lets the class call its own explicitly implemented IRCAuditTrail2 members, which cannot
		// be called on this directly; QueryEntries uses it.
		private IRCAuditTrail2 IThis
		{
			get { return this; }
		}

		#endregion



		// Runs on hosting. If any profile is already stored, it only reloads the current profile's
		// event list and returns, so the defaults are written only while the profile group is
		// empty.
		private void InitDefaultProfiles()
		{
			RCParamGroup[] ps = ListProfiles();
			if( ps.Length > 0 )
			{
				// Reload the stored current profile's event list.
				RCParam cur = GetParam( "PelviVel.Audit.Param.CurrentProfile.String" );
				// With no stored current profile, or no events param under it, m_eventsToAudit
				// keeps its prior value.
				if( cur != null )
				{
					RCParam evts = GetParam( RCParamGroup.MakeGroupParamName(
						"PelviVel.Audit.Profiles", cur.AsString, "PelviVel.Audit.Param.EventsToAudit.StringArray" ) );
					if( evts != null )
					{
						IList<String> stored = evts.AsStringArray;
						m_eventsToAudit = new String[ stored.Count ];
						stored.CopyTo( m_eventsToAudit, 0 );
					}
				}
				return;
			}


			// Base list for the Low profile. Medium starts from a copy of Low and High from a copy
			// of Medium, each adding more, so the lists hold 16, 24 and 30 event types.
			string[] lowEvts = new string[]{
				"PelviVel.Event.ServerStarted",
				"PelviVel.Event.ServerShutdown",
				"PelviVel.Event.ServiceHosted",
				"PelviVel.Event.ServiceShutdown",

				"PelviVel.Users.Event.UserLogin",
				"PelviVel.Users.Event.UserLogout",
				"PelviVel.Users.Event.SecurityFailure",
				"PelviVel.Users.Event.SessionTimeout",

				"PelviVel.Alarms.Event.AlarmRaised",
				"PelviVel.Alarms.Event.AlarmAcknowledged",
				"PelviVel.Alarms.Event.AlarmClosed",
				"PelviVel.Alarms.Event.AlarmsToRaiseChanged",

				"PelviVel.Devices.Event.DeviceConnected",
				"PelviVel.Devices.Event.DeviceDisconnected",
				"PelviVel.Devices.Event.VideoLost",
				"PelviVel.Devices.Event.VideoRestored"
			};


			StringList evtsToLowAudit = new StringList( lowEvts );
			StringList evtsToMidAudit = new StringList( evtsToLowAudit );
			evtsToMidAudit.AddRange(
				"PelviVel.Users.Event.UserAdded",
				"PelviVel.Users.Event.UserDeleted",
				"PelviVel.Users.Event.GroupAdded",
				"PelviVel.Users.Event.GroupDeleted",

				"PelviVel.Devices.Event.DeviceAdded",
				"PelviVel.Devices.Event.DeviceRemoved",

				"PelviVel.Mapping.Event.MapsetAdded",
				"PelviVel.Mapping.Event.MapsetDeleted"
				);

			StringList evtsToHighAudit = new StringList( evtsToMidAudit );
			evtsToHighAudit.AddRange(
				"PelviVel.Users.Event.GroupMembersChanged",
				"PelviVel.Users.Event.GroupUpdated",
				"PelviVel.Users.Event.UserUpdated",

				"PelviVel.Devices.Event.ConnectionFailed",
				"PelviVel.Devices.Event.DeviceConnecting",

				"PelviVel.Mapping.Event.MapsetUpdated"
				);




			// No-auditing stores an events param with an empty array, so selecting it loads an
			// empty list rather than null.
			RCParamGroup pg_no_auditing = new RCParamGroup(
				"PelviVel.Audit.Profiles", RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.NoAuditing") );

			RCParam p_no_events = new RCParam( "PelviVel.Audit.Param.EventsToAudit.StringArray", new String[]{} );
			pg_no_auditing[p_no_events.FullName] = p_no_events;

			RCParamGroup pg_lowAuditing = new RCParamGroup(
				"PelviVel.Audit.Profiles", RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.Low") );

			RCParam p_low_events = new RCParam( "PelviVel.Audit.Param.EventsToAudit.StringArray", evtsToLowAudit );
			pg_lowAuditing[p_low_events.FullName] = p_low_events;

			RCParamGroup pg_mediumAuditing = new RCParamGroup(
				"PelviVel.Audit.Profiles", RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.Medium") );

			RCParam p_medium_events = new RCParam( "PelviVel.Audit.Param.EventsToAudit.StringArray", evtsToMidAudit );
			pg_mediumAuditing[p_medium_events.FullName] = p_medium_events;

			RCParamGroup pg_highAuditing = new RCParamGroup(
				"PelviVel.Audit.Profiles", RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.High") );

			RCParam p_high_events = new RCParam( "PelviVel.Audit.Param.EventsToAudit.StringArray", evtsToHighAudit );
			pg_highAuditing[p_high_events.FullName] = p_high_events;

			// Full gets no events param, so selecting it makes SetCurrentProfile set
			// m_eventsToAudit to null.
			RCParamGroup pg_fullAuditing = new RCParamGroup(
				"PelviVel.Audit.Profiles", RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.Full") );

			this.AddProfile( pg_no_auditing );
			this.AddProfile( pg_lowAuditing );
			this.AddProfile( pg_mediumAuditing );
			this.AddProfile( pg_highAuditing );
			this.AddProfile( pg_fullAuditing );

			// SetCurrentProfile throws unless the profile's ID param is stored, so it runs only
			// after the profiles have been added.
			SetCurrentProfile( pg_fullAuditing.ParamGroupID );
		}

		// Stores each param of the group in turn, raises ProfileAdded with the group's ID and
		// returns that ID.
		private string AddProfile( RCParamGroup profile )
		{
			foreach( RCParam p in profile )
			{
				SetParam(p);
			}

			RaiseEvent( "PelviVel.Audit.Event.ProfileAdded", "RestrictedResource",
				new RCParam("PelviVel.Audit.Event.Param.ProfileID.String", profile.ParamGroupID) );

			return profile.ParamGroupID;
		}

		// Throws ArgumentException before changing anything when no ID param exists for profileID.
		// Otherwise it loads the events list, records the choice in the CurrentProfile param and
		// raises CurrentProfileChanged.
		private void SetCurrentProfile( string profileID )
		{
			string profileIdParam = RCParamGroup.MakeGroupIdParam( "PelviVel.Audit.Profiles", profileID );
			if( GetParam( profileIdParam ) == null )
			{
				throw new ArgumentException( "Unkown audit profile " + profileID );
			}

			string eventsToAudit = RCParamGroup.MakeGroupParamName(
				"PelviVel.Audit.Profiles", profileID, "PelviVel.Audit.Param.EventsToAudit.StringArray" );

			RCParam eventsParam = GetParam( eventsToAudit );
			if( eventsParam == null )
			{
				m_eventsToAudit = null;
			}
			else 
			{	
				IList<String> evtsToAudit = eventsParam.AsStringArray;
				m_eventsToAudit = new String[ evtsToAudit.Count ];
				evtsToAudit.CopyTo( m_eventsToAudit, 0 );
			}

			SetParam( "PelviVel.Audit.Param.CurrentProfile.String", profileID );
			RaiseEvent( "PelviVel.Audit.Event.CurrentProfileChanged", "RestrictedResource",
				new RCParam("PelviVel.Audit.Event.Param.ProfileID.String", profileID) );
		}

		// Scans the params under the profiles group; for each group ID param it queries all params
		// below that profile's root and rebuilds the group. An empty result is what tells
		// InitDefaultProfiles to create the defaults.
		private RCParamGroup[] ListProfiles()
		{
			List<RCParamGroup> profiles = new List<RCParamGroup>();

			string profilesRequired = null;
			RCParam[] prms = QueryParams( "PelviVel.Audit.Profiles" );
			foreach( RCParam p in prms )
			{
				if( RCParamGroup.IsGroupIdParam( "PelviVel.Audit.Profiles", p.FullName ) )
				{
					profilesRequired = p.AsString;

					string paramRootName = RCParamGroup.MakeGroupRoot(
						"PelviVel.Audit.Profiles", profilesRequired );
					RCParam[] nodes = QueryParams( paramRootName );
					RCParamGroup profile = new RCParamGroup("PelviVel.Audit.Profiles", profilesRequired, nodes);
					profiles.Add( profile );
				}
			}

			return profiles.ToArray();
		}



		#region RCObject overrides (OnHosted, OnSetParam)


		protected override void OnHosted()
		{
			base.OnHosted();
			InitDefaultProfiles();
		}

		// Only the CurrentProfile param is guarded here: changing it needs CanSetProfiles, while
		// every other param goes straight to the base class.
		protected override void OnSetParam( RCParam param )
		{
			// check permissions for changing the profiles
			switch( param.FullName )
			{
			case "PelviVel.Audit.Param.CurrentProfile.String":
				CheckHasPermission("PelviVel.Audit.Permission.CanSetProfiles");
				break;
			}

			base.OnSetParam(param);
		}

		#endregion

		#region RCService overrides (GetLicenseProductName, Dispose)

		protected sealed override string GetLicenseProductName()
		{
			return "PelviVel.Server";
		}

		/// <summary>
		/// Handles clean-up of managed and unmanaged objects
		/// </summary>
		/// <param name="isDisposing"><c>true</c> if you are clearing down,
		/// otherwise <c>false</c> if being cleaned up by the garbage collector</param>
		protected override void Dispose( bool isDisposing )
		{
			// The store is closed only on explicit disposal and only if it reports needing it; the
			// finally lets base disposal run even when Close throws.
			try
			{
				// close the store if it requires it
				if( isDisposing && m_store.RequiresClose ) m_store.Close();
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}

		#endregion



		#region IRCAuditTrail implementation

		// Callable without permission; the answer is true only if the caller holds CanQueryEntries
		// and the store supports queries. The other Can methods follow the same pattern.
		[RCPermission( "PelviVel.Permission.NoneRequired" )]
		bool IRCAuditTrail.CanQueryEntries( string token )
		{
			using( Authenticate(token) )
			{
				return(
					HasPermission( "PelviVel.Audit.Permission.CanQueryEntries" ) &&
					m_store.CanQueryEntries
					);
			}
		}

		// Forwards to QueryAuditTrail with a null cookie and a count of -1, so this older
		// interface gets the same store query, access filtering and QueryExecuted event; the
		// returned cookie is dropped.
		[RCPermission( "PelviVel.Audit.Permission.CanQueryEntries" )]
		RCEvent[] IRCAuditTrail.QueryEntries( string token, RCAuditQuery query )
		{
			// use the new interface underneath...
			RCAuditQueryResult result = IThis.QueryAuditTrail( token, query, null, -1 );
			return result.Events;
		}

		[RCPermission( "PelviVel.Permission.NoneRequired" )]
		bool IRCAuditTrail2.CanGetQueryCount( string token )
		{
			using( Authenticate(token) )
			{
				return( 
					HasPermission( "PelviVel.Audit.Permission.CanGetQueryCount" ) &&
					m_store.CanGetQueryCount
					);
			}
		}

		[RCPermission( "PelviVel.Permission.NoneRequired" )]
		bool IRCAuditTrail2.CanClearAuditTrail( string token )
		{
			using( Authenticate(token) )
			{
				return(
					HasPermission( "PelviVel.Audit.Permission.CanClearAuditTable" ) &&
					m_store.CanClearTable
					);
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanGetQueryCount" )]
		int IRCAuditTrail2.GetQueryCount( string token, RCAuditQuery query )
		{
			ParamCheck.NotNull(query);

			using( Authenticate(token) )
			{
				// Reports zero rather than failing when the store cannot count.
				if( ! m_store.CanGetQueryCount ) return 0;

				return m_store.GetQueryCount(query);
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanQueryEntries" )]
		RCAuditQueryResult IRCAuditTrail2.QueryAuditTrail( string token, RCAuditQuery query, string cookie, int count )
		{
			ParamCheck.NotNull(query);

			using( Authenticate(token) )
			{
				// When the store cannot query, the result carries null events and the caller's
				// cookie unchanged.
				if( ! m_store.CanQueryEntries )
				{
					return new RCAuditQueryResult( null, cookie );
				}

				DateTime time = DateTime.UtcNow;
				// The store may change cookie through ref, and that value is what the result hands
				// back.
				RCEvent[] allEvts = m_store.QueryEntries( query, ref cookie, count );
				RaiseEvent( "PelviVel.Audit.Event.QueryExecuted", "RestrictedResource", null );

				List<RCEvent> audEvts = new List<RCEvent>(allEvts.Length);
				// Entries whose resource the caller cannot access are dropped, so the result can
				// hold fewer entries than the store returned; the log records both counts.
				for( int i = 0; i < allEvts.Length; ++i )
				{
					RCEvent evt = allEvts[i];
					if( CanAccess(evt.ResourceID) )
					{
						audEvts.Add( evt );
					}
				}

				LOG.INFO( true, "Query took {0:0.00}s. Returning {1} entries from {2}",
					(DateTime.UtcNow - time).TotalSeconds, allEvts.Length, audEvts.Count );

				return new RCAuditQueryResult( audEvts.ToArray(), cookie );
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanGetAuditableEvents" )]
		string[] IRCAuditTrail2.GetAuditableEvents( string token )
		{
			using( Authenticate(token) )
			{
				RCEventQuery wild = new RCEventQuery();
				return GetEventTypes(wild);
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanClearAuditTable" )]
		int IRCAuditTrail2.ClearAuditTrail( string token )
		{
			using( Authenticate(token) )
			{
				// The store is cleared first, then AuditTrailCleared is raised and the store's
				// returned count is passed back.
				int num = m_store.ClearTable();
				RaiseEvent( "PelviVel.Audit.Event.AuditTrailCleared", "RestrictedResource", null );
				return num;
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanGetProfiles" )]
		RCParamGroup IRCAuditTrail2.GetCurrentProfile( string token )
		{
			using( Authenticate(token) )
			{
				RCParam prof = GetParam("PelviVel.Audit.Param.CurrentProfile.String");
				// Null when no current profile has been stored.
				if( prof == null ) return null;

				string profileID = prof.AsString;
				string paramRoot = RCParamGroup.MakeGroupRoot( "PelviVel.Audit.Profiles", profileID );
				RCParam[] nodes = QueryParams(paramRoot);
				
				RCParamGroup curProfile = new RCParamGroup( "PelviVel.Audit.Profiles", profileID, nodes );
				return curProfile;
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanSetProfiles" )]
		void IRCAuditTrail2.SetCurrentProfile( string token, string profileID )
		{
			using( Authenticate(token) )
			{
				// Delegates to the private overload, which throws for an unknown profile ID.
				SetCurrentProfile(profileID);
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanGetProfiles" )]
		RCParamGroup[] IRCAuditTrail2.ListProfiles( string token )
		{
			using( Authenticate(token) )
			{
				return ListProfiles();
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanAddProfiles" )]
		string IRCAuditTrail2.AddProfile( string token, RCParamGroup profile )
		{
			using( Authenticate(token) )
			{
				return AddProfile(profile);
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanRemoveProfiles" )]
		void IRCAuditTrail2.DeleteProfile( string token, string profileID )
		{
			using( Authenticate(token) )
			{
				// Removes every param under the profile's root and raises ProfileRemoved even when
				// none were found; the CurrentProfile param and m_eventsToAudit are left as they
				// are.
				string profileRootName = RCParamGroup.MakeGroupRoot( "PelviVel.Audit.Profiles", profileID );
				RCParam[] nodes = QueryParams(profileRootName);
				foreach( RCParam node in nodes )
				{
					RemoveParam( node.FullName );
				}

				RaiseEvent( "PelviVel.Audit.Event.ProfileRemoved", "RestrictedResource",
					new RCParam("PelviVel.Audit.Event.Param.ProfileID.String", profileID) );
			}
		}

		[RCPermission( "PelviVel.Audit.Permission.CanUpdateProfiles" )]
		string IRCAuditTrail2.UpdateProfile( string token, RCParamGroup profile )
		{
			using( Authenticate(token) )
			{
				// Writes each param as given, like AddProfile, but announces ProfileUpdated.
				// m_eventsToAudit is not reloaded, so a changed event list for the current profile
				// is picked up at the next SetCurrentProfile or hosting.
				foreach( RCParam p in profile )
				{
					SetParam(p);
				}

				RaiseEvent( "PelviVel.Audit.Event.ProfileUpdated", "RestrictedResource",
					new RCParam("PelviVel.Audit.Event.Param.ProfileID.String", profile.ParamGroupID) );

				return profile.ParamGroupID;
			}
		}

		#endregion

		#region IRCServerEventSink implemenation

		// Returns the field itself, so the sink sees whichever array SetCurrentProfile or
		// InitDefaultProfiles last assigned.
		string[] IRCServerEventSink.HandledEvents { get { return m_eventsToAudit; } }

		void IRCServerEventSink.SendEvent( RCEvent evt )
		{
			CheckHosted();

			// do not audit duplicate events
			if( evt["PelviVel.Devices.Param.DuplicateEvent.Bool"] != null ) return;

			// An event carrying the duplicate-event param, whatever its value, is skipped above;
			// every other delivered event is added to the store.
			m_store.AddEntry(evt);
		}

		#endregion

		#region static data: sm_info

		// Service name and the two interfaces handed to the base constructor.
		private static RCServiceInfo sm_info = new RCServiceInfo( "PelviVel.Audit",
			typeof(IRCAuditTrail), typeof(IRCAuditTrail2) );

		#endregion
	}
}
