/*
 * Frames and parses packets of the CDome protocol. A packet is a header followed by message
 * content. The header holds one version/mode byte, a destination word, a source word only when not
 * in 16-bit address mode, and a content word; the content comes from InternalSerialise. Serialise
 * wraps the whole packet with EncodePacket, which escapes 0x1B bytes, appends a checksum and ends
 * with 0x1B 0x00. Deserialise reverses this: it decodes and checks the frame through a plain
 * CDomePacket, reads its content code, and builds the subclass registered for that code in
 * sm_messTypes from the same raw bytes. Subclasses set their code through InternalContentCode and
 * supply their content by overriding the two Internal methods.
 */
namespace Galvoza.Core.Ptz {
	using System;
	using System.Collections;

   using Galvoza.NetMedEx.Utility;

   using Galvoza.Core.Logging;
   using Galvoza.Core.Data;

	internal class CDomePacket {
      #region const
      /// <summary>
      /// Message types
      /// </summary>
      public const UInt16 MESS_ERROR			 = 0x7FFF;
      public const UInt16 MESS_STATUS	      = 0x4001;
      public const UInt16 MESS_MOTIONCONTROL	= 0x4002;
      public const UInt16 MESS_LENSCONTROL	= 0x4003;
      public const UInt16 MESS_PRESETCONTROL  = 0x4004;
      public const UInt16 MESS_TOURCONTROL    = 0x4005;
      public const UInt16 MESS_TOURPOINTINFO  = 0x4006;
      public const UInt16 MESS_POSITION_REQ   = 0x400F;
      public const UInt16 MESS_POSITION_SEEK  = 0x4010;
      public const UInt16 MESS_MIMICCONTROL   = 0x4012;
      public const UInt16 MESS_STEADYSHOT     = 0x4013;
      public const UInt16 MESS_TOURINFOREAD   = 0x4017;
      public const UInt16 MESS_TOURINFOWRITE  = 0x4018;

      /// <summary>
      /// 0x1B starts a two-byte escape; followed by 0x00 it ends the frame, and followed by 0x03 it
      /// stands for a data byte 0x1B.
      /// </summary>
      private const byte STD_ESCAPE   = 0x1B;
      private const byte STD_ESCESC   = 0x03;
      private const byte STD_NULLNULL = 0x00;
      /// <summary>
      /// Largest unencoded packet, header included, that EncodePacket accepts; longer input throws
      /// a data overflow exception.
      /// </summary>
      private const int SIZE_OF_PACK  = 100;
      #endregion
      #region Static ctor

      /// <summary>
      /// Maps content codes to the subclass Deserialise creates; any code not listed here,
      /// MESS_ERROR included, makes Deserialise return null. The keys are boxed ushort constants,
      /// which match the boxed ushort ContentCode used in the lookup; an int key would not match.
      /// </summary>
      static CDomePacket() {
         sm_messTypes = new Hashtable();
         sm_messTypes[MESS_STATUS] = typeof(CDomeStatus);
         sm_messTypes[MESS_MOTIONCONTROL] = typeof(CDomeMotionControl);
         sm_messTypes[MESS_POSITION_REQ] = typeof(CDomePositionRequest);
      }

      private static Hashtable sm_messTypes;

      #endregion
      #region Local data

      ushort m_destNodeTypeAddr;
      ushort m_srcNodeTypeAddr;
      ushort m_contTypeCode;
      byte m_protoModeVer = 1;

      /// <summary>
      /// Lets subclasses set field (0, 15) of the content word, the part ContentCode reads, while
      /// the (15, 1) field read by ContentType keeps its value.
      /// </summary>
      protected ushort InternalContentCode {
         set { Sys.SetValue(0, 15, value, ref m_contTypeCode); }
      }

      #endregion
      #region ctor

      public CDomePacket() {
      }

      /// <summary>
      /// Decodes and checksum-verifies the frame before reading the header, and throws on a bad
      /// frame. Registered subclasses need a constructor with this signature, because Deserialise
      /// creates them through it.
      /// </summary>
      public CDomePacket(byte[] buff) {
         byte[] data = DecodePacket(buff);
         InternalDeserialise(data);
      }

		#endregion
      #region Virtual methods

      /// <summary>
      /// Reads the header and returns the offset where content starts: 5 in 16-bit mode and 7
      /// otherwise. Overrides can call the base and continue from that position. AddressMode16Bit
      /// is read after the first byte is stored, so the mode comes from the received data.
      /// </summary>
      protected virtual int InternalDeserialise(byte[] data) {
         int pos = 0;
         m_protoModeVer = data[pos++];
         m_destNodeTypeAddr = BitConverter.ToUInt16(Sys.GetReverseBytes(data, pos, 2), 0);
         pos += 2;
         if (AddressMode16Bit) {
            m_contTypeCode = BitConverter.ToUInt16(Sys.GetReverseBytes(data, pos, 2), 0);
            pos += 2;
         }
         else {
            m_srcNodeTypeAddr = BitConverter.ToUInt16(Sys.GetReverseBytes(data, pos, 2), 0);
            pos += 2;
            m_contTypeCode = BitConverter.ToUInt16(Sys.GetReverseBytes(data, pos, 2), 0);
            pos += 2;
         }
         return pos;
      }

      /// <summary>
      /// Supplies the content bytes that Serialise appends after the header; subclasses that send
      /// messages override it.
      /// </summary>
      protected virtual byte[] InternalSerialise() {
         return null;
      }

      #endregion
      #region Base methods

      /// <summary>
      /// Writes header words high byte first, in the same field order that InternalDeserialise
      /// reads.
      /// </summary>
      public byte[] Serialise() {
         byte[] packet;
         if (AddressMode16Bit) {
            packet = new byte[5];
            packet[0] = m_protoModeVer;
            packet[1] = (byte)(m_destNodeTypeAddr >> 8);
            packet[2] = (byte)(m_destNodeTypeAddr);
            packet[3] = (byte)(m_contTypeCode >> 8);
            packet[4] = (byte)(m_contTypeCode);
         }
         else {
            packet = new byte[7];
            packet[0] = m_protoModeVer;
            packet[1] = (byte)(m_destNodeTypeAddr >> 8);
            packet[2] = (byte)(m_destNodeTypeAddr);
            packet[3] = (byte)(m_srcNodeTypeAddr >> 8);
            packet[4] = (byte)(m_srcNodeTypeAddr);
            packet[5] = (byte)(m_contTypeCode >> 8);
            packet[6] = (byte)(m_contTypeCode);
         }
         byte[] contents = InternalSerialise();
         byte[] buff = new byte[packet.Length+contents.Length];
         Array.Copy(packet, 0, buff, 0, packet.Length);
         Array.Copy(contents, 0, buff, packet.Length, contents.Length);
         return EncodePacket(buff);
      }

      /// <summary>
      /// The first construction only serves to read ContentCode. The registered type is then built
      /// again from the original bytes so that its own InternalDeserialise runs. Decode errors,
      /// unknown codes and constructor failures all give null, and errors are logged.
      /// </summary>
      public static CDomePacket Deserialise(byte[] data) {
         try {
            CDomePacket obj = new CDomePacket(data);
            if (sm_messTypes.ContainsKey(obj.ContentCode))
               return (CDomePacket)Activator.CreateInstance(
                  (Type)sm_messTypes[obj.ContentCode], new object[]{data});
         }
         catch (Exception ex) {
            LOG.ERROR("Failed to deserialize data", ex);
         }
         return null;
      }
      
      #endregion
      #region Base methods

      /// <summary>
      /// Unescapes and checks a frame. Example: for encoded 01 02 FA 1B 00, the sum is 1+2+0xFA =
      /// 253, and adding the count of 3 collected bytes gives 256, which wraps to 0. The frame is
      /// accepted and 01 02 FA is returned, checksum byte included. Bytes after 0x1B 0x00 are
      /// ignored, and input with no terminator throws an invalid length exception.
      /// </summary>
      private byte[] DecodePacket(byte[] buff) {
         ArrayList list = new ArrayList();
         bool fEscape = false;
         int pos = 0;
         byte sum = 0;

         while(pos < buff.Length) {
            if (!fEscape) {
               if (buff[pos] == STD_ESCAPE) {
                  fEscape = true;
                  pos++;
                  continue;
               }
               sum += buff[pos];
               list.Add(buff[pos++]);
            }
            else {
               fEscape = false;
               switch (buff[pos]) {
                  case STD_NULLNULL :
                     // The count includes the checksum byte, which matches the length + 1 that
                     // EncodePacket starts its sum with.
                     sum += (byte)(list.Count & 0xFF);
                     if (sum != 0)
                        throw new Exception("CDome Protocol - Invalid checksum");
                     return (byte[])list.ToArray(typeof(byte));
                  case STD_ESCAPE :
                  case STD_ESCESC :
                     sum += STD_ESCAPE;
                     list.Add(STD_ESCAPE);
                     pos++;
                     break;
                  default :
                     throw new Exception("CDome Protocol - Invalid escape sequence");
               }
            }
         }
         throw new Exception("CDome Protocol - Invalid data length");
      }

      private byte[] EncodePacket(byte[] buff) {
         byte[] newBuff = new byte[buff.Length*2];
         int oldPos = 0, newPos = 0;
         // Starts the sum at the data length plus one for the checksum byte, balancing the count
         // term the decoder adds.
         byte sum = (byte)(buff.Length+1);
         while(oldPos < buff.Length) {
            if (buff.Length > SIZE_OF_PACK)
               throw new Exception("CDome Data Overflow Error");
            newBuff[newPos++] = buff[oldPos];
            // A literal 0x1B is followed by 0x03 when encoding; DecodePacket accepts 0x1B 0x03,
            // 0x1B 0x1B or 0x1B 0x00.
            if (buff[oldPos] == STD_ESCAPE)
               newBuff[newPos++] = STD_ESCESC;
            sum += buff[oldPos++];
         }
         // Makes the data bytes, the checksum and the count add up to 0 modulo 256. For data 01 02
         // the running sum is 3+1+2 = 6, so the checksum is 0xFA.
         sum = (byte)((256-sum) & 0xFF);
         newBuff[newPos++] = sum;
         // A checksum equal to 0x1B is escaped like data, so the decoder does not read it as the
         // start of an escape.
         if (sum == STD_ESCAPE)
            newBuff[newPos++] = STD_ESCESC;
         newBuff[newPos++] = STD_ESCAPE;
         newBuff[newPos++] = STD_NULLNULL;
         // copy to new buffer of specific size
         byte[] retBuff = new byte[newPos];
         Array.Copy(newBuff, 0, retBuff, 0, newPos);
         return retBuff;
      }

      #endregion

		#region Properties
      
		/// <summary>
      /// Protocol message header properties
		/// </summary>
      public bool AddressMode16Bit {
         // Field (6, 2) of the first byte: 1 means 16-bit addressing, which drops the source word
         // from the header. The setter writes 3 for the other mode.
         get { return Sys.GetValue(6, 2, m_protoModeVer) == 1; }
         set { Sys.SetValue(6, 2, (byte)(value ? 1 : 3), ref m_protoModeVer); }
      }

      public byte ProtocolVersion {
         // Field (0, 6) of the same first byte that holds the addressing mode.
         get { return Sys.GetValue(0, 6, m_protoModeVer); }
      }

      /// <summary>
      /// Destination type and address share one word: the type is field (12, 4) and the address is
      /// field (0, 12).
      /// </summary>
      public ushort DestNodeType {
         get { return Sys.GetValue(12, 4, m_destNodeTypeAddr); }
         set { Sys.SetValue(12, 4, value, ref m_destNodeTypeAddr); }
      }

      public ushort DestNodeAddress {
         get { return Sys.GetValue(0, 12, m_destNodeTypeAddr); }
         set { Sys.SetValue(0, 12, value, ref m_destNodeTypeAddr); }
      }

      /// <summary>
      /// Source fields are on the wire only when AddressMode16Bit is false.
      /// </summary>
      public ushort SourceNodeType {
         get { return Sys.GetValue(12, 4, m_srcNodeTypeAddr); }
         set { Sys.SetValue(12, 4, value, ref m_srcNodeTypeAddr); }
      }

      public ushort SourceNodeAddress {
         get { return Sys.GetValue(0, 12, m_srcNodeTypeAddr); }
         set { Sys.SetValue(0, 12, value, ref m_srcNodeTypeAddr); }
      }

      public bool ContentType {
         get { return Sys.GetBoolValue(15, m_contTypeCode); }
         set { Sys.SetValue(15, 1, (ushort)(value ? 1 : 0), ref m_contTypeCode); }
      }

      public ushort ContentCode {
         get { return Sys.GetValue(0, 15, m_contTypeCode); }
      }

      #endregion
   }

   /// <summary>
   /// Sets only the content code; the other header fields keep their defaults.
   /// </summary>
   internal class CDomeError : CDomePacket {
      internal CDomeError() {
         InternalContentCode = MESS_ERROR;
      }
   }
}
