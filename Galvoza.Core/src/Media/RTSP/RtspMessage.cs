using System;
using System.IO;
using Galvoza.Core.Messaging;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// A message read from an RTSP connection: either a control message (request or response,
	/// held as a <see cref="WebMessage"/>) or media interleaved on the connection (RFC 2326
	/// 10.12), held as an <see cref="InterleavedRTSPMediaPacket"/>. The kind is decided by the
	/// first byte: '$' starts interleaved data.
	/// </summary>
	internal class RtspMessage : IMessage, IDisposable
	{
		private bool m_fDisposed;
		private RtspMsgType m_msgType;
		private IMessage m_rtspMessage;

		public RtspMessage()
		{
		}

		public IMessage RtspMsg
		{
			get { return m_rtspMessage; }
		}

		public RtspMsgType RtspMessageType
		{
			get { return m_msgType; }
		}

		#region IMessage Members

		public object SyncRoot
		{
			get { return this;}
		}

		public byte[] Serialise(bool fContent)
		{
			return m_rtspMessage.Serialise(fContent);
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			m_rtspMessage.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref abBoundary);
		}

		public MemoryStream Content
		{
			get { return m_rtspMessage.Content; }
			set { m_rtspMessage.Content = value; }
		}

		public uint ContentSize
		{
			get { return m_rtspMessage.ContentSize; }
			set { m_rtspMessage.ContentSize = value; }
		}

		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;

			if (m_msgType == RtspMsgType.RMT_UNKNOWN)
			{
				if (nSize < 1)
					return false;

				if (arrBytes[nOffset] == InterleavedRTSPMediaPacket.MAGIC)
				{
					m_msgType = RtspMsgType.RMT_MEDIADATA;
					m_rtspMessage = new InterleavedRTSPMediaPacket();
				}
				else
				{
					m_msgType = RtspMsgType.RMT_CONTROL;
					m_rtspMessage = new WebMessage();
				}
			}

			return m_rtspMessage.FindMessageHeader(arrBytes, nOffset, nSize, abBoundary, out fRealign);
		}

		protected void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				if (!m_fDisposed)
				{
					if (fDisposing)
					{
						if (m_rtspMessage != null)
						{
							m_rtspMessage.Dispose();
							m_rtspMessage = null;
						}
					}
					m_fDisposed = true;
				}
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// IDisposable implementation
		/// Call Dispose to free resources
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);

			InternalDispose(true);
		}

		~RtspMessage()
		{
			InternalDispose(false);
		}

		#endregion
	}
}
