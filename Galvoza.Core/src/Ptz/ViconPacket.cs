#define CS_LOGGING_SDK
using System;
using Galvoza.NetMedEx.Utility;
#if CS_LOGGING_SDK
using Galvoza.Core.Logging;
#endif

namespace Galvoza.Core.Ptz
{
	class ViconPacket
	{

#region Member Vars

		const uint CMD_NORMAL		= 0x10;
		const uint CMD_ALARMACK		= 0x20;
		const uint CMD_EXTENDED		= 0x40;
		const uint AUTO_PAN			= 0x04;
		const uint AUTO_IRIS		= 0x02;

		// Header
		byte		m_destAddr;
		ushort		m_contTypeCode;	// 4Bits 8Bits (contType contCode)

		// Control Data
		protected byte       m_data1;
		protected byte		m_data2;
		protected byte		m_data3;
		protected byte		m_data4;
	
		// Extended Data
		protected byte		m_extended1;
		protected byte		m_extended2;
		protected byte		m_extended3;	
		protected byte		m_extended4;

#endregion

#region Protected Methods and properties

		protected ushort InternalContentCode
		{
			set
			{
				// Set Bits 0-3
				Sys.SetValue(0, 15, value, ref m_contTypeCode);
			}
		}

#endregion

#region Public Properties / Methods

		#region Properties

		// Header
		public byte DestAddress
		{
			get
			{
				return m_destAddr;
			}
			set
			{
				m_destAddr = value;
			}
		}

		#endregion

		static ViconPacket()
		{
		}

		public ViconPacket()
		{
			m_data1 = 0;
			m_data2 = 0;
			m_data3 = 0;
			m_data4 = 0;

			m_extended1 = 0;
			m_extended2 = 0;
			m_extended3 = 0;
			m_extended4 = 0;
		}

		public ViconPacket(byte[] buff)
		{
		}

		// Turns this ViconPacket instance into a serialized byte[]
		public byte[] SerialiseHeader()
		{
			return new byte[] { 
				(byte)((m_destAddr >> 4) +128),
				(byte)((m_destAddr & 0xf) +16 + 64)
			};
		}

		public byte[] SerialiseData()
		{
			return new byte[] {
				m_data1,
				m_data2,
				m_data3,
				m_data4,
				m_extended1,
				m_extended2,
				m_extended3,
				m_extended4
			};
		}
		
		// Configures a packet from data stream
		public static ViconPacket Deserialise(byte[] data)
		{
			// Try to parse the data
			try
			{
				ViconPacket p = new ViconPacket(data);
			}
			catch(Exception e)
			{
				LOG.ERROR("Failed to deserialize data", e);
			}
			return null;
		}
#endregion

		// Processes data within the passed parameter
		protected bool GetDataVal(byte targetbyte, uint cmd)
		{
			if (((targetbyte & cmd)) != 0)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		// Creates a change in the passed byte arg
		protected void SetDataVal(ref byte targetbyte, uint cmd, bool val)
		{

			if(val == true && (GetDataVal(targetbyte, cmd)) == false)
			{
				targetbyte += (byte)cmd;
			}
			else if(val == false && GetDataVal(targetbyte, cmd) == true)
			{
				targetbyte -= (byte)cmd;
			}

		}

		protected double GetSpeed(byte targetbyte1, byte targetbyte2)
		{
			return (targetbyte2 + (targetbyte1 << 7));
		}

		protected void SetSpeed(ref byte targetbyte1, ref byte targetbyte2, double speed) 
		{
			targetbyte2 = (byte)(speed % 128);
			targetbyte1 = (byte)(speed / 128);
		}
	}

	// ViconError
	class ViconError : ViconPacket
	{
		internal ViconError() : base()
		{
		}
	}

	// ViconMotionControl
	class ViconMotionControl : ViconPacket
	{
#region Constant Variables

		// Normal Commands
		const uint PANLEFT		= 0x40; 
		const uint PANRIGHT		= 0x20;
		const uint TILTUP		= 0x10;
		const uint TILTDOWN		= 0x08; 
		const uint AUTOPAN		= 0x04;
		const uint AUTOIRIS		= 0x02; 

		// Extended
		const uint ZOOMOUT		= 0x40;
		const uint ZOOMIN		= 0x20;

#endregion

#region Constructors
		public ViconMotionControl() : base()
		{
		}

#endregion

#region Properties
		// Tilt
		public bool TiltDown
		{
			get
			{
				return GetDataVal(m_data1, TILTDOWN);
			}
			set
			{
				SetDataVal(ref m_data1, TILTDOWN, value);
			}
		}

		public bool TiltUp
		{
			get
			{
				return GetDataVal(m_data1, TILTUP);
			}
			set
			{
				SetDataVal(ref m_data1, TILTUP, value);
			}
		}

		// Pan
		public bool PanLeft
		{
			get
			{
				return GetDataVal(m_data1, PANLEFT);
			}
			set
			{
				SetDataVal(ref m_data1, PANLEFT, value);
			}
		}

		public bool PanRight
		{
			get
			{
				return GetDataVal(m_data1, PANRIGHT);
			}
			set
			{
				SetDataVal(ref m_data1, PANRIGHT, value);
			}
		}

		// Zoom
		public bool ZoomOut
		{
			get
			{
				return GetDataVal(m_data2, ZOOMOUT);
			}
			set
			{
				SetDataVal(ref m_data2, ZOOMOUT, value);
			}
		}

		public bool ZoomIn
		{
			get
			{
				return GetDataVal(m_data2, ZOOMIN);
			}
			set
			{
				SetDataVal(ref m_data2, ZOOMIN, value);
			}
		}

		public double PanSpeed
		{
			get
			{
				return GetSpeed(m_extended1, m_extended2);
			}
			set 
			{
				SetSpeed(ref m_extended1, ref m_extended2, value);
			}
		}

		public double TiltSpeed
		{
			get
			{
				return GetSpeed(m_extended3, m_extended4);
			}
			set 
			{
				SetSpeed(ref m_extended3, ref m_extended4, value);
			}
		}

		#endregion

	}
		
	// ViconPreset
	class ViconPresetControl : ViconPacket
	{
		const uint PRESET_ENTER = 0x10 + 0x4 - 0x3;
		const uint PRESET_RECALL = 0x10 + 0x4 -0x4;
		#region Constructors

		public ViconPresetControl() : base()
		{
		}

		#endregion

		#region Properties
		public uint SeekPreset
		{
			set
			{
				SetDataVal(ref m_extended1, PRESET_RECALL, true); 
				SetDataVal(ref m_extended2, value, true);
			}
		}

		public uint DefinePreset
		{
			set
			{
				SetDataVal(ref m_extended1, PRESET_ENTER, true);
				SetDataVal(ref m_extended2, value, true);
			}
		}



		#endregion
	}
		
	// ViconExtra
	class ViconExtraControl : ViconPacket
	{
		#region Constant Variables

		// Normal Commands
		const uint AUTO_PAN		= 0x04;
		const uint AUTO_IRIS		= 0x02; 


		#endregion

		#region Properties

		// Auto Commands
		public bool AutoPan
		{
			get
			{
				return GetDataVal(m_data1, AUTO_PAN);
			}
			set
			{
				SetDataVal(ref m_data1, AUTO_PAN, value);
			}
		}

		public bool AutoIris
		{
			get
			{
				return GetDataVal(m_data1, AUTO_IRIS);
			}
			set
			{
				SetDataVal(ref m_data1, AUTO_IRIS, value);
			}
		}

		#endregion

		public ViconExtraControl()
		{
		}

		// SetCommand
		public void SetCommand(ViconCommands command)
		{
			SetDataVal(ref m_data2, (uint) command, true);
		}
	}
		
	// ViconAux
	class ViconAuxControl : ViconPacket
	{
		const uint AUX_MAX	= 7;	// 8 aux operations - starts from 0
	
		#region Constructors
		
		public ViconAuxControl() : base()
		{
		}

		#endregion

		#region Public Methods
	
		// We have to enumerate the AUX
		public void SetAux(uint aux, bool val)
		{	
			if (aux > AUX_MAX)
			{
				return;
			}

			// Form it
			uint AUX = (uint)Math.Pow(2, AUX_MAX - aux);
			
			SetDataVal(ref m_data3, AUX, val);
		}

		public bool SetAux(uint aux)
		{
			if (aux > AUX_MAX)
			{
				return false;
			}

			uint AUX = (uint)Math.Pow(2, AUX_MAX - aux);
			return GetDataVal(m_data3, AUX);
		}

		#endregion


	}
}
