namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for WriteState.
	/// </summary>
	public enum WriteState : byte 
	{
		/// <summary>
		/// Recording waits for an I-frame before chunking begins.
		/// </summary>
		WRTS_WAITING_FOR_INITIAL_IFRAME		= 0,
		WRTS_WAITING_FOR_SEGMENT_IFRAME		= 1,
		WRTS_CHUNKING						= 2,
		WRTS_RESTARTING						= 3
	}
}
