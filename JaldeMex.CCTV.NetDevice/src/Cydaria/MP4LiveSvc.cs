/*
 * Exposes each live source twice: the lower half of the indexes as MJPEG and the upper half as
 * MPEG4 over RTSP on port 554.
 */
namespace JaldeMex.CCTV.NetDevice.Cydaria
{
	// Live sevice
	internal class MP4LiveSvc : RCLiveServiceBase
	{
		public MP4LiveSvc() : base(){}
		
		//@@KLUDGE: cast to avoid compile error.
		private BaseDevice Device { get { return base.Device as BaseDevice; } }

		protected override string GetDeviceTarget(int index)
		{
			// With LiveSourceCount 2, Count is 4. Index 3 becomes 1 and yields
			// ".../mpeg4/2/media.amp". Index 1 stays in the MJPEG branch as ".../mjpeg/1".
			bool mp4InputID = index >= Count / 2;
			if (mp4InputID)
			{
				LOG.DEBUG(true, "Adding MPEG4 endpoint");
				index -= Count / 2;
                return string.Format("/mediastream/RTSP/UDP/{0}:554/video/source/mpeg4/{1}/media.amp", NetworkAddress, index + 1);
			}
			else
			{
				LOG.DEBUG(true, "Adding MJPEG endpoint");
                return string.Format("/cydaria/{0}/video/source/mjpeg/{1}", NetworkAddress, index);
			}
		}

		#region Information accessors
		public override int Count {
			get {
				// Assume that we are adding both streams
                return Device.LiveSourceCount * 2;
			}
		}

		#endregion

	}
}
