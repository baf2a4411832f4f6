namespace Galvoza.Shared
{
    /// <summary>
    /// Rendering and other visual output statistics. Class contains general performance data that applies to generic IRenderer engines.
    /// </summary>
	public abstract class RenderingStatistics
	{
        /// <summary>
        /// How long on average on each presentation block sent to the renderer.
        /// </summary>
		public double nAvgRenderTime;

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        protected RenderingStatistics()
        {
        }
	}

    /// <summary>
    /// Rendering and other visual output statistics for a video-specific renderer.
    /// </summary>
	public class VideoRenderingStatistics : RenderingStatistics
	{
        /// <summary>
        /// Number of pictures that have been dispatched to the user, so have succesfully passed through any renderer.
        /// </summary>
		public ulong nDisplayedPictures;

        /// <summary>
        /// Number of pictures 'lost' by the renderer either because they were presented too late, or because the device has been destroyed.
        /// </summary>
		public ulong nDroppedPictures;
	}

    /// <summary>
    /// Rendering and other visual output statistics for an audio-specific renderer.
    /// </summary>
	public class AudioRenderingStatistics : RenderingStatistics
	{
        /// <summary>
        /// Number of audio 'sample blocks' that have been dispatched to the user through the renderer.
        /// </summary>
        public double nPlayedAudioBuffers;

        /// <summary>
        /// Number of audio 'sample blocks' that have been lost by the renderer either because they were presented too late, or because the device has been destroyed.
        /// </summary>
        public double nDroppedAudioBuffers;
	}

    /// <summary>
    /// Base class for data that makes sense no matter what is being decoded by an IDecoder engine.
    /// </summary>
	public abstract class DecodingStatistics
	{
        /// <summary>
        /// Number of blocks decoded by the device, where blocks correspond to a 'unit' of decoding - A video frame, or an audio sample. Data may or may not have been dispatched to a renderer yet...
        /// </summary>
		public ulong nDecodedBlocks;

        /// <summary>
        /// The average time that the device takes to decode one block.
        /// </summary>
        public double nAvgDecodeTime;

        /// <summary>
        /// Number of blocks that the device attempted to decode, but failed in that task, so the results have not been dispayed or otherwise.
        /// </summary>
		public ulong nDecodeFailures;

        /// <summary>
        /// Length of time that the device has been decoding for since it was last initialised, seeked or flushed.
        /// </summary>
        public double nDecoderSessionTime;
	}

    /// <summary>
    /// Decoding statistics for a video-specific decoder.
    /// </summary>
	public class VideoDecodingStatistics : DecodingStatistics
	{
        /// <summary>
        /// Resulting statistic for how many frames per second are being sustained.
        /// </summary>
		public double nFrameRate;

        /// <summary>
        /// Total number of frames that have been decoded and rendered.
        /// </summary>
		public ulong nFrameCount;
	}

    /// <summary>
    /// Decoding statistics for an audio-specific decoder.
    /// </summary>
	public class AudioDecodingStatistics : DecodingStatistics
	{
        /// <summary>
        /// The audio sample rate of the currently-decoding audio, as dictates how the speed of data.
        /// </summary>
		public ulong nSampleRate;

        /// <summary>
        /// The number of audio samples that have now been decoded.
        /// </summary>
		public ulong nSampleCount;
	}

    /// <summary>
    /// Base class providing a common interface for all outputs that are situated at the end, with respect to time, of the media stream.
    /// </summary>
	public abstract class OutputStatistics
	{
        /// <summary>
        /// Number of data packet messages received at the output components.
        /// </summary>
		public ulong nPackets;

        /// <summary>
        /// Number of major chunks of data that have been sent to the output component. In the cases of disk writing and network sending, this is a bucket-full of media packets.
        /// </summary>
        public ulong nBlocks;

        /// <summary>
        /// Total number of bytes that have been assimilated by output components - generally a copy of any forwarded packets that are appended to their header packets
        /// </summary>
		public double nBytes;
	}

    /// <summary>
    /// Output-specific statistics from writing/record components.
    /// </summary>
	public class WriteStatistics : OutputStatistics
	{
        /// <summary>
        /// Plain statistics about how long the media stream would take to play back the stuff that has been written. Approximates write bitrate.
        /// </summary>
		public double nWriteThroughput;

        /// <summary>
        /// Plain statistics about how long the write component was taking to write each one of the blocks that are contained inside nBlocks. This corresponds to fwrite speed, and including delays for the OS flushing buffers when they get full.
        /// </summary>
        public double nAvgBlockWriteTime;
	}

    /// <summary>
    /// Network-media-specific statistics from network senders.
    /// </summary>
	public class NetSendStatistics : OutputStatistics
	{
        /// <summary>
        /// Plain statistics about how fast the network send component is actually accepting data - approximating to connection bandwidth.
        /// </summary>
        public double nSendBitrate;

        /// <summary>
        /// Plain statistics about how long it is taking the network send component to accept (and buffer) each media block that is present in nBlocks.
        /// </summary>
		public double nAvgBlockSendTime;
	}

    /// <summary>
    /// Base class to hold information that is applicable to input components at the start of the media stream.
    /// </summary>
	public class InputStatistics
	{
        /// <summary>
        /// Number of data packet messages received at the input components.
        /// </summary>
		public ulong nPackets;

        /// <summary>
        /// Number of major chunks of data that have been sent out of the input component. For a file, this is the nMediaBlocks block, and for a network input, this is the bucket of current state during the connection process.
        /// </summary>
        public ulong nBlocks;

        /// <summary>
        /// The total number of bytes that have been read by the input component, rather are spat out from it. For a file, this includes the overall size of the file, and for the network, the overall number of bytes received.
        /// </summary>
		public ulong nBytes;

        /// <summary>
        /// The average time taken for the input component to process each media block that was present in nBlocks.
        /// </summary>
        public double nAvgBlockTime;
	}

    /// <summary>
    /// Input-component specific statistics from file readers.
    /// </summary>
	public class ReadStatistics : InputStatistics
	{
        /// <summary>
        /// Plain statistics about how fast the media file is being read, and therefore approximating to bitrate.
        /// </summary>
		public double nReadThroughput;
	}

    /// <summary>
    /// Input-component specific statistics from network media senders.
    /// </summary>
	public class NetReceiveStatistics : InputStatistics
	{
        /// <summary>
        /// Plain statistics about how fast the network input component is actually accepting data - approximating to media packets per second.
        /// </summary>
		public double nInputBitrate;

        /// <summary>
        /// Number of packets that have not been passed on to anything, either rejected out-of-sequence, or dropped because buffers are full.
        /// </summary>
		public ulong nDroppedPackets;

        /// <summary>
        /// Number of packets that have been detected by the component as being out-of-order and thus rejected.
        /// </summary>
        public ulong nOutOfSequence;
	}
}
