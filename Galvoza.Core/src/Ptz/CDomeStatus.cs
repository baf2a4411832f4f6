using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// Status payload is five bytes: a 16-bit preset word sent high byte first, then tour/mimic
	/// number, sector ID and camera info.
	/// </summary>
	internal class CDomeStatus : CDomePacket
	{
		#region Private Fields
		private ushort m_presetMimicTourInfo;
		private byte m_tourMimicNumber;
		private byte m_sectorID;
		private byte m_camInfo;

		#endregion

		#region Properties
		/// <summary>
		/// The 16-bit word packs PresetInfo in bits 13-15, SingleCycle in bit 12 and PresetNumber
		/// in bits 0-11, so PresetNumber tops out at 4095.
		/// </summary>
		public ushort PresetInfo		// Bits 13-15 (Preset and mimic mode)
		{
			get {return Sys.GetValue(13, 3, m_presetMimicTourInfo);}
			set {Sys.SetValue(13, 3, value, ref m_presetMimicTourInfo);}
		}	// end PresetInfo

		public bool SingleCycle			// Bit 12 (Single Cycle)
		{
			get {return Sys.GetBoolValue(12, m_presetMimicTourInfo);}
			set {Sys.SetValue(12, 1, value?(ushort)1:(ushort)0, ref m_presetMimicTourInfo);}
		}	// end SingleCycle

		/// <summary>
		/// Setting any of the three fields must leave the other bits of the shared word untouched.
		/// </summary>
		public ushort PresetNumber		// Bits 0-11 (Preset Number)
		{
			get {return Sys.GetValue(0, 12, m_presetMimicTourInfo);}
			set {Sys.SetValue(0, 12, value, ref m_presetMimicTourInfo);}
		}	// end PresetNumber

		public byte TourMimicNumber
		{
			get {return m_tourMimicNumber;}		// This is a discreet byte (No bit fiddling required here)
			set {m_tourMimicNumber = value;}
		}	// end TourMimicNumber

		public byte SectorID
		{
			get {return m_sectorID;}			// This is a discreet byte (No bit fiddling required here)
			set {m_sectorID = value;}
		}	// end SectorID

		// Camera Info Bits (0-7)
		public bool CI_FastShutterState // Fast Shutter
		{
			get {return Sys.GetBoolValue(7, m_camInfo);}
			set {Sys.SetValue(7, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.FastShutter

		public bool CI_ExternalSyncState // External Sync
		{
			get {return Sys.GetBoolValue(6, m_camInfo);}
			set {Sys.SetValue(6, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.ExternalSync

		public bool CI_AutoFlipState // Auto flip
		{
			get {return Sys.GetBoolValue(5, m_camInfo);}
			set {Sys.SetValue(5, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.AutoFlip

		public bool CI_DigitalZoomState // Digital zoom
		{
			get {return Sys.GetBoolValue(4, m_camInfo);}
			set {Sys.SetValue(4, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.DigitalZoom

		public bool CI_ColourMonoState // Colour/Mono
		{
			get {return Sys.GetBoolValue(3, m_camInfo);}
			set {Sys.SetValue(3, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.ColourMonoState

		public bool CI_AutoIcrState // Auto ICR
		{
			get {return Sys.GetBoolValue(2, m_camInfo);}
			set {Sys.SetValue(2, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.AutoIcrState

		public bool CI_AutoIrisState // Auto iris
		{
			get {return Sys.GetBoolValue(1, m_camInfo);}
			set {Sys.SetValue(1, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.AutoIrisState

		public bool CI_AutoFocusState // Auto focus
		{
			get {return Sys.GetBoolValue(0, m_camInfo);}
			set {Sys.SetValue(0, 1, value?(byte)1:(byte)0, ref m_camInfo);}
		}	// end CameraInfo.AutoFocusState
		#endregion

		internal CDomeStatus()
		{
			InternalContentCode = PacketCode.DomeStatus;
		}

		public CDomeStatus(byte[] buff) : base(buff){}

		#region Protected Methods

		/// <summary>
		/// The preset word arrives high byte first, so the two bytes are reversed before
		/// BitConverter reads them on a little-endian machine, e.g. bytes 0x12,0x34 give 0x1234.
		/// </summary>
		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			m_presetMimicTourInfo = BitConverter.ToUInt16(Sys.GetReverseBytes(data, idx, 2), 0);
			idx += 2;		// Using uint16 makes this trickier

			m_tourMimicNumber = data[idx++];
			m_sectorID = data[idx++];
			m_camInfo = data[idx++];

			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			// The high byte goes first to match the order InternalDeserialise expects.
			return new byte[]{(byte)(m_presetMimicTourInfo >> 8), (byte)m_presetMimicTourInfo, // Preset, Mimic Mode
								m_tourMimicNumber, m_sectorID, m_camInfo};
		}

		#endregion
	}
}
