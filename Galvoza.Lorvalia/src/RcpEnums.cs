namespace Galvoza.Lorvalia
{
    // The RCP+ codes of the members below come from the protocol's specification, which is not
    // part of this code base. Only what the message classes themselves fix is given a value:
    // the size of each field (the header and descriptor layouts), REQUEST = 0 (request classes
    // are keyed without action bits), the way RCP_MESS_TYPE is built from tag, action and write
    // flag (LorvaliaMessageInfo.DecodeMessageHeader) and a zero RCP_RESULT meaning a refused
    // registration (LorvaliaTcpConnection). All other members are simply numbered in order; both
    // ends built from these classes agree on them, but they are not the device's codes.

    /// <summary>
    /// Message tag, the 16-bit field at offset 4 of the RCP+ header. Every tag that a message
    /// class uses must be defined, or its messages are dropped on receipt.
    /// </summary>
    public enum RCP_MESS_TAG : ushort
    {
        NULL,
        REGISTER,
        SOFTWARE_VER,
        HADRWARE_VER,
        UNIT_NAME,
        UNIT_ID,
        PASSWORD,
        MONITOR_NAME,
        CAPS_LIST,
        CONNECT_PRIM,
        DISCONNECT_PRIM,
        CONNECT_TO,
        FAST_UPDATE,
        KEEPALIVE,
        TIMEOUT_WARNING,
        LAYOUT_CHANGE,
        LAYOUT_CONFIGS,
        BICOM_COMMAND,
        TRANSDATA,
        ST_INPUT_PIN,
        ST_OUTPUT_RELAY,
        ST_MOTION_ALARM,
        ST_VIDEO_ALARM,
        RELAY_SWITCH,
        LED_BLINKING,
        BOARD_RESET,
        AUDIO_G711,
        MPEG4_CURR_PARAMS,
        MPEG4_NAME,
        MPEG4_BW_KBPS,
        MPEG4_IFRAME_DIST,
        MPEG4_FRAME_SKIP,
        MPEG4_RESOLUTION,
        MPEG4_IFRAME_QUANT,
        MPEG4_PFRAME_QUANT
    }

    /// <summary>
    /// Action byte at offset 8 of the header.
    /// </summary>
    public enum RCP_ACTION : byte
    {
        REQUEST = 0,
        REPLY,
        MESSAGE,
        ERROR
    }

    /// <summary>
    /// Key of a message class: the tag in the low 16 bits, the action from bit 16 and the write
    /// flag at bit 24, as LorvaliaMessageInfo.DecodeMessageHeader builds it from a header.
    /// </summary>
    public enum RCP_MESS_TYPE : uint
    {
        NULL = RCP_MESS_TAG.NULL,
        REGISTER = RCP_MESS_TAG.REGISTER,
        SOFTWARE_VER = RCP_MESS_TAG.SOFTWARE_VER,
        HARDWARE_VER = RCP_MESS_TAG.HADRWARE_VER,
        UNIT_NAME = RCP_MESS_TAG.UNIT_NAME,
        UNIT_ID = RCP_MESS_TAG.UNIT_ID,
        PASSWORD = RCP_MESS_TAG.PASSWORD,
        MONITOR_NAME = RCP_MESS_TAG.MONITOR_NAME,
        CAPS_LIST = RCP_MESS_TAG.CAPS_LIST,
        CONNECT_PRIM = RCP_MESS_TAG.CONNECT_PRIM,
        DISCONNECT_PRIM = RCP_MESS_TAG.DISCONNECT_PRIM,
        CONNECT_TO = RCP_MESS_TAG.CONNECT_TO,
        FAST_UPDATE = RCP_MESS_TAG.FAST_UPDATE,
        KEEPALIVE = RCP_MESS_TAG.KEEPALIVE,
        TIMEOUT_WARNING = RCP_MESS_TAG.TIMEOUT_WARNING,
        LAYOUT_CHANGE = RCP_MESS_TAG.LAYOUT_CHANGE,
        LAYOUT_CONFIGS = RCP_MESS_TAG.LAYOUT_CONFIGS,
        BICOM_COMMAND = RCP_MESS_TAG.BICOM_COMMAND,
        TRANSDATA = RCP_MESS_TAG.TRANSDATA,
        ST_INPUT_PIN = RCP_MESS_TAG.ST_INPUT_PIN,
        ST_OUTPUT_RELAY = RCP_MESS_TAG.ST_OUTPUT_RELAY,
        ST_MOTION_ALARM = RCP_MESS_TAG.ST_MOTION_ALARM,
        ST_VIDEO_ALARM = RCP_MESS_TAG.ST_VIDEO_ALARM,
        RELAY_SWITCH = RCP_MESS_TAG.RELAY_SWITCH,
        LED_BLINKING = RCP_MESS_TAG.LED_BLINKING,
        BOARD_RESET = RCP_MESS_TAG.BOARD_RESET,
        AUDIO_G711 = RCP_MESS_TAG.AUDIO_G711,
        MPEG4_CURR_PARAMS = RCP_MESS_TAG.MPEG4_CURR_PARAMS,
        MPEG4_NAME = RCP_MESS_TAG.MPEG4_NAME,
        MPEG4_BW_KBPS = RCP_MESS_TAG.MPEG4_BW_KBPS,
        MPEG4_IFRAME_DIST = RCP_MESS_TAG.MPEG4_IFRAME_DIST,
        MPEG4_FRAME_SKIP = RCP_MESS_TAG.MPEG4_FRAME_SKIP,
        MPEG4_RESOLUTION = RCP_MESS_TAG.MPEG4_RESOLUTION,
        MPEG4_IFRAME_QUANT = RCP_MESS_TAG.MPEG4_IFRAME_QUANT,
        MPEG4_PFRAME_QUANT = RCP_MESS_TAG.MPEG4_PFRAME_QUANT,
        REPLY = (uint)RCP_ACTION.REPLY << 16,
        MESSAGE = (uint)RCP_ACTION.MESSAGE << 16,
        ERROR = (uint)RCP_ACTION.ERROR << 16,
        WRITE = 1u << 24
    }

    /// <summary>
    /// Payload data type, the byte at offset 6 of the header.
    /// </summary>
    public enum RCP_DATA_TYPE : byte
    {
        VOID,
        T_OCTET,
        T_DWORD,
        P_OCTET,
        P_STRING
    }

    /// <summary>
    /// Registration type of a REGISTER request (one byte).
    /// </summary>
    public enum RCP_REGISTER_TYPE : byte
    {
        NORMAL
    }

    /// <summary>
    /// Password encryption of a REGISTER request (one byte).
    /// </summary>
    public enum RCP_ENCRYPTION : byte
    {
        PLAIN_TEXT
    }

    /// <summary>
    /// Result of a REGISTER reply (one byte); zero is a refusal.
    /// </summary>
    public enum RCP_RESULT : byte
    {
        FAILURE = 0,
        SUCCESS
    }

    /// <summary>
    /// Error code byte of an error reply.
    /// </summary>
    public enum RCP_ERROR_CODE : byte
    {
    }

    /// <summary>
    /// Media descriptor fields: RcpMediaDesc is 32 bytes, so method, media, status and protocol
    /// take one byte and coding and resolution two.
    /// </summary>
    public enum RCP_METHOD : byte
    {
        GET,
        PUT
    }

    public enum RCP_MEDIA : byte
    {
        VIDEO,
        AUDIO
    }

    public enum RCP_STATUS : byte
    {
        SUCCESS
    }

    public enum RCP_MEP : byte
    {
        RTP_UDP,
        RTP_TCP
    }

    public enum RCP_MEDIA_ENCODING : ushort
    {
        MPEG2V,
        H263,
        MPEG4,
        G711
    }

    public enum RCP_MEDIA_RESOLUTION : ushort
    {
        RES_ANY
    }
}
