/*
 * Wraps an encoded file handled by CodecManager as a media container. The constructor opens and
 * starts the file node, then releases the data of each codec info entry returned by the start
 * call. The codec then delivers frames through OnEncodedFrameRead. Each frame looks up or creates
 * a FileStreamSource for its major type, records auxiliary format parameters once on that stream's
 * description, and forwards a typed MediaPacket to it. The container disposes itself on the
 * file-end flag or when sink checks find no sinks. Disposal releases the codec node and removes
 * every registered source from the shared source table.
 */
using System;
using System.Collections;

using System.Runtime.InteropServices;

using Galvoza.Core;
using Galvoza.Core.Codecs;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Deerpark
{
	class EncodedFileSrc : BaseMedSrc , IMediaContainer
	{
		static readonly MediaDescription sm_medDesc = new MediaDescription(MediaMajorType.MMT_MULTIPLEXED,
			MediaMinorType.MMT_UNKNOWN,
			MediaFamilyType.MFT_DEERPARK,
			ProfileType.PFL_NONE);

		/// <summary>
		/// Bit values tested against the wFlags passed to OnEncodedFrameRead.
		/// </summary>
		static int PKT_FLAG_KEY = 1;
		static int PKT_FLAG_P = 2;
		static int PKT_FLAG_B = 4;
		static int PKT_FLAG_END = 8;
		static int PKT_FLAG_START = 16;
		static int PKT_FLAG_FILEEND = 32;

		private const string	ENCPARAM_MP4_CONFIGURATION		= "MP4ConfigurationData";
		private const string	ENCPARAM_VIDEO_TIMEBASE_NUM		= "FrameRateNum";
		private const string	ENCPARAM_VIDEO_TIMEBASE_DEN		= "FrameRateDen";
		private const string	ENCPARAM_AUDIO_SAMPLE_RATE		= "AudioSampleRate";
		private const string	ENCPARAM_AUDIO_CHANNEL_NUMBER	= "AudioChannelNumber";

		protected OnEncodedFrameRead	m_pfnEncodedFrameRead;

		protected string	m_strFileName;
		protected int		m_nMediaType;
		protected int		m_nFileType;
		
		protected uint		m_wFlags;
		protected ulong		m_nStartTimeOffset;
		protected DateTime	m_startTime;

		protected ISourceTable	m_srcTable;

		protected Hashlist	m_medSrcs	= new Hashlist();
		protected ArrayList	m_aMedDesc	= new ArrayList();
		protected ArrayList	m_aNames	= new ArrayList();
		protected int		m_nEncodedFile = -1;

		/// <summary>
		/// Throws InvalidOperationException if the file cannot be opened or started. On a start
		/// failure, the codec node is disposed before the throw so no handle is left open.
		/// </summary>
		internal EncodedFileSrc(string strContainerName, string strFileName, int nFileType, MediaMajorType nMediaType,
			ulong nStartTimeOffset, bool fFrameRateEmulation, uint wFlags, ISourceTable srcTable, DateTime startTime) : base(strContainerName, sm_medDesc)
		{
			InitTimeout = -1;
			RxTimeout = -1;
			CleanUp = false;
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;

			// The callback delegate is kept in a field, so this object references the same
			// instance for as long as the codec node may call it.
			m_pfnEncodedFrameRead	= new OnEncodedFrameRead(OnEncodedFrameRead);

			m_nMediaType			= (int)nMediaType;

			m_strFileName			= strFileName;
			m_nFileType				= nFileType;
			m_wFlags				= wFlags;
			m_nStartTimeOffset		= nStartTimeOffset;

			m_srcTable				= srcTable;
			m_startTime				= startTime;

			m_nEncodedFile = CodecManager.OpenEncodedFile(m_strFileName, m_nFileType, m_nMediaType,
				(long)m_nStartTimeOffset, fFrameRateEmulation, m_pfnEncodedFrameRead, m_wFlags);

			if(m_nEncodedFile < 0)
			{
				throw new InvalidOperationException(string.Format("EncodedFileSrc - Failed to open encoded file {0}", m_strFileName));
			}

			SetControlInterface(new BaseLiveSrcCtrl(null));

			// Start the file container
			int			nInfoLen	= 0;
			IntPtr		ptInfo		= IntPtr.Zero;

			try
			{
				if(!CodecManager.Start(m_nEncodedFile, 0, out ptInfo, out nInfoLen))
				{
					CodecManager.DisposeMediaNode(m_nEncodedFile);
					m_nEncodedFile = -1;
					throw new InvalidOperationException(string.Format("EncodedFileSrc - Failed to open encoded file {0}", m_strFileName));
				}
			}
			finally
			{
				// This block runs whether or not Start succeeded. It walks nInfoLen CodecInfo
				// entries laid out back to back. Each entry is copied out, its marshaled fields
				// are destroyed and its abData block is freed. The pointer then advances by the
				// managed size of one entry.
				if(ptInfo != IntPtr.Zero)
				{
					CodecInfo[] aInfo	= new CodecInfo[nInfoLen];
					IntPtr		ptr		= ptInfo;

					for(int i = 0; i < nInfoLen; i++)
					{
						aInfo[i] = new CodecInfo();
						Marshal.PtrToStructure(ptr, aInfo[i]);
						Marshal.DestroyStructure(ptr, typeof(CodecInfo));
						Marshal.FreeCoTaskMem(aInfo[i].abData);
						ptr += Marshal.SizeOf(aInfo[i]);
					}
				}
			}
		}

		#region Region: Event Handlers
		/// <summary>
		/// Copies nLen bytes from unmanaged memory into a new managed array. Callers pass the
		/// length reported with each info entry.
		/// </summary>
		private byte[] GetMarshaledBytes(IntPtr ptr, int nLen)
		{
			byte[] aBytes	= new byte[nLen];

			Marshal.Copy(ptr, aBytes, 0, nLen);

			return aBytes;
		}
		#endregion

		#region Region: FileStreamSource Management
		/// <summary>
		/// The stream key is the container name plus a suffix for audio or video. For example, a
		/// container named cam1 gives cam1/audio/source/0. Other major types share the bare
		/// container name as their key. An existing entry is returned as is, so the minor type only
		/// matters when the stream is first created.
		/// </summary>
		private FileStreamSource GetMediaStream(int nMajorType, int nMinorType)
		{
			string		strSrc		= SourceName;
			string		strAppend	= null;

			switch((MediaMajorType)nMajorType)
			{
				case MediaMajorType.MMT_AUDIO:
					strAppend = "/audio/source/0";
					break;

				case MediaMajorType.MMT_VIDEO:
					strAppend = "/video/source/0";
					break;
			}

			if(strAppend != null)
			{
				strSrc += strAppend;
			}

			if(m_medSrcs.Contains(strSrc))
			{
				return m_medSrcs[strSrc] as FileStreamSource;
			}

			MediaDescription	medDesc		= new MediaDescription((MediaMajorType)nMajorType,
				(MediaMinorType)nMinorType,
				MediaFamilyType.MFT_DEERPARK,
				ProfileType.PFL_NONE);

			FileStreamSource	medSrc		= new FileStreamSource(strSrc, medDesc, new SinkDetached(this.SinkDetached), m_startTime);

			RegisterFileStreamSource(strSrc, medSrc);
			return medSrc;
		}
		#endregion

		#region Region: Encoded File Callbacks
		/// <summary>
		/// Runs on a pool thread, so Dispose happens outside the codec's frame callback that saw
		/// the file-end flag.
		/// </summary>
		private void DestroySource(object objState)
		{
			Dispose();
		}

		protected void OnEncodedFrameRead(int nInfoLen, EncoderInfo[] aEncoderInfo, ulong nTimeStamp, ulong nAbsTimeStamp,
			uint wFlags, int nEncDataLen, byte[] abEncData, int nMajorType, int nMinorType)
		{
			// Signal to the tree that we have reached the end
			if((wFlags & PKT_FLAG_FILEEND) != 0)
			{
				// Queue the loop terminate
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DestroySource));
				// The file-end packet itself is never forwarded to any stream.
				return;
			}

			// Retrieve the Media Stream associated with this packet
			FileStreamSource	stream		= GetMediaStream(nMajorType, nMinorType);
			// Each tag is written to the description only the first time it appears. Later values
			// for the same tag are ignored. Integer tags are read from the first four bytes of the
			// marshaled data, so a shorter block makes BitConverter throw. The MP4 configuration
			// is stored as hex text under the key "config".
			if(aEncoderInfo != null && nInfoLen > 0)
			{
				// Process the aux information
				byte[]	abData	= null;
				for(int i = 0; i < nInfoLen; i++)
				{
					switch(aEncoderInfo[i].strInfoTag)
					{
						case ENCPARAM_AUDIO_CHANNEL_NUMBER:
							if(!stream.Description.FormatParameters.Contains(ENCPARAM_AUDIO_CHANNEL_NUMBER))
							{
								abData = GetMarshaledBytes(aEncoderInfo[i].abData, aEncoderInfo[i].nDataLen);
								int	nChannel = BitConverter.ToInt32(abData, 0);
								stream.Description.AddFormatParameter(ENCPARAM_AUDIO_CHANNEL_NUMBER, nChannel);
							}
							break;

						case ENCPARAM_AUDIO_SAMPLE_RATE:
							if(!stream.Description.FormatParameters.Contains(ENCPARAM_AUDIO_SAMPLE_RATE))
							{
								abData = GetMarshaledBytes(aEncoderInfo[i].abData, aEncoderInfo[i].nDataLen);
								int	nSampleRate = BitConverter.ToInt32(abData, 0);
								stream.Description.AddFormatParameter(ENCPARAM_AUDIO_SAMPLE_RATE, nSampleRate);
							}
							break;

						case ENCPARAM_MP4_CONFIGURATION:
							if(!stream.Description.FormatParameters.Contains("config"))
							{
								abData = GetMarshaledBytes(aEncoderInfo[i].abData, aEncoderInfo[i].nDataLen);
								string	strConfig = HexEncoding.ToString(abData);
								stream.Description.AddFormatParameter("config", strConfig);
							}
							break;

						case ENCPARAM_VIDEO_TIMEBASE_DEN:
							if(!stream.Description.FormatParameters.Contains("videotimebaseden"))
							{
								abData = GetMarshaledBytes(aEncoderInfo[i].abData, aEncoderInfo[i].nDataLen);
								int	nVideoTimebaseNum = BitConverter.ToInt32(abData, 0);
								stream.Description.AddFormatParameter("videotimebaseden", nVideoTimebaseNum);
							}
							break;

						case ENCPARAM_VIDEO_TIMEBASE_NUM:
							if(!stream.Description.FormatParameters.Contains("videotimebasenum"))
							{
								abData = GetMarshaledBytes(aEncoderInfo[i].abData, aEncoderInfo[i].nDataLen);
								int	nVideoTimebaseDen = BitConverter.ToInt32(abData, 0);
								stream.Description.AddFormatParameter("videotimebasenum", nVideoTimebaseDen);
							}
							break;
					}
				}
			}

			// The timestamp is converted with MediaTime.ConvertTime using the bases 1000000 and
			// 90000 before the profile info is built.
			ulong		nConvertedTimestamp	= MediaTime.ConvertTime(nTimeStamp, 1000000, 90000);
			SrcProfInfo	sInfo				= new SrcProfInfo(
				stream.Description,
				nConvertedTimestamp,
				0);

			MediaPacket	medPacket			= new MediaPacket(sInfo, abEncData, 0, (uint)nEncDataLen);

			// Key frame wins over B, and B wins over P, so wFlags 3 marks only a key frame. START
			// and END are independent. wFlags 24 sets start-of-frame, end-of-frame and whole-frame
			// together.
			if((wFlags & PKT_FLAG_KEY) != 0)
			{
				medPacket.Type |= PacketType.PKT_KEYFRAME;
			}
			else if((wFlags & PKT_FLAG_B) != 0)
			{
				medPacket.Type |= PacketType.PKT_BFRAME;
			}
			else if((wFlags & PKT_FLAG_P) != 0)
			{
				medPacket.Type |= PacketType.PKT_PFRAME;
			}

			if((wFlags & PKT_FLAG_END) != 0)
			{
				medPacket.Type |= PacketType.PKT_ENDOFFRAME;
			}

			if((wFlags & PKT_FLAG_START) != 0)
			{
				medPacket.Type |= PacketType.PKT_STARTOFFRAME;

				if((wFlags & PKT_FLAG_END) != 0)
				{
					medPacket.Type |= PacketType.PKT_WHOLEFRAME;
				}
			}

			// Each packet goes only to the registered stream matching its own type.
			for(int i = 0; i < m_medSrcs.Count; i++)
			{
				// Streams are matched by reference, so only the stream returned by GetMediaStream
				// receives the packet.
				FileStreamSource	medSrc	= (FileStreamSource)m_medSrcs[i];
				if(medSrc == stream)
				{
					medSrc.SendMedia(medPacket);
				}
			}
		}

		/// <summary>
		/// Called when a stream reports no sinks, and from OnSinkDetach. It returns as soon as any
		/// stream or the container itself still has a sink; otherwise it disposes the container.
		/// With no registered streams the loop never runs, so disposal happens regardless of sinks.
		/// Errors are swallowed so a failing check never escapes to the caller.
		/// </summary>
		protected void SinkDetached()
		{
			lock(SyncRoot)
			{
				try
				{
					// Check to see if any of the sources have any sinks attached
					for(int i = 0; i < m_medSrcs.Count; i++)
					{
						IMediaSource	medSrc	= (IMediaSource)m_medSrcs[i];
						try
						{
							if(medSrc.SinkCount > 0 || SinkCount > 0)
							{
								return;
							}
						}
						catch
						{
							// Ignore
						}
					}
					
					// There are no sinks
					Dispose();
				}
				catch
				{
					// Ignore
				}
			}
		}

		/// <summary>
		/// The finally block makes the sink check run even when CheckDisposed throws because the
		/// container is already disposed.
		/// </summary>
		protected override void OnSinkDetach()
		{
			try
			{
				CheckDisposed();
				base.OnSinkDetach();
			}
			finally
			{
				SinkDetached();
			}
		}
		#endregion

		#region Region: Helper Methods
		/// <summary>
		/// The three collections and the shared source table are updated together, so index
		/// positions and registered names stay in step until Dispose clears them all.
		/// </summary>
		private void RegisterFileStreamSource(string strID, FileStreamSource medSrc)
		{
			m_medSrcs.Add(strID, medSrc);
			m_aNames.Add(medSrc.SourceName);
			m_aMedDesc.Add(medSrc.Description);
			m_srcTable.AddSource(strID, medSrc);
		}
		#endregion

		#region Region: IMediaContainer Impelementation
		public IMediaSource this[int nIndex]
		{
			get
			{
				IMediaSource	medSrc	= null;
				lock(SyncRoot)
				{
					CheckDisposed();
					medSrc = m_medSrcs[nIndex] as IMediaSource;
				}
				return medSrc;
			}
		}

		public MediaDescription[] MediaDescriptions
		{
			get
			{
				MediaDescription[]	aMedDesc	= null;
				lock(SyncRoot)
				{
					CheckDisposed();
					// ToArray returns a new array, so callers cannot change the container's list
					// through it.
					aMedDesc = (MediaDescription[])m_aMedDesc.ToArray(typeof(MediaDescription));
				}
				return aMedDesc;
			}
		}

		public ICollection Sources
		{
			get
			{
				ICollection	medSrcs;
				lock(SyncRoot)
				{
					CheckDisposed();
					medSrcs	= m_medSrcs.Values;
				}
				return medSrcs;
			}
		}

		public string[] SourceNames
		{
			get
			{
				string[]	aSrcNames	= null;
				lock(SyncRoot)
				{
					CheckDisposed();
					aSrcNames = (string[])m_aNames.ToArray(typeof(string));
				}
				return aSrcNames;
			}
		}

		/// <summary>Locates the user Source corresponding to the supplied Source Identifier.</summary>
		/// <param name="strSourceID">Source ID of the user Source to be retrieved.</param>
		/// <returns>An IMediaSource object whose ID matches the provided strSourceID, NULL if not found.</returns>
		public IMediaSource GetSource(string strSourceID)
		{
			IMediaSource	medSrc = null;
			lock(SyncRoot)
			{
				CheckDisposed();
				// A null or empty ID returns the container itself instead of one of its streams.
				medSrc	= 
					(strSourceID == null || strSourceID == string.Empty) ? this :
					m_medSrcs[strSourceID] as IMediaSource;
			}

			return medSrc;
		}

		public IEnumerator GetEnumerator()
		{
			IEnumerator	objEnum;
			lock(SyncRoot)
			{
				CheckDisposed();
				objEnum = m_medSrcs.GetEnumerator();
			}
			return objEnum;
		}
		#endregion

		#region Region: IDisposable Implementation
		/// <summary>
		/// Only the disposing path releases the codec node and the streams. Each stream is removed
		/// from the source table before it is disposed, and a failing Dispose is ignored so the
		/// remaining streams are still handled. The container's own name is removed last. The
		/// finalizer path only reaches the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock(SyncRoot)
			{
				try
				{
					if(disposing)
					{
						// Terminate the encoded file node
						if(m_nEncodedFile >= 0)
						{
							CodecManager.DisposeMediaNode(m_nEncodedFile);
							m_nEncodedFile = -1;
						}

						// Iterate through the registered sources
						foreach(DictionaryEntry entry in m_medSrcs)
						{
							FileStreamSource	medSrc	= (FileStreamSource)entry.Value;
							m_srcTable.RemoveSource(medSrc.SourceName);
							try
							{
								medSrc.Dispose();
							}
							catch
							{
								// Ignore
							}
						}

						// Remove all references
						m_medSrcs.Clear();
						m_aMedDesc.Clear();
						m_aNames.Clear();
						m_srcTable.RemoveSource(SourceName);
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		~EncodedFileSrc()
		{
			Dispose(false);
		}
		#endregion
	}
}
