using System;
using System.Threading;
using System.Windows.Forms;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Shared;
using SoundDevice;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Plays the audio of a source on the sound card: G.711 (mu-law, A-law) is decoded to 16-bit
	/// PCM, PCM16 is played as it comes. The play events are raised on the owner's thread.
	/// </summary>
	internal sealed class AudioSink : BaseMedSink
	{
		#region Members

		/// <summary>
		/// G.711 is sampled at 8 kHz, mono.
		/// </summary>
		private const int SAMPLE_RATE = 8000;

		private static int sm_sinkIndex = 0;

		private static readonly short[] sm_muLaw = new short[256];
		private static readonly short[] sm_aLaw = new short[256];

		private Control		m_owner;
		private SoundOutput	m_output;
		private bool		m_muted = false;

		#endregion

		#region Construct

		static AudioSink()
		{
			for (int i = 0; i < 256; i++)
			{
				sm_muLaw[i] = MuLawToLinear((byte)i);
				sm_aLaw[i] = ALawToLinear((byte)i);
			}
		}

		internal AudioSink(Control owner) : base("localAudioSink/" + Interlocked.Increment(ref sm_sinkIndex))
		{
			m_owner = owner;
			m_output = new SoundOutput(SAMPLE_RATE, 1);
		}

		protected override void Dispose(bool disposing)
		{
			lock (SyncRoot)
			{
				if (disposing && m_output != null)
				{
					m_output.Dispose();
					m_output = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Audio Control

		public int Volume
		{
			get { lock (SyncRoot) { CheckDisposed(); return m_output.Volume; } }
			set { lock (SyncRoot) { CheckDisposed(); m_output.Volume = value; } }
		}

		public int MinVolume
		{
			get { return SoundOutput.MinVolume; }
		}

		public int MaxVolume
		{
			get { return SoundOutput.MaxVolume; }
		}

		public void MuteAudio()
		{
			lock (SyncRoot)
			{
				m_muted = true;
			}
		}

		public void UnMuteAudio()
		{
			lock (SyncRoot)
			{
				m_muted = false;
			}
		}

		public bool IsMuted
		{
			get { lock (SyncRoot) { return m_muted; } }
		}

		/// <summary>
		/// Drops the sound queued for playing (after a seek, stop or pause).
		/// </summary>
		public void Reset()
		{
			lock (SyncRoot)
			{
				if (m_output != null)
					m_output.Reset();
			}
		}

		#endregion

		#region Events

		internal event EventHandler PlayStartEvent;
		internal event EventHandler PlayStopEvent;
		internal event EventHandler SpeedChangedEvent;
		internal event SourceEventHandler SrcClosedEvent;

		/// <summary>
		/// Calls the handler on the owner's thread, or on this one when the owner has no window yet.
		/// </summary>
		private void RaiseEvent(Delegate handler, EventArgs e)
		{
			if (handler == null)
				return;

			try
			{
				if (m_owner != null && m_owner.IsHandleCreated && m_owner.InvokeRequired)
					m_owner.BeginInvoke(handler, new object[] { this, e });
				else
					handler.DynamicInvoke(new object[] { this, e });
			}
			catch (Exception err)
			{
				LOG.WARN("Failed to raise audio sink event", err);
			}
		}

		#endregion

		#region BaseMedSink

		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return desc.MajorType == MediaMajorType.MMT_AUDIO;
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
			switch (ctrl)
			{
				case MediaSnkCtrl.STARTED:
					RaiseEvent(PlayStartEvent, EventArgs.Empty);
					break;
				case MediaSnkCtrl.STOPPED:
					RaiseEvent(PlayStopEvent, EventArgs.Empty);
					break;
				case MediaSnkCtrl.SPEED_CHANGED:
					RaiseEvent(SpeedChangedEvent, EventArgs.Empty);
					break;
				case MediaSnkCtrl.SOURCE_SHUTDOWN:
					IMediaSource src = AsIMediaSink.Source;
					RaiseEvent(SrcClosedEvent, new SourceEventArgs(src != null ? src.SourceName : ""));
					break;
			}
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			byte[] pcm = Decode(mPacket.ProfileInformation.Description.MinorType, mPacket.MediaData,
				(int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength);

			lock (SyncRoot)
			{
				if (pcm == null || m_muted || m_output == null)
					return;

				m_output.Write(pcm, 0, pcm.Length);
			}
		}

		#endregion

		#region Decoding

		/// <summary>
		/// Returns the payload as little-endian 16-bit PCM, or null for a type that cannot be played.
		/// </summary>
		private static byte[] Decode(MediaMinorType minor, byte[] data, int offset, int count)
		{
			short[] table;
			switch (minor)
			{
				case MediaMinorType.MMT_AUDIO_G711_ULAW:
					table = sm_muLaw;
					break;
				case MediaMinorType.MMT_AUDIO_G711_ALAW:
					table = sm_aLaw;
					break;
				case MediaMinorType.MMT_AUDIO_PCM16:
					byte[] copy = new byte[count];
					Buffer.BlockCopy(data, offset, copy, 0, count);
					return copy;
				default:
					return null;
			}

			byte[] pcm = new byte[count * 2];
			for (int i = 0; i < count; i++)
			{
				short sample = table[data[offset + i]];
				pcm[2 * i] = (byte)sample;
				pcm[2 * i + 1] = (byte)(sample >> 8);
			}
			return pcm;
		}

		/// <summary>
		/// G.711 mu-law expansion; the inverse of MuLawEncoder (0xFF is 0).
		/// </summary>
		private static short MuLawToLinear(byte uVal)
		{
			int u = ~uVal & 0xFF;
			int t = ((u & 0x0F) << 3) + 0x84;
			t <<= (u & 0x70) >> 4;
			return (short)(((u & 0x80) != 0) ? (0x84 - t) : (t - 0x84));
		}

		/// <summary>
		/// G.711 A-law expansion (even bits inverted on the line).
		/// </summary>
		private static short ALawToLinear(byte aVal)
		{
			int a = aVal ^ 0x55;
			int t = (a & 0x0F) << 4;
			int seg = (a & 0x70) >> 4;
			if (seg == 0)
			{
				t += 8;
			}
			else
			{
				t += 0x108;
				t <<= seg - 1;
			}
			return (short)(((a & 0x80) != 0) ? t : -t);
		}

		#endregion
	}
}
