using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Plockton
{
	/// <summary>
	/// Serial link to a Plockton alarm panel, carried by SerialConn.
	/// </summary>
	/// <remarks>
	/// Wire format (no panel specification is held in this code base; the format below is the one
	/// this client reads): one message per line of ASCII text, ended by CR and/or LF. A line is
	/// '|'-separated fields: the message kind, the sending point's id, then the kind's fields.
	/// <list type="bullet">
	/// <item><description>ALARM|id|name=value|... : an alarm; the pairs become TAlarm.Fields (the
	/// device reads "event").</description></item>
	/// <item><description>ACCEPT|id or RESET|id : an operator action on the alarm id.</description></item>
	/// <item><description>A line containing TestModeString (when set) is the panel's test traffic
	/// and is reported as the TestMode indication, with its fields, instead of being acted on.
	/// </description></item>
	/// </list>
	/// Other lines are logged and dropped.
	/// </remarks>
	public class PlocktonClient
	{
		#region Types

		public enum ERole
		{
			Client
		}

		public enum EIndication
		{
			TestMode
		}

		public enum EEventAction
		{
			Accept,
			Reset
		}

		/// <summary>
		/// One alarm: the sending point's id and the message's named fields.
		/// </summary>
		public class TAlarm
		{
			private string m_id;
			private Dictionary<string, string> m_fields;

			public TAlarm( string id, Dictionary<string, string> fields )
			{
				m_id = id;
				m_fields = fields;
			}

			public string ID
			{
				get { return m_id; }
			}

			public Dictionary<string, string> Fields
			{
				get { return m_fields; }
			}

			/// <summary>
			/// Each field as a string parameter named after it, e.g. "event.String".
			/// </summary>
			public RCParam[] Parameters
			{
				get
				{
					List<RCParam> list = new List<RCParam>();
					foreach( KeyValuePair<string, string> pair in m_fields )
					{
						list.Add( new RCParam( pair.Key + ".String", pair.Value ) );
					}
					return list.ToArray();
				}
			}
		}

		[Serializable]
		public class ClientException : Exception
		{
			public ClientException() { }
			public ClientException( string message ) : base( message ) { }
			public ClientException( string message, Exception inner ) : base( message, inner ) { }
			protected ClientException(
			  System.Runtime.Serialization.SerializationInfo info,
			  System.Runtime.Serialization.StreamingContext context )
				: base( info, context ) { }
		}

		public delegate void TActionDelegate( EEventAction action, string id );
		public delegate void TIndicationDelegate( EIndication indication, string[] fields );
		public delegate void TAlarmDelegate( TAlarm alarm, string id );

		#endregion

		private const char FIELD_SEPARATOR = '|';
		private const string KIND_ALARM = "ALARM";

		private ERole m_role;
		private SerialConn m_conn;
		private string m_testModeString;
		private StringBuilder m_line = new StringBuilder();

		public event TActionDelegate ActionReceived;
		public event TIndicationDelegate IndicationReceived;
		public event TAlarmDelegate AlarmReceived;

		/// <summary>
		/// The port is only set up here; Open starts it.
		/// </summary>
		public PlocktonClient( ERole role, string portName, int baudRate, Parity parity, StopBits stopBits, int dataBits )
		{
			m_role = role;
			m_conn = new SerialConn( portName );
			m_conn.BaudRate = baudRate;
			m_conn.Parity = parity;
			m_conn.StopBits = stopBits;
			m_conn.DataBits = dataBits;
		}

		public string TestModeString
		{
			get { return m_testModeString; }
			set { m_testModeString = value; }
		}

		/// <summary>
		/// Opens the port and starts receiving; a port that cannot be opened gives ClientException.
		/// </summary>
		public void Open()
		{
			try
			{
				m_conn.StartReceive( new global::Galvoza.Core.DataConn.RxDataHandler( OnData ) );
			}
			catch( Exception xcp )
			{
				throw new ClientException( string.Format( "Could not open {0} as {1}: {2}",
					m_conn.ConnectionName, m_role, xcp.Message ), xcp );
			}
		}

		public void Close()
		{
			m_conn.Close();
		}

		/// <summary>
		/// Text may arrive in pieces; a line is handled once its end arrives.
		/// </summary>
		private void OnData( byte[] buffer, int count, DateTime utcTimestamp )
		{
			string text = Encoding.UTF8.GetString( buffer, 0, count );
			foreach( char c in text )
			{
				if( c == '\r' || c == '\n' )
				{
					if( m_line.Length > 0 )
					{
						string line = m_line.ToString();
						m_line.Length = 0;
						try
						{
							ProcessLine( line );
						}
						catch( Exception xcp )
						{
							LOG.ERROR( true, "Could not process Plockton message '{0}': {1}", line, xcp.Message );
						}
					}
				}
				else
				{
					m_line.Append( c );
				}
			}
		}

		private void ProcessLine( string line )
		{
			string[] fields = line.Split( FIELD_SEPARATOR );

			if( !string.IsNullOrEmpty( m_testModeString ) && line.Contains( m_testModeString ) )
			{
				if( IndicationReceived != null )
					IndicationReceived( EIndication.TestMode, fields );
				return;
			}

			if( fields.Length < 2 )
			{
				LOG.WARN( true, "Discarding malformed Plockton message '{0}'", line );
				return;
			}

			string kind = fields[0].Trim().ToUpper();
			string id = fields[1].Trim();
			if( kind == KIND_ALARM )
			{
				Dictionary<string, string> alarmFields = new Dictionary<string, string>();
				for( int i = 2; i < fields.Length; i++ )
				{
					int eq = fields[i].IndexOf( '=' );
					if( eq > 0 )
						alarmFields[fields[i].Substring( 0, eq ).Trim()] = fields[i].Substring( eq + 1 ).Trim();
				}
				if( AlarmReceived != null )
					AlarmReceived( new TAlarm( id, alarmFields ), id );
			}
			else if( kind == "ACCEPT" || kind == "RESET" )
			{
				EEventAction action = (kind == "ACCEPT") ? EEventAction.Accept : EEventAction.Reset;
				if( ActionReceived != null )
					ActionReceived( action, id );
			}
			else
			{
				LOG.DEBUG( true, "Ignoring Plockton message '{0}'", line );
			}
		}
	}
}
