namespace Galvoza.Shared
{
    //
    // Space used for rects and points etc.
    //
    public enum AnchorPoint { ANCHPT_TOPLEFT, ANCHPT_BOTTOMLEFT, ANCHPT_TOPRIGHT, ANCHPT_BOTTOMRIGHT, ANCHPT_CENTRE, ANCHPT_BOTTOMCENTRE, ANCHPT_TOPCENTRE, ANCHPT_LEFTCENTRE, ANCHPT_RIGHTCENTRE,
        /// <summary>
        /// Caller spellings of the anchors above.
        /// </summary>
        TopLeft = ANCHPT_TOPLEFT, BottomLeft = ANCHPT_BOTTOMLEFT, TopRight = ANCHPT_TOPRIGHT, BottomRight = ANCHPT_BOTTOMRIGHT, Centre = ANCHPT_CENTRE,
        BottomCentre = ANCHPT_BOTTOMCENTRE, TopCentre = ANCHPT_TOPCENTRE, LeftCentre = ANCHPT_LEFTCENTRE, RightCentre = ANCHPT_RIGHTCENTRE };

    public enum FileFormat { FFMT_JPEG, FFMT_MP4, FFMT_VCD, FFMT_SVCD, FFMT_DVD, FFMT_QTMOV, FFMT_M4A, FFMT_ASF, FFMT_CSREC, FFMT_AVI, FFMT_RAW, FFMT_FLV,
        /// <summary>
        /// Caller spellings of the formats above.
        /// </summary>
        JPEG = FFMT_JPEG, MP4 = FFMT_MP4, VCD = FFMT_VCD, SVCD = FFMT_SVCD, DVD = FFMT_DVD, MOV = FFMT_QTMOV, ASF = FFMT_ASF, AVI = FFMT_AVI,
        RawRTP = FFMT_RAW, JaldeMex = FFMT_CSREC,
        /// <summary>
        /// Caller spelling (JaldeMex.CCTV.Server.Recording): the recorder's own segment format, exported as is.
        /// </summary>
        Proprietary = FFMT_CSREC };

    public enum SignalFormat { SIGFMT_PAL, SIGFMT_NTSC, SIGFMT_FILM, SIGFMT_NOT_USED,
        /// <summary>
        /// Caller spelling: no signal format is forced.
        /// </summary>
        AUTO = SIGFMT_NOT_USED,
        /// <summary>
        /// Caller spelling (JaldeMex.CCTV.Common): an export to any file, no signal format forced.
        /// </summary>
        AnyFile = SIGFMT_NOT_USED,
        /// <summary>
        /// Caller spelling (JaldeMex.CCTV.Server.Recording): a native video export, no signal format forced.
        /// </summary>
        Video = SIGFMT_NOT_USED };

    /// <summary>
    /// Flags combine bitwise, for example START | PERSIST gives 17.
    /// </summary>
    [System.Flags]
    public enum NmrMetaFlags : ulong
    {
        NONE = 0,
        START = 1,
        ACTIVE = 2,
        END = 4,
        INACTIVE = 8,
        PERSIST = 16,
        FROM_RECORDER = 32,
        FROM_PLAYER = 64,
        FROM_DATABASE = 128,
        RESTART = 256,
        /// <summary>
        /// ALL sets every bit, so it also covers bits that have no named flag.
        /// </summary>
        ALL = ulong.MaxValue,
        /// <summary>
        /// Caller spelling (JaldeMex.CCTV.Server.Recording): the note-type mask of its clip and tag queries, matching notes of
        /// every type (the databases keep a note when it shares a bit with the mask).
        /// </summary>
        WholeWord = ALL,
    }

}
