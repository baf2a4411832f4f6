/*
 * Frames LGR messages. Each one starts with a 20-byte header: signature byte, reserved byte,
 * 16-bit header size, then 32-bit body size, command code, result code and reserved field, all in
 * BitConverter machine order. LGRBaseMsg reads, checks and writes that header. LGRMessage wraps a
 * concrete message that it chooses on the first FindMessageHeader call, and its other IMessage
 * members pass through to that inner message. Those members therefore need a successful detection
 * first.
 */
using System;
using System.IO;
using Galvoza.Core.Messaging;
using Galvoza.Taldazo;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
	#region LGRMessage	
	/// <summary>
	/// LGRMessage is composite and dynamic
	/// Its derived type will change based on incoming data
	/// Use LGRMessageType to avoid relying on its runtime derived type
	/// </summary>
	public class LGRMessage : IMessage, IDisposable
	{
		#region Private Variables

		/// <summary>
		/// Stays null until FindMessageHeader picks a type. Serialise, ReadHeader, Content and
		/// ContentSize dereference it without checking.
		/// </summary>
		private IMessage m_lgrMessage;
		/// <summary>
		/// Once this moves away from LGR_UNKNOWN, detection is skipped on later calls and the same
		/// inner message handles every buffer.
		/// </summary>
		private LGRMsgType m_msgType;
		private bool m_fDisposed = false;

		#endregion

		#region Public properties

		/// <summary>
		/// LGRMessage is composite and dynamic
		/// Its derived type will change based on incoming data
		/// Use this to access the concrete type
		/// </summary>
		public IMessage LGRMsg
		{
			get { return m_lgrMessage; }
		}
		/// <summary>
		/// LGRMessage is composite and dynamic
		/// Use this to identify its derived/concrete type
		/// </summary>
		public LGRMsgType LGRMessageType
		{
			get { return m_msgType; }
		}

		#endregion

		#region IMessage

		public object SyncRoot 
		{
			get { return this; }
		}
		public byte[] Serialise(bool fContent)
		{
			return m_lgrMessage.Serialise(fContent);
		}

		public void ReadHeader(byte[] arrBytes, UInt32 nOffset, UInt32 nSize, ref UInt32 nHeaderSize, ref UInt32 nContentSize, ref byte[] boundary)
		{
			m_lgrMessage.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref boundary);
		}

		public MemoryStream Content 
		{ 
			get { return m_lgrMessage.Content; }
			set { m_lgrMessage.Content = value; }
		}

		public UInt32 ContentSize 
		{ 
			get { return m_lgrMessage.ContentSize; } 
			set { m_lgrMessage.ContentSize = value; } 
		}

		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] boundary, out bool fRealign)
		{
			fRealign = false;
			// Fewer than 20 bytes returns false without setting fRealign.
			if ((null == arrBytes) || ((null != arrBytes) && (nSize < 20))) 
			{
				return false;
			}
			if(LGRMsgType.LGR_UNKNOWN == m_msgType)
			{
				// A first byte other than 0xbf or 0xcf sets fRealign.
				if(0xbf != arrBytes[nOffset] && 0xcf != arrBytes[nOffset])
				{
					fRealign = true;
					return false;
				}
				if(0xbf == arrBytes[nOffset])
				{
					m_msgType = LGRMsgType.LGR_CONTROL;
					m_lgrMessage = new LGRControlMessage();
				}
				else
				{
					// For 0xcf, reads the two bytes at offset 8, which start the command-code
					// field. The value 5 selects an image packet, and any other value selects a
					// control message.
					UInt16 nPacketType = System.BitConverter.ToUInt16(arrBytes, nOffset + 8);
					if(5 != nPacketType)
					{
						m_msgType = LGRMsgType.LGR_CONTROL;
						m_lgrMessage = new LGRControlMessage();
					}
					else
					{
						m_msgType = LGRMsgType.LGR_MEDIADATA;
						m_lgrMessage = new LGRImagePacket();
					}
				}
			}
			// After Dispose, the inner message is null while the type stays set, so this returns
			// false instead of throwing.
			if(null == m_lgrMessage) return false;

			return m_lgrMessage.FindMessageHeader(arrBytes, nOffset, nSize, boundary, out fRealign);
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Locks on this object and releases the inner message at most once.
		/// </summary>
		protected void InternalDispose(bool fDisposing)
		{
			lock (SyncRoot) 
			{
				if(false == m_fDisposed)
				{
					if(fDisposing)
					{
						if(null != m_lgrMessage)
						{
							m_lgrMessage.Dispose();
							m_lgrMessage = null;
						}
					}

					m_fDisposed = true;					
				}
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}
		
		#endregion
	}
	#endregion

	#region LGRBaseMsg
	public abstract class LGRBaseMsg : IMessage, IDisposable
	{
		#region LGR Message Header

		/// <summary>
		/// Sets the only header size that ReadHeader and FindMessageHeader accept.
		/// </summary>
		static protected int LGRMSG_LENGTH = 20;
		protected byte	m_nSigNumber;
		protected byte  m_nReserved0;
		protected ushort m_nHeaderSize = (ushort) LGRMSG_LENGTH;
		protected uint m_nBodySize;
		protected uint m_nCCode;
		protected uint m_nRCode;
		protected uint m_nReserved1;
		protected MemoryStream m_abContent;

		#endregion

		#region Constructor

		public LGRBaseMsg()
		{
			
		}

		#endregion

		#region Public Properties

		public byte Signature 
		{
			get { return m_nSigNumber; }
			set { m_nSigNumber = value; }
		}

		public byte Reserved0
		{
			get { return m_nReserved0; }
			set { m_nReserved0 = value; }
		}

		public ushort HeaderLength 
		{
			get { return m_nHeaderSize; }
			set { m_nHeaderSize = value; }
		}

		public uint PayloadLength 
		{
			get { return m_nBodySize; }
			set { m_nBodySize = value; }
		}

		public uint CommandCode 
		{
			get { return m_nCCode; }
			set { m_nCCode = value; }
		}

		/// <summary>
		/// Masks keep bits in place without shifting them. For 0x01020003, CCType is 0x01000000,
		/// CCGroup is 0x00020000 and CCCommand is 0x0003. Bits 8–15 fall in none of the three.
		/// </summary>
		public uint CCType
		{
			get { return m_nCCode & 0xFF000000; }
		}

		public uint CCGroup
		{
			get { return m_nCCode & 0x00FF0000; }
		}

		public uint CCCommand
		{
			get { return m_nCCode & 0x0000FFFF; }
		}

		public uint ResultCode 
		{
			get { return m_nRCode; }
			set { m_nRCode = value; }
		}

		public uint Reserved1 
		{
			get { return m_nReserved1; }
			set { m_nReserved1 = value; }
		}
		#endregion
		
		#region Write Helper Functions

		protected void WriteData(byte[] abData, BinaryWriter writer)
		{
			writer.Write(abData, 0, abData.Length);
		}

		#endregion

		#region MedExMessageBase implementation

		/// <summary>
		/// Takes the body size from Content when it is set, so 100 content bytes give a 120-byte
		/// array. The array always has room for the body. When fContent is false, those body bytes
		/// stay zero. When fContent is true, Content must be set.
		/// </summary>
		public virtual byte[] Serialise(bool fContent) 
		{ 
			if (null != m_abContent) 
			{
				m_nBodySize = (uint) m_abContent.Length;
			}
			byte[] abMessage = new byte[m_nBodySize + m_nHeaderSize];
			MemoryStream ms = new MemoryStream(abMessage);
			BinaryWriter writer = new BinaryWriter(ms);	    
		
			abMessage[0] = m_nSigNumber; 
			abMessage[1] = m_nReserved0;
			// Skips the two bytes just written directly, so that the writer starts at offset 2.
			ms.Position += 2;

			byte[] abTemp = BitConverter.GetBytes(m_nHeaderSize);
			WriteData(abTemp, writer);
			
			abTemp = BitConverter.GetBytes(m_nBodySize);
			WriteData(abTemp, writer);

			abTemp = BitConverter.GetBytes(m_nCCode);
			WriteData(abTemp, writer);

			abTemp = BitConverter.GetBytes(m_nRCode);
			WriteData(abTemp, writer);

			abTemp = BitConverter.GetBytes(m_nReserved1);
			WriteData(abTemp, writer);

			if (fContent) 
			{
				// GetBuffer can return more than Length bytes, so only m_nBodySize bytes are
				// copied.
				abTemp = m_abContent.GetBuffer();
				writer.Write(abTemp, 0, (int) m_nBodySize);
			}

			writer.Close();
			ms.Close();
			return abMessage; 
		}

		/// <summary>
		/// Fills every header field before validating. A header size other than 20 throws
		/// ArgumentException with the fields already overwritten. On success, the header and body
		/// sizes are returned through the refs, and boundary is left as passed.
		/// </summary>
		public virtual void ReadHeader(byte[] arrBytes, UInt32 nOffset, UInt32 nSize,
			ref UInt32 nHeaderSize, ref UInt32 nContentSize, ref byte[] boundary)
		{
		    m_nSigNumber = arrBytes[nOffset];
		    m_nReserved0 = arrBytes[nOffset + 1];

			m_nHeaderSize = System.BitConverter.ToUInt16(arrBytes, (int) nOffset + 2);
			m_nBodySize = System.BitConverter.ToUInt32(arrBytes, (int) nOffset + 4);
			m_nCCode = System.BitConverter.ToUInt32(arrBytes, (int) nOffset + 8);
			m_nRCode = System.BitConverter.ToUInt32(arrBytes, (int) nOffset + 12);
			m_nReserved1 = System.BitConverter.ToUInt32(arrBytes, (int) nOffset + 16);

			if(LGRMSG_LENGTH != m_nHeaderSize)
			{
				throw new ArgumentException("Invalid header - Restart receive!");
			}
			nHeaderSize = m_nHeaderSize;
			nContentSize = m_nBodySize;
		}
		public MemoryStream Content 
		{ 
			get { return m_abContent; }
			set { m_abContent = value; }
		}
		public UInt32 ContentSize
		{ 
			get { return m_nBodySize; }
			set { m_nBodySize = value; }
		}

		public object SyncRoot 
		{
			get { return this; }
		}

		#endregion

		#region IDisposable

		protected bool m_fDisposed = false;
		
		/// <summary>
		/// The content stream is closed only on the Dispose path. The finalizer path just marks the
		/// object as disposed.
		/// </summary>
		protected virtual void InternalDispose(bool fDisposing)
		{
			lock (SyncRoot) 
			{
				if(false == m_fDisposed)
				{
					if(fDisposing)
					{
						if(null != m_abContent)
						{
							m_abContent.Close();
							m_abContent = null;
						}
					}

					m_fDisposed = true;					
				}
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		~LGRBaseMsg()
		{
			InternalDispose(false);
		}
		#endregion

		/// <summary>
		/// Returns true only when the first byte is 0xbf or 0xcf, at least 20 bytes are available,
		/// and the header-size field equals 20. A wrong signature or header size sets fRealign. A
		/// null array or too few bytes returns false without it.
		/// </summary>
		public virtual bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] boundary, out bool fRealign)
		{
			fRealign = false;
			if(null == arrBytes)
			{
				return false;
			}

			if((0xbf != arrBytes[nOffset]) && (0xcf != arrBytes[nOffset]))
			{
				fRealign = true;
				return false;
			}
			else if(nSize >= LGRMSG_LENGTH)
			{
				UInt16 nLgrHeaderSize = System.BitConverter.ToUInt16(arrBytes, nOffset + 2);
				if(LGRMSG_LENGTH != nLgrHeaderSize)
				{
					fRealign = true;
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}
	}
	#endregion
}
//END: namespace ------------------------------------------------
