namespace Galvoza.Shared.Events
{
	/// <summary>
	/// Holds the values for the delegate used by all event source adapters
	/// to fire event notifications.
	/// </summary>
	public delegate void EventListenerDelegate( object sender, EventListenerArgs args );
}
