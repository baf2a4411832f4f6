/*
 * Defines a serial-port alarm device. PlocktonDevConst holds the test-mode parameter key.
 * PlocktonDevice reads its serial settings from configured parameters, opens a PlocktonClient on
 * that port and turns the alarms the client reports into events. A missing port name aborts
 * construction. Each other serial setting falls back to a default, and writes that default back as
 * a parameter, when reading or parsing it fails. Actions and indications are only logged at debug
 * level. An alarm is raised only if some custom-service index accepts its event name. Dispose
 * closes the client before the base disposes.
 */
using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using System.IO.Ports;

namespace JaldeMex.CCTV.NetDevice.Plockton {
	public class PlocktonDevConst {
		//  Parameter Constants
		#region Parameter Constants
		//   Constructors
		public PlocktonDevConst() {
		}

		//   Class Definitions
		#region Class Definitions

		public class Params {
			#region Params
			#region Parameter Declarations
			private const string ComponentName = "PelviVel.Plockton";
			private const string Root = ComponentName + ".Param";
			
			/// <summary>
			/// The parameter key here is "PelviVel.Plockton.Param.TestMode.String".
			/// </summary>
			public const string TestMode = Root + ".TestMode.String";
			#endregion

			//   Constructors
			public Params() {
			}



			#endregion
		}
		#endregion
		#endregion
	}
	
	/// <summary>
	/// The configuration prompts run in order: port (required), baud, parity, stop bits, data bits,
	/// alarm tag format, test mode string.
	/// </summary>
	[RCNetDevice( DevTypeID )]
	[RCDevConfig( "PromptPortName", 0, RCDevConst.Params.SerialPort, true )]
	[RCDevConfig( "PromptBaudRate", 1, RCDevConst.Params.SerialBaud, false )]
	[RCDevConfig( "PromptParity", 2, RCDevConst.Params.SerialParity, false )]
	[RCDevConfig( "PromptStopBits", 3, RCDevConst.Params.SerialStopBits, false )]
	[RCDevConfig( "PromptDataBits", 4, RCDevConst.Params.SerialDataBits, false )]
	[RCDevConfig( "PromptAlarmTag", 5, RCDevConst.Params.AlarmTagFormat, false )]
	[RCDevConfig( "PromptTestMode", 6, PlocktonDevConst.Params.TestMode, false )]
	internal sealed class PlocktonDevice : RCNetDeviceBase
	{
		public const string DevTypeID = "EA739276A4AE4b7CA0428F0AF176926E";

		private PlocktonCustomService m_customSvc = null;
		private PlocktonClient m_client = null;
        private string m_alarmTagFormat;

		public PlocktonDevice( RCDevice device )
			: base( device )
		{
			// These defaults apply when a setting cannot be read. serialPortName also appears in
			// the failure messages below.
			string serialPortName = "COM1";
			int baudRate = 2400;
			Parity parity = Parity.None;
			StopBits stopBits = StopBits.One;
			int dataBits = 8;
			try
			{
				m_customSvc = new PlocktonCustomService();
				RegisterService( m_customSvc );
				//	Serial Port
				serialPortName = GetStringParam( RCDevConst.Params.SerialPort );
				// A null or empty port name throws ArgumentException, which the outer handler
				// rethrows instead of wrapping.
				if( string.IsNullOrEmpty( serialPortName ) )
				{
					throw new ArgumentException( "Invalid Serial Port name" );
				}
				// Validate Serial settings
				//	Baud

				try
				{
					// Any failure reading the baud rate, such as a missing parameter, resets it to
					// 2400 and stores that value back.
					baudRate = GetParam( RCConst.Devices.SerialBaud ).AsInt32;
				}
				catch( Exception )
				{
					LOG.WARN( false, "Using default parity" );
					baudRate = 2400;
					SetParam( new RCParam( RCConst.Devices.SerialBaud, 2400 ) );
				}
				// Parity
				try
				{
					// Parity is stored as its enum name, such as "None", and Enum.Parse matches it
					// case-sensitively. An unknown name throws ArgumentException, which is caught
					// separately only so its message can be logged.
					parity = (Parity)Enum.Parse( typeof( Parity ), GetStringParam( RCConst.Devices.SerialParity ) );
				}
				catch( ArgumentException aEx )
				{
					LOG.WARN( true, "Could not determine parity configuration due to: {0}: using default", aEx.Message );
					SetParam( new RCParam( RCConst.Devices.SerialParity, Parity.None.ToString() ) );
					parity = Parity.None;
				}
				catch( Exception )
				{
					LOG.WARN( false, "Using default parity" );
					SetParam( new RCParam( RCConst.Devices.SerialParity, Parity.None.ToString() ) );
					parity = Parity.None;
				}
				// StopBits
				try
				{
					// SerialConn parses the stop bits; on any failure StopBits.One is stored by
					// name.
					stopBits = SerialConn.DetermineStopBits( GetStringParam( RCConst.Devices.SerialStopBits ) );
				}
				catch( Exception )
				{
					LOG.WARN( false, "Using default stop bits" );
					SetParam( new RCParam( RCConst.Devices.SerialStopBits, StopBits.One.ToString() ) );
					stopBits = StopBits.One;
				}
				// DataBits
				try
				{
					// Data bits fall back to 8 without logging anything.
					dataBits = GetParam( RCConst.Devices.SerialDataBits ).AsInt32;
				}
				catch( Exception )
				{
					SetParam( new RCParam( RCConst.Devices.SerialDataBits, 8 ) );
					dataBits = 8;
				}


				// Handlers are attached before Open, so events the client raises once it is open
				// already have subscribers.
				m_client = new PlocktonClient( PlocktonClient.ERole.Client, serialPortName, baudRate,
					parity, stopBits, dataBits );
				m_client.ActionReceived += new PlocktonClient.TActionDelegate( m_client_ActionReceived );
				m_client.IndicationReceived += new PlocktonClient.TIndicationDelegate( m_client_IndicationReceived );
				m_client.AlarmReceived += new PlocktonClient.TAlarmDelegate( OnAlarmReceived );

				try
				{
					// The test mode string is optional. On any failure the client keeps whatever
					// value it already has.
					m_client.TestModeString = GetParam( PlocktonDevConst.Params.TestMode ).AsString;
				}
				catch( Exception )
				{
				}
                try {
                    // An empty format turns off alarm tagging in OnAlarmReceived.
                    m_alarmTagFormat = GetParam( RCDevConst.Params.AlarmTagFormat ).AsString;
                } catch {
                    m_alarmTagFormat = string.Empty;
                }
				// Open is the final step. A ClientException from it or from any earlier client
				// call is wrapped with the port name.
				m_client.Open();
			}
			catch( PlocktonClient.ClientException cEx )
			{
				throw new Exception( string.Format("Could not initialize device: {0}: Reason: {1}",
					serialPortName, cEx.Message), cEx );
			}
			catch( ArgumentException xcp )
			{
				throw xcp;
			}
			catch( Exception xcp )
			{
				// Every other exception is logged and then wrapped.
				LOG.ERROR( true, "Cound not initialize device: {0}: Reason: Unexpected Exception: {1}",
					serialPortName, xcp.ToString() );
				throw new Exception( string.Format( "Cound not initialize device: {0}: Reason: Unexpected Exception",
					serialPortName ), xcp );
			}
		}

		void m_client_IndicationReceived( PlocktonClient.EIndication indication, string[] fields )
		{
			LOG.DEBUG( true, "Indication: {0}", indication.ToString() );
		}

		void m_client_ActionReceived( PlocktonClient.EEventAction action, string id )
		{
			LOG.DEBUG( true, "Action: {0}", action.ToString() );
		}

		private void OnAlarmReceived( PlocktonClient.TAlarm alarm, string id ) {
			try {
				// The event name is the alarm id, a colon and the alarm's "event" field, passed
				// through CustomEventName. A failed lookup is caught and logged below.
				string eventName = id + ":" + alarm.Fields["event"];
				eventName = RCConst.CoreEvents.CustomEventName( eventName );

				string deviceId = null;
				int i;
				// The first custom-service index that accepts the name owns the event; later
				// indexes are not checked.
				for( i = 0; i < m_customSvc.Count; i++ ) {
					if( m_customSvc.CanRaiseEvent( i, eventName ) ) {
						deviceId = m_customSvc.GetDeviceID( i );
						break;
					}
				}
				if( deviceId == null ) {
					LOG.INFO( true, "Ignoring custom alarm {0}", eventName );
					return;
				}
				// The timestamp is local time plus the current UTC offset. Location and username
				// are fixed placeholder strings.
				RCEvent evt = new RCEvent( RCObject.GetNewID(), new RCTimestamp( DateTime.Now, TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ) ),
						eventName, alarm.ID, "UnknownLocation", "UnknownUsername",
						deviceId, alarm.Parameters );
                // The tag is built from the event's parameters using the configured format.
                if (!string.IsNullOrEmpty(m_alarmTagFormat)) {
                    string alarmTag = evt.GetFormatedParams(m_alarmTagFormat);
                    evt.SetParam(RCDevConst.Params.AlarmTag, alarmTag);
                }
				RaiseEvent( evt );

			} catch( Exception xcp ) {
				LOG.ERROR( true, "Problem with generating Alarm for Plockton device: {0}", xcp.ToString() );
			}
		}

		protected override void Dispose( bool isDisposing )
		{
			// Setting the client to null makes a second Dispose skip Close.
			if( m_client != null )
			{
				m_client.Close();
				m_client = null;
			}

			base.Dispose( isDisposing );
		}
	}
}
