using System;
using System.Threading;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using SoundDevice;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Local source of the microphone's sound, sent as G.711 mu-law (MuLawEncoder) in 20 ms packets
	/// while a sink is attached. Nothing is sent while muted.
	/// </summary>
	internal sealed class AudioSource : BaseMedSrc
	{
		/// <summary>
		/// 8 kHz mono, 160 samples (20 ms) a packet.
		/// </summary>
		private const int SAMPLE_RATE = 8000;
		private const int FRAME_SAMPLES = 160;

		private static int	sm_nAudioSourceID;	// Counter used to provide unique source ids

		private Thread		m_capture = null;
		private bool		m_muted = false;

		/// <summary>
		/// Constructs the local audio source
		/// </summary>
		internal AudioSource() : base("localAudioSource/" + Interlocked.Increment(ref sm_nAudioSourceID),
			new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE))
		{
			// As DataSource: a local source is never timed out and stays when its sinks leave.
			RxTimeout = Timeout.Infinite;
			InitTimeout = Timeout.Infinite;
			CleanUp = false;
			SetControlInterface(new BaseLiveSrcCtrl(null));
		}

		public void MuteAudio()
		{
			m_muted = true;
		}

		public void UnMuteAudio()
		{
			m_muted = false;
		}

		public bool IsMuted
		{
			get { return m_muted; }
		}

		/// <summary>
		/// The first sink starts the capture.
		/// </summary>
		protected override void OnSinkAttach()
		{
			if (m_capture == null)
			{
				m_capture = new Thread(new ParameterizedThreadStart(this.Capture));
				m_capture.Name = SourceName;
				m_capture.IsBackground = true;
				m_capture.Start(new SoundInput(SAMPLE_RATE, 1));
			}
		}

		/// <summary>
		/// The last sink gone stops it; the capture thread ends at its next packet.
		/// </summary>
		protected override void OnSinkDetach()
		{
			if (SinkCount == 0)
			{
				m_capture = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			m_capture = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads the microphone and sends it on, for as long as this thread is the capture thread.
		/// </summary>
		private void Capture(object state)
		{
			SoundInput input = (SoundInput)state;
			short[] samples = new short[FRAME_SAMPLES];
			try
			{
				while (m_capture == Thread.CurrentThread && !IsDisposed && !IsDisposing)
				{
					input.Read(samples);
					if (m_muted)
						continue;

					SrcProfInfo mpInfo = new SrcProfInfo(Description, Get90KHzTimestamp(), 0);
					SendMediaToSinks(new MediaPacket(mpInfo, MuLawEncoder.Encode(samples), 0));
				}
			}
			catch (Exception err)
			{
				LOG.ERROR("Audio capture stopped", err);
			}
			finally
			{
				input.Dispose();
			}
		}
	}
}
