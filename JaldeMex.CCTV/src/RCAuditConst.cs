using System;

namespace JaldeMex.CCTV
{
	//
	///<summary>Constants used by all audit interface classes and the audit component</summary>
	//
	public static class RCAuditConst
	{
		//
		///<summary>The component name for the audit component</summary>
		//
		public const string ComponentName = "PelviVel.Audit";

		//
		///<summary>The predefined names auditing profiles</summary>
		//
		public class Profiles
		{
			/// <summary>
			/// Profile names read "PelviVel.Audit.Profiles.&lt;Name&gt;", for example
			/// "PelviVel.Audit.Profiles.Full".
			/// </summary>
			public const string Root = ComponentName + "." + "Profiles";

			/// <summary>
			/// Each profile name is a distinct string; stored profile selections depend on these
			/// exact values.
			/// </summary>
			public const string NoAuditing = Root + "." + "NoAuditing";
			public const string Full = Root + "." + "Full";
			public const string Low = Root + "." + "Low";
			public const string Medium = Root + "." + "Medium";
			public const string High = Root + "." + "High";
		}
		
		//
		///<summary>The
		///list of
		///	names for
		///the notifications thrown by the audit component</summary>
		///	
		///<remarks>"PelviVel.Audit.Event.ProfileAdded" is always fired when a new profile is
		///added and "PelviVel.Audit.Event.CurrentProfileChanged" is always fired when the current
		///audit profile is changed</remarks>
		//
		public static class Events
		{
			//
			///<summary>RED Root for audit related RED notifications</summary>
			//
			public const string Root = ComponentName + RCConst.Events;

			//
			///<summary>RED event fired any time a query is executed through this component.
			///There will be an event parameter giving the SQL</summary>
			//
			public const string QueryExecuted = Root + "." + "QueryExecuted";

			//
			///<summary>RED event fired when the current audit profile is changed</summary>
			//
			public const string CurrentProfileChanged = Root + "." + "CurrentProfileChanged";

			//
			///<summary>RED event fired when a profile is added to the list of available audit profiles</summary>
			//
			public const string ProfileAdded = Root + "." + "ProfileAdded";

			//
			///<summary>RED event fired when a profile is update in the list of available audit profiles</summary>
			//
			public const string ProfileUpdated = Root + "." + "ProfileUpdated";

			//
			///<summary>RED event fired when profiles are removed from the list of available audit profiles</summary>
			//
			public const string ProfileRemoved = Root + "." + "ProfileRemoved";

			///<summary>RED event fired when the audit trail is cleared from the data base (only the audit
			///server can fire this event even if user has permission to clear audit trail - keep an eye
			///out for this to be spoofed)</summary>
			//
			public const string AuditTrailCleared = Root + "." + "AuditTrailCleared";
		}

		//
		///<summary>The list of param names used by the audit component (none of these are
		///available to clients to alter - get only)</summary>
		//
		public static class Params
		{
			/// <summary>
			/// RCConst.Params already starts with a dot, so this gives "PelviVel.Audit.Param".
			/// </summary>
			public const string Root = ComponentName + RCConst.Params;

			//
			///<summary>The read only parameter to see what is the current profile</summary>
			//
			public const string CurrentProfile = Root + "." + "CurrentProfile" + "." + "String";

			//
			///<summary>The read only parameter for a list of event names that are being audited</summary>
			//
			public const string EventsToAudit = Root + "." + "EventsToAudit" + "." + "StringArray";
		}

		//
		///<summary>The list of standard event params used by the audit component</summary>
		//
		public static class EventParams
		{
			/// <summary>
			/// Gives "PelviVel.Audit.Event.Param", nested under the audit event root.
			/// </summary>
			public const string Root = ComponentName + RCConst.EventParams;

			///<summary>the profile id for the event see <see cref="Events.CurrentProfileChanged" /></summary>
			public const string ProfileID = Root + "." + "ProfileID" + "." + "String";
		}

		//
		///<summary>The list of param names used by the audit component</summary>
		//
		public static class Perms
		{
			/// <summary>
			/// Gives "PelviVel.Audit.Permission"; every audit permission below extends it.
			/// </summary>
			public const string Root = ComponentName + RCConst.Perms;

			///<summary>Global permission required to query any audit monitor.</summary>
			public const string CanQueryEntries = Root + "." + "CanQueryEntries";

			///<summary>Global permission required to query the count of any audit monitor </summary>
			public const string CanGetQueryCount = Root + "." + "CanGetQueryCount";

			///<summary>Global permission required to get the list of events that can be audited</summary>
			public const string CanGetAuditableEvents = Root + "." + "CanGetAuditableEvents";

			///<summary>Global permission required to delete the audit trail </summary>
			public const string CanClearAuditTable = Root + "." + "CanClearAuditTable";

			///<summary>Global permission required to query the list of audit profiles</summary>
			public const string CanGetProfiles = Root + "." + "CanGetProfiles";

			///<summary>Global permission required to set the current audit profiles</summary>
			public const string CanSetProfiles = Root + "." + "CanSetProfiles";

			///<summary>Global permission required to add an audit profile </summary>
			public const string CanAddProfiles = Root + "." + "CanAddProfiles";

			///<summary>Global permission required to remove an audit profile</summary>
			public const string CanRemoveProfiles = Root + "." + "CanRemoveProfiles";

			///<summary>Global permission required to update an existing audit profile </summary>
			public const string CanUpdateProfiles = Root + "." + "CanUpdateProfiles";
		}
	}
}
