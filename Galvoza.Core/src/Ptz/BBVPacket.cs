using System;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// BBVPacket defines the classes that operate as packets that
	/// commands can be constructed within.
	/// </summary>
	internal abstract class BBVPacket
	{
		#region The BBV packet
		const byte STX	= 0xB0;
		const byte ETX	= 0xBF;

		byte m_destAddr;
		protected byte m_cmd1;
		protected byte m_cmd2;
		protected byte m_data1;
		protected byte m_data2;
		#endregion

		#region public
		public byte DestAddress
		{
			get { return m_destAddr; }
			set { m_destAddr = value; }
		}

		/// <summary>
		/// Clears the shared flag bits so each packet starts from a known state. Subclasses then
		/// set their own bits.
		/// </summary>
		public BBVPacket()
		{
			SetBitCmd1 (7, false);	//Additional cmd bit
			SetBitCmd1 (6, false);	//Pan speed scale bit
			SetBitCmd1 (5, false);	//Tilt peed scale bit
			SetBitCmd1 (4, false);  //Unused

			SetBitCmd2 (7, false);	//Unused
			
			//2, 1, 0 used differently
			SetBitCmd2 (0, false);	//1 or 2 byte adress mode
									//Normally unused, 0 is 1 byte address
		}//END BBVPacket

		/// <summary>
		/// Layout is STX, address, cmd1, cmd2, data1, data2, ETX, checksum: 8 bytes in all.
		/// </summary>
		public byte[] Serialise()
		{
			int nIndex = 0;
			byte[] buff = new byte[8];
			
			//The BBV packet is 8 bytes in length
			buff[nIndex++] = STX;
			buff[nIndex++] = m_destAddr;
			buff[nIndex++] = m_cmd1;
			buff[nIndex++] = m_cmd2;
			buff[nIndex++] = m_data1;
			buff[nIndex++] = m_data2;
			buff[nIndex++] = ETX;
			
			//The checksum is the 8 bit XOR of every preceding byte
			byte chksum = 0;
			// XOR over the first 7 bytes, STX and ETX included. Example: bytes 1,2,3 give 1^2^3 =
			// 0.
			for (int i=0; i<nIndex; i++)
				chksum ^= buff[i];
			buff[nIndex++] = chksum;
			
			return buff;
		}//END Serialise
		#endregion

		#region protected
		protected bool GetBit (int bit, byte data)
		{
			// Reads a 1-bit field at the given bit position of data.
			if (NetMedEx.Utility.Sys.GetValue (bit, 1, data) == 1)
				return true;

			return false;
		}//END GetBit
		
		protected void SetBit (int bit, ref byte data, bool state)
		{
			NetMedEx.Utility.Sys.SetValue (bit, 1, 
				(byte)(state ? 1 : 0), ref data);
		}//END SetBit
		
		protected bool GetBitData1 (int bit)
		{
			return GetBit (bit, m_data1);
		}//END GetBitData1
		
		protected bool GetBitData2 (int bit)
		{
			return GetBit (bit, m_data2);
		}//END GetBitData2
		
		protected void SetBitData1 (int bit, bool state)
		{
			SetBit (bit, ref m_data1, state);
		}//END SetBitData1
		
		protected void SetBitData2 (int bit, bool state)
		{
			SetBit (bit, ref m_data2, state);
		}//END SetBitData2

		protected bool GetBitCmd1 (int bit)
		{
			return GetBit (bit, m_cmd1);
		}//GetBitCmd1
		
		protected bool GetBitCmd2 (int bit)
		{
			return GetBit (bit, m_cmd2);
		}//END GetBitCmd2
		
		protected void SetBitCmd1 (int bit, bool state)
		{
			SetBit (bit, ref m_cmd1, state);
		}//END SetBitCmd1
		
		protected void SetBitCmd2 (int bit, bool state)
		{
			SetBit (bit, ref m_cmd2, state);
		}//END SetBitCmd2
		#endregion
	}//END class

	/// <summary>
	/// BBVMotionControl is a specialisation of BBVPacket that
	/// deals with the Motion Control type commands
	/// </summary>
	internal class BBVMotionControl:BBVPacket
	{
		/// <summary>
		/// Bit positions within cmd1 (iris, focus) and cmd2 (zoom, tilt, pan).
		/// </summary>
		const int CMD_TYPE		= 0;

		const int IRISCLOSE		= 3;
		const int IRISOPEN		= 2;

		const int FOCUSFAR		= 1;
		const int FOCUSNEAR		= 0;

		const int ZOOMWIDE		= 6;
		const int ZOOMTELE		= 5;
		
		const int TILTDOWN		= 4;
		const int TILTUP		= 3;

		const int PANLEFT		= 2;
		const int PANRIGHT		= 1;

		#region public
		public bool IrisClose
		{
			get { return GetBitCmd1 (IRISCLOSE); }
			set { SetBitCmd1 (IRISCLOSE, value); }
		}//END IrisClose

		public bool IrisOpen
		{
			get { return GetBitCmd1 (IRISOPEN); }
			set { SetBitCmd1 (IRISOPEN, value); }
		}//END IrisOpen

		public bool FocusNear
		{
			get { return GetBitCmd1 (FOCUSNEAR); }
			set { SetBitCmd1 (FOCUSNEAR, value); }
		}//END FocusNear

		public bool FocusFar
		{
			get { return GetBitCmd1 (FOCUSFAR); }
			set { SetBitCmd1 (FOCUSFAR, value); }
		}//END FocusFar

		public bool ZoomWide
		{
			get { return GetBitCmd2 (ZOOMWIDE); }
			set { SetBitCmd2 (ZOOMWIDE, value); }
		}//END ZoomWide

		public bool ZoomTele
		{
			get { return GetBitCmd2 (ZOOMTELE); }
			set { SetBitCmd2 (ZOOMTELE, value); }
		}//END ZoomTele

		public bool TiltDown
		{
			get { return GetBitCmd2 (TILTDOWN); }
			set { SetBitCmd2 (TILTDOWN, value); }
		}//END TiltDown

		public bool TiltUp
		{
			get { return GetBitCmd2 (TILTUP); }
			set { SetBitCmd2 (TILTUP, value); }
		}//END TiltUp

		public bool PanLeft
		{
			get { return GetBitCmd2 (PANLEFT); }
			set { SetBitCmd2 (PANLEFT, value); }
		}//END PanLeft

		public bool PanRight
		{
			get { return GetBitCmd2 (PANRIGHT); }
			set { SetBitCmd2 (PANRIGHT, value); }
		}//END PanRight

		public byte PanSpeed
		{
			get { return m_data1; }
			set { m_data1 = value; }
		}//END PanSpeed

		public byte TiltSpeed
		{
			get { return m_data2; }
			set { m_data2 = value; }
		}//END TiltSpeed
		#endregion

		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		internal BBVMotionControl():base()
		{
			// Bit 0 of cmd2 is clear in every motion-control packet.
			SetBitCmd2 (0, false);
		}//END BBVMotionControl
		#endregion
	}//END class

	/// <summary>
	/// BBVExtended is a specialisation of BBVPacket that
	/// deals with the Extended type commands,
	/// IE: preset functions etc.
	/// </summary>
	internal class BBVExtended:BBVPacket
	{
		public BBVCmd Command
		{
			// Raw cmd2 byte viewed as a BBVCmd. Values with no matching name are still returned as
			// the enum type.
			get { return (BBVCmd)Enum.ToObject (typeof(BBVCmd), m_cmd2); }
			set { m_cmd2 = (byte)value; }
		}//END Command

		public BBVPreset Data
		{
			get { return (BBVPreset)Enum.ToObject (typeof(BBVPreset), m_data2); }
			set { m_data2 = (byte)value; }
		}//END Data

		/// <summary>
		/// Same byte as Data, written as a plain number such as a preset index.
		/// </summary>
		public byte DataNum
		{
			get { return m_data2; }
			set { m_data2 = value; }
		}//END DataNum
		
		#region constructors
		internal BBVExtended():base()
		{
			// Extended packets carry no cmd1 or data1 content, so both are zeroed.
			m_cmd1 = 0;
			m_data1 = 0;
			
			//m_data2 should be set to the preset number
			m_data2 = 0;
		}//END BBVExtended
		#endregion
	}//END class
}//END namespace
