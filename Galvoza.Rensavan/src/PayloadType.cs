namespace TALRELINAcquire.PTMessaging
{
	/// <summary>
	/// Control message IDs the Blade sources hand to RensavanSession.SendControlMessage; the
	/// values are the reply codes of the requests they go with, like the KTMsgType.CONNECTION_REQUEST_REPLY
	/// the session passes for its connection request.
	/// </summary>
	public enum PayloadType : int
	{
		TYPE_KT_OPEN_STREAM				= 29696,
		TYPE_KT_VIDEO_STREAM_CONTROL	= 29698,
		TYPE_KT_VIDEO_STREAM_SELECT		= 29702
	}
}
