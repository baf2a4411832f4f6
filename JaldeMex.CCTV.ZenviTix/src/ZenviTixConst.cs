/*
 * Named string keys for source recording parameters (credentials, transcoding size, resolution,
 * I-frame, quality, bitrate, frame rate, watermark) and for job parameters (key frame period,
 * pre-alarm mode and time). Each public key is a complete literal, so it can be matched directly
 * without joining a prefix at runtime.
 */
namespace JaldeMex.CCTV.ZenviTix
{
    public static class ZenviTixConst
    {
        private const string Root = "ZenviTix.";
        private const string ParamRoot = "ZenviTix.Params.";
        private const string SourceParamRoot = "ZenviTix.Params.Source.";
        private const string JobParamRoot = "ZenviTix.Params.Job.";

        // Source recording parameters
        public const string SourceParamUsername = "ZenviTix.Params.Source.Username";
        public const string SourceParamPassword = "ZenviTix.Params.Source.Password";
        /// <summary>
        /// The key text ends in TransWidth, not TransEncWidth, so any lookup must match that
        /// literal rather than the constant's name.
        /// </summary>
        public const string SourceParamTransEncWidth = "ZenviTix.Params.Source.TransWidth";
        public const string SourceParamTransHeight = "ZenviTix.Params.Source.TransHeight";
        public const string SourceParamResolution = "ZenviTix.Params.Source.TransResolution";
        public const string SourceParamTransIFrame = "ZenviTix.Params.Source.TransIFrame";
        public const string SourceParamTransQuality = "ZenviTix.Params.Source.TransQuality";
        public const string SourceParamTransBitrate = "ZenviTix.Params.Source.TransBitrate";
        public const string SourceParamTransFrameRate = "ZenviTix.Params.Source.TransFrameRate";
        public const string SourceParamWatermark = "ZenviTix.Params.Source.Watermark";

        // Job parameters
        public const string JobParamKeyFramePeriod = "ZenviTix.Params.Job.KeyFramePeriod";
        public const string JobParamPreAlarmMode = "ZenviTix.Params.Job.PreAlarmMode";
        public const string JobParamPreAlarmTime = "ZenviTix.Params.Job.PreAlarmTime";
    }
}
