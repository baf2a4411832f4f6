namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// The type of a discovery message, written as an int32 after the message header.
	/// </summary>
	internal enum MsgType
	{
		Unknown,
		Request,
		Response,
		Command
	}
}
