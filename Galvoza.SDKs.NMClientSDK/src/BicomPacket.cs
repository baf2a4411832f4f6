/*
 * Builds and parses Bicom packets: a 6-byte header of flags, big-endian server ID, big-endian
 * object ID and operation code, followed by a payload from a subclass. Framing is a pass-through
 * here, so Serialise output and Deserialise input are the raw header plus payload. Deserialise
 * parses the header, looks up the object/operation pair in a static map, and builds the matching
 * subclass from the same bytes; that subclass's constructor parses them again through its
 * InternalDeserialise override.
 */
using System;
using System.Collections;

using Galvoza.Core.Logging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomPacket
	{
		public const int BICOMHEADER_LENGTH = 6;
				
		public const ushort PTZ_SERVER_ID					= 6;

		public const ushort PTZ_POSITION_OBJ				= 272;
		public const ushort PTZ_POSITION_PAN				= 274;
		public const ushort PTZ_POSITION_TILT				= 275;
		public const ushort PTZ_POSITION_ZOOM				= 276;

		public const ushort PTZ_PREPOSITION_OBJ				= 8192;

		public const byte MESS_PTZ_MOVCONTVARSPEED			= 0x85;
		public const byte MESS_PTZ_MOVCONTVARFINSPEED		= 0x89;

		public const byte MESS_PTZ_GETPOSITION				= 0xA7;

		public const byte MESS_PTZ_STOREPRESET				= 0x80;
		public const byte MESS_PTZ_GOTOPRESET				= 0x81;


		public const byte MESS_GET							= 0x01;
		
		//	
		// This is a map of BicomPaskets that map onto ObjectId/MsgType pairs
		//
		static Hashtable sm_messTypes = new Hashtable();
		/// <summary>
		/// Pairs not registered here, including both preset operations, make Deserialise return
		/// null, so they cannot be matched as replies.
		/// </summary>
		static BicomPacket()
		{
			sm_messTypes[CreateOperationID(PTZ_POSITION_OBJ,	MESS_PTZ_MOVCONTVARSPEED)]	= typeof(BicomCVSPTZPacket);
			sm_messTypes[CreateOperationID(PTZ_POSITION_OBJ,	MESS_PTZ_MOVCONTVARFINSPEED)]	= typeof(BicomCVFSPTZPacket);
		
			sm_messTypes[CreateOperationID(PTZ_POSITION_PAN,	MESS_GET)]	= typeof(BicomGetUShortFromPosition);
			sm_messTypes[CreateOperationID(PTZ_POSITION_TILT,	MESS_GET)]	= typeof(BicomGetUShortFromPosition);
			sm_messTypes[CreateOperationID(PTZ_POSITION_ZOOM,	MESS_GET)]	= typeof(BicomGetUShortFromPosition);

		}

		protected	ushort							m_serverID;
		protected	ushort							m_objectID;
		protected	byte							m_operation;
		/// <summary>
		/// The default 0x80 sets bit 7, which FlagsEnabled reads; bits 0-2 hold RequireReply,
		/// BestEffort and ReceiveErrors.
		/// </summary>
		protected	byte							m_flags = 0x80;

		protected	byte[]							m_payload;

		public bool RequireReply
		{
			get { return Sys.GetBoolValue(0, m_flags); }
			set { Sys.SetValue(0, 1, (byte)(value ? 1 : 0), ref m_flags);}
		}

		public bool BestEffort
		{
			get { return Sys.GetBoolValue(1, m_flags); }
			set { Sys.SetValue(1, 1, (byte)(value ? 1 : 0), ref m_flags);}
		}

		public bool ReceiveErrors
		{
			get { return Sys.GetBoolValue(2, m_flags); }
			set { Sys.SetValue(2, 1, (byte)(value ? 1 : 0), ref m_flags);}
		}

		public bool FlagsEnabled
		{
			get { return Sys.GetBoolValue(7, m_flags); }
		}


		public ushort ServerID
		{
			get { return m_serverID; }
			set { m_serverID = value;}
		}

		public ushort ObjectID
		{
			get { return m_objectID; }
			set { m_objectID = value;}
		}

		public byte OperationCode
		{
			get { return m_operation; }
			set { m_operation = value;}
		}

		public byte[] Payload
		{
	  	  get { return m_payload; }
	  	  set { m_payload = value; }
		}
	
		public BicomPacket()
		{
		}

		public BicomPacket(byte[] buff)
		{			
			byte[] data = DecodePacket(buff);
			InternalDeserialise(data);			
		}
	
		/// <summary>
		/// Returns 6, the header length, as the offset where a subclass payload starts. The two
		/// ushorts are reversed before BitConverter, so on a little-endian host they are read in
		/// the high-byte-first order Serialise writes.
		/// </summary>
		protected virtual int InternalDeserialise(byte[] data)
		{
			int cur = 0;

			m_flags						= data[cur++];

			m_serverID					= BitConverter.ToUInt16(Sys.GetReverseBytes(data, cur, 2), 0);
			cur							+= 2;

			m_objectID					= BitConverter.ToUInt16(Sys.GetReverseBytes(data, cur, 2), 0);
			cur							+= 2;

			m_operation					= data[cur++];
				
			return cur;
		}

		protected virtual byte[] InternalSerialise()
		{
			return null;
		}

		public byte[] Serialise()
		{
			int cur = 0;

			byte[] head = new byte[BICOMHEADER_LENGTH];

			head[cur++]					= this.m_flags;

			Array.Copy(Sys.HostToNetBytes(m_serverID), 0, head, cur, 2);
			cur+=2;
			
			Array.Copy(Sys.HostToNetBytes(m_objectID), 0, head, cur, 2);
			cur+=2;

			head[cur++]					= this.m_operation;					
		
			// With a null payload, the 6-byte header is sent alone.
			byte[] payload = InternalSerialise();
			if(payload == null)
				return EncodePacket(head);
			
			byte[] buff = new byte[BICOMHEADER_LENGTH + payload.Length];						
			Array.Copy(head, 0, buff, 0, head.Length);
			Array.Copy(payload, 0, buff, head.Length, payload.Length);
				
		

			return EncodePacket(buff);
		}
		
		/// <summary>
		/// Key for both the type map and BicomIPProtocol's pending-request table; object 274 with
		/// operation 0x01 gives "274:1".
		/// </summary>
		public static string CreateOperationID(ushort objID, byte nOperationID)
		{
			return objID.ToString() + ":" + nOperationID.ToString();
		}

		/// <summary>
		/// Returns null for an unmapped pair or on any exception, which is logged; input that is
		/// too short fails during indexing and is caught here.
		/// </summary>
		public static BicomPacket Deserialise(byte[] data)
		{
			try
			{
				BicomPacket pkt = new BicomPacket(data);
				

				if(sm_messTypes.ContainsKey(CreateOperationID(pkt.ObjectID, pkt.OperationCode)))
				{
					string id = CreateOperationID(pkt.ObjectID, pkt.OperationCode);
					Type t = (Type)sm_messTypes[id];

					// Every mapped type needs a public byte[] constructor for this call.
					BicomPacket concreteClass = (BicomPacket)Activator.CreateInstance(t, new object[]{data});

					return concreteClass;
				}
			}
			catch(Exception e)
			{
				LOG.ERROR("Failed to deserialize data", e);
			}

			return null;
		}

		private byte[] DecodePacket(byte[] buff)
		{
			return buff;			
		}

		private byte[] EncodePacket(byte[] buff)
		{
			return buff;
		}
	}
}
