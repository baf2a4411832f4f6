/*
 * Fixed description of one event type: its non-empty name, whether it may raise an alarm, and
 * whether it is propagated to clients.
 */
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
	public sealed class RCEventSpec
	{
		/// <summary>
		/// A null or empty eventType is rejected; both flags are stored as given.
		/// </summary>
		public RCEventSpec(string eventType, bool canRaiseAlarm, bool propagate)
		{
			ParamCheck.NotNullOrEmpty(eventType);

			m_eventType = eventType;
			m_canRaiseAlarm = canRaiseAlarm;
			m_propagate = propagate;
		}

		public string EventType
		{
			get
			{
				return m_eventType;
			}
		}

		public bool CanRaiseAlarm
		{
			get
			{
				return m_canRaiseAlarm;
			}
		}

		public bool PropagateToClient
		{
			get
			{
				return m_propagate;
			}
		}

		private string m_eventType;
		private bool m_canRaiseAlarm;
		private bool m_propagate;
	}
}
