namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// Content codes of the dome packets; the same values as the MESS_* constants of CDomePacket.
	/// </summary>
	internal sealed class PacketCode
	{
		public const ushort DomeStatus          = CDomePacket.MESS_STATUS;
		public const ushort MotionControl       = CDomePacket.MESS_MOTIONCONTROL;
		public const ushort LensControl         = CDomePacket.MESS_LENSCONTROL;
		public const ushort PresetControl       = CDomePacket.MESS_PRESETCONTROL;
		public const ushort DomePositionRequest = CDomePacket.MESS_POSITION_REQ;
		public const ushort DomePositionSeek    = CDomePacket.MESS_POSITION_SEEK;
		public const ushort MimicControl        = CDomePacket.MESS_MIMICCONTROL;

		private PacketCode()
		{
		}
	}
}
