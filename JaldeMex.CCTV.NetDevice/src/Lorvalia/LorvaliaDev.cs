/*
 * Provides a live-video service and a two-input device type for Lorvalia encoders. The service
 * lays streams out as a flat index in which each input owns encodersPerInput consecutive slots:
 * index = input * encodersPerInput + encoder. Names, descriptions, input IDs, stream targets and
 * motion targets all derive from that split. Only encoder 0 of each input raises events or has a
 * motion target. The device type passes fixed capability counts to its base, builds a PTZ service
 * and publishes its web configuration page.
 */
using System.Text;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	internal sealed class LorvaliaLiveService : RCLiveServiceBase
	{		
		private int m_inputs;
		private int m_encsPerInput;

		/// <summary>
		/// Field initializers run before the constructor body, so the constructor's range checks
		/// always see 10.
		/// </summary>
		public int MaxInputCount = 10;
		public int MaxEncoderCount = 10;

		#region Construction
		public LorvaliaLiveService( int inputs, int encodersPerInput )
		{
			ParamCheck.WithinRange( 1, inputs, MaxInputCount );
			ParamCheck.WithinRange( 1, encodersPerInput, MaxEncoderCount );
			m_inputs = inputs;
			m_encsPerInput = encodersPerInput;
		}
		#endregion

		private LorvaliaDevBase Device
		{
			get
			{
				return base.Device as LorvaliaDevBase;
			}
		}
		#region Private Utility
		private int GetInput( int index )
		{
			ParamCheck.WithinRange( 0, index, m_inputs * m_encsPerInput );
			// With 2 encoders per input, index 3 gives input 1 and index 2 also gives input 1.
			return index / m_encsPerInput;
		}
		private int GetEncoder( int index )
		{
			ParamCheck.WithinRange( 0, index, m_inputs * m_encsPerInput );
			// With 2 encoders per input, index 3 gives encoder 1 and index 2 gives encoder 0.
			return index % m_encsPerInput;
		}
		private int GetIndex( int input, int encoder )
		{
			ParamCheck.WithinRange( 0, input, m_inputs );
			ParamCheck.WithinRange( 0, encoder, m_encsPerInput );
			// Inverse of GetInput and GetEncoder: input 1, encoder 1 with 2 encoders per input
			// gives index 3.
			return input * m_encsPerInput + encoder;
		}
		private string GetVideoTargetInput( int index )
		{			
			// Joins the two digits with no separator. Index 3 with 2 encoders per input gives
			// "11", which GetInputID parses to 11.
			return string.Format( "{0}{1}", GetInput( index ), GetEncoder( index ) );
		}
		private string GetMotionTargetInput( int index )
		{
			// Always names encoder 0 of the input, so input 1 gives "10".
			return string.Format( "{0}0", GetInput( index ) );
		}
		#endregion
		protected override int GetInputID( int index )
		{
			return int.Parse( GetVideoTargetInput( index ) );
		}
		protected override string GetDeviceName( int index )
		{
			int input = GetInput( index );
			int encoder = GetEncoder( index );
			// Input and encoder are shown one-based and padded to two digits, so index 3 with 2
			// encoders per input shows 02 and 02.
			return string.Format( "{0}/{1}/{2} {3:00} {4} {5:00}",
				Device.FullName,
				RCConstLookup.GetLocalizedPlural( DeviceType ),
				RCConstLookup.GetLocalized( RCConst.Devices.InputDescription ),
				input + 1,
				RCConstLookup.GetLocalized( RCConst.Devices.EncoderDescription ),
				encoder + 1 );
		}
		protected override string GetDeviceDesc( int index )
		{
			int input = GetInput( index );
			int encoder = GetEncoder( index );
			return string.Format( "{0} - {1} - {2} {3} - {4} {5}",
				RCDevice.GetName( Device.FullName ),
				DeviceTypeName,
				RCConstLookup.GetLocalized( RCConst.Devices.InputDescription ),
				input + 1,
				RCConstLookup.GetLocalized( RCConst.Devices.EncoderDescription ),
				encoder + 1 );
		}
		protected override string GetDeviceTarget( int index )
		{
			string target;
			RCParam param = Device.GetParam( RCDevConst.Params.MulticastAddress );
			// A missing or empty MulticastAddress selects a unicast path for each stream.
			// Otherwise every index shares one multicast path built from the parameter value.
			if( param == null || ( param != null && string.IsNullOrEmpty( param.AsString ) ) )
			{
				target = string.Format(
					"/lorvalia/{0}/video/source/mpeg4/{1}", NetworkAddress, GetVideoTargetInput( index ) );
			}
			else
			{
				target = string.Format(
					"/lorvalia/{0}/video/source/mpeg4", param.AsString );
			}

			return target;
		}
		public override string[] GetRaisableEvents( int index )
		{
			// Only the first encoder of each input raises events; every other encoder gets an
			// empty list.
			if( GetEncoder( index ) == 0 )
			{
				string[] evts = new string[]
				{
					RCConst.LiveEvents.MotionDetection,
					RCConst.LiveEvents.VideoRestored,
					RCConst.LiveEvents.VideoLost,
					RCConst.LiveEvents.StreamLost,
					RCConst.General.CommsRestored,
					RCConst.General.CommsLost
				};
				return evts;
			}
			return new string[0];
		}

		#region Public Accessors
		public override int Count
		{
			get
			{
				return ( m_inputs * m_encsPerInput );
			}
		}
		public string MotionTarget( int index )
		{						
			// Returns null for any non-zero encoder, so only encoder 0 can match a motion event
			// source.
			if( GetEncoder( index ) == 0 )
			{
				return string.Format(
					"/lorvalia/{0}/video/source/{1}", FullNetworkAddress, GetMotionTargetInput( index ) );
			}
			return null;
		}
		public string Target( int index )
		{
			return GetDeviceTarget( index );
		}
		#endregion
	}

    /// <summary>
    /// Two inputs with two encoders each give four live indexes. The base also receives four
    /// trigger inputs and one output.
    /// </summary>
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
	[RCNetDevice( DevTypeID, LorvaliaDev02Input.DevSubType )]
	internal sealed class LorvaliaDev02Input : LorvaliaDevBase
	{
		public const string DevTypeID = "27BA14D72EAC408c90D67BE33F8BBD3C";

		#region RCDevice Types
		public const string DevSubType = RCDevConst.SubTypes.Encoder;
		#endregion

		#region Device Installation
		#region Capabilities
		public const int VideoInputs = 2;
		public const int EncodersPerInput = 2;
		public const int TriggerInputs = 4;

		public const int Outputs = 1;
		#endregion
		#endregion

		public LorvaliaDev02Input( RCDevice device )
			: base( device, VideoInputs, EncodersPerInput, TriggerInputs, Outputs )
		{
			// The PTZ service is sized with the same input and encoder counts as the live service.
			ConstructPtzService( VideoInputs, EncodersPerInput );

			RCParam param = new RCParam( 
				RCDevConst.Params.ConfigUrl, 
				string.Format( "http://{0}/inner_frmset02.html", NetworkAddress ) );
			SetParam( param );
		}
	}
}
