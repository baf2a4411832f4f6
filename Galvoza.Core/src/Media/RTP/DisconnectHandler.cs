namespace Galvoza.Core.Media.RTP
{
	/// <summary>
	/// Handler called when an RTP media channel is disconnected.
	/// </summary>
	public delegate void DisconnectHandler(BaseRTPMChan chan);
}
