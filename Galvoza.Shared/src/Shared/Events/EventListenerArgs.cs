/*
 * Carries an event's name, source and timestamp as freely settable properties, filled either
 * through the three-argument constructor or by assigning them after the empty one.
 */
using System;

namespace Galvoza.Shared.Events {
	public class EventListenerArgs : EventArgs {

		private string m_name;
		public string Name {
			get { return m_name; }
			set { m_name = value; }
		}
		private string m_source;
		public string Source {
			get { return m_source; }
			set { m_source = value; }
		}

		private DateTime m_timestamp;
		public DateTime Timestamp {
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		/// <summary>
		/// Leaves Timestamp at DateTime's default value until it is set.
		/// </summary>
		public EventListenerArgs (){
		}
		public EventListenerArgs (string name, string source, DateTime timestamp) {
			m_name = name;
			m_source = source;
			m_timestamp = timestamp;
		}
	}
}
