/*
 * Defines four AllView packet bodies: two carry pan, tilt and zoom positions, one carries preset
 * commands and one carries mimic commands. Each class reads its fields in InternalDeserialise.
 * Reading starts at the offset the base InternalDeserialise returns, and the method returns the
 * offset just past its own fields. InternalSerialise writes the fields into a fixed-size array,
 * with multi-byte values high byte first. On reading, each two-byte value goes through
 * Sys.GetReverseBytes before BitConverter decodes it. The parameterless constructors set
 * InternalContentCode, and the byte-array constructors hand the buffer to the base.
 */
using System;
using System.Net.Sockets;


using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// AllView request for last reported position
	/// </summary>
	internal class AllViewPositionRequest : AllViewPacket
	{
		/// <summary>
		/// Raw axis values; the class applies no range check, so any value from 0 to 65535 is
		/// stored and written as is.
		/// </summary>
		private ushort m_panPos;
		private ushort m_tiltPos;
		private ushort m_zoomPos;

		public ushort PanPosition 
		{
			get {return m_panPos;}
			set {m_panPos = value;}
		}

		public ushort TiltPostion 
		{
			get {return m_tiltPos;}
			set {m_tiltPos = value;}
		}

		public ushort ZoomPosition 
		{
			get {return m_zoomPos;}
			set {m_zoomPos = value;}
		}

		internal AllViewPositionRequest() : base()
		{
			this.InternalContentCode = 16399;
		}

		public AllViewPositionRequest(byte[] buff) : base(buff)
		{}
		
		protected override int InternalDeserialise(byte[] data)
		{
			int i = base.InternalDeserialise(data);
			// Fields are read in the same order InternalSerialise writes them (pan, tilt, zoom,
			// two bytes each), so i advances by 6 in total.
			m_panPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			m_tiltPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			m_zoomPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			return i;
		}

		protected override byte[] InternalSerialise()
		{
			// Fixed 6-byte body with each value high byte first; for example, pan 300 is written
			// as 1, 44 (1*256 + 44).
			byte[] data = new byte[6];
			data[0] = (byte) ((m_panPos >> 8) & 255);
			data[1] = (byte) (m_panPos & 255);
			data[2] = (byte) ((m_tiltPos >> 8) & 255);
			data[3] = (byte) (m_tiltPos & 255);
			data[4] = (byte) ((m_zoomPos >> 8) & 255);
			data[5] = (byte) (m_zoomPos & 255);
			return data;
		}
	}


	/// <summary>
	/// Control position of the camera physically
	/// </summary>
	internal class AllViewPositionSeek : AllViewPacket
	{
		private ushort m_panPos;
		private ushort m_tiltPos;
		private ushort m_zoomPos;
		
		public ushort PanPosition 
		{
			get {return m_panPos;}
			set {m_panPos = value;}
		}

		public ushort TiltPostion 
		{
			get {return m_tiltPos;}
			set {m_tiltPos = value;}
		}

		public ushort ZoomPosition 
		{
			get {return m_zoomPos;}
			set {m_zoomPos = value;}
		}

		internal AllViewPositionSeek() : base()
		{
			this.InternalContentCode = 16400;
		}

		public AllViewPositionSeek(byte[] buff) : base(buff)
		{}
		
		/// <summary>
		/// Same layout as AllViewPositionRequest: three two-byte values read from the offset the
		/// base returns.
		/// </summary>
		protected override int InternalDeserialise(byte[] data)
		{
			int i = base.InternalDeserialise(data);
			m_panPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			m_tiltPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			m_zoomPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			return i;
		}

		protected override byte[] InternalSerialise()
		{
			byte[] data = new byte[6];
			data[0] = (byte) ((m_panPos >> 8) & 255);
			data[1] = (byte) (m_panPos & 255);
			data[2] = (byte) ((m_tiltPos >> 8) & 255);
			data[3] = (byte) (m_tiltPos & 255);
			data[4] = (byte) ((m_zoomPos >> 8) & 255);
			data[5] = (byte) (m_zoomPos & 255);
			return data;
		}
	}
	
	/// <summary>
	/// Store, load and check presets
	/// </summary>
	internal class AllViewPresetControl : AllViewPacket
	{
		private byte m_presetCmd;
		private ushort m_presetData;
		
		public byte PresetCommand 
		{
			get {return m_presetCmd;}
			set {m_presetCmd = value;}
		}

		public ushort PresetData 
		{
			get {return m_presetData;}
			set {m_presetData = value;}
		}

		internal AllViewPresetControl() : base()
		{
			this.InternalContentCode = 16388;
		}
		
		public AllViewPresetControl(byte[] buff) : base(buff)
		{}
		
		protected override int InternalDeserialise(byte[] data)
		{
			int i = base.InternalDeserialise(data);
			// One command byte followed by a two-byte data value, matching the 3-byte layout
			// written by InternalSerialise.
			m_presetCmd = data[i++];
			m_presetData = BitConverter.ToUInt16(Sys.GetReverseBytes(data,i,2),0);
			i += 2;
			return i;
		}
		
		protected override byte[] InternalSerialise()
		{
			// For example, command 2 with data 513 becomes 2, 2, 1.
			byte[] data = new byte[3];
			data[0] = m_presetCmd;
			data[1] = (byte) ((m_presetData >> 8) & 255);
			data[2] = (byte) (m_presetData & 255);
			return data;
		}
	}

	/// <summary>
	/// Run and break a mimic
	/// </summary>
	internal class AllViewMimicControl : AllViewPacket
	{
		private byte m_mimicCmd;
		private byte m_mimicData;
		
		public byte MimicCommand 
		{
			get {return m_mimicCmd;}
			set {m_mimicCmd = value;}
		}

		public byte MimicData 
		{
			get {return m_mimicData;}
			set {m_mimicData = value;}
		}

		internal AllViewMimicControl() : base()
		{
			this.InternalContentCode = 16402;
		}

		public AllViewMimicControl(byte[] buff) : base(buff)
		{}
		
		protected override int InternalDeserialise(byte[] data)
		{
			int i = base.InternalDeserialise(data);
			// Both fields are single bytes, so no byte-order handling is needed, and the body is
			// always 2 bytes.
			m_mimicCmd = data[i++];
			m_mimicData = data[i++];
			return i;
		}
		
		protected override byte[] InternalSerialise()
		{
			byte[] data = new byte[2];
			data[0] = m_mimicCmd;
			data[1] = m_mimicData;
			return data;
		}
	}
}
