using System;
using System.Collections;

using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// Packet of the AllView dome protocol, whose header is 5 or 7 bytes depending on the address
	/// mode in the first byte.
	/// </summary>
	internal class AllViewPacket
	{
		// Control Panel Message Types:
		public const ushort MESS_ERROR           = 0x7FFF;
		public const ushort MESS_STATUS          = 0x4001;
		public const ushort MESS_MOTIONCONTROL   = 0x4002;
		public const ushort MESS_PRESETCONTROL   = 0x4004;
		public const ushort MESS_TOURCONTROL     = 0x4005;	
		public const ushort MESS_TOURPOINTINFO   = 0x4006;
		public const ushort MESS_POSITION_REQ    = 0x400F;
		public const ushort MESS_POSITION_SEEK   = 0x4010;
		public const ushort MESS_MIMICCONTROL    = 0x4012;
		public const ushort MESS_STEADYSHOT      = 0x4013;
		public const ushort MESS_TOURINFOREAD    = 0x4017;
		public const ushort MESS_TOURINFOWRITE   = 0x4018;
		
		//	
		// This is a map of AllViewPackets that map onto ProtocolIDs
		//
		static Hashtable sm_messTypes = new Hashtable();
		static AllViewPacket()
		{
			sm_messTypes[MESS_STATUS]			= typeof(AllViewStatus);
			sm_messTypes[MESS_MOTIONCONTROL]	= typeof(AllViewMotionControl);
			sm_messTypes[MESS_POSITION_REQ]		= typeof(AllViewPositionRequest);
		}

		/// <summary>
		/// Bits 0 to 5 hold the protocol version and bits 6 and 7 the address mode.
		/// </summary>
		byte		m_protoModeVer = 0x01;
		ushort		m_destNodeTypeAddr;
		ushort		m_srcNodeTypeAddr;
		ushort		m_contTypeCode;
				
		protected ushort InternalContentCode
		{
			set{Sys.SetValue(0, 15, value, ref m_contTypeCode);}
		}

		public bool	 		AddressMode16Bit 
		{
			get{return (Sys.GetValue(6, 2, m_protoModeVer) == 1);}
			// Mode 1 is the 16-bit form with no source address; any other value reads as the
			// longer form, and clearing it writes 3.
			set{Sys.SetValue(6, 2, (byte)(value ? 1 : 3), ref m_protoModeVer);}
		}
		public byte 		ProtocolVersion  
		{
			get{return Sys.GetValue(0, 6, m_protoModeVer);}
		}
		
		public ushort DestNodeType    
		{
			get{return Sys.GetValue(12, 4, m_destNodeTypeAddr);}
			set{Sys.SetValue(12, 4, value, ref m_destNodeTypeAddr);}
		}
		
		public ushort DestNodeAddress 
		{
			get{return Sys.GetValue(0, 12, m_destNodeTypeAddr);}
			set{Sys.SetValue(0, 12, value, ref m_destNodeTypeAddr);}
		}

		public ushort SourceNodeType    
		{
			get{return Sys.GetValue(12, 4, m_srcNodeTypeAddr);}
			set{Sys.SetValue(12, 4, value, ref m_srcNodeTypeAddr);}
		}
		
		public ushort SourceNodeAddress 
		{
			get{return Sys.GetValue(0, 12, m_srcNodeTypeAddr);}
			set{Sys.SetValue(0, 12, value, ref m_srcNodeTypeAddr);}
		}

		
		public bool	 ContentType  
		{
			get{return Sys.GetBoolValue(15, m_contTypeCode);}
			set{Sys.SetValue(15, 1, (ushort)(value ? 1 : 0), ref m_contTypeCode);}
		}
		
		public ushort ContentCode  
		{
			get{return Sys.GetValue(0, 15, m_contTypeCode);}
		}
		
		
		public AllViewPacket()
		{
		}

		public AllViewPacket(byte[] buff)
		{			
			byte[] data = DecodePacket(buff);
			InternalDeserialise(data);			
		}

		protected virtual int InternalDeserialise(byte[] data)
		{
			int nCur = 0;
			
			m_protoModeVer				= data[nCur++];
			
			m_destNodeTypeAddr			= BitConverter.ToUInt16(Sys.GetReverseBytes(data, nCur, 2), 0);
			nCur						+=2;
			
			// The short form has no source field, so the content code follows the destination
			// directly.
			if(AddressMode16Bit)
			{
				m_contTypeCode		= BitConverter.ToUInt16(Sys.GetReverseBytes(data, nCur, 2), 0);
				nCur						+=2;
			}
			else
			{
				m_srcNodeTypeAddr		= BitConverter.ToUInt16(Sys.GetReverseBytes(data, nCur, 2), 0);
				nCur						+=2;

				m_contTypeCode			= BitConverter.ToUInt16(Sys.GetReverseBytes(data, nCur, 2), 0);
				nCur						+=2;
			}

			return nCur;
		}

		protected virtual byte[] InternalSerialise()
		{
			return null;
		}

		public byte[] Serialise()
		{			
			byte[] _head;
			
			if(AddressMode16Bit)
			{
				_head = new byte[]{	m_protoModeVer, 
									  (byte)(m_destNodeTypeAddr>>8), 
									  (byte)(m_destNodeTypeAddr), 
									  (byte)(m_contTypeCode>>8),
									  (byte)(m_contTypeCode)		};
			}
			else
			{
				_head = new byte[]{ m_protoModeVer, 
									  (byte)(m_destNodeTypeAddr>>8), 
									  (byte)(m_destNodeTypeAddr), 
									  (byte)(m_srcNodeTypeAddr>>8), 
									  (byte)(m_srcNodeTypeAddr),                      
									  (byte)(m_contTypeCode>>8),
									  (byte)(m_contTypeCode)	};
			}

			byte[] payload = InternalSerialise();
			if(payload == null)
				payload = new byte[0];
			
			byte[] _buff = new byte[_head.Length + payload.Length];						
			Array.Copy(_head, 0, _buff, 0, _head.Length);
			Array.Copy(payload, 0, _buff, _head.Length, payload.Length);

			return EncodePacket(_buff);
		}

		
		public static AllViewPacket Deserialise(byte[] data)
		{	
			try
			{
				AllViewPacket pkt = new AllViewPacket(data);
                
				// Only status, motion control and position request are mapped; other content codes
				// return null.
				if(sm_messTypes.ContainsKey(pkt.ContentCode))
				{
					Type t = (Type)sm_messTypes[pkt.ContentCode];

					return (AllViewPacket)Activator.CreateInstance(t, new object[]{data});
				}
			}
			catch(Exception e)
			{
				LOG.ERROR("Failed to deserialize data", e);
			}

			return null;
		}

		/// <summary>
		/// Undoes 0x1B escaping and checks the checksum; a frame ends with 0x1B 0x00, and data
		/// running out first throws.
		/// </summary>
		private byte[] DecodePacket(byte[] buff)
		{
			ArrayList data = new ArrayList();
			bool bEscape = false;

			int nPos = 0;
			byte nCheckSum = 0;

			while(nPos < buff.Length)
			{
				if(bEscape == true)
				{
					bEscape = false;
                    
					switch(buff[nPos])
					{
						case 0x00:
						
							// The checksum covers every data byte plus the decoded length plus
							// one, and must total zero modulo 256.
							nCheckSum += (byte)(data.Count & 0xFF);
							if(nCheckSum == 0)
								return (byte[])data.ToArray(typeof(byte));
			
							throw new Exception("AllView Protocol - Invalid checksum");

						// A 0x1B data byte is sent as 0x1B followed by 0x03, as EncodePacket
						// writes; 0x1B 0x1B is also read as one 0x1B.
						case 0x03:
						case 0x1B:
							nCheckSum += (0x1B);
							data.Add((byte)0x1B);
							nPos++;
							break;

						default:
							throw new Exception("AllView Protocol - Invalid escape sequence");
					}
				}
				else if(buff[nPos] == 0x1B)
				{
					bEscape = true;
					nPos++;
				}
				else	
				{
					nCheckSum += buff[nPos];
					data.Add(buff[nPos++]);
				}
			}

			throw new Exception("AllView Protocol - Invalid data length");
		}
		
		private byte[] EncodePacket(byte[] buff)
		{
			byte[] temp = new byte[buff.Length * 2];

			int nPos = 0;
			int nTempPos = 0;
			// Starts at length plus one so the end check can count the same length; for example 2
			// bytes 0x01 0x02 sum to 6 and the checksum byte is 0xFA.
			byte nCheckSum = (byte)(buff.Length + 1);

			// Payloads over 100 bytes are refused; the temp buffer is sized twice the input for
			// escapes plus the checksum and terminator.
			if(buff.Length > 100)
				throw new Exception("AllView Data Overflow Error");

			while( nPos < buff.Length )
			{
				temp[nTempPos++] = buff[nPos];
				if(buff[nPos] == 0x1B)
					temp[nTempPos++] = 0x03;

				nCheckSum += buff[nPos++];
			}

			// Two's complement so that the sum of everything including this byte is zero modulo
			// 256.
			nCheckSum = (byte)((0x100 - nCheckSum) & 0xFF);
			temp[nTempPos++] = nCheckSum;
			if(nCheckSum == 0x1B)
				temp[nTempPos++] = 0x03;


			// Terminator pair that DecodePacket reads as the end of the frame.
			temp[nTempPos++] = 0x1B;
			temp[nTempPos++] = 0x00;

			byte[] buff2 = new byte[nTempPos];
			Array.Copy(temp, 0, buff2, 0, nTempPos);

			return buff2;
		}
	}
}
