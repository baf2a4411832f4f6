/*
 * Holds one RCEventSpec per event type. Add merges duplicate rows by OR-ing their flags, lookups
 * answer false for unknown types, and GetEventTypes lists the types whose specs pass an
 * RCEventQuery.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.Server
{
	//! Event specification table
	internal sealed class EventSpecTable : Dictionary<string, RCEventSpec>
	{
		public EventSpecTable() : base()
		{
		}

		public EventSpecTable(EventSpecTable table) : base(table)
		{
		}

		/// <summary>
		/// Goes through the merging Add, so repeated event types in the array combine instead of
		/// throwing.
		/// </summary>
		public EventSpecTable(RCEventSpec[] array) : base(array.Length)
		{
			foreach (RCEventSpec spec in array)
				Add(spec.EventType, spec);
		}

		/// <summary>
		/// Hides rather than overrides Dictionary.Add, so the merge applies only when called
		/// through an EventSpecTable reference. For example, an existing (alarm true, propagate
		/// false) row plus a new (false, true) row is replaced by (true, true).
		/// </summary>
		public new void Add(string eventType, RCEventSpec spec)
		{
			if (ContainsKey(eventType))
			{
				// Merge the two rows
				RCEventSpec e = this[eventType];
				bool raiseAlarm = e.CanRaiseAlarm || spec.CanRaiseAlarm;
				bool propagate = e.PropagateToClient || spec.PropagateToClient;
				this[eventType] = new RCEventSpec(eventType, raiseAlarm, propagate);
			}
			else
				base.Add(eventType, spec);
		}

		public bool CanRaiseAlarm(string eventType)
		{
			if (!ContainsKey(eventType))
				return false;
			return this[eventType].CanRaiseAlarm;
		}

		public bool PropagateToClient(string eventType)
		{
			if (!ContainsKey(eventType))
				return false;
			return this[eventType].PropagateToClient;
		}



		/// <summary>
		/// An unset criterion filters nothing, so an empty query returns every type, in Values
		/// enumeration order.
		/// </summary>
		public string[] GetEventTypes(RCEventQuery query)
		{
			System.Collections.Generic.List<string> tmp = new System.Collections.Generic.List<string>(Count);
			foreach (RCEventSpec spec in Values)
			{
				if (query.HasEventTypePrefix == true)
				{
					if (spec.EventType.StartsWith(query.EventTypePrefix) == false)
						continue;
				}

				if (query.HasCanRaiseAlarm == true)
				{
					if (spec.CanRaiseAlarm != query.CanRaiseAlarm)
						continue;
				}

				if (query.HasPropagateToClient == true)
				{
					if (spec.PropagateToClient != query.PropagateToClient)
						continue;
				}

				// Passed every filter, add it
				tmp.Add(spec.EventType);
			}

			return tmp.ToArray();
		}
	}
}
