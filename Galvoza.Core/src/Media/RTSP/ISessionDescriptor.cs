using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Abstract interface for an element of a session description.
	/// </summary>
	public interface ISessionDescriptor
	{
		/// <summary>Write the element to the buffer.</summary>
		void Encode(TextMsgBuffer Buf);

		/// <summary>Read the element from the buffer.</summary>
		void Decode(TextMsgBuffer Buf);
	}
}
