/*
 * Holds media sample buffers and a clock that maps each stream's RTP timestamps onto local
 * millisecond time. MediaClock keeps one SampleClock per clock ID in a Hashtable.
 * ReportSampleClockFreq must create an entry and set its frequency before ReportClockTiming
 * anchors that stream; the first stream anchored also fixes the shared baseline and becomes
 * master. ReportPacketReceived then advances each stream's record time and its delay and jitter
 * averages, and WaitUntilClockTime polls until a sample is due. NtpTime converts between DateTime
 * ticks rebased to 1900 and a 64-bit value whose high 32 bits are seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// Base for typed samples: it stores the sample type built by the constructor plus timestamp,
	/// duration, time scaler and flags, and subclasses supply the actual data buffers.
	/// </summary>
	public abstract class MediaSample
	{
		protected MEDIA_SAMPLE_TYPE m_sampleType;
		protected ulong m_nTimeStamp;
		protected ulong m_nDuration;
		protected float m_fTimeScaler;
		protected ulong m_wFlags;

		/// <summary>
		/// Subclasses return the array, byte offset, size and stride for component nComponent; the
		/// four-argument overload below asks for component 0.
		/// </summary>
		public abstract void GetDataBuffer(int nComponent, out byte[] abBuffer,
			out long nOffset, out long nSize, out long nStride);
		
		public MEDIA_SAMPLE_TYPE MediaSampleFormat
		{
			get { return this.m_sampleType; }
		}

		public ulong Timestamp
		{
			get { return this.m_nTimeStamp; }
			set { this.m_nTimeStamp = value; }
		}

		public ulong Duration
		{
			get { return this.m_nDuration; }
			set { this.m_nDuration = value; }
		}

		public float TimeScaler
		{
			get { return this.m_fTimeScaler; }
			set { this.m_fTimeScaler = value; }
		}

		public ulong Flags
		{
			get { return this.m_wFlags; }
			set { this.m_wFlags = value; }
		}

		/// <summary>
		/// Subclasses pass their own format object here and read it back through objFormatData to
		/// fill in its fields.
		/// </summary>
		public MediaSample(MediaMajorType nMjrType, MediaFormatType nFrmType, object objFormatData)
		{
			//Initialize the sample type.
			this.m_sampleType = new MEDIA_SAMPLE_TYPE();
			this.m_sampleType.nMajorType = nMjrType;
			this.m_sampleType.nFormatType = nFrmType;
			this.m_sampleType.objFormatData = objFormatData;
		}

		public void GetDataBuffer(out byte[] abBuffer, out long nOffset,
			out long nSize, out long nStride)
		{
			GetDataBuffer(0, out abBuffer, out nOffset, out nSize, out nStride);
		}
	}

	/// <summary>
	/// PCM audio sample backed by one byte array sized once in the constructor for every sample of
	/// every channel.
	/// </summary>
	public class AudioSample : MediaSample
	{
		private PCMAUDIOFORMAT m_objAudioFormat;
		private Byte[] m_abBuf;
		private int m_nBytesPerSample;
		private int m_nSizeBuf;

		public AudioSample(Int32 nClockFreq, Int32 nSamplesNumber, Int32 nChannels,
			Int32 nBps, Int32 wFlags) : base(MediaMajorType.MMT_AUDIO,
			MediaFormatType.MFT_AUDIO_PCM, new PCMAUDIOFORMAT())
		{
			// Rounds bits per sample up to whole bytes: 12 bits gives (12+7)/8 = 2, 16 gives 2, 24
			// gives 3.
			m_nBytesPerSample = (nBps + 7) / 8;

			// Takes the format object handed to the base constructor and records the clock rate,
			// sample count, channel count, bit depth and flags into m_objAudioFormat.
			m_objAudioFormat = (PCMAUDIOFORMAT)this.m_sampleType.objFormatData;
			m_objAudioFormat.nClockFreq = nClockFreq;
			m_objAudioFormat.nSamples = nSamplesNumber;
			m_objAudioFormat.nChannels = nChannels;
			m_objAudioFormat.nBpSample = nBps;
			m_objAudioFormat.wFlags = wFlags;

			// Buffer size is bytes per sample × samples × channels, e.g. 2 × 1024 × 2 = 4096 bytes
			// for 1024 16-bit stereo samples.
			m_nSizeBuf = m_nBytesPerSample * nSamplesNumber * nChannels;
			m_abBuf = new byte[m_nSizeBuf];
		}
		
		/// <summary>
		/// nComponent is not consulted: the whole buffer comes back with offset 0, and stride and
		/// size both equal the full length.
		/// </summary>
		public override void GetDataBuffer(Int32 nComponent, out byte[] abBuffer,
			out long nOffset, out long nSize, out long nStride)
		{
			abBuffer = m_abBuf;
			nOffset = 0;
			nSize = m_nSizeBuf;
			nStride = m_nSizeBuf;
		}
	}

	/// <summary>
	/// Per-stream timing state owned by MediaClock, which reads and updates these fields under its
	/// own lock or from its report methods.
	/// </summary>
	public class SampleClock
	{
		#region Declaration(s)

		private UInt32 m_nClockID;
		/// <summary>
		/// Stream clock frequency divided by 1000, i.e. stream ticks per millisecond: 90000 Hz is
		/// stored as 90.
		/// </summary>
		private Int32 m_nFreqBy1000;
		private UInt64 m_nRtpSourceStart;		//Based off 90 kHz clock
		private UInt64 m_nRtpRecordTime;		//Based off 90 kHz clock
		private UInt64 m_nRtpBaseTime;			//Based off 90 kHz clock
		private UInt64 m_nLastRTPTime;			//Based off its native sampling rate.

		private Int32 m_nMsDrift;
		private UInt64 m_nAvgFirstPktTime;	//Used to calculate delay/drift (in ms) with the master clock.
		private UInt64 m_nAvgLastPktTime;	//Used to calculate jitter.
		private UInt64 m_nAvgDuration;		//Set by server for now because duration does not come through

		private UInt64 m_nTsLastReceived;
		private UInt64 m_nPktTimeLast;
		private UInt64 m_nPktTimePrevFrame;
		/// <summary>
		/// Smoothed absolute difference between successive per-frame delays, moved 1/16 of the way
		/// toward each new value.
		/// </summary>
		private Int32 m_nPktJitter;

		private Boolean m_fMaster;
		/// <summary>
		/// -1 means no decode is being timed; ReportDecodeStart only records a start while this is
		/// -1, and ReportDecodeComplete puts it back.
		/// </summary>
		private Int64 m_nTsCurDecode = -1;
		private Int64 m_nStartCurDecode = -1;
		/// <summary>
		/// Average decode time in stream ticks, built from elapsed ms × FreqBy1000, or overwritten
		/// as given by ReportDecodeTime.
		/// </summary>
		private Int64 m_nAvgDecodeTime;
		private UInt64 m_nStartTime;
		private Boolean m_fVideo;
		private Boolean m_fInitial = true;
		private Boolean m_fServer = true;
		private Boolean m_fLiveSrc;

		#endregion Declaration(s)

		public UInt32 ClockID
		{
			//Access
			get { return this.m_nClockID; }
			set { this.m_nClockID = value; }
		}
		
		public Boolean IsMaster
		{
			//Access
			get { return this.m_fMaster; }
			set { this.m_fMaster = value; }
		}

		public Boolean IsVideo
		{
			//Access
			get { return this.m_fVideo; }
			set { this.m_fVideo = value; }
		}

		public Boolean IsServer
		{
			//Access
			get { return this.m_fServer; }
			set { this.m_fServer = value; }
		}

		public Boolean IsLiveSource
		{
			//Access
			get { return this.m_fLiveSrc; }
			set { this.m_fLiveSrc = value; }
		}

		public Boolean IsInitial
		{
			//Access
			get { return this.m_fInitial; }
			set { this.m_fInitial = value; }
		}

		public UInt64 LastRTPTime
		{
			//Access
			get { return this.m_nLastRTPTime; }
			set { this.m_nLastRTPTime = value; }
		}

		public UInt64 StartTime
		{
			//Access
			get { return this.m_nStartTime; }
			set { this.m_nStartTime = value; }
		}

		public UInt64 RtpSourceStart
		{
			//Access
			get { return this.m_nRtpSourceStart; }
			set { this.m_nRtpSourceStart = value; }
		}

		public UInt64 RtpRecordTime
		{
			//Access
			get { return this.m_nRtpRecordTime; }
			set { this.m_nRtpRecordTime = value; }
		}

		public UInt64 RtpTimeBase
		{
			//Access
			get { return this.m_nRtpBaseTime; }
			set { this.m_nRtpBaseTime = value; }
		}

		public Int32 FreqBy1000
		{
			//Access
			get { return this.m_nFreqBy1000; }
			set { this.m_nFreqBy1000 = value; }
		}

		public Int32 MsDrift
		{
			//Access
			get { return this.m_nMsDrift; }
			set { this.m_nMsDrift = value; }
		}

		public UInt64 AvgLastPktTime
		{
			//Access
			get { return this.m_nAvgLastPktTime; }
			set { this.m_nAvgLastPktTime = value; }
		}

		public UInt64 AvgDuration
		{
			//Access
			get { return this.m_nAvgDuration; }
			set { this.m_nAvgDuration = value; }
		}

		public UInt64 AvgFirstPktTime
		{
			//Access
			get { return this.m_nAvgFirstPktTime; }
			set { this.m_nAvgFirstPktTime = value; }
		}

		public UInt64 TsLastReceived
		{
			//Access
			get { return this.m_nTsLastReceived; }
			set { this.m_nTsLastReceived = value; }
		}

		public UInt64 PktTimeLast
		{
			//Access
			get { return this.m_nPktTimeLast; }
			set { this.m_nPktTimeLast = value; }
		}

		public UInt64 PktTimePrevFrame
		{
			//Access
			get { return this.m_nPktTimePrevFrame; }
			set { this.m_nPktTimePrevFrame = value; }
		}

		public Int32 PktJitter
		{
			//Access
			get { return this.m_nPktJitter; }
			set { this.m_nPktJitter = value; }
		}

		public Int64 AvgDecodeTime
		{
			//Access
			get { return this.m_nAvgDecodeTime; }
			set { this.m_nAvgDecodeTime = value; }
		}

		public Int64 StartCurDecode
		{
			//Access
			get { return this.m_nStartCurDecode; }
			set { this.m_nStartCurDecode = value; }
		}

		public Int64 TsCurDecode
		{
			//Access
			get { return this.m_nTsCurDecode; }
			set { this.m_nTsCurDecode = value; }
		}
		
		/// <summary>
		/// Exponential moving average giving the new value a weight of 1/16 with integer
		/// truncation: average 160 and new value 320 give (160×15 + 320)/16 = 170.
		/// </summary>
		public static Int64 UpdateAverage(Int64 nAverage, Int64 nNewValue)
		{
			return ((nAverage * (MediaClock.AVERAGE_DAMP_FACTOR - 1) +
				nNewValue) / MediaClock.AVERAGE_DAMP_FACTOR);
		}
	}

	/// <summary>
	/// Wraps a DateTime whose ticks count from 1900 rather than year 1; the fixed-point values use
	/// 4294967 ≈ 2^32/1000 per millisecond.
	/// </summary>
	public class NtpTime
	{
		/// <summary>
		/// Ticks from 1 January year 1 to 1 January 1900, set once by the static constructor;
		/// subtracting it rebases a DateTime tick count to 1900.
		/// </summary>
		private static long m_NtpDiff;
		private DateTime m_NtpTime;

		public DateTime NtpValue
		{
			get { return this.m_NtpTime; }
			set { this.m_NtpTime = value; }
		}

		/// <summary>
		/// Returns the 8 bytes of TimeStamp most significant first, reversing them only on
		/// little-endian hosts.
		/// </summary>
		public byte[] TimeStampBytes
		{
			get
			{
				long lTimeStamp = TimeStamp;
				byte[] abTimeStamp = BitConverter.GetBytes(lTimeStamp);
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(abTimeStamp);
				}

				return abTimeStamp;
			}
		}

		public long TimeStamp
		{
			get
			{
				long lTicks = this.m_NtpTime.Ticks;
				// DateTime ticks are 100 ns, so dividing by 10000 gives whole milliseconds and
				// drops anything finer. Example: 1500 ms × 4294967 = 6442450500, whose high word
				// is 1 second and low word 2147483204, about half of 2^32.
				lTicks /= 10000;
				lTicks *= 4294967;
				return lTicks;
			}
		}

		public uint TimeHigh
		{
			get
			{
				long lTicks = this.m_NtpTime.Ticks;
				lTicks /= 10000;
				lTicks *= 4294967;
				// The high 32 bits of the fixed-point value are whole seconds.
				return Convert.ToUInt32(((lTicks >> 32) & 0x00000000FFFFFFFF));
			}
		}

		public uint TimeLow
		{
			get
			{
				long lTicks = this.m_NtpTime.Ticks;
				lTicks /= 10000;
				lTicks *= 4294967;
				// The low 32 bits are the fraction of a second in units of 1/2^32.
				return Convert.ToUInt32(((lTicks) & 0x00000000FFFFFFFF));
			}
		}

		/// <summary>
		/// Seconds counted on this object's 1900-based tick value, truncated.
		/// </summary>
		public ulong TotalSeconds
		{
			get
			{
				TimeSpan ts = new TimeSpan(m_NtpTime.Ticks);
				return (ulong)ts.TotalSeconds;
			}
		}

		public ulong TotalMilliseconds
		{
			get
			{
				TimeSpan ts = new TimeSpan(m_NtpTime.Ticks);
				return (ulong)ts.TotalMilliseconds;
			}
		}

		#region Constructor(s)

		static NtpTime()
		{
			DateTime dtNow = new DateTime(1, 1, 1, 0, 0, 0, 0);
			DateTime NTPTime = new DateTime(1900, 1, 1, 0, 0, 0, 0);
			m_NtpDiff = (NTPTime - dtNow).Ticks;
		}

		/// <summary>
		/// Inverse of TimeStamp: the 64-bit value is divided back to milliseconds, then ×10000 to
		/// ticks, with no m_NtpDiff shift because it is already on the 1900 base. High 1, low
		/// 2147483204 gives 1500 ms, i.e. 15000000 ticks.
		/// </summary>
		public NtpTime(uint nTimeHigh, uint nTimeLow)
		{
			ulong ulTime = ((ulong)nTimeHigh << 32) +nTimeLow;
			ulTime /= 4294967;
			ulTime *= 10000;
			m_NtpTime = new DateTime((long)ulTime);
		}

		public NtpTime()
		{
			// Current UTC time shifted so the stored ticks count from 1900.
			m_NtpTime = new DateTime(DateTime.UtcNow.Ticks - m_NtpDiff);
		}

		public NtpTime(long nTicks)
		{
			// nTicks is on DateTime's own year-1 base and is rebased by subtracting m_NtpDiff.
			m_NtpTime = new DateTime(nTicks-m_NtpDiff);
		}

		#endregion Constructor(s)

		public void AddNtp(long nMilliseconds)
		{
			m_NtpTime = m_NtpTime.AddMilliseconds(nMilliseconds);
		}

		public void SubtractNtp(long nMilliseconds)
		{
			// Milliseconds become ticks by ×10000 before subtracting.
			m_NtpTime = m_NtpTime.Subtract(new TimeSpan(nMilliseconds*10000));
		}

		public static long GetNtpDiff(NtpTime ntp1, NtpTime ntp2)
		{
			// Signed difference ntp1 − ntp2 in milliseconds, truncated toward zero.
			return (long)(ntp1.NtpValue - ntp2.NtpValue).TotalMilliseconds;
		}
	}

	public class MediaClock : IDisposable
	{
		/// <summary>
		/// Weight divisor for SampleClock.UpdateAverage; each new value counts 1/16.
		/// </summary>
		public static readonly UInt32 AVERAGE_DAMP_FACTOR = 16;
		/// <summary>
		/// Lateness limit in 90 kHz ticks (3000 ≈ 33 ms at speed 1), divided by the speed in
		/// WaitUntilClockTime before use.
		/// </summary>
		public static readonly double MAX_WAIT_TIME_90KHZ = 3000;
		
		/// <summary>
		/// Maps boxed UInt32 clock IDs to SampleClock; lookups must also use UInt32 keys, because a
		/// boxed int key would not match.
		/// </summary>
		private Hashtable m_SampleClockTable;
		/// <summary>
		/// Local millisecond count when the master baseline was taken; 0 means no baseline yet, and
		/// ReportClockTiming sets it on its next call.
		/// </summary>
		private UInt64 m_nTickCountBase;
		/// <summary>
		/// Master's current record time in 90 kHz ticks, refreshed on every master packet in
		/// ReportPacketReceived.
		/// </summary>
		private UInt64 m_nRTPTimeBase;
		private UInt64 m_nRTPTimeStart;
		/// <summary>
		/// While false, WaitUntilClockTime returns at once with fValid false.
		/// </summary>
		private bool m_fValid = true;
		private double m_nSpeed = 1.0;
		private bool m_fClient;

		public MediaClock()
		{
			m_SampleClockTable = new Hashtable();
		}

		public Boolean IsClient
		{
			get { return m_fClient; }
			set { m_fClient = value; }
		}

		/// <summary>
		/// Milliseconds since year 1 UTC, used as the local time base throughout.
		/// </summary>
		public static UInt64 CurrentTickCount
		{
			//Always uses 10,000,000 base.
			get { return (((UInt64)DateTime.UtcNow.Ticks) / 10000); }
		}
		
		/// <summary>
		/// Every lock in this class uses the instance itself; Monitor locks are reentrant, so the
		/// nested GetSampleClock locks inside locked sections do not deadlock.
		/// </summary>
		public Object SyncRoot
		{
			get { return this; }
		}

		/// <summary>
		/// Returns the first table entry flagged as master, or null if none is; Hashtable
		/// enumeration order is unspecified.
		/// </summary>
		public SampleClock MasterClock
		{
			get
			{
				lock(SyncRoot)
				{
					foreach (DictionaryEntry entry in m_SampleClockTable)
					{
						SampleClock sampleClock = (SampleClock)entry.Value;

						if (sampleClock.IsMaster)
						{
							return sampleClock;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Creates the entry if needed. The frequency is divided by 1000 in integer arithmetic, so
		/// 44100 Hz becomes 44 ticks per ms.
		/// </summary>
		public void ReportSampleClockFreq(UInt32 nClockID, UInt32 nFrequency,
			Boolean fIsVideo, Boolean fIsServer, Boolean fIsLiveSource)
		{
			SampleClock sampleClock = null;

			sampleClock = this.GetSampleClock(nClockID, true);

			sampleClock.FreqBy1000 = (Int32)nFrequency / 1000;
			sampleClock.IsVideo = fIsVideo;
			sampleClock.IsServer = fIsServer;
			sampleClock.IsLiveSource = fIsLiveSource;
		}

		SampleClock GetSampleClock(UInt32 nClockID)
		{
			return GetSampleClock(nClockID, false);
		}

		/// <summary>
		/// Returns the existing entry; otherwise creates and stores one only when fAdd is true,
		/// else returns null.
		/// </summary>
		SampleClock GetSampleClock(UInt32 nClockID, Boolean fAdd)
		{
			SampleClock sampleClock = null;

			lock(SyncRoot)
			{
				if(m_SampleClockTable[nClockID] != null)
				{
					return (SampleClock)(m_SampleClockTable[nClockID]);
				}

				if(fAdd)
				{
					sampleClock = new SampleClock();
					sampleClock.ClockID = nClockID;
					m_SampleClockTable.Add(nClockID, sampleClock);
				}
			}

			return sampleClock;
		}

		/// <summary>
		/// Throws unless ReportSampleClockFreq already set this stream's frequency. The first call
		/// per stream anchors it: dateTime converted to 90 kHz becomes the source start, record
		/// time is that plus nRtpTime, and local ms is saved as StartTime. If nRtpTime is 0,
		/// RtpTimeBase stays 0, so the next call anchors again.
		/// </summary>
		public void ReportClockTiming(UInt32 nClockID, DateTime dateTime,
			UInt32 nRtpTime)
		{
			SampleClock sampleClock = null;

			lock(SyncRoot)
			{
				sampleClock = this.GetSampleClock(nClockID);

				if(sampleClock == null)
				{
					throw new InvalidOperationException(
						"MediaClock::ReportClockTiming - Failed to get sample clock");
				}

				if(sampleClock.FreqBy1000 == 0)
				{
					throw new InvalidOperationException(
						"MediaClock::ReportClockTiming - Clock frequency has NOT been set.");
				}

				if(sampleClock.RtpTimeBase == 0)
				{
					sampleClock.LastRTPTime = nRtpTime;

					sampleClock.RtpRecordTime = MediaTime.ConvertTime((UInt64)dateTime.Ticks,
						10000000, 90000);

					sampleClock.RtpSourceStart = sampleClock.RtpRecordTime;
					sampleClock.RtpRecordTime += nRtpTime;

					sampleClock.RtpTimeBase = nRtpTime;

					//This is ms
					sampleClock.StartTime = CurrentTickCount;
				}

				if(m_nTickCountBase == 0)
				{
					//Override clock-invalidation, since the master baseline has been gleened
					//	(and if this was us setting it up, great! -- if not, it's the
					//	remote!)
					m_fValid = true;

					m_nTickCountBase = sampleClock.StartTime;
					m_nRTPTimeBase = sampleClock.RtpSourceStart;
					m_nRTPTimeStart = m_nRTPTimeBase;

					sampleClock.IsMaster = true;
				}
			}
		}

		/// <summary>
		/// Drops every stream and baseline and leaves waits invalid until the next
		/// ReportClockTiming sets a new baseline.
		/// </summary>
		public void ResetClock()
		{
			lock(SyncRoot)
			{
				m_SampleClockTable.Clear();
				m_nTickCountBase = 0;
				m_nRTPTimeBase = 0;
				m_nRTPTimeStart = 0;
				m_fValid = false; //Start wait as false since new master clock
			}
		}

		/// <summary>
		/// Passing false makes any WaitUntilClockTime loop return false on its next pass.
		/// </summary>
		public void ToggleWait(Boolean fWait)
		{
			lock(SyncRoot)
			{
				this.m_fValid = fWait;
			}
		}

		public void RemoveSampleClock(UInt32 nClockID)
		{
			lock(SyncRoot)
			{
				m_SampleClockTable.Remove(nClockID);

				// Removing the last stream resets the whole clock, which also turns waiting off.
				if (m_SampleClockTable.Count == 0)
				{
					ResetClock();
				}
			}
		}

		#region ClockAvailable(s)

		/// <summary>
		/// A stream is usable only once it has a frequency and a nonzero RTP base.
		/// </summary>
		Boolean IsClockAvailable(UInt32 nClockID)
		{
			SampleClock sampleClock = GetSampleClock(nClockID);

			if(sampleClock == null)
			{
				return false;
			}

			return (sampleClock.FreqBy1000 != 0) && (sampleClock.RtpTimeBase != 0);
		}

		#endregion ClockAvailable(s)

		#region GetCurrentClockTime()

		/// <summary>
		/// RTP base plus elapsed ms since the master baseline × ticks per ms: base 1000, 200 ms
		/// elapsed and FreqBy1000 90 give 1000 + 18000 = 19000. Throws if the stream is not
		/// available.
		/// </summary>
		public UInt64 GetCurrentClockTime(UInt32 nClockID)
		{
			SampleClock sampleClock = null;
			UInt64 nRtpClockTime = 0;

			lock(SyncRoot)
			{
				if(!this.IsClockAvailable(nClockID))
				{
					throw new InvalidOperationException(
						"MediaClock::GetCurrentClockTime - Failed to get sample clock");
				}

				sampleClock = this.GetSampleClock(nClockID);

				//	+1 = ms resolution
				//	+2 = 90kHz ticks
				nRtpClockTime = sampleClock.RtpTimeBase +		//	2
					((CurrentTickCount - m_nTickCountBase) *	//	1
						(UInt64)sampleClock.FreqBy1000);		//	2
			}

			return nRtpClockTime;
		}

		#endregion GetCurrentClockTime()

		/// <summary>
		/// Polls once per millisecond, holding the lock only while reading state. Returns false
		/// with fValid false if the stream vanishes or waiting is turned off, true once the sample
		/// is due, and false for a non-video sample that is already too late.
		/// </summary>
		public Boolean WaitUntilClockTime(UInt32 nClockID, UInt64 nClockTime,
			double nSpeed, out Boolean fValid)
		{
			SampleClock sampleClock = null;
			Int64 nSleepTime = 0;
			Int64 nAdjustedClockBase = 0;
			Int64 nMasterRtpTimeStart = 0;
			Int64 nMasterRtpTimeBase = 0;
			Int64 nCurrentClockTime = 0;
			//Initial condition
			fValid = true;
			Int64 nStartLocalTime = (Int64)CurrentTickCount;
			
		
			while(true)
			{
				lock(SyncRoot)
				{	
					sampleClock = GetSampleClock(nClockID);

					//If stalling, stop loop
					if(sampleClock == null || (!m_fValid))
					{
						fValid = false;
						return false;
					}

 					nMasterRtpTimeBase = (Int64)(m_nRTPTimeBase - sampleClock.RtpRecordTime);
					nMasterRtpTimeStart = (Int64) (sampleClock.RtpRecordTime - m_nRTPTimeStart);

					nCurrentClockTime = (Int64) this.GetCurrentClockTime(nClockID);
					
					// Positive means the sample is still ahead of the clock, in stream ticks that
					// the conversion below treats as 90 kHz.
					nAdjustedClockBase = nMasterRtpTimeStart - nCurrentClockTime - nMasterRtpTimeBase;
				}
		
				// Zero or negative means due or late; the loop exits carrying the lateness in 90
				// kHz ticks.
				if(nAdjustedClockBase <= 0)
				{
					break;
				}
				
				//Convert time to milliseconds
				nAdjustedClockBase = (long)MediaTime.ConvertTime((ulong)nAdjustedClockBase, 90000, 1000);

				//Check to see if the sleep is past the threshold time
				nSleepTime = nStartLocalTime + nAdjustedClockBase -
					(long)CurrentTickCount;

				// nStartLocalTime is fixed, so this compares the remaining time against time
				// already spent waiting: start 5000 ms, 100 ms remaining and now 5099 give 1,
				// which returns true.
				if(nSleepTime <= 1)
				{
					return true;
				}

				Thread.Sleep(1);
			}

			// Magnitude of lateness, still in 90 kHz ticks because the break happens before the
			// millisecond conversion.
			nAdjustedClockBase = Math.Abs(nAdjustedClockBase);

			// Faster playback tightens the limit: speed 2 gives 1500 ticks. Late video is never
			// dropped here.
			double nMaxWaitTime = MAX_WAIT_TIME_90KHZ / nSpeed;
			//Return false if dropped sample
			if(nAdjustedClockBase >= nMaxWaitTime && (!sampleClock.IsVideo))
			{
				return false;
			}

			return true;
		}

		public double MixerSpeed
		{
			get { return m_nSpeed; }
			set
			{
				lock(SyncRoot)
				{
					m_nSpeed = value;
				}
			}
		}

		/// <summary>
		/// Advances the stream's record time, then measures how far the clock is past the packet's
		/// time. Returns true only when the timestamp differs from the previous packet's, and only
		/// then updates the delay averages and jitter.
		/// </summary>
		public Boolean ReportPacketReceived(UInt32 nClockID, UInt64 nTimeStamp, double nSpeed)
		{
			SampleClock sampleClock = null;
			UInt64 nPktCurrentTime = 0;
			UInt64 nPktTimeDelta = 0;
			Boolean fNewSample = false;
			
			sampleClock = GetSampleClock(nClockID);

			if(sampleClock == null)
			{
				throw new InvalidOperationException(
					"MediaClock::ReportPacketReceived - Failed to get sample clock");
			}

			// Uses the absolute RTP step, so a timestamp that goes backward still moves record
			// time forward.
			Int64 nDeltaRtp = (Int64) nTimeStamp - (Int64) sampleClock.LastRTPTime;
			
			if (nDeltaRtp < 0)
			{
				nDeltaRtp = -1 * nDeltaRtp;
			}

			// Speed is taken as a magnitude, and 0 is treated as 1 below to avoid dividing by
			// zero.
			if (nSpeed < 0)
			{
				nSpeed *= -1;
			}

			lock(SyncRoot)
			{
				if(nSpeed == 0)
				{
					nSpeed = 1;
				}

				//Keep track of last packet
				sampleClock.LastRTPTime = nTimeStamp;

				// The RTP step is scaled by speed: a step of 3000 at speed 2 adds 1500 to record
				// time.
				double dblNewRtpRecordTime = nDeltaRtp / nSpeed;

				sampleClock.RtpRecordTime += (UInt64) dblNewRtpRecordTime;

				// The master stream's record time drives the shared base used by
				// WaitUntilClockTime.
				if(sampleClock.IsMaster)
				{
					m_nRTPTimeBase = sampleClock.RtpRecordTime;
				}

				// nTimeStamp is reused as the offset since source start, truncated to 32 bits.
				nTimeStamp = (UInt32)(sampleClock.RtpRecordTime - sampleClock.RtpSourceStart);
			}

			nPktCurrentTime = this.GetCurrentClockTime(nClockID);
			long lCurBased = (long)nPktCurrentTime - (long)nTimeStamp;

			// Delay of the current clock past the packet time, clamped at 0 when the packet is
			// ahead.
			if (lCurBased > 0)
                nPktTimeDelta = (ulong) lCurBased;
			else
				nPktTimeDelta = 0;
		
			if(nTimeStamp != sampleClock.TsLastReceived)
			{
				fNewSample = true;

				// The first frame seeds both averages directly instead of averaging against 0.
				if(sampleClock.AvgFirstPktTime == 0)
				{
					sampleClock.AvgFirstPktTime = nPktTimeDelta;
					sampleClock.AvgLastPktTime = sampleClock.PktTimeLast;
				}
				else
				{
					sampleClock.AvgFirstPktTime =
						(ulong)(SampleClock.UpdateAverage(
						(Int64)sampleClock.AvgFirstPktTime, (Int64)nPktTimeDelta));
					sampleClock.AvgLastPktTime =
						(ulong)(SampleClock.UpdateAverage(
						(Int64)sampleClock.AvgLastPktTime, (Int64)sampleClock.PktTimeLast));
				}

				if(sampleClock.PktTimePrevFrame != 0)
				{
					// The unsigned difference cast to Int64 gives the signed delay change, and its
					// absolute value feeds a 1/16 gain: jitter 0 and a change of 160 give 10.
					long nJitter = (Int64)(sampleClock.PktTimePrevFrame -
						nPktTimeDelta);
					if(nJitter < 0)
					{
						nJitter = -nJitter;
					}

					sampleClock.PktJitter += ((Int32)nJitter - sampleClock.PktJitter) >> 4;
				}

				sampleClock.PktTimePrevFrame = nPktTimeDelta;
			}
			
			// Updated for every packet, including repeats of the previous timestamp.
			sampleClock.PktTimeLast = nPktTimeDelta;
			sampleClock.TsLastReceived = nTimeStamp;

			return fNewSample;
		}

		#region ReportDecodeStart()

		/// <summary>
		/// Records only the first start while no decode is being timed; later starts are ignored
		/// until completion resets it.
		/// </summary>
		public void ReportDecodeStart(UInt32 nClockID, UInt64 nTimeStamp)
		{
			SampleClock sampleClock = null;

			sampleClock = this.GetSampleClock(nClockID);

			if(sampleClock == null)
			{
				throw new InvalidOperationException(
					"MediaClock::ReportDecodeStart - Failed to get sample clock");
			}

			if(sampleClock.StartCurDecode == -1)
			{
				sampleClock.StartCurDecode = (Int64)CurrentTickCount;
				sampleClock.TsCurDecode = (Int64)nTimeStamp;
			}
		}

		#endregion ReportDecodeStart()

		/// <summary>
		/// When the timestamp matches the timed decode, elapsed ms × FreqBy1000 seeds or updates
		/// the average. The timing state is reset either way, so a mismatched completion discards
		/// that measurement.
		/// </summary>
		public void ReportDecodeComplete(UInt32 nClockID, UInt64 nTimeStamp)
		{
			SampleClock sampleClock = null;

			sampleClock = GetSampleClock(nClockID);

			if(sampleClock == null)
			{
				throw new InvalidOperationException(
					"MediaClock::ReportDecodeComplete - Failed to get sample clock");
			}

			if(sampleClock.TsCurDecode == (Int64)nTimeStamp)
			{
				UInt64 nTickCount = CurrentTickCount -
					(UInt64)sampleClock.StartCurDecode;

				nTickCount *= (UInt64)sampleClock.FreqBy1000;

				if(sampleClock.AvgDecodeTime == 0)
				{
					sampleClock.AvgDecodeTime = (Int64)nTickCount;
				}
				else
				{
					sampleClock.AvgDecodeTime = SampleClock.UpdateAverage(
						sampleClock.AvgDecodeTime, (Int64)nTickCount);
				}
			}

			sampleClock.StartCurDecode = -1;
			sampleClock.TsCurDecode = -1;
		}

		/// <summary>
		/// Replaces the average outright instead of averaging it.
		/// </summary>
		public void ReportDecodeTime(UInt32 nClockID, UInt32 nDecodeTime)
		{
			SampleClock sampleClock = null;

			sampleClock = GetSampleClock(nClockID);

			if(sampleClock == null)
			{
				throw new InvalidOperationException(
					"MediaClock::ReportDecodeTime - Failed to get sample clock");
			}

			//Receiver this time already in 90khz clock
			sampleClock.AvgDecodeTime = nDecodeTime;
		}

		#region IDisposable Members

		/// <summary>
		/// After disposal the table is null, so later calls that look up a stream throw
		/// NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			lock(SyncRoot)
			{
				if(this.m_SampleClockTable != null)
				{
					this.m_SampleClockTable.Clear();
					this.m_SampleClockTable = null;
				}
			}
		}

		#endregion
	}
}
