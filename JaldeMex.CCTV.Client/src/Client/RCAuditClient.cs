namespace JaldeMex.CCTV.Client
{
	#region References

	using System;

	#endregion

	#region RCAuditClient

	/// <summary>
	/// Client of the audit trail service: paged queries, counts, clearing and audit profiles.
	/// </summary>
	public class RCAuditClient : RCServiceClient
	{
		#region Construction

		public RCAuditClient(RCServerClient client, IRCClientService service)
			: base(client, typeof(IRCAuditTrail2), service)
		{
		}

		#endregion

		#region Events

		private const string ProfileAddedEvent = "ProfileAdded";
		private const string ProfileRemovedEvent = "ProfileRemoved";
		private const string ProfileUpdatedEvent = "ProfileUpdated";

		public event RCAuditProfileEventHandler ProfileAdded
		{
			add { this.AddHandler(ProfileAddedEvent, value); }
			remove { this.RemoveHandler(ProfileAddedEvent, value); }
		}
		public event RCAuditProfileEventHandler ProfileRemoved
		{
			add { this.AddHandler(ProfileRemovedEvent, value); }
			remove { this.RemoveHandler(ProfileRemovedEvent, value); }
		}
		public event RCAuditProfileEventHandler ProfileUpdated
		{
			add { this.AddHandler(ProfileUpdatedEvent, value); }
			remove { this.RemoveHandler(ProfileUpdatedEvent, value); }
		}

		private RCAuditProfileEventArgs ArgsFromEvent(RCEvent evt)
		{
			return new RCAuditProfileEventArgs(evt.GetStringValue(RCAuditConst.EventParams.ProfileID, null));
		}

		/// <summary>
		/// Handlers run asynchronously; other event types are ignored.
		/// </summary>
		protected override void OnEvent(RCEvent evt)
		{
			switch(evt.EventType)
			{
				case RCAuditConst.Events.ProfileAdded:
					this.CallEventAsync(ProfileAddedEvent, this.ArgsFromEvent(evt));
					break;
				case RCAuditConst.Events.ProfileRemoved:
					this.CallEventAsync(ProfileRemovedEvent, this.ArgsFromEvent(evt));
					break;
				case RCAuditConst.Events.ProfileUpdated:
					this.CallEventAsync(ProfileUpdatedEvent, this.ArgsFromEvent(evt));
					break;
			}
		}

		#endregion

		#region Service Reference

		private IRCAuditTrail2 Service { get { return base.Service as IRCAuditTrail2; } }

		#endregion

		#region Service Methods

		// QueryEntries: one page of up to count entries, carrying on from the cookie.
		public bool CanQueryEntries { get { return this.CanCallMethod("QueryAuditTrail"); } }
		public IAsyncResult BeginQueryEntries(RCAuditQuery query, string cookie, int count, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("QueryEntries", new object[] { query, cookie, count }, callback, asyncState); }
		public RCAuditQueryResult QueryEntries(RCAuditQuery query, string cookie, int count)
		{ return this.Service.QueryAuditTrail(Token, query, cookie, count); }
		public RCAuditQueryResult EndQueryEntries(IAsyncResult asyncResult)
		{ return this.EndInvoke("QueryEntries", asyncResult) as RCAuditQueryResult; }

		// GetQueryCount
		public bool CanGetQueryCount { get { return this.CanCallMethod("GetQueryCount"); } }
		public IAsyncResult BeginGetQueryCount(RCAuditQuery query, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("GetQueryCount", new object[] { query }, callback, asyncState); }
		public int GetQueryCount(RCAuditQuery query)
		{ return this.Service.GetQueryCount(Token, query); }
		public int EndGetQueryCount(IAsyncResult asyncResult)
		{ return (int)this.EndInvoke("GetQueryCount", asyncResult); }

		// ClearAuditTrail
		public bool CanClearAuditTrail { get { return this.CanCallMethod("ClearAuditTrail"); } }
		public IAsyncResult BeginClearAuditTrail(AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("ClearAuditTrail", new object[] { }, callback, asyncState); }
		public int ClearAuditTrail()
		{ return this.Service.ClearAuditTrail(Token); }
		public int EndClearAuditTrail(IAsyncResult asyncResult)
		{ return (int)this.EndInvoke("ClearAuditTrail", asyncResult); }

		// GetAuditableEvents
		public bool CanGetAuditableEvents { get { return this.CanCallMethod("GetAuditableEvents"); } }
		public IAsyncResult BeginGetAuditableEvents(AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("GetAuditableEvents", new object[] { }, callback, asyncState); }
		public string[] GetAuditableEvents()
		{ return this.Service.GetAuditableEvents(Token); }
		public string[] EndGetAuditableEvents(IAsyncResult asyncResult)
		{ return this.EndInvoke("GetAuditableEvents", asyncResult) as string[]; }

		// GetCurrentProfile
		public bool CanGetCurrentProfile { get { return this.CanCallMethod("GetCurrentProfile"); } }
		public IAsyncResult BeginGetCurrentProfile(AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("GetCurrentProfile", new object[] { }, callback, asyncState); }
		public RCParamGroup GetCurrentProfile()
		{ return this.Service.GetCurrentProfile(Token); }
		public RCParamGroup EndGetCurrentProfile(IAsyncResult asyncResult)
		{ return this.EndInvoke("GetCurrentProfile", asyncResult) as RCParamGroup; }

		// SetCurrentProfile
		public bool CanSetCurrentProfile { get { return this.CanCallMethod("SetCurrentProfile"); } }
		public IAsyncResult BeginSetCurrentProfile(string profileID, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("SetCurrentProfile", new object[] { profileID }, callback, asyncState); }
		public void SetCurrentProfile(string profileID)
		{ this.Service.SetCurrentProfile(Token, profileID); }
		public void EndSetCurrentProfile(IAsyncResult asyncResult)
		{ this.EndInvoke("SetCurrentProfile", asyncResult); }

		// UpdateProfile
		public RCParamGroup[] ListProfiles()
		{ return this.Service.ListProfiles(Token); }

		public bool CanUpdateProfile { get { return this.CanCallMethod("UpdateProfile"); } }
		public IAsyncResult BeginUpdateProfile(RCParamGroup profile, AsyncCallback callback, object asyncState)
		{ return this.BeginInvoke("UpdateProfile", new object[] { profile }, callback, asyncState); }
		public string UpdateProfile(RCParamGroup profile)
		{ return this.Service.UpdateProfile(Token, profile); }
		public string EndUpdateProfile(IAsyncResult asyncResult)
		{ return this.EndInvoke("UpdateProfile", asyncResult) as string; }

		#endregion
	}

	#endregion
}
