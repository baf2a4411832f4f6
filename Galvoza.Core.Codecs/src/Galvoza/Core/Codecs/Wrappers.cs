/*
 * Declares the interop layer for a native codec library: structs and a flags enum that cross the
 * boundary, the encoded-frame callback type, and a static CodecManager that extracts the bundled
 * native DLLs and exposes their entry points. Initialise must run before any import is used. It
 * copies each listed library out of the assembly's embedded resources into a fresh folder under
 * the temp path and loads it by full path, so later DllImport lookups of CodecManager.dll find the
 * copy already loaded. Calls that create decoders, encoders, transcoders or sessions return an int
 * identifier that the other calls take. Parameter arrays carry tagged entries like those
 * SessionParamBuilder produces.
 */
using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using System.Reflection;

namespace Galvoza.Core.Codecs 
{
    #region Structs

    // structures for interop with native library
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct RECT
    {
        /// <summary>
        /// Converts width and height into right and bottom edges: Rectangle(10, 20, 100, 50) gives
        /// Left 10, Top 20, Right 110, Bottom 70.
        /// </summary>
        public RECT(Rectangle rect)
        {
            this.Left = rect.Left;
            this.Top = rect.Top;
            this.Right = rect.Left + rect.Width;
            this.Bottom = rect.Top + rect.Height;
        }

        /// <summary>
        /// Same conversion from separate values; a negative width gives a Right less than Left,
        /// with no check.
        /// </summary>
        public RECT(int nLeft, int nTop, int nWidth, int nHeight)
        {
            this.Left = nLeft;
            this.Top = nTop;
            this.Right = nLeft + nWidth;
            this.Bottom = nTop + nHeight;
        }

        /// <summary>
        /// Under Sequential layout the field order is the native order: four Int32 values, left,
        /// top, right, bottom.
        /// </summary>
        public int    Left;
        public int    Top;
        public int    Right;
        public int    Bottom;
    };

    // Params
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct EncoderInfo
    {
        /// <summary>
        /// With CharSet Ansi the string is marshalled as a pointer to a null-terminated single-byte
        /// copy of the tag.
        /// </summary>
        public string strInfoTag;            
        public int    nDataLen;
        /// <summary>
        /// An address, not an array: it must point at memory that stays put for as long as native
        /// code may read nDataLen bytes from it.
        /// </summary>
        public IntPtr abData;

    };

    /// <summary>
    /// Field for field the same as EncoderInfo; as a separate type, the compiler rejects passing
    /// one where the other is expected in the signatures below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
    public struct DecoderInfo
    {
        public string strInfoTag;
        public int    nDataLen;
        public IntPtr abData;
    };

    /// <summary>
    /// Same three fields with no explicit StructLayout; C# structs default to sequential layout,
    /// and the string marshals as Ansi by default.
    /// </summary>
    public struct CodecInfo
    {
        public string strInfoTag;
        public int nDataLen;
        public IntPtr abData;
    }

    #endregion

    #region Enums and Values

    /// <summary>
    /// Flags lets values combine with the bitwise OR operator; they reach native calls as a uint
    /// wFlags after a cast, and NONE adds no bit.
    /// </summary>
    [Flags]
    public enum CodecFlags: uint
    {
        NONE                    =   0,
        ENCFL_WAIT_SEGEND       =   0x00000001,
        ENCFL_STREAMABLE        =   0x00000002,
        IFRAME_ONLY             =   0x00000800,     // Used by HIK encoder.
        THROTTLE_TRANSCODE      =   0x00001000,     // Throttle transcode for filing.
        NO_FRAME_SYNC           =   0x00004000,     // Turn off frame synching for transcode. Should be used iff backwards sync is already enabled in encoder.
        RENDER_D3D              =   0x00010000,     // Render to DX surface
        RENDER_WPF              =   0x00020000,     // Render to WPF Grid
    };

    #endregion

    #region Delegates

    /// <summary>
    /// Callback for encoded frames.
    /// </summary>
    /// <param name="nInfoLen">Length of meta data following (length of the array)</param>
    /// <param name="aEncoderInfo">Metadata describing the frame (HIK encoded header, annotations, etc)</param>
    /// <param name="nTimestamp">Timestamp of the frame in 100 nSec intervals since the beginning of the stream</param>
    /// <param name="nAbsTimestamp">Timestamp of the frame in 100 nSec intervals since the Jan 1, 1601</param>
    /// <param name="wFlags">Flags describing the frame type (SEGMENT_END, etc)</param>
    /// <param name="nEncDataLen">Length of the encoded frame</param>
    /// <param name="abEncData">Encoded frame</param>
    /// <param name="pTranscoder">Transcode session instance generating the callback</param>
    /// <param name="pOpaque">Optional user pointer for arbitrary usage</param>
    public delegate void OnEncodedFrame(int nInfoLen,
                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=0)] EncoderInfo[] aEncoderInfo,
                                        ulong nTimestamp,
                                        ulong nAbsTimestamp,
                                        uint wFlags,
                                        int nEncDataLen,
                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=5)] byte[] abEncData,
                                        IntPtr pTranscoder,
                                        IntPtr pOpaque);

    #endregion

    #region Library Wrapper

    /// <summary>
    /// Removes the runtime's unmanaged-code permission demand from these imports, so no stack walk
    /// is made on each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public class CodecManager
    {
        /// <summary>
        /// Set when Initialise completes and cleared by Shutdown; it is read and written under the
        /// type lock.
        /// </summary>
        private static bool sm_init = false;
        /// <summary>
        /// Set only after every library has loaded, and Shutdown leaves it set, so once a load
        /// succeeds, extraction and loading happen at most once per process.
        /// </summary>
        private static bool sm_initInternal = false;
        /// <summary>
        /// Folder the libraries were extracted to; null until InitInternal runs.
        /// </summary>
        private static string sm_dir = null;
        /// <summary>
        /// Null until Initialise; while it is null every logging helper drops its message.
        /// </summary>
        private static Core.Logging.IDecodersLog sm_log = null;
        /// <summary>
        /// The resource for a library is named by this prefix plus its file name.
        /// </summary>
        private static readonly string BASE_NS = "Galvoza.Core.Codecs.Unmanaged.";
        /// <summary>
        /// Files are extracted and loaded in this order, ending with CodecManager.dll, and the
        /// first failed load stops the loop at that entry.
        /// </summary>
        private static string[] DLLS = { "HikPlayM4.dll", "j2k-codec.dll", "avutil-49.dll", "avcodec-52.dll", "avformat-52.dll", "MediaLibrary.dll", "WestwoodDecoder.dll", "WestwoodEncoder.dll", "VideoRenderer.dll", "CodecManager.dll" };

        #region Loading

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a load failed.
        /// </summary>
        [DllImport("kernel32", SetLastError=true)]
        private static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// Takes no lock itself; its only caller, Initialise, holds the type lock. A failed load
        /// leaves sm_initInternal false, so the next call starts again in a new subfolder.
        /// </summary>
        private static void InitInternal()
        {
            if (sm_initInternal)
                return;

            sm_dir = Path.Combine(Path.GetTempPath(), "__csdll_store" + Path.DirectorySeparatorChar);
            DEBUG("Will extract native libraries to '{0}'", sm_dir);
            // Subfolders left by earlier runs are removed first, and a deletion that throws is
            // logged and skipped.
            if (Directory.Exists(sm_dir))
            {
                DEBUG("Cleaning up any out of date library files");
                string[] dirs = Directory.GetDirectories(sm_dir);
                foreach (string d in dirs)
                {
                    try
                    {
                        DEBUG("Attempting to remove directory {0}", d);
                        Directory.Delete(d, true);
                    }
                    catch (Exception e)
                    {
                        WARN("Failed to delete directory {0}: {1}", d, e.Message);
                    }
                }
            }
            else
            {
                INFO("Creating directory {0}", sm_dir);
                Directory.CreateDirectory(sm_dir);
            }

            // Path.GetTempFileName creates a uniquely named empty file in the temp folder, and its
            // name without extension becomes this run's subfolder, so separate processes extract
            // to separate folders.
            sm_dir = Path.Combine(sm_dir, Path.GetFileNameWithoutExtension(Path.GetTempFileName()));
            DEBUG("Temporary directory is {0}", sm_dir);
            Directory.CreateDirectory(sm_dir);

            // Extract all required modules
            Assembly a = Assembly.GetExecutingAssembly();
            // A missing resource makes s null, so Copy throws inside the try; the failure is only
            // logged here and surfaces when LoadLibrary of that file fails below.
            foreach (string lib in DLLS)
            {
                string res = BASE_NS + lib;
                INFO("Looking for native library {0}", res);
                Stream s = a.GetManifestResourceStream(res);
                try
                {
                    FileStream f = File.OpenWrite(Path.Combine(sm_dir, lib));
                    INFO("Exracting native library {0} to {1}", lib, f.Name);
                    Copy(s, f);
                    s.Close();
                    f.Close();
                }
                catch (Exception e)
                {
                    WARN("Failed to extract native library {0}: {1}", lib, e.Message);
                }
            }

            foreach (string lib in DLLS)
            {
                string libPath = Path.Combine(sm_dir, lib);
                INFO("Loading library {0} from {1}", lib, libPath);
                try
                {
                    // LoadLibrary reports failure by returning a zero handle rather than throwing,
                    // hence the explicit check.
                    IntPtr lHandle = LoadLibrary(libPath);
                    if (lHandle == IntPtr.Zero)
                    {
                        FATAL("Failed to load native libraries {0}: 0x{1}", lib, Marshal.GetLastWin32Error().ToString("X"));
                        throw new ArgumentException("Failed to load " + lib);
                    }
                }
                catch
                {
                    // This catch also receives the ArgumentException thrown just above, logs it
                    // and rethrows, so Initialise fails at the first library that would not load.
                    FATAL("Failed to load native librarie {0}: 0x{1}", lib, Marshal.GetLastWin32Error().ToString("X"));
                    throw;
                }
            }

            // Reached only if every load succeeded.
            sm_initInternal = true;
        }

        /// <summary>
        /// Copies in 64 KB chunks until Read returns 0. Flush runs even if a read or write throws;
        /// neither stream is closed here, so the caller owns both.
        /// </summary>
        public static void Copy(Stream source, Stream target)
        {
            byte[] buf = new byte[64 * 1024];
            try
            {
                int i;
                while ((i = source.Read(buf, 0, buf.Length)) > 0)
                    target.Write(buf, 0, i);
            }
            finally
            {
                target.Flush();
            }
        }

        /// <summary>
        /// Each helper reads sm_log once into a local, so the null check and the call see the same
        /// logger.
        /// </summary>
        private static void DEBUG(string fmt, params object[] args)
        {
            Core.Logging.IDecodersLog log = sm_log;
            if (log == null)
                return;
            log.Debug(fmt, args);
        }

        /// <summary>
        /// Same pattern as DEBUG at info level.
        /// </summary>
        private static void INFO(string fmt, params object[] args)
        {
            Core.Logging.IDecodersLog log = sm_log;
            if (log == null)
                return;
            log.Info(fmt, args);
        }

        /// <summary>
        /// Same pattern as DEBUG at warning level.
        /// </summary>
        private static void WARN(string fmt, params object[] args)
        {
            Core.Logging.IDecodersLog log = sm_log;
            if (log == null)
                return;
            log.Warn(fmt, args);
        }

        /// <summary>
        /// Same pattern as DEBUG at error level.
        /// </summary>
        private static void ERROR(string fmt, params object[] args)
        {
            Core.Logging.IDecodersLog log = sm_log;
            if (log == null)
                return;
            log.Error(fmt, args);
        }

        /// <summary>
        /// Same pattern as DEBUG at fatal level.
        /// </summary>
        private static void FATAL(string fmt, params object[] args)
        {
            Core.Logging.IDecodersLog log = sm_log;
            if (log == null)
                return;
            log.Fatal(fmt, args);
        }

        /// <summary>
        /// Serialised by the type lock. Only the first call, or the first after Shutdown, stores
        /// the logger and runs InitInternal, and sm_init is set only if that did not throw.
        /// </summary>
        public static void Initialise(Core.Logging.IDecodersLog log)
        {
            lock (typeof(CodecManager))
            {
                if (!sm_init)
                {
                    sm_log = log;
                    INFO("Initialising codec libraries");
                    InitInternal();
                    sm_init = true;
                }
                
                INFO("Library has been initiailised");

                try
                {
                    // Calling an import forces the runtime to bind CodecManager.dll and this
                    // export, so a library that cannot be found or lacks the entry point surfaces
                    // here as an exception rather than at first real use. The bool result is
                    // ignored.
                    ClearOSDBitmap(-1, IntPtr.Zero);
                }
                catch (Exception e)
                {
                    FATAL("Failed to call native library: {0}", e.Message);
                    throw;
                }
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// An instance property over static state, read under the same lock that Initialise and
        /// Shutdown take.
        /// </summary>
        public bool IsInit
        {
            get
            {
                bool f;
                lock (typeof(CodecManager))
                {
                    f = sm_init;
                }
                return f;
            }
        }

        #endregion

        /// <summary>
        /// Only clears sm_init: the libraries stay loaded and sm_initInternal stays set, so the
        /// next Initialise stores the new logger but skips extraction and loading.
        /// </summary>
        public static void Shutdown()
        {
            lock (typeof(CodecManager))
            {
                if (sm_init)
                {
                    sm_init = false;
                }
            }
        }
 
        #region Interop Calls
        /// <summary>
        /// Private import taking the native RECT by value; the public overload below converts a
        /// Rectangle first.
        /// </summary>
        [DllImport("CodecManager.dll")]
        private static extern bool VideoRegionZoom(int nDecoder, RECT rcViewPort);

        /// <summary>
        /// Example: Rectangle(0, 0, 320, 240) reaches native code as Left 0, Top 0, Right 320,
        /// Bottom 240.
        /// </summary>
        public static bool VideoRegionZoom(int nDecoder, Rectangle rect)
        {
            return VideoRegionZoom(nDecoder, new RECT(rect));
        }
        [DllImport("CodecManager.dll")]
        private static extern void ClrVideoRegionZoom(int nDecoder);

        /// <summary>
        /// Public name for the native ClrVideoRegionZoom export.
        /// </summary>
        public static void ClearVideoRegionZoom(int nDecoder)
        {
            ClrVideoRegionZoom(nDecoder);
        }

        /// <summary>
        /// With no CallingConvention given, these imports use the platform default, Winapi, which
        /// is stdcall on 32-bit Windows. SizeParamIndex counts parameters from zero, so 6 names
        /// nEncLen, which should equal aEncInfo.Length.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateEncoder(int nMediaFamilyType, int nMediaMinorType, int nMediaMajorType,
                                               int width, int height,
                                               [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=6)] EncoderInfo[] aEncInfo,
                                               uint nEncLen
                                               );

        /// <summary>
        /// Indices 9 and 11 name nDecLen and nEncLen. A bool parameter or return value is
        /// marshalled as a four-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateTranscoder(int nMediaFamilyTypeIn, int nMediaMinorTypeIn, int nMediaMajorTypeIn,
                                                  int nMediaFamilyTypeOut, int nMediaMinorTypeOut, int nMediaMajorTypeOut,
                                                  int width, int height,
                                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=9)] DecoderInfo[] aDecInfo,
                                                  uint nDecLen,
                                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=11)] EncoderInfo[] aEncInfo,
                                                  uint nEncLen,
                                                  bool fNormaliseRes,
                                                  uint wFlags
                                                  );

        /// <summary>
        /// Like CreateTranscoder plus a callback. Native code gets a function pointer that stays
        /// valid only while the delegate object is reachable, so the caller must hold a reference
        /// to pfnEncodedFrame for as long as the transcoder can call it.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateTranscoderEx(int nMediaFamilyTypeIn, int nMediaMinorTypeIn, int nMediaMajorTypeIn,
                                                  int nMediaFamilyTypeOut, int nMediaMinorTypeOut, int nMediaMajorTypeOut,
                                                  int width, int height,
                                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] DecoderInfo[] aDecInfo,
                                                  uint nDecLen,
                                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] EncoderInfo[] aEncInfo,
                                                  uint nEncLen,
                                                  bool fNormaliseRes,
                                                  OnEncodedFrame pfnEncodedFrame,
                                                  uint wFlags
                                                  );

        /// <summary>
        /// Indices 7 and 9 name nDecLen and nEncLen; strFileName is passed as an Ansi string and
        /// pUser as an untouched pointer. The callback follows the same lifetime rule as in
        /// CreateTranscoderEx.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateEncodedFile(int nMediaFamilyTypeIn, int nMediaMinorTypeIn, int nMediaMajorTypeIn,
                                                   int nFileType,
                                                   int nEncodeWidth, int nEncodeHeight,
                                                   [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=7)]DecoderInfo[] aDecoderInfo, int nDecLen,
                                                   [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=9)]EncoderInfo[] aEncoderInfo, int nEncLen,
                                                   uint wFlags,
                                                   string strFileName,
                                                   OnEncodedFrame pfnEncodedFrame, IntPtr pUser);


        /// <summary>
        /// Each of the four arrays is followed by its count, at indices 10, 12, 14 and 16.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateEncodedFileWithAudio(  int nVidMediaFamilyTypeIn, int nVidMediaMinorTypeIn, int nVidStreamID,
                                                              int nAudMediaFamilyTypeIn, int nAudMediaMinorTypeIn, int nAudStreamID,
                                                              int nFileType,
                                                              int nEncodeWidth, int nEncodeHeight,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 10)]DecoderInfo[] aVidDecoderInfo, int nVidDecLen,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 12)]EncoderInfo[] aVidEncoderInfo, int nVidEncLen,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 14)]DecoderInfo[] aAudDecoderInfo, int nAudDecLen,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 16)]EncoderInfo[] aAudEncoderInfo, int nAudEncLen,
                                                              uint wFlags,
                                                              string strFileName);

        /// <summary>
        /// nOffset and length select a slice of data. The byte array is pinned only for the
        /// duration of the call, and the two out values come back as raw addresses for the caller
        /// to read through Marshal.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool DecodeEncodedData(int nDecoder,
                                                    byte[] data,
                                                    int nOffset,
                                                    int length,
                                                    ulong timestamp,
                                                    uint wFlags,
                                                    float fSpeed,
                                                    bool fResync,
                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=9)] DecoderInfo[] aVidDecoderInfo,
                                                    int nVidDecLen,
                                                    [Out] out IntPtr ppRenderStats,
                                                    [Out] out IntPtr ppDecoderStats);

        /// <summary>
        /// Takes an address instead of an array, so the caller must keep that memory valid and
        /// unmoved during the call.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool DecodeEncodedDataEx(int nDecoder,
                                                              IntPtr abData,
                                                              int nOffset,
                                                              int length,
                                                              ulong timestamp,
                                                              uint wFlags,
                                                              float fSpeed,
                                                              bool fResync,
                                                              [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] DecoderInfo[] aVidDecoderInfo,
                                                              int nVidDecLen,
                                                              [Out] out IntPtr ppRenderStats,
                                                              [Out] out IntPtr ppDecoderStats);

        /// <summary>
        /// Results come back only through the out parameters: the encoded bytes as a pointer with
        /// pnEncLen, the encoder info as a pointer with pnInfoLen, both for the caller to copy out
        /// through Marshal.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool TranscodeMediaData(int nTranscoder, byte[] abData, int nOffset, int nDataLen, int nStreamID, ulong nTimestamp, uint dwFlags,
                                                      out IntPtr ppEncodedBitStream, out int pnEncLen, out uint pwFlags, out ulong pnTimestamp,
                                                      out IntPtr ppEncoderInfo, out int pnInfoLen);
        /// <summary>
        /// Same as TranscodeMediaData but also carries decoder parameters, with their count at
        /// index 8.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool TranscodeMediaDataEx(int nTranscoder, 
                                                       byte[] abData, 
                                                       int nOffset, 
                                                       int nDataLen, 
                                                       int nStreamID, 
                                                       ulong nTimestamp, 
                                                       uint dwFlags,
                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] DecoderInfo[] aVidDecoderInfo,
                                                       int nVidDecLen,
                                                       out IntPtr ppEncodedBitStream, out int pnEncLen, out uint pwFlags, out ulong pnTimestamp,
                                                       out IntPtr ppEncoderInfo, out int pnInfoLen);

        /// <summary>
        /// Takes raw sample memory by address along with its sizes and nPitch; its outputs have the
        /// same shape as TranscodeMediaData's.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool EncodeSampleData(int nNode, IntPtr abData, int nOffset, int nDataLen, int nSampleWidth, int nSampleHeight, int nWidth, int nHeight, int nPitch, int nStreamID, ulong nTimestamp, uint wFlags, out IntPtr ppEncodedBitStream, out int pnEncLen, out uint pwFlags, out ulong pnTimestamp, out IntPtr ppEncoderInfo, out int pnInfoLen);

        [DllImport("CodecManager.dll")]
        public static extern bool SetSampleFormat(int nNode, int nBpp, uint nColourSpace, uint nFourCC);

        /// <summary>
        /// Returns a pointer and a count through the out parameters, to be read through Marshal.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool Start(int nNode, int wFlags, out IntPtr ppCodecInfo, out int pnInfoLen);

        [DllImport("CodecManager.dll")]
        public static extern bool Stop(int nNode);

        [DllImport("CodecManager.dll")]
        public static extern bool DisposeMediaNode(int nNode);

        /// <summary>
        /// Index 9 names nSize. pfnResolution follows the same lifetime rule as the encoded-frame
        /// callback.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateDecoderEx(int nMediaFamilyType, int nMediaMinorType, int nMediaMajorType,
                                                 int width, int height,
                                                 uint argbBackground,
                                                 OnResolutionChange pfnResolution,     
                                                 IntPtr handle,
                                                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=9)] DecoderInfo[] data,
                                                 uint nSize,
                                                 bool fThrottle,
                                                 uint wFlags
                                            );

        /// <summary>
        /// Same as CreateDecoderEx without the parameter array.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateDecoder(int nMediaFamilyType, int nMediaMinorType, int nMediaMajorType,
                                               int width, int height,
                                               uint argbBackground,
                                               OnResolutionChange pfnResolution,
                                               IntPtr handle,
                                               bool fThrottle,
                                               uint wFlags
                                              );

        /// <summary>
        /// Indices 6 and 8 name nDecLen and nRenderLen; both callbacks must stay referenced while
        /// the session exists.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int CreateWpfVideoSession(int nMediaFamilyType, int nMediaMinorType, int nMediaMajorType, OnResolutionChange pfnResolution, OnSceneEvent pfnSceneEvent,
                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=6)] DecoderInfo[] aDecInfo, uint nDecLen,
                                                       [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=8)] RenderInfo[] aRenderInfo, uint nRenderLen,
                                                       uint wFlags);

        [DllImport("CodecManager.dll")]
        public static extern bool ClearWindow(int nDecoder);

        [DllImport("CodecManager.dll")]
        public static extern void ResetTime(int nDecoder);

        [DllImport("CodecManager.dll")]
        public static extern bool SetWindow(int nDecoder, IntPtr handle);

        [DllImport("CodecManager.dll")]
        public static extern bool Resync(int nDecoder);

        [DllImport("CodecManager.dll")]
        public static extern bool ThrottleSet(int nDecoder, bool fThrottle);

        #region OSD Calls

        /// <summary>
        /// UMPOINT is passed by value.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern bool SetOSDBitmap(int nDecoder, IntPtr hBitmap,  IntPtr hReplaceHandle, int nAnchorPoint, UMPOINT ptOffset, bool fScale);

        [DllImport("CodecManager.dll")]
        public static extern bool DeleteBitmap(int nDecoder, IntPtr hBitmap);

        [DllImport("CodecManager.dll")]
        public static extern bool ClearOSDBitmap(int nDecoder, IntPtr hBitmap); // if bitmap is null, clear all

        [DllImport("CodecManager.dll")]
        public static extern IntPtr CaptureScreen(int nDecoder);

        [DllImport("CodecManager.dll")]
        public static extern void OnRedraw(int nDecoder);

        #endregion

        #region File Encode/Decoder

        /// <summary>
        /// strFileName is passed as Ansi; the OnEncodedFrameRead callback follows the same lifetime
        /// rule as the other callbacks.
        /// </summary>
        [DllImport("CodecManager.dll")]
        public static extern int OpenEncodedFile(
            string strFileName,
            int nFileType,
            int nMediaMajorType,
            long nStartTimeOffset,
            bool fThrottle,
            OnEncodedFrameRead pfnEncodedFrame,
            uint wFlags);

        #endregion

        #endregion
    }

    #endregion
}
