namespace Galvoza.Core.Access {

  /// <summary>
  /// Access data field class.
  /// </summary>
  public sealed class Access {

    /// <summary>
    /// Access event fields class.
    /// </summary>
    public sealed class EVENTS {

      //////////////////////////////////
      // Standard events
      ///

      /// <summary>
      /// A recording session has ended.
      /// </summary>
      public const string REC_END = "endofrec";

      /// <summary>
      /// A recording has started another chunk.
      /// </summary>
      public const string REC_CHUNK = "newrecchunk";

      /// <summary>
      /// Prevents instantiation.
      /// </summary>
      private EVENTS() {
      }
    }

    /// <summary>
    /// Access general message field class.
    /// </summary>
    public sealed class GEN_PARAMS {
      public const string ACCESS = "accesslayer";
      public const string TARGET = "target";
      public const string LCL_TARGET = "localtarget";
      public const string RESULT = "result";
      public const string ERRMSG = "errmessage";
      public const string ERRCODE = "errcode";
      public const string CONTEXT = "context";
      public const string OBJECT = "object";
      public const string FORCE = "force";
      public const string SOURCE = "source";
      public const string TIMESTAMP_UTC = "utctimestamp";

      /// <summary>
      /// Prevents instantiation.
      /// </summary>
      private GEN_PARAMS() {
      }
    }

    /// <summary>
    /// Media info fields class.
    /// </summary>
    public sealed class MEDIA_PARAMS {
      public const string BITRATE = "bitrate";
      public const string FRAMERATE = "framerate";
      public const string RESOLUTION = "resolution";

      /// <summary>
      /// Prevents instantiation.
      /// </summary>
      private MEDIA_PARAMS() {
      }
    }

    /// <summary>
    /// Recording operation fields class.
    /// </summary>
    public sealed class REC_PARAMS {
      public const string STMETADATA = "startmetadata";
      public const string ENDMETADATA = "endmetadata";
      public const string ADDMETADATA = "metadatatoadd";
      public const string RECDIRPATH = "recdirpath";
      public const string RECFILE = "recordingfile";
      public const string CHUNKLEN = "chunklen";
      public const string CHUNKSPAN = "chunkduration";
      public const string CHUNKCOUNT = "chunkcount";
      public const string RECID = "recordid";
      public const string PLAYID = "playbackid";
      public const string PLAYSPEED = "playbackspeed";
      public const string FRAME_SKIP = "skippedframes";
      public const string REC_START_UTC = "recstarttime";
      public const string LONG_FRAME_LEN_MS = "longframelength";

      /// <summary>
      /// Prevents instantiation.
      /// </summary>
      private REC_PARAMS() {
      }
    }

    /// <summary>
    /// String constant results that are passed in result fields.
    /// </summary>
    public sealed class STRVALUES {
      public const string SUCCESS = "success";
      public const string FAILURE = "failure";

      /// <summary>
      /// Allow instantiation - not a static class!
      /// </summary>
      public STRVALUES () {
      }
    }

    /// <summary>
    /// Constant messages that are sent in error code fields.
    /// </summary>
    public sealed class ERRMSGS {
      public const string SUCCESS = "Success";
      public const string GEN_ERROR = "General failure";
      public const string GEN_BAD_PARAM = "Bad or missing parameter";
      public const string RTE_ERROR = "General router error";
      public const string RTE_NOROUTE = "Cannot route command";
      public const string RTE_NOTRG = "No control target";
      public const string RTE_BADTRG = "Invalid control target";
      public const string RTE_TMO = "Control router timeout";
      public const string ACC_NOHDLR = "No access handler for command";
      public const string ACC_TMO = "Access comms timeout";
      public const string ACC_ERROR = "General access failure";
      public const string ACC_NODEV = "No access device";
      public const string ACC_NOCHAN ="No access channel found";
      public const string REC_NOSUCHSESS = "Session not found";

      /// <summary>
      /// Prevents instantiation.
      /// </summary>
      private ERRMSGS() {
      }
    }

    /// <summary>
    /// Access error code class.
    /// </summary>
    /// <remarks>
    /// Do not alter the values of these codes.
    /// </remarks>
    public enum ERRCODES : long {
      SUCCESS = 0L,
      /// <summary>
      /// -4096.
      /// </summary>
      GEN_ERROR = -(1L << 12),
      /// <summary>
      /// -4097. This is the only family stepping by 1.
      /// </summary>
      GEN_BAD_PARAM = GEN_ERROR - 1,

      RTE_ERROR = -(1L << 13),
      /// <summary>
      /// -8208. Router codes go down in steps of 16: -8208, -8224, -8240, -8256.
      /// </summary>
      RTE_NOROUTE = RTE_ERROR - 16,
      RTE_NOTRG = RTE_NOROUTE - 16,
      RTE_BADTRG = RTE_NOTRG - 16,
      RTE_TMO = RTE_BADTRG - 16,

      /// <summary>
      /// -12288. Access codes follow at -12304, -12320, -12336, -12352.
      /// </summary>
      ACC_ERROR = -((1L << 13) + (1L << 12)),
      ACC_NOHDLR = ACC_ERROR - 16,
      ACC_TMO = ACC_NOHDLR - 16,
      ACC_NODEV = ACC_TMO - 16,
      ACC_NOCHAN = ACC_NODEV - 16,

      /// <summary>
      /// -(16384 + 16) = -16400.
      /// </summary>
      REC_NOSUCHSESS = -((1L << 14) + 16),
    }
  }
}
