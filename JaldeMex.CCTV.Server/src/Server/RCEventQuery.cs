/*
 * Holds optional filters for EventSpecTable.GetEventTypes; a criterion is unset while its backing
 * field is null.
 */
namespace JaldeMex.CCTV.Server
{
	public sealed class RCEventQuery
	{
		public bool HasEventTypePrefix { get { return m_eventType != null; } }
		public string EventTypePrefix { get { return m_eventType; } set { m_eventType = value; } }

		public bool HasCanRaiseAlarm { get { return m_canRaiseAlarm.HasValue; } }
		/// <summary>
		/// Reading this while unset throws InvalidOperationException from Nullable.Value, so test
		/// HasCanRaiseAlarm first; the same holds for PropagateToClient.
		/// </summary>
		public bool CanRaiseAlarm { get { return m_canRaiseAlarm.Value; } set { m_canRaiseAlarm = value; } }

		public bool HasPropagateToClient { get { return m_propagate.HasValue; } }
		public bool PropagateToClient { get { return m_propagate.Value; } set { m_propagate = value; } }

		string m_eventType;
		bool? m_canRaiseAlarm = null;
		bool? m_propagate = null;
	}
}
