/*
 * Holds one framed message from the recorder stream: a fixed 24-byte header decoded into an
 * sDVRIN_VFRAME, plus a MemoryStream of content. FindMessageHeader checks candidate header bytes
 * at an offset. ReadHeader decodes them and reports the header and content sizes. Content is set
 * separately through its setter. Dispose closes the content stream, while the finalizer only marks
 * the object disposed.
 */
using System;
using System.IO;

using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;

namespace Galvoza.Velmevex
{
	public class DigimasterBaseMsg : IMessage
	{
		public DigimasterBaseMsg()
		{
		}

		#region IMessage members

		protected const int DIGIMASTER_MAX_LENGTH = 131072;	// size of max message content
		protected const byte DIGIMASTER_HEADER_LENGTH = 24; // size of message header

		protected sDVRIN_VFRAME m_sHeader;
		protected MemoryStream m_abContent = null;
		protected bool m_fDisposed = false;

		#region IMessage Message header properties (all 24 bytes)
		public byte ChannelID { get { return m_sHeader.cid; } }
		public byte Codec { get { return m_sHeader.codec; } }
		public byte Flags { get { return m_sHeader.flags; } }
		public byte Version { get { return m_sHeader.version; } }
		public DigimasterFrameType FrameType { get { return m_sHeader.frameType; } }
		public byte TimeStampSubseconds { get { return m_sHeader.subsec; } }
		public DigimasterResolution Resolution { get { return m_sHeader.resolution; } }
		public byte FrameRate { get { return m_sHeader.frameRate; } }
		public uint TimeStampSeconds { get { return m_sHeader.sec; } }
		public ulong SequenceNumber { get { return m_sHeader.seq; } }
		#endregion

		#region IMessage locking and disposal
		public object SyncRoot { get { return this; } }

		/// <summary>
		/// Finalization is suppressed first, then managed state is released. The finalizer passes
		/// false, so it never touches m_abContent, which may already have been finalized.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		protected virtual void InternalDispose(bool fDisposing)
		{
			lock (SyncRoot)
			{
				if (!m_fDisposed)
				{
					if (fDisposing)
					{
						if (m_abContent != null)
						{
							m_abContent.Close();
							m_abContent = null;
						}
					}
					m_fDisposed = true;
				}
			}
		}

		~DigimasterBaseMsg()
		{
			InternalDispose(false);
		}

		/// <summary>
		/// The message owns whatever stream is assigned here: disposing the message closes it and
		/// clears this property.
		/// </summary>
		public MemoryStream Content
		{
			get { return m_abContent; }
			set { m_abContent = value; }
		}

		public uint ContentSize
		{
			get { return m_sHeader.dataSize; }
			set { m_sHeader.dataSize = value; }
		}
		#endregion
		#endregion
		#region Functions
		public virtual byte[] Serialise(bool fContent)
		{
			return null;
		}

		public virtual void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			MemoryStream mBuffer = null;
			// Any exception, such as fewer than 24 bytes from nOffset, is swallowed. nHeaderSize
			// and nContentSize keep the values passed in, and header fields read before the
			// failure stay set.
			try
			{
				mBuffer = new MemoryStream(arrBytes, (int)nOffset, (int)nSize);

				// Layout by byte offset: 0 cid, 1 codec, 2 flags, 3 version, 4-7 dataSize, 8
				// frameType, 9 subsec, 10 resolution, 11 frameRate, 12-15 sec, 16-23 seq.
				// BitConverter reads them in host byte order, 24 bytes in all.
				m_sHeader.cid = arrBytes[nOffset++];
				m_sHeader.codec = arrBytes[nOffset++];
				m_sHeader.flags = arrBytes[nOffset++];
				m_sHeader.version = arrBytes[nOffset++];
				m_sHeader.dataSize = System.BitConverter.ToUInt32(arrBytes, (int)nOffset); nOffset += sizeof(uint);
				m_sHeader.frameType = (DigimasterFrameType)arrBytes[nOffset++];
				m_sHeader.subsec = arrBytes[nOffset++];
				m_sHeader.resolution = (DigimasterResolution)arrBytes[nOffset++];
				m_sHeader.frameRate = arrBytes[nOffset++];
				m_sHeader.sec = System.BitConverter.ToUInt32(arrBytes, (int)nOffset); nOffset += sizeof(uint);
				m_sHeader.seq = System.BitConverter.ToUInt64(arrBytes, (int)nOffset);

				// Specify content size & header size
				nContentSize = m_sHeader.dataSize;
				nHeaderSize = DIGIMASTER_HEADER_LENGTH;
			}
			catch (Exception)
			{
			}
		}

		public virtual bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;

			if (arrBytes == null)
				return false;

			// A null buffer or fewer than 24 bytes returns false without asking for realignment.
			if (nSize < DIGIMASTER_HEADER_LENGTH)
				return false;

			uint ulDataSize = BitConverter.ToUInt32(arrBytes, nOffset + 4);
			DateTime dtTimestamp = new DateTime(1970, 1, 1).AddSeconds(BitConverter.ToUInt32(arrBytes, nOffset + 12));

			// sanity checks
			if ((arrBytes[nOffset] > (int)eChanID.CHANNEL_MAX) || // cid check
				!Enum.IsDefined(typeof(DigimasterFrameType), arrBytes[nOffset + 8]) || // frame type check
				((arrBytes[nOffset + 8] != (int)DigimasterFrameType.FRAME_TYPE_AUDIO) && !Enum.IsDefined(typeof(DigimasterResolution), arrBytes[nOffset + 10])) || // resolution check
				(ulDataSize == 0 || ulDataSize >= DIGIMASTER_MAX_LENGTH) || // received data length check
				(dtTimestamp > DateTime.UtcNow.AddDays(7) || dtTimestamp < DateTime.UtcNow.AddYears(-10))) // sanity check - 10 years before or 7 days in the future
			{
				// Any failed check asks for realignment. Examples are a dataSize of 0 or of 131072
				// and above, a timestamp more than 7 days ahead or over 10 years old, or a
				// non-audio frame with an undefined resolution.
				fRealign = true;
				return false;
			}
			return true;
		}
		#endregion
	}
}
