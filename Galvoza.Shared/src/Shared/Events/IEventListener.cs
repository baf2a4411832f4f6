using System;
using Galvoza.Core.Data;

namespace Galvoza.Shared.Events
{
	/// <summary>
	/// This interface is implemented by all event source adapter classes registered
	/// with the event source adapter client.
	/// </summary>
	public interface IEventListener
	{
		/// <summary>
		/// Finished by EndConnect with the returned IAsyncResult, as in the usual .NET Begin/End
		/// pattern.
		/// </summary>
		IAsyncResult BeginConnect( string target, NamedValue[] options,
			AsyncCallback callback, object asyncState );
		
		void EndConnect( IAsyncResult result );

		bool IsConnecting { get; }

		void Connect( string target );
		void Connect( string target, params NamedValue[] options );

		bool IsConnected { get; }
		
		string[] Targets { get; }

		void Disconnect( );
		/// <summary>
		/// Disconnects one target, where the overload without a target applies to the listener as a
		/// whole.
		/// </summary>
		void Disconnect( string target );
	}
}
