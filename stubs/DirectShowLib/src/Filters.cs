// Stand-in for the DirectShow objects and helpers of DirectShowLib that Galvoza.Daldalia.DSCapture
// uses (only the members it uses). It answers as a machine with no video capture device: the
// device list is empty, and a graph has nothing to connect or render.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	internal static class HR
	{
		public const int S_OK = 0;
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
	}

	/// <summary>A device of a category.</summary>
	public class DsDevice
	{
		public IMoniker Mon { get { return null; } }

		/// <summary>The devices of a category: none on this machine.</summary>
		public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
		{
			return new DsDevice[0];
		}
	}

	/// <summary>The filter graph manager.</summary>
	public class FilterGraph : IFilterGraph2, IMediaControl
	{
		public int AddFilter(IBaseFilter pFilter, string pName) { return HR.S_OK; }

		public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
		{
			ppFilter = null;
			return HR.E_FAIL;
		}

		public int Run() { return HR.S_OK; }
		public int Pause() { return HR.S_OK; }
		public int Stop() { return HR.S_OK; }
	}

	/// <summary>The capture graph builder.</summary>
	public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
	{
		public int SetFiltergraph(IFilterGraph2 pfg) { return HR.S_OK; }

		public int RenderStream(Guid? PinCategory, Guid? MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
		{
			return HR.E_FAIL;
		}

		public int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pf, Guid riid, out object ppint)
		{
			ppint = null;
			return HR.E_NOINTERFACE;
		}
	}

	/// <summary>The sample grabber filter.</summary>
	public class SampleGrabber : ISampleGrabber, IBaseFilter
	{
		public int SetMediaType(AMMediaType pmt) { return HR.S_OK; }
		public int GetConnectedMediaType(AMMediaType pmt) { return HR.VFW_E_NOT_CONNECTED; }
		public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback) { return HR.S_OK; }
	}

	/// <summary>Entry of a graph in the running object table.</summary>
	public class DsROTEntry : IDisposable
	{
		public DsROTEntry(IFilterGraph2 graph) { }
		public void Dispose() { }
	}

	/// <summary>HRESULT checks.</summary>
	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
				Marshal.ThrowExceptionForHR(hr);
		}
	}

	/// <summary>Media type helpers.</summary>
	public static class DsUtils
	{
		/// <summary>Frees the format block of a media type.</summary>
		public static void FreeAMMediaType(AMMediaType mt)
		{
			if (mt.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mt.formatPtr);
				mt.formatPtr = IntPtr.Zero;
			}
		}
	}
}
