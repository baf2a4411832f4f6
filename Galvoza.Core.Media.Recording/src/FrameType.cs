namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for FrameType.
	/// </summary>
	public enum FrameType
	{
		VIDEO_FRM_P					= 0,
		VIDEO_FRM_I					= 1,
		VIDEO_FRM_B					= 2
	}
}
