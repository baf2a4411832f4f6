/*
 * Byte-backed enums naming frame kinds, stream codecs, audio sample formats and the two protocol
 * families, NVC and NVE.
 */
using System.Resources;
using Galvoza.Core.Utilities;

namespace Galvoza.Sytator
{
	public enum FrameType : byte
	{
		UNDEFINED=0,
		JPEG=1,
		I=2,
		P=3,
		B=4,
		A=5,
		/// <summary>
		/// Alias of I, so both names share the value 2.
		/// </summary>
		IPCAM_VIDEO_SYNC_FRAME=I,
	}
	public enum StreamType : byte
	{
		UNDEFINED=0,
		MJPEG=1,
		MPEG2=2,
		MPEG4=3,
		H264=4,
		CUSTOM_METADATA=64,
		PCM=128,
		ULAW=129,
		ALAW=130		
	}
	public enum StreamSubType : byte
	{
		UNDEFINED=0,
		BIT8_8000HZ_MONO=1,
		BIT16_8000HZ_MONO=2,
		BIT8_16000HZ_MONO=3,
		BIT16_16000HZ_MONO=4,
	}
	public enum WBProtocol : byte
	{
		NVC=0,
		NVE=1
	}
}
