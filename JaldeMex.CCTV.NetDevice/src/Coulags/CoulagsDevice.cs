/*
 * Reads serial-port settings from the device parameters and opens a serial client with them, then
 * turns alarms from that client into custom events for this device. The constructor registers the
 * custom service first, then reads each setting in turn. A missing or unreadable setting is
 * replaced by its default, and that default is written back as a parameter. The client is built
 * and its handlers attached before Open is called. Each incoming alarm id is mapped to a custom
 * event name, which is raised for the first sub-device of the custom service that can raise it.
 */
using System;
using System.IO.Ports;

namespace JaldeMex.CCTV.NetDevice.Coulags
{
	/// <summary>
	/// Coulags Input Interface Device
	/// </summary>
	[RCNetDevice(
		CoulagsDevice.DevTypeID
	)]
	[RCDevConfig("PromptPortName", 0, "PelviVel.Devices.Param.SerialPort.String", true)]
	[RCDevConfig("PromptBaud", 1, "PelviVel.Devices.Param.SerialBaud.Integer", false)]
	[RCDevConfig("PromptParity", 2, "PelviVel.Devices.Param.SerialParity.String", false)]
	[RCDevConfig("PromptStopBits", 3, "PelviVel.Devices.Param.SerialStopBits.String", false)]
	[RCDevConfig("PromptDataBits", 4, "PelviVel.Devices.Param.SerialDataBits.Integer", false)]
	[RCDevConfig("PromptSOM", 5, "PelviVel.Devices.Param.SerialDelimiterSOM.String", false)]
	[RCDevConfig("PromptEOM", 6, "PelviVel.Devices.Param.SerialDelimiterEOM.String", false)]
	sealed class CoulagsDevice : RCNetDeviceBase
	{
		public const string DevTypeID = "2AD84AE7DED14f4fB6ED7757DDC49043";
		private const string DEFAULT_PORT_NAME = "COM1";
		private CoulagsCustomService m_customSvc;

		CoulagsClient m_client;

        
        public CoulagsDevice(RCDevice device)
            : base( device)
		{

			// These locals hold the defaults and are overwritten only by settings that read
			// successfully, so the client below always gets a full set of values.
			string portName = DEFAULT_PORT_NAME;
			int baudRate = 9600;
			Parity parityBit = Parity.None;
			StopBits stopBits = StopBits.One;
			int dataBits = 8;
			char SOM = '*';
			char EOM = '#';

			// A ClientException is wrapped with the port name, an ArgumentException is passed on
			// as it is, and anything else is logged and wrapped as unexpected.
			try
			{
				m_customSvc = new CoulagsCustomService();
				RegisterService( m_customSvc );

				portName = GetStringParam( "PelviVel.Devices.Param.SerialPort.String" );

				// The port name is the only required setting, so there is no fallback and the
				// outer ArgumentException handler passes this straight to the caller.
				if (String.IsNullOrEmpty(portName))
				{
					throw new ArgumentException("Invalid Serial Port Name");
				}
				
				#region Baud Rate
				// Any failure here falls back to 9600 baud and stores 9600 back, so the saved
				// configuration matches what the port is opened with.
				try
				{
					baudRate = GetParam("PelviVel.Devices.Param.SerialBaud.Integer").AsInt32;
				}
				catch (Exception )
				{
					LOG.WARN(false, "Using default parity");
					baudRate = 9600;
					SetParam( new RCParam("PelviVel.Devices.Param.SerialBaud.Integer", 9600L ));
				} 
				#endregion
				#region Parity
				// Parity
				string parity;
				// Enum.Parse is case-sensitive here, so "Even" parses but "even" throws
				// ArgumentException and falls back to Parity.None. A null string throws
				// ArgumentNullException, which the same handler catches.
				try
				{
					parity = GetStringParam( "PelviVel.Devices.Param.SerialParity.String" );
					parityBit = (Parity)Enum.Parse(typeof(Parity), parity);
				}
				catch (ArgumentException argE)
				{
					LOG.WARN( true, "Could not determine parity configuration due to: {0}: using default", argE.Message );
					parityBit = Parity.None;
					SetParam(new RCParam("PelviVel.Devices.Param.SerialParity.String", Parity.None.ToString() ));
				}
				catch (Exception )
				{
					LOG.WARN(false, "Using default parity");
					parityBit = Parity.None;
					SetParam(new RCParam("PelviVel.Devices.Param.SerialParity.String", Parity.None.ToString() ));
				} 
				#endregion
				#region Stop bits
				try
				{
					stopBits = JaldeMex.CCTV.NetDevice.Plockton.SerialConn.DetermineStopBits( GetStringParam( "PelviVel.Devices.Param.SerialStopBits.String" ));
				}
				catch (Exception )
				{
					LOG.WARN(false, "Using default stop bits");
					stopBits = StopBits.One;
					SetParam(new RCParam("PelviVel.Devices.Param.SerialStopBits.String", StopBits.One.ToString() ));
				} 
				#endregion
				#region Data bits
				try
				{
					dataBits = GetParam("PelviVel.Devices.Param.SerialDataBits.Integer").AsInt32;
				}
				catch (Exception )
				{
					dataBits = 8;
					SetParam( new RCParam("PelviVel.Devices.Param.SerialDataBits.Integer", 8L));
				} 
				#endregion

				// Delimiters
				string somStr, eomStr;
				// An empty delimiter keeps its default and stores it back. A delimiter longer than
				// one character throws a plain Exception, which the outer handler wraps as
				// unexpected.
				somStr = GetStringParam( "PelviVel.Devices.Param.SerialDelimiterSOM.String" );
				eomStr = GetStringParam( "PelviVel.Devices.Param.SerialDelimiterEOM.String" );
				#region Start of message
				// SOM
				if (!String.IsNullOrEmpty(somStr))
				{
					if (somStr.Length > 1)
						throw new Exception(String.Format("Could not initialize device: {0}: Reason: SOM longer than one character", portName ));
					
					SOM = somStr[0];
				}
				else
				{
					SetParam(new RCParam("PelviVel.Devices.Param.SerialDelimiterSOM.String", Convert.ToString('*')) );
				}
				#endregion
				#region End of message
				if (!String.IsNullOrEmpty(eomStr))
				{
					if (eomStr.Length > 1)
						throw new Exception(String.Format("Could not initialize device: {0}: Reason: EOM longer than one character", portName ));

					EOM = eomStr[0];
				}
				else
				{
					SetParam(new RCParam("PelviVel.Devices.Param.SerialDelimiterEOM.String", Convert.ToString('#')));
				}
				#endregion

				// The delimiters must differ, so a configuration with '*' for both is rejected.
				if ( SOM == EOM)
				{
					throw new Exception ( String.Format ("Could not initialize device: {0}: Reason: SOM and DOM must be different", portName) );
				}

				m_client = new CoulagsClient(CoulagsClient.ERole.Client, portName, baudRate, parityBit, stopBits, dataBits, SOM, EOM);

				// The handlers are attached before Open so they are already in place once the port
				// is open.
				m_client.ActionReceived += new DevActionDelegate(m_client_ActionReceived);
				m_client.AlarmReceived += new DevAlarmDelegate(m_client_AlarmReceived);
				m_client.IndicationReceived += new DevIndicationDelegate(m_client_IndicationReceived);


				m_client.Open();
			}
			catch ( CoulagsClient.ClientException e )
			{
				throw new System.Exception( string.Format( "Could not initialize device: {0}: Reason: {1}", portName, e.Message ), e );
			}
			catch ( ArgumentException argE )
			{
				throw argE;
			}
			catch ( Exception e )
			{
				LOG.ERROR( true, "Could not initialize device: {0}: Reason: Unexpected Exception: {1}",
					portName, e.ToString() );
				throw new System.Exception (  string.Format( "Count not initialize device: {0}: Reason: Unexpected Exception", portName ), e);
			}
		}

		void m_client_IndicationReceived(RCDevIndication indication, string id)
		{
			LOG.DEBUG(true, "Indication: {0}", indication.ToString());
		}

		/// <summary>
		/// Scans the service's entries in index order and returns the device ID of the first one
		/// allowed to raise eventType. It returns null when none can, or when the service has no
		/// entries.
		/// </summary>
		static string GetDevID ( RCCustomEventServiceBase service, string eventType)
		{
			string devID = null;
			for ( int i = 0; i < service.Count; i++ )
			{
				if ( service.CanRaiseEvent(i, eventType) )
				{
					devID = service.GetDeviceID(i);
					break;
				}
			}
			return devID;
		}

		/// <summary>
		/// Alarm received from the coulags client
		/// </summary>
		/// <param name="alarm"></param>
		/// <param name="id"></param>
		void m_client_AlarmReceived(RCDevAlarm alarm, string id)
		{
			try
			{
				string code = id;
				// The alarm id from the client becomes the custom event name, so each alarm code
				// needs its own configured sub-device.
				string eventName = RCConst.CoreEvents.CustomEventName(code);

				string devID = GetDevID(m_customSvc, eventName);
				// An alarm with no sub-device able to raise its event is logged and dropped
				// without raising anything.
				if (String.IsNullOrEmpty(devID))
				{
					LOG.INFO ( true, "Ignore custom alarm: {0}", eventName);
					return;
				}
				

				// Construct event
				RCEvent evt = new RCEvent( RCObject.GetNewID(), 
						new RCTimestamp ( DateTime.Now, TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ) ),
						eventName,
						alarm.ID,
						"UnknownLocation",
						"UnknownUsername",
						devID,
						alarm.Parameters );
				RaiseEvent( evt );
			}
			catch ( Exception e)
			{
				// Failures are logged and not rethrown, so an error here does not reach the client
				// that raised the alarm.
				LOG.ERROR( true, "Problem generating Alarm for Coulags: {0}", e.ToString () );
			}
		}

		void m_client_ActionReceived(RCDevAction action, string id)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#region --- RCNetDeviceBase Overrides---

		/// <summary>
		/// Destroy the instance.
		/// </summary>
		/// <param name="isDisposing">A value indicating whether Dipose has been executed
		/// as opposed to being called from the finalizer.</param>
		protected override void Dispose( bool isDisposing )
		{
			if ( m_client != null)
			{
				// The client is closed and set to null, so a second Dispose call skips this block
				// before handing on to the base class.
				m_client.Close();
				m_client = null;
			}
			base.Dispose( isDisposing );
		}

		#endregion
	}
}
