namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Constants that define the ILV message types the core knows about.
    /// These constants map directly to the DSR message types.
    /// </summary>
    public enum KTMsgType : ushort {
        /// <summary>
        /// Members are not in numeric order. Most replies equal their request value plus 25600. For
        /// example, CAMERA_TITLE_REQUEST 1 pairs with reply 25601, and OPEN_A_VIDEO_STREAM 4096
        /// pairs with reply 29696.
        /// </summary>
        MSG_UNKNOWN = 0,
        CONNECTION_REQUEST = 1280,
        CONNECTION_REQUEST_REPLY = 26880,
        SET_MULTISCREEN_DISPLAY_MASK = 260,
        BANDWIDTH_SETTING_REQUEST = 7,
        BANDWIDTH_SETTING_REPLY = 25607,
        POSITION_READ_POINTER_REQUEST = 262,
        SET_IMAGE_QUALITY = 261,
        SEND_NEXT_WAVELET = 256,
        SEND_PREV_WAVELET = 257,
        CAMERA_TITLE_REQUEST = 1,
        CAMERA_TITLE_REPLY = 25601,
        OPEN_A_VIDEO_STREAM = 4096,
        SET_ASYNC_MESSAGE_MASK = 4104,
        VIDEO_STREAM_CONTROL = 4098,
        OPEN_A_VIDEO_STREAM_REPLY = 29696,
        VIDEO_STREAM_CONTROL_REPLY = 29698,
        SET_ASYNC_MESSAGE_MASK_REPLY = 29704,
        ASYNC_VSR_MESSAGE = 29796,
        STREAM_SOURCE_SELECT_REPLY = 29702,
        REQUEST_INPUT_PINS = 4108,
        STREAM_SOURCE_SELECT = 4102,
        PTZ_GENERAL = 1792,
        PTZ_MOUSETRAK = 1793,
        ENTER_LIVELOOKIN_MODE = 2,
        LEAVE_LIVELOOKIN_MODE = 3,
        REQUEST_ALARM_HISTORY = 1536,
        MULTI_VOLUME_INFO_REQ = 2560,
        /// <summary>
        /// MULTI_VOLUME_MINIHEADER_REPLY breaks the plus-25600 pattern: it is 25600 itself, not
        /// 2564 + 25600.
        /// </summary>
        MULTI_VOLUME_MINIHEADER_REQ = 2564,
        SEARCH_BLOCK_REQUEST = 4,
        MULTI_VOLUME_INFO_REPLY = 28160,
        /// <summary>
        /// 25600 is also the offset used by the other replies, so it cannot be told apart from
        /// "offset only".
        /// </summary>
        MULTI_VOLUME_MINIHEADER_REPLY = 25600,
        MULTI_VOLUME_SEND_2MB_BLOCK = 2562,
        MULTI_VOLUME_DATA_2MB = 25957,
        MULTI_VOLUME_DATA_2MB_EX = 25958,
        KEEPALIVE_MESSAGE = 4113,
        KEEPALIVE_REPLY = 29713,
        SEND_BLOCK_REQUEST = 4099,
        BLOCK_REPLY = 29699,
        /// <summary>
        /// Pseudo-messages a session handles itself; they are never sent, so their codes lie
        /// outside the unit's message codes.
        /// </summary>
        KMT_PRIVATE_SETALERT = 0xFF01,
        KMT_PRIVATE_SETASYNCMESSAGE = 0xFF02,
        KMT_PRIVATE_TIMEOUT = 0xFF03
    }
}
