using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace Galvoza.Daldalia {
    /// <summary>
    /// Device enumeration and capture format of DSCapture.
    /// </summary>
    internal partial class DSCapture {
        #region API

        /// <summary>
        /// Count the video capture devices of the machine (see CaptureCount)
        /// </summary>
        public static void Initialise () {
            sm_numDevices = DsDevice.GetDevicesOfCat( FilterCategory.VideoInputDevice ).Length;
        }

        #endregion
        #region Utility

        /// <summary>
        /// Set the format of the capture pin: frame rate, width and height where given (0 keeps the
        /// device's own), in the colour space of the generated frames (see ColourSpaceFormat)
        /// </summary>
        /// <returns>The media type set, for the sample grabber; the caller frees it</returns>
        private AMMediaType SetConfigParms (ICaptureGraphBuilder2 capGraph, IBaseFilter capFilter, int iFrameRate, int iWidth, int iHeight) {
            object o;
            int hr = capGraph.FindInterface( PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMStreamConfig).GUID, out o );
            DsError.ThrowExceptionForHR( hr );
            IAMStreamConfig videoStreamConfig = (IAMStreamConfig) o;

            AMMediaType media;
            hr = videoStreamConfig.GetFormat( out media );
            DsError.ThrowExceptionForHR( hr );

            VideoInfoHeader v = (VideoInfoHeader) Marshal.PtrToStructure( media.formatPtr, typeof(VideoInfoHeader) );
            // Frame time is in 100 ns units
            if (iFrameRate > 0) v.AvgTimePerFrame = 10000000 / iFrameRate;
            if (iWidth > 0) v.BmiHeader.Width = iWidth;
            if (iHeight > 0) v.BmiHeader.Height = iHeight;
            Marshal.StructureToPtr( v, media.formatPtr, false );

            // The FOURCC media subtype of the colour space
            media.subType = new Guid( (int)m_colourSpace, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71 );

            hr = videoStreamConfig.SetFormat( media );
            DsError.ThrowExceptionForHR( hr );

            return media;
        }

        #endregion
    }
}
