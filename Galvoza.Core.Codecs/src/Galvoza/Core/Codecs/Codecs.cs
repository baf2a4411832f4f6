/*
 * Declares a struct and delegate signatures for unmanaged callbacks; marshaling attributes let
 * arrays arrive with their lengths passed as separate arguments.
 */
namespace Galvoza.Core.Codecs
{
    using System;
    using System.Runtime.InteropServices;
    using Galvoza.Core;

	public struct RenderInfo 
	{
		public string strInfoTag;
        public int nDataLen;
        public nint abData;
	}

    public delegate void OnEncodedFrameRead(
        int nInfoLen,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] EncoderInfo[] aEncoderInfo,
        ulong nTimestamp,
        ulong nAbsTimestamp,
        uint wFlags,
        int nEncDataLen,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] byte[] abEncData,
        int nMajorType,
        int nMinorType);

    public enum SceneEvent { NEW, UPDATED, POSITION_CHECK };
    public delegate void OnResolutionChange(int nWidth, int nHeight, int nDisplayWidth, int nDisplayHeight);
    public delegate UMPOINT OnSceneEvent(int sceneEv, int nWidth, int nHeight, nint sceneBuffer);
}
