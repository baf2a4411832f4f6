namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// MPEG-4 vop_coding_type: the top two bits of the byte after the VOP start code 00 00 01 B6.
	/// </summary>
	public enum MPEG4_VOP_CODING_TYPE
	{
		MPEG4_CT_I = 0,
		MPEG4_CT_P = 1,
		MPEG4_CT_B = 2
	}
}
