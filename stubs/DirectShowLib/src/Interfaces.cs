// Stand-in for the DirectShow interfaces of DirectShowLib that Galvoza.Daldalia.DSCapture calls
// (only the members it uses). They are plain interfaces, not COM imports.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	/// <summary>Callback the sample grabber calls with each captured frame.</summary>
	public interface ISampleGrabberCB
	{
		int SampleCB(double SampleTime, IMediaSample pSample);
		int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
	}

	/// <summary>One media sample.</summary>
	public interface IMediaSample
	{
		int GetPointer(out IntPtr ppBuffer);
		int GetSize();
	}

	/// <summary>A filter in a graph.</summary>
	public interface IBaseFilter
	{
	}

	/// <summary>The filter graph.</summary>
	public interface IFilterGraph2
	{
		int AddFilter(IBaseFilter pFilter, string pName);
		int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
	}

	/// <summary>Runs, pauses and stops a graph.</summary>
	public interface IMediaControl
	{
		int Run();
		int Pause();
		int Stop();
	}

	/// <summary>Builds capture graphs.</summary>
	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IFilterGraph2 pfg);
		int RenderStream(Guid? PinCategory, Guid? MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
		int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pf, Guid riid, out object ppint);
	}

	/// <summary>The sample grabber filter.</summary>
	public interface ISampleGrabber
	{
		int SetMediaType(AMMediaType pmt);
		int GetConnectedMediaType(AMMediaType pmt);
		int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
	}

	/// <summary>Format of a capture pin.</summary>
	public interface IAMStreamConfig
	{
		int GetFormat(out AMMediaType pmt);
		int SetFormat(AMMediaType pmt);
	}

	/// <summary>Crossbar of a tuner card.</summary>
	public interface IAMCrossbar
	{
		int Route(int OutputPinIndex, int InputPinIndex);
	}

	/// <summary>Analogue video decoder of a capture card.</summary>
	public interface IAMAnalogVideoDecoder
	{
		int put_OutputEnable(bool lOutputEnable);
		int get_NumberOfLines(out int plNumberOfLines);
		int put_TVFormat(AnalogVideoStandard lAnalogVideoStandard);
	}
}
