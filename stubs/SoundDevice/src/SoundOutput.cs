// Stand-in for the sound card's playback buffer, as Galvoza.SDKs.NMClientSDK's AudioSink
// plays 16-bit PCM to it. No sound card is had here: what is written is discarded; the volume is
// kept so that it reads back as set.
using System;

namespace SoundDevice
{
	/// <summary>
	/// Plays 16-bit PCM; here the samples are discarded.
	/// </summary>
	public sealed class SoundOutput : IDisposable
	{
		/// <summary>Volume as attenuation in hundredths of a decibel: MinVolume is silent, MaxVolume full.</summary>
		public const int MinVolume = -10000;
		public const int MaxVolume = 0;

		private int m_volume = MaxVolume;

		public SoundOutput(int samplesPerSecond, int channels)
		{
		}

		public int Volume
		{
			get { return m_volume; }
			set { m_volume = Math.Max(MinVolume, Math.Min(MaxVolume, value)); }
		}

		/// <summary>Queues little-endian 16-bit samples for playing (discarded).</summary>
		public void Write(byte[] pcm, int offset, int count)
		{
		}

		/// <summary>Drops what is queued and not yet played (nothing is queued here).</summary>
		public void Reset()
		{
		}

		public void Dispose()
		{
		}
	}
}
