/*
 * Defines the six-byte PTZ message header and its conversion to and from bytes, with subclasses
 * adding a body. Serialise writes the header in network order and appends InternalSerialise's
 * result. Deserialise parses the header once, builds an "objectID:operation" key and, for a key in
 * a static table, creates the matching subclass from the same bytes; that subclass's override then
 * reads on from the index the base returns.
 */
using System;
using Galvoza.NetMedEx.Utility;
using System.Collections;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Ptz{
	internal class BicomPacket{
		/// <summary>
		/// Header size: 1 flags byte, 2 server ID bytes, 2 object ID bytes and 1 operation code
		/// byte.
		/// </summary>
		public const int BICOMHEADER_LENGTH = 6;
		public const ushort PTZ_SERVER_ID = 6;
		public const ushort PTZ_POSITION_OBJ = 0x110;
		public const ushort PTZ_POSITION_PAN = 0x112;
		public const ushort PTZ_POSITION_TILT = 0x113;
		public const ushort PTZ_POSITION_ZOOM = 0x114;
		public const ushort PTZ_PREPOSITION_OBJ = 0x2000;
		public const ushort PTZ_AUTOPANSCAN_OBJ = 0x100;
		public const ushort PTZ_AUTOPANSCAN_MODE = 0x101;
		public const ushort PTZ_AUTOPANSCAN_SPEED = 0x101;
		
		public const byte MESS_PTZ_MOVCONTVARSPEED = 0x85;
		public const byte MESS_PTZ_MOVCONTVARFINSPEED = 0x89;
		public const byte MESS_PTZ_GETPOSITION = 0xA7;
		public const byte MESS_PTZ_STOREPRESET = 0x80;
		public const byte MESS_PTZ_GOTOPRESET = 0x81;
		
		/// <summary>
		/// Generic operation types
		/// </summary>
		public const byte MESS_GET = 1;
		public const byte MESS_SET = 2;
		public const byte MESS_SETGET = 3;

		#region fields

		protected ushort m_serverID;
		protected ushort m_objectID;
		protected byte m_operation;
		protected byte[] m_payload;
		/// <summary>
		/// 0x80 sets only the high bit, the one FlagsEnabled reads at position 7. RequireReply,
		/// BestEffort and ReceiveErrors start false.
		/// </summary>
		protected byte m_flags = 0x80;
		/// <summary>
		/// Maps CreateOperationID keys to packet types; it is filled once by the static constructor
		/// and read by Deserialise.
		/// </summary>
		private static Hashtable sm_messTypes;

		#endregion

		#region public properties

		public bool RequireReply{
			set{
				Sys.SetValue(0, 1, (byte)(value?1:0), ref m_flags);
			}
			get{
				return Sys.GetBoolValue(0, m_flags);
			}
		}

		public bool BestEffort{
			set{
				Sys.SetValue(1, 1, (byte)(value?1:0), ref m_flags);
			}
			get{
				return Sys.GetBoolValue(1, m_flags);
			}
		}

		public bool ReceiveErrors{
			set{
				Sys.SetValue(2, 1, (byte)(value?1:0), ref m_flags);
			}
			get{
				return Sys.GetBoolValue(2, m_flags);
			}
		}

		public bool FlagsEnabled{
			get{
				return Sys.GetBoolValue(7, m_flags);
			}
		}

		public ushort ServerID{
			set{
				m_serverID = value;
			}
			get{
				return m_serverID;
			}
		}

		public ushort ObjectID{
			set{
				m_objectID = value;
			}
			get{
				return m_objectID;
			}
		}

		public byte OperationCode{
			set{
				m_operation = value;
			}
			get{
				return m_operation;
			}
		}

		public byte[] Payload{
			set{
				m_payload = value;
			}
			get{
				return m_payload;
			}
		}
		
		#endregion

		static BicomPacket(){
			sm_messTypes = new Hashtable();
			// Key example: PTZ_POSITION_OBJ 0x110 with opcode 0x85 gives "272:133", since both
			// numbers are written in decimal.
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_POSITION_OBJ, MESS_PTZ_MOVCONTVARSPEED)] = typeof(BicomCVSPTZPacket);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_POSITION_OBJ, MESS_PTZ_MOVCONTVARFINSPEED)] = typeof(BicomCVFSPTZPacket);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_POSITION_PAN, MESS_GET)] = typeof(BicomGetUShortFromPosition);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_POSITION_TILT, MESS_GET)] = typeof(BicomGetUShortFromPosition);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_POSITION_ZOOM, MESS_GET)] = typeof(BicomGetUShortFromPosition);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_AUTOPANSCAN_MODE, MESS_SETGET)] = typeof(BicomPTZAutoPanScan);
			sm_messTypes[BicomPacket.CreateOperationID(PTZ_AUTOPANSCAN_OBJ, MESS_SETGET)] = typeof(BicomPTZAutoPanScan);
		}

		public BicomPacket(){
		}

		public BicomPacket(byte[] buff){
			byte[] data = DecodePacket(buff);

			// This is a virtual call from the constructor, so for a subclass it runs the override
			// before the subclass constructor body, which the subclasses shown leave empty.
			this.InternalDeserialise(data);
		}

		protected virtual int InternalDeserialise(byte[] data){
			int i = 0;
			
			m_flags = data[i++];
			// Two-byte fields are byte-reversed before BitConverter, the counterpart of
			// Sys.HostToNetBytes in Serialise.
			m_serverID = BitConverter.ToUInt16(Sys.GetReverseBytes(data, i, 2), 0);
			i += 2;
			m_objectID = BitConverter.ToUInt16(Sys.GetReverseBytes(data, i, 2), 0);
			i += 2;
			m_operation = data[i++];
			
			// Returns 6, the offset where subclass bodies start.
			return i;
		}

		protected virtual byte[] InternalSerialise(){
			return null;
		}

		public byte[] Serialise(){
			int i = 0;
			byte[] data = new byte[BICOMHEADER_LENGTH];
			
			//set fields
			data[i++] = m_flags;
			Array.Copy(Sys.HostToNetBytes(m_serverID), 0, data, i, 2);
			i += 2;
			Array.Copy(Sys.HostToNetBytes(m_objectID), 0, data, i, 2);
			i += 2;
			data[i++] = m_operation;
			
			byte[] payload = this.InternalSerialise();

			// A null body means a header-only packet. For example, BicomGetUShortFromPosition
			// yields 6 bytes, while a three-byte speed body yields 9.
			if(payload == null)
				return EncodePacket(data);

			byte[] full = new byte[BICOMHEADER_LENGTH+payload.Length];
			Array.Copy(data, 0, full, 0, data.Length);
			Array.Copy(payload, 0, full, data.Length, payload.Length);

			return EncodePacket(full);
		}

		public static string CreateOperationID(ushort objID, byte nOperationID){
			return objID+":"+nOperationID;
		}

		public static BicomPacket Deserialise(byte[] data){
			try{
				BicomPacket tmp = new BicomPacket(data);
				string opID = BicomPacket.CreateOperationID(tmp.ObjectID, tmp.OperationCode);
				// A key missing from the table gives null. Any exception, such as an index error
				// from a buffer shorter than the header, is logged and also gives null.
				if(sm_messTypes.ContainsKey(opID)){
					return ((BicomPacket)Activator.CreateInstance((Type)sm_messTypes[opID], new object[]{data}));
				}
			}catch(Exception ex){
				LOG.ERROR("Failed to deserialize data", ex);
			}
			return null;
		}


		/// <summary>
		/// Both codec hooks return their input unchanged, so the wire bytes are exactly the ones
		/// Serialise builds.
		/// </summary>
		private byte[] DecodePacket(byte[] buff){
			return buff;
		}

		private byte[] EncodePacket(byte[] buff){
			return buff;
		}



	}
}
