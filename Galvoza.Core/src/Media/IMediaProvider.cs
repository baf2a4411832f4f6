using Galvoza.Core.Data;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// A media provider
	/// </summary>
	public interface IMediaProvider : IMediaControl
	{
		/// <summary>
		/// Disconnect a target from the media client
		/// </summary>
		/// <param name="target">The media target specifier to disconnect from</param>
		void Disconnect(
			string target
			);

		/// <summary>
		/// Get the targets that the client is currently connected to
		/// </summary>
		string[] Targets { get; }
	}
}
