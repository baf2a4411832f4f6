/*
 * Collects named parameter blocks for the native codec layer in three lists: encoder, decoder and
 * render. Each entry pairs a tag with the address and length of a byte array that stays pinned
 * until Dispose. The Add*Param methods do the pinning and appending, and the AddMedia* methods
 * turn dictionary values under known keys into byte arrays and pass them through those methods.
 * Stream width and height wait in fields between calls, so a "digires" value read by
 * AddMediaSpecificDecodeParams is only emitted when AddMediaDecodeParams runs afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using System.Runtime.InteropServices;

namespace Galvoza.Core.Codecs
{
    public class SessionParamBuilder : IDisposable
    {
        public SessionParamBuilder()
        {
        }

        /// <summary>
        /// Returns the live list, not a copy; entries in a list assigned here have no handle
        /// recorded by this builder.
        /// </summary>
        public List<EncoderInfo> EncoderParameters
        {
            get
            {
                return m_aEncInfo;
            }
            set
            {
                m_aEncInfo = value;
            }
        }

        public List<DecoderInfo> DecoderParameters
        {
            get
            {
                return m_aDecInfo;
            }
            set
            {
                m_aDecInfo = value;
            }
        }

        public List<RenderInfo> RenderParameters
        {
            get
            {
                return m_aRenderInfo;
            }
            set
            {
                m_aRenderInfo = value;
            }
        }

        /// <summary>
        /// Pins abParamData so the garbage collector cannot move it and records the handle so
        /// InternalDispose can free it; the stored IntPtr is only valid until then. nLength is
        /// stored as given and not checked against the array, and a tag added twice appears twice.
        /// </summary>
        public void AddEncodeParam(string strParamName, byte[] abParamData, int nLength)
        {
            EncoderInfo encInfo = new EncoderInfo();
            GCHandle handle = GCHandle.Alloc(abParamData, GCHandleType.Pinned);
            m_aGCHandle.Add(handle);
            IntPtr ptr = handle.AddrOfPinnedObject();

            encInfo.strInfoTag = strParamName;
            encInfo.abData = ptr;
            encInfo.nDataLen = nLength;
            m_aEncInfo.Add(encInfo);
        }

        /// <summary>
        /// Same pinning and bookkeeping as AddEncodeParam, appending to the decoder list.
        /// </summary>
        public void AddDecodeParam(string strParamName, byte[] abParamData, int nLength)
        {
            DecoderInfo decInfo = new DecoderInfo();
            GCHandle handle = GCHandle.Alloc(abParamData, GCHandleType.Pinned);
            m_aGCHandle.Add(handle);
            IntPtr ptr = handle.AddrOfPinnedObject();

            decInfo.strInfoTag = strParamName;
            decInfo.abData = ptr;
            decInfo.nDataLen = nLength;
            m_aDecInfo.Add(decInfo);
        }

        /// <summary>
        /// Same pinning and bookkeeping as AddEncodeParam, appending to the render list.
        /// </summary>
        public void AddRenderParam(string strParamName, byte[] abParamData, int nLength)
        {
            RenderInfo renderInfo = new RenderInfo();
            GCHandle handle = GCHandle.Alloc(abParamData, GCHandleType.Pinned);
            m_aGCHandle.Add(handle);
            IntPtr ptr = handle.AddrOfPinnedObject();

            renderInfo.strInfoTag = strParamName;
            renderInfo.abData = ptr;
            renderInfo.nDataLen = nLength;
            m_aRenderInfo.Add(renderInfo);
        }

        /// <summary>
        /// Chooses decoder parameters by the media minor type, and minor types without a case add
        /// nothing. A null dictParams throws, and an empty one returns at once.
        /// </summary>
        public void AddMediaSpecificDecodeParams(MediaDescription mediaDesc, IDictionary dictParams)
        {
            if (dictParams == null)
            {
                throw new ArgumentException("Parameter cannot be null", "dictParams");
            }

            if (dictParams.Count == 0)
            {
                return;
            }

            switch (mediaDesc.MinorType)
            {
                case MediaMinorType.MMT_VIDEO_DIGIMASTER:
                    {
                        // The hex text must decode to at least eight bytes, width then height as
                        // Int32 in machine byte order, or BitConverter throws. Nothing is added
                        // here; the values wait in the fields.
                        if (dictParams.Contains("digires"))
                        {
                            string strDimensions = (string)dictParams["digires"];
                            int nLength = 0;
                            byte[] abDim = HexEncoding.GetBytes(strDimensions, out nLength);
                            m_nStreamWidth = BitConverter.ToInt32(abDim, 0);
                            m_nStreamHeight = BitConverter.ToInt32(abDim, 4);
                        }
                    }
                    break;
                case MediaMinorType.MMT_VIDEO_HIK:
                {
                    if (dictParams.Contains("hikdecconfig"))
                    {
                            string strDecConfig = (string) dictParams["hikdecconfig"];
                            int nLength = 0;
                            byte[] abConfig = HexEncoding.GetBytes(strDecConfig, out nLength);
                            // Unlike the H.264 and MPEG-4 config paths, this array gets no zero
                            // tail and its full length is reported.
                            AddDecodeParam("HIKDecConfigData", abConfig, abConfig.Length);
                    }
                }
                break;

                case MediaMinorType.MMT_VIDEO_H264:
                {
                    // profile-level-id
                    if (dictParams.Contains("h264profilelevelid"))
                    {
                        string strProfile = (string)dictParams["h264profilelevelid"];
                        int nLength = 0;
                        byte[] abProfile = HexEncoding.GetBytes(strProfile, out nLength);
                        // Array.Resize copies into a new array eight bytes longer, and that padded
                        // array is the one pinned while the reported length drops the eight again.
                        // Example: 3 decoded bytes give an 11-byte pinned array reported as length
                        // 3, with eight zero bytes after the data.
                        Array.Resize(ref abProfile, abProfile.Length + 8);
                        AddDecodeParam("ProfileLevelID", abProfile, abProfile.Length - 8);
                    }

                    // h264 seq headers
                    if (dictParams.Contains("h264seqparams"))
                    {
                        // This key must already hold a byte[], not hex text; it gets the same
                        // eight-byte zero tail.
                        byte[] abc = (byte[])dictParams["h264seqparams"];
                        Array.Resize(ref abc, abc.Length + 8);
                        AddDecodeParam("H264SequenceParamSet", abc, abc.Length - 8);
                    }
                }
                break;

                case MediaMinorType.MMT_VIDEO_MPEG4:
                case MediaMinorType.MMT_VIDEO_MSMPEG4V3:
                {
                    if (dictParams.Contains("profilelevelid"))
                    {
                        // The unboxing cast needs a value boxed as ushort exactly, so a boxed int
                        // throws InvalidCastException.
                        ushort usPLI = (ushort)dictParams["profilelevelid"];
                        byte[] abc = BitConverter.GetBytes(usPLI);
                        AddDecodeParam("ProfileLevelID", abc, 2);
                    }

                    if (dictParams.Contains("videotimebaseden"))
                    {
                        // Convert.ToUInt32 accepts any convertible value, unlike the ushort cast
                        // above; a negative number throws OverflowException.
                        uint uiVideoTimeBaseDen = Convert.ToUInt32(dictParams["videotimebaseden"]);
                        byte[] abc = BitConverter.GetBytes(uiVideoTimeBaseDen);
                        AddDecodeParam("FrameRateDen", abc, 4);
                    }

                    if (dictParams.Contains("videotimebasenum"))
                    {
                        uint uiVideoTimeBaseNum = Convert.ToUInt32(dictParams["videotimebasenum"]);
                        byte[] abc = BitConverter.GetBytes(uiVideoTimeBaseNum);
                        AddDecodeParam("FrameRateNum", abc, 4);
                    }

                    if (dictParams.Contains("config"))
                    {
                        string strConfig = (string)dictParams["config"];
                        int nLength = 0;
                        byte[] abConfig = HexEncoding.GetBytes(strConfig, out nLength);
                        // Same eight-byte zero tail as the H.264 fields.
                        Array.Resize(ref abConfig, abConfig.Length + 8);
                        AddDecodeParam("MP4ConfigurationData", abConfig, abConfig.Length - 8);
                    }
                }
                break;

                default:
                    break;
            }

        }

        /// <summary>
        /// StreamThrottle must be a boxed bool and becomes one byte; StreamBuffer must be a boxed
        /// int and becomes four. A missing key adds nothing.
        /// </summary>
        public void AddMediaRenderParams(IDictionary dictParams)
        {
            if (dictParams.Contains("StreamThrottle"))
            {
                bool fThrottle = (bool)dictParams["StreamThrottle"];
                byte[] abParam = BitConverter.GetBytes(fThrottle);
                AddRenderParam("ThrottledRender", abParam, abParam.Length);
            }

            if (dictParams.Contains("StreamBuffer"))
            {
                int dwBufferSize = (int)(dictParams["StreamBuffer"]);
                byte[] abParam = BitConverter.GetBytes(dwBufferSize);
                AddRenderParam("SampleBufLen", abParam, abParam.Length);
            }
        }

        /// <summary>
        /// StreamWidth and StreamHeight are read after digires, so they override it. Every call
        /// appends entries, so calling twice sends the dimensions twice.
        /// </summary>
        public void AddMediaDecodeParams(IDictionary dictParams)
        {
            // Digisentry
            if (dictParams.Contains("sigformat"))
            {
                // Needs a boxed SignalFormat; Convert.ToInt32 turns it into its numeric value,
                // written as four bytes.
                SignalFormat sigfmt = (SignalFormat)dictParams["sigformat"];

                byte[] abParam = BitConverter.GetBytes(Convert.ToInt32(sigfmt));
                AddDecodeParam("SignalFormat", abParam, 4);
            }

            if (dictParams.Contains("digires"))
            {
                string strDimensions = (string)dictParams["digires"];
                int nLength = 0;
                byte[] abDim = HexEncoding.GetBytes(strDimensions, out nLength);
                m_nStreamWidth = BitConverter.ToInt32(abDim, 0);
                m_nStreamHeight = BitConverter.ToInt32(abDim, 4);
            }

            if (dictParams.Contains("StreamWidth"))
            {
                int nValue = (int)dictParams["StreamWidth"];
                m_nStreamWidth = nValue;
            }

            if (dictParams.Contains("StreamHeight"))
            {
                int nValue = (int)dictParams["StreamHeight"];
                m_nStreamHeight = nValue;
            }

            // Optional
            if (m_nStreamHeight > 0)
            {
                // The fields start at -1, so a dimension is sent only once a positive value has
                // arrived from digires or an explicit key, in this call or an earlier one; zero
                // also counts as unset.
                byte[] abWidth = BitConverter.GetBytes(m_nStreamHeight);
                AddDecodeParam("StreamHeight", abWidth, 4);
            }

            // Optional
            if (m_nStreamWidth > 0)
            {
                byte[] abHeight = BitConverter.GetBytes(m_nStreamWidth);
                AddDecodeParam("StreamWidth", abHeight, 4);
            }
        }

        /// <summary>
        /// Finalization is suppressed first, so the finalizer never repeats the release; passing
        /// true unpins every recorded array.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        /// <summary>
        /// Runs only if Dispose was not called; passing false leaves the handles as they are and
        /// just marks the object disposed.
        /// </summary>
        ~SessionParamBuilder()
        {
            InternalDispose(false);
        }

        /// <summary>
        /// The lock and m_fIsDisposed make repeat calls do nothing. After the handles are freed,
        /// the IntPtr values still in the three lists must not reach native code.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            lock (this)
            {
                if (!m_fIsDisposed)
                {
                    if (fDisposing)
                    {
                        // free all the params next to GC
                        for (int i = 0; i < m_aGCHandle.Count; i++)
                        {
                            GCHandle handle = m_aGCHandle[i];
                            if (handle.IsAllocated)
                            {
                                handle.Free();
                            }
                        }
                    }
                    m_fIsDisposed = true;
                }
            }
        }

        private bool m_fIsDisposed;
        private List<EncoderInfo> m_aEncInfo = new List<EncoderInfo>();
        private List<DecoderInfo> m_aDecInfo = new List<DecoderInfo>();
        private List<RenderInfo> m_aRenderInfo = new List<RenderInfo>();
        /// <summary>
        /// One handle for each Add*Param call, in call order; they are freed together.
        /// </summary>
        private List<GCHandle> m_aGCHandle = new List<GCHandle>();
        /// <summary>
        /// -1 marks a dimension as unset.
        /// </summary>
        private int m_nStreamWidth = -1;
        private int m_nStreamHeight = -1;
    }
}
