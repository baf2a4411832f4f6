using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// Several of these attributes may be put on one class, and derived classes inherit them.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple=true, Inherited=true )]
	public sealed class RCEventAttribute : System.Attribute
	{
		#region member variables
			
		/// <summary>
		/// Event types associated with this attribute
		/// </summary>
		private string[] m_eventTypes;

		/// <summary>
		/// <c>true</c> if the event can cause alarms
		/// </summary>
		private bool m_canRaiseAlarm;

		/// <summary>
		/// True if events can be propagated to clients, false if there too dangerous to put out for little old clients
		/// </summary>
		private bool m_propagate;

		#endregion

		#region construction

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="eventTypes">The type or types of events that are associated with this
		/// particular piece of code.</param>
		public RCEventAttribute( params string[] eventTypes )
		{
			// An attribute with no event types is rejected when constructed.
			ParamCheck.NotNullOrEmpty( eventTypes );
			m_eventTypes = eventTypes;
		}
		
		#endregion

		#region public properties

		/// <summary>
		/// The types of event associated with this piece of code.
		/// </summary>
		public string[] EventTypes
		{
			get{ return m_eventTypes; }
		}

		/// <summary>
		/// <c>true</c> if this event can cause an alarm (as opposed to just
		/// normal event generation). 
		/// </summary>
		/// <remarks>
		/// The default value is <c>false</c>.
		/// </remarks>
		public bool CanRaiseAlarm
		{
			get{ return m_canRaiseAlarm; }
			set{ m_canRaiseAlarm = value; }
		}

		/// <summary>
		/// True if events can be propagated to clients, false if there too dangerous to put out for little old clients
		/// </summary>
		public bool PropagateToClient
		{
			// Defaults to false, so events stay off client polling unless this is set.
			get{ return m_propagate; }
			set{ m_propagate = value; }
		}

		#endregion
	}
}
