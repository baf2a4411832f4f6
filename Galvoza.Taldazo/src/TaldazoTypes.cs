/*
 * Declares the numeric codes of a binary control and media protocol: result codes, command and
 * media codes, session states, and bit masks for video formats, recording types and device events.
 * Command and media codes are built by OR-ing three parts: a type value in the top byte, a group
 * bit at 0x00010000, and a command number in the low 16 bits.
 */
using System;

namespace Galvoza.Taldazo
{
    public enum CMS_RESULTS : ushort
    {
        OK = 0,
        FAILED = 1,
        CCODE_INVALID = 2,
        USER_INVALID = 3,
        PWD_INVALID = 4,
    }

    [Flags]
    public enum CMS_COMMANDCODE : uint
    {
        /// <summary>
        /// NONE sets every bit, so it cannot collide with REQ_RSP_LOGIN, which is zero;
        /// CCODE_TYPE_REQ and GROUP0 are also zero, so those three names share one value.
        /// </summary>
        NONE = 0xFFFFFFFF,
        REQ_RSP_LOGIN = 0x00,
        REQ_RSP_PTZ = 0x32,
        REQ_RSP_SYSTEM = 0x64,
        REQ_RSP_NETWORK = 0xC8,
        REQ_RSP_DB = 0xFA,
        REQ_RSP_BACKUP = 0x12C,
        REQ_RSP_USER = 0x15E,
        REQ_RSP_SETUP = 0x190,
        REQ_RSP_DRIVER = 0x1C2,
        REQ_RSP_POS = 0x1F4,
        REQ_RSP_EVENT = 0x226,
        /// <summary>
        /// Each ASK_ANS code is its REQ_RSP code plus 0x3E8 (1000): PTZ goes from 0x32 (50) to
        /// 0x41A (1050), and DB from 0xFA (250) to 0x4E2 (1250).
        /// </summary>
        ASK_ANS_LOGIN = 0x3E8,
        ASK_ANS_PTZ = 0x41A,
        ASK_ANS_SYSTEM = 0x44C,
        ASK_ANS_NETWORK = 0x4B0,
        ASK_ANS_DB = 0x4E2,
        ASK_ANS_BACKUP = 0x514,
        ASK_ANS_USER = 0x546,
        ASK_ANS_SETUP = 0x578,
        ASK_ANS_DRIVER = 0x5AA,
        ASK_ANS_POS = 0x5DC,
        ASK_ANS_EVENT = 0x60E,
        CCODE_TYPE_REQ = 0x00000000,
        /// <summary>
        /// A full code ORs the parts together, e.g. a DB response in group 1 is 0x01000000 |
        /// 0x00010000 | 0xFA = 0x010100FA.
        /// </summary>
        CCODE_TYPE_RSP = 0x01000000,
        CCODE_TYPE_ASK = 0x08000000,
        CCODE_TYPE_ANS = 0x09000000,
        GROUP0 = 0x00000000,
        GROUP1 = 0x00010000,
    }

    [Flags]
    public enum CMS_MEDIACODE : uint
    {
        /// <summary>
        /// As in the command codes, NONE is all ones, while CONNECT, TYPE_REQ and GROUP0 all share
        /// the value zero.
        /// </summary>
        NONE = 0xFFFFFFFF,
        CONNECT = 0x00,
        START_STREAM = 0x03,
        STOP_STREAM = 0x04,
        STEP_STREAM = 0x06,
        GOTO_STREAM = 0x07,
        /// <summary>
        /// STREAM (0x05) sits numerically between the stop and step numbers; only this enum has an
        /// event type, 0x0A000000.
        /// </summary>
        STREAM = 0x05,
        TYPE_REQ = 0x00000000,
        TYPE_RSP = 0x01000000,
        TYPE_ASK = 0x08000000,
        TYPE_ANS = 0x09000000,
        TYPE_EVENT = 0x0A000000,
        GROUP0 = 0x00000000,
        GROUP1 = 0x00010000,
    }

    /// <summary>
    /// Command numbers (CCCommand, the low 16 bits of the code) of the requests a source sends;
    /// pending requests are keyed by them and the responses carry the same number.
    /// </summary>
    public enum CMS_CCOMMAND : uint
    {
        CONNECT = CMS_MEDIACODE.CONNECT,
        START = CMS_MEDIACODE.START_STREAM,
        STEP = CMS_MEDIACODE.STEP_STREAM,
        GOTO = CMS_MEDIACODE.GOTO_STREAM,
        GET_TIMELINE = CMS_COMMANDCODE.REQ_RSP_DB,
        /// <summary>
        /// 0xFA + 1 gives 0xFB (251), the number right after the timeline query.
        /// </summary>
        GET_RECORDED_DAY = CMS_COMMANDCODE.REQ_RSP_DB + 1,
    }

    /// <summary>
    /// Command numbers of the responses that drive the session state: LOGIN also answers the
    /// connect, CONTROL the stream start, PLAY the goto and SETDIRECTION the step.
    /// </summary>
    public enum CCDM_COMMAND : uint
    {
        CCDM_COMMAND_LOGIN = CMS_COMMANDCODE.REQ_RSP_LOGIN,
        CCDM_COMMAND_CONTROL = CMS_MEDIACODE.START_STREAM,
        CCDM_COMMAND_STOP = CMS_MEDIACODE.STOP_STREAM,
        CCDM_COMMAND_SETDIRECTION = CMS_MEDIACODE.STEP_STREAM,
        CCDM_COMMAND_PLAY = CMS_MEDIACODE.GOTO_STREAM,
        CCDM_COMMAND_GET_TIMELINE = CMS_COMMANDCODE.REQ_RSP_DB,
        CCDM_COMMAND_GET_RECORDEDDAY = CMS_COMMANDCODE.REQ_RSP_DB + 1,
    }

    /// <summary>
    /// Type byte of a control code (CCType).
    /// </summary>
    public enum CC_TYPE : uint
    {
        /// <summary>
        /// The value fills the top byte, so shifting a code right by 24 yields 1 for a response.
        /// </summary>
        CCDM_TYPE_RESPONSE = CMS_COMMANDCODE.CCODE_TYPE_RSP,
    }

    /// <summary>
    /// Signature byte that opens a message header.
    /// </summary>
    public enum CMS_SIGCODE : byte
    {
        SET_ASK_FLAG = 0xBF,
    }

    [Flags]
    public enum CMS_VIDCOLORFMT : ushort
    {
        NONE = 0x0000,
        YUV422_YUYV = 0x1000,
    }

    [Flags]
    public enum CMS_VIDFRMT : ushort
    {
        NONE = 0x0000,
        /// <summary>
        /// The low nibble holds a size number rather than separate bits: HD1 (3) equals QCIF | CIF,
        /// so a flag test for CIF also passes for HD1.
        /// </summary>
        QCIF = 0x0001,
        CIF = 0x0002,
        HD1 = 0x0003,
        D1 = 0x0004,
        BT656 = 0x0010,
        SQPXL = 0x0020,
        /// <summary>
        /// NTSC and PAL occupy a separate byte from the size number, so one value can carry both,
        /// e.g. D1 | PAL = 0x0204.
        /// </summary>
        NTSC = 0x0100,
        PAL = 0x0200,
        VAR = 0x1000,
    }

    public enum CMS_RECTYPE : uint
    {
        /// <summary>
        /// Each member is one bit, but the enum lacks [Flags], so a combination of members prints
        /// as a bare number.
        /// </summary>
        NONE = 0x00000000,
        NORMAL = 0x00000001,
        MOTION = 0x00000002,
        ALARM = 0x00000004,
        VIDEOLOSS = 0x00000008,
        INSTANT = 0x00000010,
        POS = 0x00000020,
        ATM = 0x00000040,
        OBJ_WATCH = 0x00000080,
        PREALARM = 0x00000100,
        AUDIO = 0x00000200,
        SKIP = 0x00000400,
    }

    public enum CMS_STRMSTATE : uint
    {
        CLOSED = 0x00,
        STOPPED = 0x01,
        STARTED = 0x02,
        CONTINUE = 0x03,
    }

    public enum CMS_STRMDIR : uint
    {
        BACKWARD = 0x00,
        FORWARD = 0x01,
    }

    public enum CMS_STYPE : uint
    {
        NONE = 0x00,
        LIVE = 0x01,
        QUERY = 0x02,
        BACKUP = 0x03,
    }

    public enum CMS_DEV_MODEL : ushort
    {
        /// <summary>
        /// Models are single bits from 0x01 to 0x20, so several models can be held in one mask.
        /// </summary>
        UNKNOWN = 0x00,
        PC_ND1008 = 0x01,
        PC_ND1016 = 0x02,
        PC_ND2008 = 0x04,
        PC_ND2016 = 0x08,
        PC_ND3016 = 0x10,
        PC_ND3032 = 0x20,
    }

    public enum NDEVENT : uint
    {
        /// <summary>
        /// Like the recording types, each event is a distinct bit without the [Flags] attribute.
        /// </summary>
        MOTION = 0x00000001,
        ALARMIN = 0x00000002,
        OBJWCH = 0x00000004,
        POS = 0x00000008,
        ATM = 0x00000010,
        VIDEOLOSS = 0x00000020,
        STGFULL = 0x00000040,
    }

    public enum LGRMsgType : byte
    {
        LGR_UNKNOWN = 0,
        LGR_CONTROL = 1,
        LGR_MEDIADATA = 2,
    }

    public enum TaldazoSessionState : int
    {
        IDLE = 0,
        AUTHENTICATING = 1,
        AUTHENTICATED = 2,
        CONNECTING = 3,
        CONNECTED = 4,
        STREAMING = 5,
        STOPPED = 6,
        PAUSED = 7,
    }
}
