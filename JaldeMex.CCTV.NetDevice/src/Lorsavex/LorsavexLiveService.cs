
/*
 * Live service for Lorsavex devices with one stream per encoder of each input. For example, 2
 * inputs with 3 encoders each give a Count of 6. Each stream's target path takes its codec segment
 * from the attached device.
 */
namespace JaldeMex.CCTV.NetDevice.Lorsavex
{
	internal sealed class LorsavexLiveService : RCLiveServiceBase
	{
		private int m_inputs;
		private int m_encsPerInput;

		public LorsavexLiveService(int inputs, int encodersPerInput)
			: base()
		{
			m_inputs = inputs;
			m_encsPerInput = encodersPerInput;
		}

		private LorsavexDevBase Device
		{
			get { return base.Device as LorsavexDevBase; }
		}

		/// <summary>
		/// Only MJPEG selects the mjpeg path; MPEG4 and any other codec use mpeg4. Requires an
		/// attached LorsavexDevBase.
		/// </summary>
		protected override string GetDeviceTarget(int index)
		{
			switch (Device.CodecType)
			{
				case RCCodecType.MJPEG:
					return string.Format("/lorsavex/{0}/video/source/mjpeg/{1}", NetworkAddress, index);
				case RCCodecType.MPEG4:
				default:
					return string.Format("/lorsavex/{0}/video/source/mpeg4/{1}", NetworkAddress, index);
			}
		}

		public override string[] GetRaisableEvents(int index)
		{
			// Every index reports the same single event, motion detection.
			return new string[] { RCConst.MceEvent.MotionDetection };
		}

		public override int Count
		{
			get { return m_inputs * m_encsPerInput; }
		}

		public string MotionTarget(int index)
		{
			return null;
		}
	}
}
