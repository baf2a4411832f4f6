using System;
using System.IO;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.MpegPS
{
	/// <summary>
	/// Summary description for PS Program Message.
	/// </summary>
	internal class PSPESMessage :  IMessage, IDisposable 
	{
		private const int MIN_HEADER_LEN = 4+2;
		// First four bytes 00 00 01 xx are 'PES' code
		// Next two bytes are the packet LENGTH
		private static readonly byte[] PES_SC_BYTES = {0x00,0x00,0x01};

		private MemoryStream m_abContent;
		private bool m_fDisposed;
		private PSPackMessage m_packMsg;
		private uint m_ContentLength;

		internal PSPESMessage()
		{
			
		}


		#region IMessage Members

		public object SyncRoot
		{
			get { return this;}
		}

		public PSPackMessage PackHeader
		{
			get { return m_packMsg; }
			set { m_packMsg = value; }
		}
	

		public byte[] Serialise(bool fContent)
		{
			return null;
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			ushort usLength = 0;

			// Compute length of PES Content
			Sys.NetBytesToHost(arrBytes, (int)nOffset+MIN_HEADER_LEN-2, out usLength);
			
			nHeaderSize = 0;
			nContentSize = (uint)(usLength + MIN_HEADER_LEN); // (To include the identifier 3 bytes + length 2 bytes + 1 byte)
		}

		public MemoryStream Content
		{
			get { return m_abContent;  }
			set { m_abContent = value; }
		}

		public uint ContentSize
		{
			get { return m_ContentLength; }
			set { m_ContentLength = value; }
		}

		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;
			if ( nSize < MIN_HEADER_LEN)
				return false;

			if (arrBytes[nOffset] == PES_SC_BYTES[0] && arrBytes[nOffset+1] == PES_SC_BYTES[1] && arrBytes[nOffset+2] == PES_SC_BYTES[2])
			{
				return true;
			}

			fRealign = true;
			return false;
		}

		protected void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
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

		#endregion

		#region IDisposable Members

		/// <summary>
		/// IDisposable implementation
		/// Call Dispose to free resources
		/// </summary>
		public void Dispose()
		{
			//Use SupressFinalize in case a subclass
			//of this type implements a finalizer.
			GC.SuppressFinalize(this);
			
			InternalDispose(true);
		}
		
		/// <summary>
		/// Finalizer to free unmanaged resources
		/// </summary>
		~PSPESMessage()
		{
			InternalDispose(false);
		}

		#endregion
	}
}
