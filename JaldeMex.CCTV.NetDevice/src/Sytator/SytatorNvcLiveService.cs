/*
 * Maps a flat live-video index onto one input and one encoder of a Sytator NVC device, and builds
 * the name, description, event list and stream target for each index. The constructor fixes the
 * input count and the encoders per input. Every index-based method splits the index with GetInput
 * and GetEncoder, which divide by the encoders-per-input count and take the remainder. Count is
 * the product of the two counts, so each encoder of each input gets its own index. Names and
 * targets read the owning device's name, transport and codec through the Device property.
 */
using System;
using System.Text;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
	/// <summary>
	/// Live service for Sytator NVC devices: each input has several encoders, and each encoder
	/// gets its own flat index.
	/// </summary>
	class SytatorNvcLiveService : RCLiveServiceBase
	{
		#region Constructor/Destructor

		/// <summary>
		/// Both counts are checked against the limit fields below, which already hold 10 here
		/// because field initializers run before the constructor body.
		/// </summary>
		public SytatorNvcLiveService(int inputs, int encodersPerInput)
		{
			ParamCheck.WithinRange(1, inputs, MaxInputCount);
			ParamCheck.WithinRange(1, encodersPerInput, MaxEncoderCount);

			m_inputs = inputs;
			m_encsPerInput = encodersPerInput;
		}
		#endregion

		#region SytatorNvcLiveService Specifics

		/// <summary>
		/// The owning device cast to SytatorNvcDevBase; it is null when the owning device is of
		/// another type.
		/// </summary>
		SytatorNvcDevBase Device
		{
			get { return base.Device as SytatorNvcDevBase; }
		}

		#endregion

		#region Methods
		/// <summary>
		/// Set once in the constructor; their product is Count and bounds every index check.
		/// </summary>
		int m_inputs;
		int m_encsPerInput;
		
		int GetInput(int index)
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encsPerInput);

			// Integer division gives the input; with 3 encoders per input, index 7 is input 2.
			return index / m_encsPerInput;
		}

		int GetEncoder(int index)
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encsPerInput);

			// The remainder gives the encoder; with 3 encoders per input, index 7 is encoder 1.
			return index % m_encsPerInput;
		}

		int GetIndex(int input, int encoder)
		{
			ParamCheck.WithinRange(0, input, m_inputs);
			ParamCheck.WithinRange(0, encoder, m_encsPerInput);

			// Inverse of GetInput and GetEncoder: input 2 with encoder 1, at 3 encoders per input,
			// gives index 7.
			return input * m_encsPerInput + encoder;
		}
		#endregion

		#region Abstract Methods (overrides) from RCLiveServiceBase

		protected override string GetDeviceName(int index)
		{
			// Get the underlying input id and encoder irrespective of encs per input
			int input		= this.GetInput(index);
			int encoder		= this.GetEncoder(index);
			
			// Builds a slash-separated path with one-based, two-digit numbers, so input 2 with
			// encoder 1 appears as Input 03 Encoder 02.
			return 
				Device.FullName + "/" +
				RCConstLookup.GetLocalizedPlural(DeviceType) + "/" +
				RCConstLookup.GetLocalized(RCConstLookup.Descriptions.Input) + " " +
				String.Format("{0:00}", input + 1)
				+ " " +
				RCConstLookup.GetLocalized(RCConstLookup.Descriptions.Encoder) + " " +
				String.Format("{0:00}", encoder + 1);
		}

		protected override string GetDeviceDesc(int index)
		{
			// Get the underlying input id and encoder irrespective of encs per input
			int input		= this.GetInput(index);
			int encoder		= this.GetEncoder(index);

			// Uses the same numbers as the name, but unpadded and joined by dashes, for example
			// Input 3 - Encoder 2.
			return
				RCDevice.GetName(Device.FullName) +
				" - " +
				DeviceTypeName +
				" - " +
				RCConstLookup.GetLocalized(RCConstLookup.Descriptions.Input) + " " +
				(input + 1).ToString() +
				" - " +
				RCConstLookup.GetLocalized(RCConstLookup.Descriptions.Encoder) + " " +
				(encoder + 1).ToString();
		}

		public override string[] GetRaisableEvents(int index)
		{
			// Only the first encoder of each input reports video and comms changes; the other
			// encoders of that input raise motion detection alone.
			if (GetEncoder(index) == 0)
			{
				return new string[]
				{
				    RCEvent.VideoRestored,
				    RCEvent.VideoLost,
				    RCEvent.CommsRestored,
				    RCEvent.CommsLost,
				    RCEvent.MotionDetection
				};
			}
			else
			{
				return new string[]
				{
				    RCEvent.MotionDetection
				};
			}
		}

		protected override string GetDeviceTarget(int index)
		{
			// Transport picks the path prefix and codec picks the stream type; the path ends with
			// the flat index, not the input number.
			switch (Device.TransportType)
			{
				case RCTransportType.HTTP:
					switch (Device.CodecType)
					{
						case RCCodecType.MPEG4:
							return String.Format(
				                "/sytator/NVC/HTTP/{0}/video/source/mpeg4/{1}",
				                FullNetworkAddress,
				                index);
						
						case RCCodecType.H264:
							return String.Format(
				                "/sytator/NVC/HTTP/{0}/video/source/h264/{1}",
				                FullNetworkAddress,
				                index);
						
						case RCCodecType.MJPEG:
							return String.Format(
				                "/sytator/NVC/HTTP/{0}/video/source/mjpeg/{1}",
				                FullNetworkAddress,
				                index);

						// HTTP with any other codec uses h264, while UDP and multicast fall back
						// to mpeg4.
						default:
							return String.Format(
								"/sytator/NVC/HTTP/{0}/video/source/h264/{1}",
								FullNetworkAddress,
								index);
					}
					

				case RCTransportType.UDP:
					switch (Device.CodecType)
					{
						case RCCodecType.MPEG4:
							return String.Format(
								"/sytator/NVC/UDP/{0}/video/source/mpeg4/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.H264:
							return String.Format(
								"/sytator/NVC/UDP/{0}/video/source/h264/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.MJPEG:
							return String.Format(
								"/sytator/NVC/UDP/{0}/video/source/mjpeg/{1}",
								FullNetworkAddress,
								index);
						
						default:
							return String.Format(
								"/sytator/NVC/UDP/{0}/video/source/mpeg4/{1}",
								FullNetworkAddress,
								index);
					}

				case RCTransportType.TCP:
					switch (Device.CodecType)
					{
						case RCCodecType.MPEG4:
							return String.Format(
								"/sytator/NVC/TCP/{0}/video/source/mpeg4/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.H264:
							return String.Format(
								"/sytator/NVC/TCP/{0}/video/source/h264/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.MJPEG:
							return String.Format(
								"/sytator/NVC/TCP/{0}/video/source/mjpeg/{1}",
								FullNetworkAddress,
								index);
					}
					// TCP with an unmatched codec leaves the switch and reaches the TCP mpeg4 path
					// below, as does any transport not listed here.
					break;

				case RCTransportType.MULTICAST:
					switch (Device.CodecType)
					{
						case RCCodecType.MPEG4:
							return String.Format(
								"/sytator/NVC/multicast/{0}/video/source/mpeg4/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.H264:
							return String.Format(
								"/sytator/NVC/multicast/{0}/video/source/h264/{1}",
								FullNetworkAddress,
								index);
			
						case RCCodecType.MJPEG:
							return String.Format(
								"/sytator/NVC/multicast/{0}/video/source/mjpeg/{1}",
								FullNetworkAddress,
								index);

						default:
							return String.Format(
								"/sytator/NVC/multicast/{0}/video/source/mpeg4/{1}",
								FullNetworkAddress,
								index);
					}
			}

			// Default fall through set to TCP
			return String.Format(
				"/sytator/NVC/TCP/{0}/video/source/mpeg4/{1}",
				FullNetworkAddress,
				index);

		}

		public override int Count
		{
			get { return m_inputs * m_encsPerInput; }
		}
		#endregion

		#region Limits
		/// <summary>
		/// Public, writable upper bounds that are checked only in the constructor, so changing them
		/// later does not re-check existing counts.
		/// </summary>
		public int MaxInputCount	= 10;
		public int MaxEncoderCount	= 10;
		#endregion
	}
}
