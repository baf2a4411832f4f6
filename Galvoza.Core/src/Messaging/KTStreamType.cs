namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Stream types that the DSR knows about
    /// </summary>
    public enum KTStreamType : byte {
        /// <summary>
        /// The tens digit groups the transport and mode (1x UDP playback, 2x TCP playback, 3x UDP
        /// live, 4x TCP live); the units digit picks the variant.
        /// </summary>
        CUSTOM_MP4PS_UDP_PLAYBACK = 11,
        CUSTOM_MP4PS_TCP_PLAYBACK = 21,
        CUSTOM_MP4PS_TCP_PLAYBACK_REVERSE = 22,
        CUSTOM_MP4PS_UDP_LIVE = 30,
        CUSTOM_MP4PS_TCP_LIVE = 40,
        CUSTOM_MP4PS_TCP_LIVE_REVERSE = 42,
        CUSTOM_MP4PS_TCP_SLOW_PLAY_REVERSE = 53,
    }
}
