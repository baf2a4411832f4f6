/*
 * Maps a flat stream index onto an input and an encoder on that input, and uses the pair to build
 * each stream's name, description and video source path. There are inputs times encoders-per-input
 * streams. Dividing the index by encoders-per-input gives the input, and the remainder gives the
 * encoder. Only each input's first encoder reports raisable events, and two arrays hold per-input
 * video and motion flags that callers read and set by input number.
 */
using System.Collections;
using System.Text;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
	////
	//// UphallLiveService
	///
	/// <summary>
	/// The virtual live service descriptor.
	/// </summary>
	internal sealed class UphallLiveService
								: RCLiveServiceBase
	{
		/// <summary>
		/// Upper limits the constructor checks its arguments against.
		/// </summary>
		public int MaxInputCount = 2;
		public int MaxEncoderCount = 3;

		int m_inputs;
		int m_encsPerInput;
		bool[] m_motionStateMap;
		bool[] m_videoStateMap;

		////
		//// UphallLiveService
		///
		/// <summary>
		/// The constructor.
		/// </summary>
		///
		public UphallLiveService(int inputs,
								 int encodersPerInput)
		{
			ParamCheck.WithinRange(1, inputs, MaxInputCount);
			ParamCheck.WithinRange(1, encodersPerInput, MaxEncoderCount);

			m_inputs = inputs;
			m_encsPerInput = encodersPerInput;
			// Both flag arrays have one slot per physical input, not per stream, so they are
			// indexed by input number.
			m_motionStateMap = new bool[m_inputs];
			m_videoStateMap = new bool[m_inputs];

			for ( int input = 0; input < m_inputs; input++ )
			{
				m_motionStateMap[input] = false;
				m_videoStateMap[input] = false;
			}
		} // constructor

		UphallDevBase Device
		{
			get
			{
				return ( base.Device as UphallDevBase );
			}
		} // Device

		int GetInput(int index)
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encsPerInput);
			// With two inputs and three encoders each, index 4 gives input 4 / 3 = 1 and encoder 4
			// % 3 = 1.
			return ( index / m_encsPerInput );
		} // GetInput

		int GetEncoder(int index)
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encsPerInput);
			return ( index % m_encsPerInput );
		} // GetEncoder

		string GetVideoTargetInput(int index)
		{
			// Joins the input and encoder digits with no separator, so index 4 in the example
			// above gives "11". This stays unambiguous only while both values are single digits,
			// which the constructor's maxima keep.
			return string.Format("{0}{1}", GetInput(index), GetEncoder(index));
		} // GetVideoTargetInput

		protected override int GetInputID(int index)
		{
			ParamCheck.WithinRange(0, index, m_inputs * m_encsPerInput);
			return ( index );
		} // GetInputID

		protected override string GetDeviceName(int index)
		{
			int input = GetInput(index);
			int encoder = GetEncoder(index);

			// Input and encoder are shown one-based and padded to two digits, so index 0 reads as
			// input 01, encoder 01.
			return string.Format
				(
					"{0}/{1}/{2} {3:00} {4} {5:00}",
					Device.FullName,
					RCConstLookup.GetLocalizedPlural(DeviceType),
					RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Input"),
					input + 1,
					RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Encoder"),
					encoder + 1
				);
		} // GetDeviceName

		protected override string GetDeviceDesc(int index)
		{
			int input = GetInput(index);
			int encoder = GetEncoder(index);

			return string.Format
				(
					"{0} - {1} - {2} {3} - {4} {5}",
					RCDevice.GetName(Device.FullName),
					DeviceTypeName,
					RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Input"),
					input + 1,
					RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Encoder"),
					encoder + 1
				);
		} // GetDeviceDesc

		protected override string GetDeviceTarget(int index)
		{
			// A NetworkPort of -1 falls back to 554. On a one-input, two-encoder device, index 1
			// ends in /video/source/mpeg4/01.
			return
				string.Format
				(
					@"/uphall/{0}:{1}/video/source/mpeg4/{2}",
					NetworkAddress,
					NetworkPort == -1 ? 554 : NetworkPort,
					GetVideoTargetInput(index)
				);
		} // GetDeviceTarget

		public override int Count
		{
			get
			{
				return ( m_inputs * m_encsPerInput );
			}
		} // Count

		public override string[] GetRaisableEvents(int index)
		{
			string[] events = { };

			// Only encoder 0 of each input reports events, so each input's events appear once
			// rather than on every stream; other indices get an empty array.
			if ( GetEncoder(index) == 0 )
			{
				ArrayList targets = new ArrayList(Device.DeviceSpecificEventsToRaise());

				targets.AddRange
				(
					new string[]
					{
						"PelviVel.Devices.Event.VideoRestored",
						"PelviVel.Devices.Event.VideoLost",
						"PelviVel.Devices.Event.CommsRestored",
						"PelviVel.Devices.Event.CommsLost"
					}
				);

				events = targets.ToArray(typeof ( string )) as string[];
			}

			return events;
		} // GetRaisableEvents

		public bool GetVideoState(int index)
		{
			// Indices outside 0 to inputs-1 read as false, and the setters ignore them instead of
			// throwing.
			return ( index < m_inputs && index >= 0 && m_videoStateMap[index] );
		} // GetVideoState

		public void SetVideoState(int index, bool state)
		{
			if (index < m_inputs && index >= 0)
			{
				m_videoStateMap[index] = state;
			}
		} // SetVideoState

		public bool GetMotionState(int index)
		{
			return ( index < m_inputs && index >= 0 && m_motionStateMap[index] );
		} // GetMotionState

		public void SetMotionState(int index, bool state)
		{
			if (index < m_inputs && index >= 0)
			{
				m_motionStateMap[index] = state;
			}
		} // SetMotionState
	} // UphallLiveService
}
