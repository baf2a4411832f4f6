// Stand-in for the DirectShow structures, enumerations and GUID classes of DirectShowLib that
// Galvoza.Daldalia.DSCapture uses (only the members it uses).
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>A media type; the format block is at formatPtr.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid subType;
		public Guid formatType;
		public IntPtr formatPtr;
	}

	/// <summary>Bitmap header of a video format.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BitmapInfoHeader
	{
		public int Width;
		public int Height;
		public short BitCount;
	}

	/// <summary>Video format block (FormatType.VideoInfo).</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader;
	}

	/// <summary>Analogue TV standards.</summary>
	public enum AnalogVideoStandard
	{
		NTSC_M = 0x00000001,
		PAL_B = 0x00000010
	}

	/// <summary>Device categories.</summary>
	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
	}

	/// <summary>Pin categories.</summary>
	public static class PinCategory
	{
		public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
	}

	/// <summary>Major media types.</summary>
	public static class MediaType
	{
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
	}

	/// <summary>Format block types.</summary>
	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
	}
}
