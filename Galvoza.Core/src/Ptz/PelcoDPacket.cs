/*
 * Builds the seven-byte command frames for a camera pan, tilt and zoom protocol. An abstract base
 * holds the address, two command bytes and two data bytes as fields. It gives single-bit access to
 * them and lays them out with a checksum in Serialise. Two subclasses give those bytes meaning:
 * one treats the second command byte as a whole command code with data arguments, the other maps
 * single bits to lens and motion actions and the data bytes to pan and tilt speeds.
 */
namespace Galvoza.Core.Ptz
{
	using System;
	using Galvoza.Core.Logging;
	using Galvoza.NetMedEx.Utility;


	/// <summary>
	/// Pelco D packet structure. Ref: http://www.pelco.com/AB/manual_detail.asp?section=SD&model=1379
	/// </summary>
	internal abstract class PelcoDPacket
	{
		/// <summary>
		/// Sync byte written first in every frame and left out of the checksum.
		/// </summary>
		private const byte STX		= 0xff;
		/// <summary>
		/// Serialise writes this byte as stored, without passing it through the DestAddress getter.
		/// </summary>
		private byte m_destAddr		= 0x00;
		protected byte m_cmd1		= 0x00;
		protected byte m_cmd2		= 0x00;
		protected byte m_data1		= 0x00;
		protected byte m_data2		= 0x00;

		/// <summary>
		/// Destination address.
		/// </summary>
		public byte DestAddress
		{
			get
			{
				return Sys.GetValue(0, 7, m_destAddr);
			}

			set
			{
				Sys.SetValue(0, 7, value, ref m_destAddr);
			}
		}

		/// <summary>
		/// Clears bits 7, 4 and 3 of the first command byte and bit 0 of the second, so each
		/// subclass starts with these bits unset.
		/// </summary>
		public PelcoDPacket()
		{
			SetBitCmd1(7, false);		// must be unset on packet creation.
			SetBitCmd1(4, false);		// setting this scans to standard baud
			SetBitCmd1(3, false);
			SetBitCmd2(0, false);
		}

		/// <summary>
		/// Returns a new array on each call, in the order sync, address, command 1, command 2, data
		/// 1, data 2, checksum.
		/// </summary>
		public byte[] Serialise()
		{
			int nCount =0;
			byte[] pkt = new byte[7];

			pkt[nCount++] = STX;
			pkt[nCount++] = m_destAddr;
			pkt[nCount++] = m_cmd1;
			pkt[nCount++] = m_cmd2;
			pkt[nCount++] = m_data1;
			pkt[nCount++] = m_data2;

			// The checksum is the byte sum of positions 1 through 5, kept to its low 8 bits in the
			// default unchecked context. For example, address 0x01, command bytes 0x00 and 0x04
			// and data 0x20 and 0x00 give 0x25, while a running sum of 0xFF plus 0x02 leaves 0x01.
			byte chksum = 0;
			for(int i = 1; i < nCount; i++)
			{
				chksum += pkt[i];
			}
			pkt[nCount++] = chksum;

			return pkt;
		}

		/// <summary>
		/// Gets the state of a single bit in a data byte
		/// </summary>
		protected bool GetBit(int bit, byte data)
		{
			// Any result other than 1 from Sys.GetValue reads as false.
			if(Sys.GetValue(bit, 1, data) != 1)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the state of a single bit in a data byte
		/// </summary>
		protected void SetBit(int bit, ref byte data, bool state)
		{
			Sys.SetValue(bit, 1, state ? (byte)1 : (byte)0, ref data);
		}

		protected bool GetBitData1(int bit)
		{
			return GetBit(bit, m_data1);
		}

		protected bool GetBitData2(int bit)
		{
			return GetBit(bit, m_data2);
		}

		protected void SetBitData1(int bit, bool state)
		{
			SetBit(bit, ref m_data1, state);
		}

		protected void SetBitData2(int bit, bool state)
		{
			SetBit(bit, ref m_data2, state);
		}

		protected bool GetBitCmd1(int bit)
		{
			return GetBit(bit, m_cmd1);
		}

		protected bool GetBitCmd2(int bit)
		{
			return GetBit(bit, m_cmd2);
		}

		protected void SetBitCmd1(int bit, bool state)
		{
			SetBit(bit, ref m_cmd1, state);
		}

		protected void SetBitCmd2(int bit, bool state)
		{
			SetBit(bit, ref m_cmd2, state);
		}
	}

	/// <summary>
	/// Pelco D extended packet functionality class
	/// </summary>
	internal class PelcoDExtended : PelcoDPacket
	{
		/// <summary>
		/// Reads the second command byte as PDCmd. Enum.ToObject also accepts values that match no
		/// member, so unknown codes come back unchanged.
		/// </summary>
		public PDCmd Command
		{
			get
			{
				return (PDCmd)Enum.ToObject(typeof(PDCmd), m_cmd2);
			}

			set
			{
				m_cmd2 = (byte)value;
			}
		}

		/// <summary>
		/// CommandData, CommandAuxData and LSBData all read and write the second data byte, so
		/// setting one changes the others; only MSBData uses the first.
		/// </summary>
		public byte CommandData
		{
			get
			{
				return m_data2;
			}

			set
			{
				m_data2 = value;
			}
		}

		public byte CommandAuxData
		{
			get
			{
				return m_data2;
			}

			set
			{
				m_data2 = value;
			}
		}

		public byte MSBData
		{
			get
			{
				return m_data1;
			}

			set
			{
				m_data1 = value;
			}
		}

		public byte LSBData
		{
			get
			{
				return m_data2;
			}

			set
			{
				m_data2 = value;
			}
		}

		/// <summary>
		/// Runs after the base constructor and zeroes the first command byte and both data bytes;
		/// the second command byte keeps its bit 0 cleared.
		/// </summary>
		internal PelcoDExtended()
		{
			m_cmd1 = 0;
			m_data1 = 0;
			m_data2 = 0;
		}
	}

	/// <summary>
	/// Each flag maps to its own bit, so several can be set in one frame, such as pan left together
	/// with tilt up.
	/// </summary>
	internal class PelcoDMotionControl : PelcoDPacket
	{
		// command 1
		private const int SENSE		= 7;
		private const int AUTO		= 4;
		private const int CAMONOFF	= 3;
		private const int IRISCLOSE	= 2;
		private const int IRISOPEN	= 1;
		private const int FOCUSNEAR	= 0;

		// command 2
		private const int FOCUSFAR	= 7;
		private const int ZOOMWIDE	= 6;
		private const int ZOOMTELE	= 5;
		private const int TILTDOWN	= 4;
		private const int TILTUP	= 3;
		private const int PANLEFT	= 2;
		private const int PANRIGHT	= 1;
		private const int ENABLE_STD= 0;

		public bool IrisClose
		{
			get
			{
				return GetBitCmd1(IRISCLOSE);
			}

			set
			{
				SetBitCmd1(IRISCLOSE, value);
			}
		}

		public bool IrisOpen
		{
			get
			{
				return GetBitCmd1(IRISOPEN);
			}

			set
			{
				SetBitCmd1(IRISOPEN, value);
			}
		}

		public bool FocusNear
		{
			get
			{
				return GetBitCmd1(FOCUSNEAR);
			}
			set
			{
				SetBitCmd1(FOCUSNEAR, value);
			}
		}

		public bool FocusFar
		{
			get
			{
				return GetBitCmd2(FOCUSFAR);
			}
			set
			{
				SetBitCmd2(FOCUSFAR, value);
			}
		}

		public bool ZoomWide
		{
			get
			{
				return GetBitCmd2(ZOOMWIDE);
			}
			set
			{
				SetBitCmd2(ZOOMWIDE, value);
			}
		}

		public bool ZoomTele
		{
			get
			{
				return GetBitCmd2(ZOOMTELE);
			}
			set
			{
				SetBitCmd2(ZOOMTELE, value);
			}
		}

		public bool TiltDown
		{
			get
			{
				return GetBitCmd2(TILTDOWN);
			}
			set
			{
				SetBitCmd2(TILTDOWN, value);
			}
		}

		public bool TiltUp
		{
			get
			{
				return GetBitCmd2(TILTUP);
			}
			set
			{
				SetBitCmd2(TILTUP, value);
			}
		}

		public bool PanLeft
		{
			get
			{
				return GetBitCmd2(PANLEFT);
			}
			set
			{
				SetBitCmd2(PANLEFT, value);
			}
		}

		public bool PanRight
		{
			get
			{
				return GetBitCmd2(PANRIGHT);
			}
			set
			{
				SetBitCmd2(PANRIGHT, value);
			}
		}

		/// <summary>
		/// PanSpeed and TiltSpeed share storage with the two data bytes and go out as the fifth and
		/// sixth frame bytes.
		/// </summary>
		public byte PanSpeed
		{
			get
			{
				return m_data1;
			}

			set
			{
				m_data1 = value;
			}
		}

		public byte TiltSpeed
		{
			get
			{
				return m_data2;
			}

			set
			{
				m_data2 = value;
			}
		}

		/// <summary>
		/// Clears bit 0 of the second command byte again, after the base constructor has already
		/// cleared it.
		/// </summary>
		internal PelcoDMotionControl()
		{
			//
			// std message
			//
			SetBitCmd2(ENABLE_STD, false);
		}
	}
}
