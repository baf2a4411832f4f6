// Stand-in for the sound card's capture buffer (the microphone), as
// Galvoza.SDKs.NMClientSDK's AudioSource reads 16-bit samples from it. No sound card is had here: every read gives
// silence, after as long as the samples last, so the reader keeps real time.
using System;
using System.Threading;

namespace SoundDevice
{
	/// <summary>
	/// Records 16-bit samples; here silence.
	/// </summary>
	public sealed class SoundInput : IDisposable
	{
		private readonly int m_samplesPerSecond;

		public SoundInput(int samplesPerSecond, int channels)
		{
			m_samplesPerSecond = samplesPerSecond * channels;
		}

		/// <summary>Fills samples with what was recorded, waiting until that much has been; returns the count.</summary>
		public int Read(short[] samples)
		{
			Thread.Sleep(samples.Length * 1000 / m_samplesPerSecond);
			Array.Clear(samples, 0, samples.Length);
			return samples.Length;
		}

		public void Dispose()
		{
		}
	}
}
