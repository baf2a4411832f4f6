using System;

namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// A service element that answers discovery requests for its type and receives commands
	/// addressed to it.
	/// </summary>
	public interface IRCDiscoverable
	{
		/// <summary>
		/// The type of service, matched against discovery requests.
		/// </summary>
		Guid ServiceType { get; }

		/// <summary>
		/// The unique identifier of this service instance.
		/// </summary>
		Guid ServiceID { get; }

		/// <summary>
		/// Optional data sent with each discovery response.
		/// </summary>
		string ServiceData { get; }

		/// <summary>
		/// Handles a command sent to this service element.
		/// </summary>
		void HandleCommand(RCDiscoveryCmd cmd);
	}
}
