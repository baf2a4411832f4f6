using System;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Abstract interface for session.
	/// </summary>
	public interface ISession 
	{
		/// <summary> Get the unique ID of the session.</summary>
		/// <remarks>The type of ID is unspecified</remarks>
		Object SessionID { get; }
	}
}
