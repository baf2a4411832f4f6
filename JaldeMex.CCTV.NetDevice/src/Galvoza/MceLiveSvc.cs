namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	/// <summary>
	/// Live inputs of an MCE encoder. The encoder's capture inputs are reached through its RTSP
	/// server the same way as those of a capture device (CaptureLiveSvc).
	/// </summary>
	internal sealed class MceLiveSvc : CaptureLiveSvc
	{
		public MceLiveSvc(int inputCount)
			: base(inputCount)
		{
		}
	}
}
