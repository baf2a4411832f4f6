using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server.Store.Xsd;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Provides an xml-based implementation of the audit store. Events are kept in the order they
	/// were added, queried by time, type, user and resource, and paged by event ID.
	/// </summary>
	public sealed class RCXmlAuditStore : RCXmlStoreBase, IRCAuditStore, IRCServerStore
	{
		public RCXmlAuditStore(string filepath) : this(filepath, true)
		{}

		public RCXmlAuditStore(string filepath, bool mustClose) : base(filepath, typeof(RCAuditSet), mustClose)
		{}

		new private RCAuditSet DB { get { return DataSet as RCAuditSet; } }

		/// <summary>
		/// A null filter places no restriction; the time bounds are inclusive.
		/// </summary>
		private static bool Matches(RCAuditQuery query, RCAuditSet.EventsRow row)
		{
			if (!query.IsAllTimesQuery && (row.Timestamp < query.StartUTC || row.Timestamp > query.EndUTC))
				return false;
			if (query.EventType != null && row.EventType != query.EventType)
				return false;
			if (query.Username != null && row.Username != query.Username)
				return false;
			if (query.ResourceID != null && row.ResourceID != query.ResourceID)
				return false;
			return true;
		}

		private static RCEvent FromRow(RCAuditSet.EventsRow row)
		{
			List<RCParam> eventParams = new List<RCParam>();
			foreach (RCAuditSet.ParamsRow p in row.GetParamsRows())
				eventParams.Add(RCParam.FromStringPair(p.Name, p.Value));

			RCTimestamp timestamp = new RCTimestamp(DateTime.SpecifyKind(row.Timestamp, DateTimeKind.Utc), TimeSpan.Zero);
			return new RCEvent(row.EventID, timestamp, row.EventType, row.Source, row.Location, row.Username,
				row.ResourceID, eventParams.ToArray());
		}

		#region IRCAuditStore members

		bool IRCAuditStore.CanQueryEntries { get { return true; } }
		bool IRCAuditStore.CanGetQueryCount { get { return true; } }
		bool IRCAuditStore.CanClearTable { get { return true; } }

		int IRCAuditStore.GetQueryCount(RCAuditQuery query)
		{
			ParamCheck.NotNull(query);
			using (SyncRoot.Enter())
			{
				int count = 0;
				foreach (RCAuditSet.EventsRow row in DB.Events)
				{
					if (Matches(query, row)) count++;
				}
				return count;
			}
		}

		/// <summary>
		/// The cookie is the ID of the last event handed out: the query goes on after it, from the
		/// start when it is null or no longer stored, and it is moved to the last event returned. A
		/// count of zero or less returns every remaining match.
		/// </summary>
		RCEvent[] IRCAuditStore.QueryEntries(RCAuditQuery query, ref string cookie, int count)
		{
			ParamCheck.NotNull(query);
			using (SyncRoot.Enter())
			{
				int start = 0;
				if (!string.IsNullOrEmpty(cookie))
				{
					RCAuditSet.EventsRow last = DB.Events.FindByEventID(cookie);
					if (last != null) start = DB.Events.Rows.IndexOf(last) + 1;
				}

				List<RCEvent> events = new List<RCEvent>();
				for (int i = start; i < DB.Events.Count; i++)
				{
					if (count > 0 && events.Count >= count) break;

					RCAuditSet.EventsRow row = DB.Events[i];
					if (!Matches(query, row)) continue;

					events.Add(FromRow(row));
					cookie = row.EventID;
				}
				return events.ToArray();
			}
		}

		void IRCAuditStore.AddEntry(RCEvent entry)
		{
			ParamCheck.NotNull(entry);
			using (SyncRoot.Enter())
			{
				RCAuditSet.EventsRow row = DB.Events.AddEventsRow(entry.EventID, entry.Timestamp.UniversalTime,
					entry.EventType, entry.Source, entry.Location, entry.Username, entry.ResourceID);
				foreach (RCParam p in entry)
					DB.Params.AddParamsRow(row, p.FullName, p.SerializeValue());
				Save();
			}
		}

		int IRCAuditStore.ClearTable()
		{
			using (SyncRoot.Enter())
			{
				int count = DB.Events.Count;
				DB.Clear();
				Save();
				return count;
			}
		}

		#endregion
	}
}
