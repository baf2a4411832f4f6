namespace JaldeMex.CCTV.NetDevice.Cydaria
{
	// Live sevice
	internal class MJpegLiveSvc : RCLiveServiceBase
	{
		public MJpegLiveSvc() : base(){}

		private BaseDevice Device { get { return base.Device as BaseDevice; } }

		/// <summary>
		/// One MJPEG stream per live source, with a zero-based index.
		/// </summary>
		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/cydaria/{0}/video/source/mjpeg/{1}", NetworkAddress, index);
		}

		#region Information accessors
		public override int Count {
			get {
				return Device.LiveSourceCount;
			}
		}
		#endregion
	}
}
