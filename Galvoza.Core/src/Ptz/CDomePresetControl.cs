/*
 * Carries a three-byte preset control body: a one-byte command followed by 16-bit data sent high
 * byte first. The internal constructor stamps the preset control content code, and the buffer
 * constructor passes received bytes to the base class.
 */
using System;

namespace Galvoza.Core.Ptz
{
	internal class CDomePresetControl : CDomePacket
	{
		#region Private Fields
		private byte m_presetCmd;
		private ushort m_presetData;
		#endregion

		#region Properties

		public byte PresetCommand
		{
			get {return m_presetCmd;}
			set {m_presetCmd = value;}
		}	// end PresetCmd

		public ushort PresetData
		{
			get {return m_presetData;}
			set {m_presetData = value;}
		}	// end PresetData

		#endregion

		internal CDomePresetControl()
		{
			InternalContentCode = PacketCode.PresetControl;
		}

		public CDomePresetControl(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			m_presetCmd = data[idx ++];
			m_presetData = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, idx, 2), 0);
			idx += 2;					// Using uint16 makes this trickier		

			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			// Example: data 0x0102 with command 0x05 serialises as 0x05, 0x01, 0x02.
			return new byte[]{m_presetCmd, (byte)(m_presetData >> 8), (byte)m_presetData};
		}

		#endregion
	}
}
