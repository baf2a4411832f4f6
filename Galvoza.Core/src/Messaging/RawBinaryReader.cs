/*
 * Decodes values from a stream in a chosen byte order. Read picks a path by the TypeCode of the
 * requested type. Single-byte values come straight from the wrapped BinaryReader. Multi-byte
 * numbers are read little-endian, turned back into bytes and reversed when big-endian order is
 * requested. Strings go through ReadString, which first works out a length from the StringLayout
 * (fixed, a prefix read back through Read in the same byte order, or none), then reads that many
 * bytes or characters or scans to a zero terminator, and decodes the bytes with the chosen
 * encoding. All reads consume the same underlying stream, so Read calls must follow the order in
 * which the fields were written.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Galvoza.Core.Messaging
{

	/// <summary>
	/// Summary description for RawBinaryReader.
	/// </summary>
    public class RawBinaryReader
	{
		/// <summary>
		/// Kept to hand back through BaseStream; the reads themselves go through m_BReader or its
		/// BaseStream.
		/// </summary>
		private Stream m_Stream;
        private BinaryReader m_BReader;
        public RawBinaryReader(Stream aStream)
        {
	        m_Stream = aStream;
	        try
	        {
		        // BinaryReader rejects a null stream, or one that cannot be read, by throwing, and
		        // that exception is passed on to the caller.
		        m_BReader = new BinaryReader(m_Stream);
	        }
	        catch(Exception e)
	        {
		        if ( m_BReader != null )
		        {
			        ((IDisposable)m_BReader).Dispose();
			        m_BReader = null;
		        }
		        throw e;
	        }
        }

        public Stream BaseStream
        {
	        get{
		        return m_Stream;
		       }
        }

        /// <summary>
        /// Reading through this reader directly advances the same stream that Read uses, so it
        /// shifts where the next Read starts.
        /// </summary>
        public BinaryReader Reader
        {
	        get{
		        return m_BReader;
		       }
        }

        /// <summary>
        /// Reads from the stream, with no string information
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="Endiness"></param>
        /// <returns></returns>
        public object Read(Type aType, LayoutOrder Endiness)
        {
	        // With no layout, a string is read with ReadString's defaults: a one-byte length
	        // prefix, UTF-8, a byte count and no terminator.
	        return Read(aType, Endiness, null);
        }

        public object Read(Type aType, LayoutOrder Endiness, StringLayout strFormatInfo)
        {
	        byte[] arrData = null;
	        object objData = null;
	        // Only the TypeCode matters, so an enum type maps to its underlying integer code and
	        // comes back as that integer, not as the enum.
	        TypeCode objTypeCode = Type.GetTypeCode(aType);
	        switch(objTypeCode)
	        {
		        case TypeCode.Boolean:
			        objData = m_BReader.ReadBoolean(); break;
		        case TypeCode.Char:
			        // ReadChar decodes one character with the reader's encoding (UTF-8 by
			        // default), so it may take more than one byte, and byte order does not apply.
			        objData = m_BReader.ReadChar(); break;
		        case TypeCode.Byte:
			        objData = m_BReader.ReadByte(); break;
		        case TypeCode.SByte:
			        objData = m_BReader.ReadSByte(); break;
		        case TypeCode.Double:
			        // BinaryReader always decodes little-endian. GetBytes then yields the bytes in
			        // host order, which on a little-endian host are the original wire bytes, and
			        // SwapEndian reverses them for BIG_ENDIAN before they are reinterpreted.
			        double dnum = m_BReader.ReadDouble();
			        arrData = BitConverter.GetBytes(dnum);
			        objData = BitConverter.ToDouble(SwapEndian(arrData,Endiness),0);
			        break;
		        case TypeCode.Single:
					float snum = m_BReader.ReadSingle();
					arrData = BitConverter.GetBytes(snum);
					objData = BitConverter.ToSingle(SwapEndian(arrData,Endiness),0);
			        break;
		        case TypeCode.Int16:
					Int16 shortnum = m_BReader.ReadInt16();
					arrData = BitConverter.GetBytes(shortnum);
					objData = BitConverter.ToInt16(SwapEndian(arrData,Endiness),0);
			        break;
		        case TypeCode.UInt16:
					UInt16 ushortnum = m_BReader.ReadUInt16();
					arrData = BitConverter.GetBytes(ushortnum);
					objData = BitConverter.ToUInt16(SwapEndian(arrData,Endiness),0);
			        break;
		        case TypeCode.Int32:
					// Example with wire bytes 00 00 01 00 and BIG_ENDIAN: ReadInt32 gives 65536,
					// GetBytes gives 00 00 01 00, reversing gives 00 01 00 00, and ToInt32 returns
					// 256.
					Int32 intnum = m_BReader.ReadInt32();
					arrData = BitConverter.GetBytes(intnum);
					objData = BitConverter.ToInt32(SwapEndian(arrData,Endiness),0);
			        break;
		        case TypeCode.UInt32:
					UInt32 uintnum = m_BReader.ReadUInt32();
					arrData = BitConverter.GetBytes(uintnum);
					objData = BitConverter.ToUInt32(SwapEndian(arrData,Endiness),0);			        
			        break;
		        case TypeCode.Int64:
					Int64 longnum = m_BReader.ReadInt64();
					arrData = BitConverter.GetBytes(longnum);
					objData = BitConverter.ToInt64(SwapEndian(arrData,Endiness),0);   
			        break;
		        case TypeCode.UInt64:
					UInt64 ulongnum = m_BReader.ReadUInt64();
					arrData = BitConverter.GetBytes(ulongnum);
					objData = BitConverter.ToUInt64(SwapEndian(arrData,Endiness),0);   
			        break;
		        case TypeCode.String:
			        // Strings are the only case that uses the layout; every other case ignores
			        // strFormatInfo.
			        objData = ReadString(aType, Endiness, strFormatInfo);
			        break;
		        default:
			        // Decimal, DateTime, Object and any other type code end the read with a
			        // FormatException.
			        throw new FormatException("A Formatting Error has Occurred - Not Supported");
	        }
	        return objData;
        }

        //type param not needed, but may be in the future?
		private object ReadString(Type aType, LayoutOrder LF, StringLayout SL)
		{
            // Returns null, not an empty string, when the length is zero and no terminator is
            // expected; otherwise the stream is left just past the string and any terminator.
            byte[] arrData = null;

            bool fNullTerminate = false;
            uint nLength = 0;
            object objData = null;
            LengthEncodingFormat LengthEncoding;
            StringEncoding StringEncoding;
            //for variable byteencoding
            ArrayList arrPre = new ArrayList();
            bool fByteLength = true;

            // Without a layout, the defaults are a one-byte prefix, UTF-8 and a byte count. The
            // writer's no-layout default is ASCII, which gives the same bytes for characters below
            // 128.
            if ( SL != null )
            {
                fNullTerminate = SL.NullTerminate;
                LengthEncoding = SL.LengthEncoding;
                StringEncoding = SL.StringEncoding;
                uint nFixedLength = SL.FixedLength;
                fByteLength = SL.IsByteLength;
            }
            else
            {
                fNullTerminate = false;
                LengthEncoding = LengthEncodingFormat.OneByteEncoded;
                StringEncoding = StringEncoding.UTF8;
                fByteLength = true;
            }

            //look at length type, and determine length of string, in bytes
            //depending on layout, if length is a byte array, we have to call 
            //read string recursively, as we don't know on what endianess
            //the length is encoded
            FormatterConverter FC = new FormatterConverter();
	
            switch(LengthEncoding)
            {
                case LengthEncodingFormat.NoEncoding:
                    // SL cannot be null here, because the no-layout defaults choose
                    // OneByteEncoded. A FixedLength of 0 leaves nLength at 0, which leads either
                    // to the terminator scan or to a null result.
                    if ( SL.FixedLength != 0 )
                    {
                        nLength = SL.FixedLength;
                    }
                    break;
                case LengthEncodingFormat.VariableByteEncoded:
                    byte nByte = 0;					
                    // Each byte adds its value, and a 255 means another byte follows. For example,
                    // 255, 255, 10 gives 520, and 255, 0 gives 255.
                    do {
                        nByte = (byte)Read(typeof(byte), LF, SL);
                        nLength += FC.ToUInt32(nByte);
                    }
                    //until the byte is not 255
                    while (nByte == 255);                    
                    break;
                case LengthEncodingFormat.OneByteEncoded:
                    // A single byte, so lengths of 0 to 255 and no byte order.
                    nLength = FC.ToUInt32(Read(typeof(byte), LF, SL));
                    break;
                case LengthEncodingFormat.TwoByteEncoded:
                    // The prefix is read through Read, so a BIG_ENDIAN layout reads its two bytes
                    // high byte first.
                    nLength = FC.ToUInt32(Read(typeof(UInt16), LF, SL));
                    break;
                case LengthEncodingFormat.FourByteEncoded:
                    FC = new FormatterConverter();
                    // Read returns a boxed UInt32 for this type, so a direct unbox works.
                    nLength = (UInt32)Read(typeof(UInt32), LF, SL);                   
                    break;
            }
            if ((nLength == 0) && !fNullTerminate )
            {
	            return null;
            }

            if ( nLength != 0 )
            {
					//get the string
	            //this is to say we have a length 
	            if ( fByteLength )
	            {
		            // Byte-count path: nLength is the number of encoded bytes, excluding any
		            // terminator.
		            arrData = ReadBytesChunked(nLength);
	            }
                //ugh, we have to get chars, as they might not be a byte long.
                //we should be able to assume the char length will be nLength    
	            else
	            {
                    // Character-count path. A second BinaryReader over the same base stream
                    // decodes nLength characters with the chosen encoding, and those characters
                    // are encoded back to bytes so the common decode at the end can run. E is
                    // looked up through Encoding.GetEncoding with the numeric value of
                    // StringEncoding.
                    BinaryReader BR = null;
                    char[] carr;
                    string strRes;

                    Encoding E;
                    
                    E = Encoding.GetEncoding((int)StringEncoding);
                    switch(StringEncoding)
                    {
                        case Messaging.StringEncoding.ASCII:
                            BR = new BinaryReader(this.m_BReader.BaseStream, Encoding.ASCII);
                            break;
                        case Messaging.StringEncoding.UTF7:
                            BR = new BinaryReader(this.m_BReader.BaseStream, Encoding.UTF7);
                            break;
                        case Messaging.StringEncoding.UTF8:
                            BR = new BinaryReader(this.m_BReader.BaseStream, Encoding.UTF8);
                            break;
                        case Messaging.StringEncoding.UNICODE:
                            BR = new BinaryReader(this.m_BReader.BaseStream, Encoding.Unicode);
                            break;
                    }
                    carr = ReadCharsChunked(BR, nLength);
                    strRes = new string(carr);
                    arrData = E.GetBytes(strRes);                    
                }
                // The length excludes the terminator, so after the body one byte (two for UNICODE)
                // is skipped without checking its value.
                if (fNullTerminate)
                {
                    switch(StringEncoding)
                    {
                        case Messaging.StringEncoding.ASCII:
                            m_BReader.ReadBytes(1);                            
                            break;   
                        case Messaging.StringEncoding.UTF7:
                            m_BReader.ReadBytes(1);                            
                            break;
                        case Messaging.StringEncoding.UTF8:
                            m_BReader.ReadBytes(1);
                            break;
                        case Messaging.StringEncoding.UNICODE:                           
                            m_BReader.ReadBytes(2);
                            break;                        
                    }
                }
            }
            else
            {
                //if we don't have a length, we just have some nullterminated string.
                byte bt = 0;
                // No length, so the code scans to a terminator. The single-byte-unit encodings
                // stop at the first 0 byte, which is consumed but not kept.
                switch(StringEncoding)
                {
                    case Messaging.StringEncoding.ASCII:
                    case Messaging.StringEncoding.UTF7:
                    case Messaging.StringEncoding.UTF8:
                        while ( (bt = m_BReader.ReadByte() )!= 0 )
                        {
                            arrPre.Add(bt);
                        }
                        break;                          
                    // UNICODE reads two bytes at a time and stops only when both are zero, so the
                    // 00 half of a character such as 'A' (41 00 or 00 41) does not end the string.
                    case Messaging.StringEncoding.UNICODE:                    
                        byte[] BArr = new byte[2];
                        while (1 == 1)
                        {
                            BArr = m_BReader.ReadBytes(2);
                            if ((BArr[0] == 0) && (BArr[1] == 0))
                            {
                                break;
                            }
                            arrPre.Add(BArr[0]);
                            arrPre.Add(BArr[1]);
                        }
                        break;
                }
                // An immediate terminator gives an empty array and so an empty string, unlike the
                // null returned for a zero length with no terminator.
                arrData = new byte[arrPre.Count];
                arrPre.CopyTo(0, arrData, 0, arrPre.Count);
            }

            switch(StringEncoding)
            {
                case Messaging.StringEncoding.ASCII:
                    objData = Encoding.ASCII.GetString(arrData, 0, arrData.Length);
                    break;
                case Messaging.StringEncoding.UTF7:
                    objData = Encoding.UTF7.GetString(arrData, 0, arrData.Length);
                    break;
                case Messaging.StringEncoding.UNICODE:
                    // The UNICODE byte order follows LF: BIG_ENDIAN decodes 00 41 as 'A', and any
                    // other order decodes 41 00 as 'A'.
                    Encoding UEnc = LF==LayoutOrder.BIG_ENDIAN ? Encoding.BigEndianUnicode : Encoding.Unicode;
                    objData = UEnc.GetString(arrData, 0, arrData.Length);
                    break;
                case Messaging.StringEncoding.UTF8:
                    objData = Encoding.UTF8.GetString(arrData, 0, arrData.Length);
                    break;
            }

			return objData;
		}

        /// <summary>
        /// Upper bound, in bytes or characters, for one ReadBytes or ReadChars call in the chunked
        /// helpers; counts at or below it are read in a single call.
        /// </summary>
        private const int ReadChunkSize = 81920;

        //reads the announced count in pieces, so memory only grows with the data actually present
        private byte[] ReadBytesChunked(uint nCount)
        {
            // Lengths come from a uint prefix, so values above int.MaxValue cannot be passed to
            // ReadBytes and are rejected as a format error.
            if (nCount > int.MaxValue)
            {
                throw new FormatException("A Formatting Error has Occurred - String length out of range");
            }
            if (nCount <= ReadChunkSize)
            {
                return m_BReader.ReadBytes((int)nCount);
            }
            // Larger counts are gathered in pieces. For 200000 bytes the calls ask for 81920,
            // 81920 and 36160.
            using (MemoryStream ms = new MemoryStream())
            {
                int nRemaining = (int)nCount;
                while (nRemaining > 0)
                {
                    int nWant = Math.Min(nRemaining, ReadChunkSize);
                    byte[] part = m_BReader.ReadBytes(nWant);
                    ms.Write(part, 0, part.Length);
                    nRemaining -= part.Length;
                    // A short piece means the stream ended, so the loop stops and returns fewer
                    // bytes than nCount instead of throwing.
                    if (part.Length < nWant)
                    {
                        break;
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same pattern as ReadBytesChunked, but for characters decoded by the given reader. A
        /// short result here also means the stream ended before nCount characters.
        /// </summary>
        private char[] ReadCharsChunked(BinaryReader BR, uint nCount)
        {
            if (nCount > int.MaxValue)
            {
                throw new FormatException("A Formatting Error has Occurred - String length out of range");
            }
            if (nCount <= ReadChunkSize)
            {
                return BR.ReadChars((int)nCount);
            }
            StringBuilder sb = new StringBuilder();
            int nRemaining = (int)nCount;
            while (nRemaining > 0)
            {
                int nWant = Math.Min(nRemaining, ReadChunkSize);
                char[] part = BR.ReadChars(nWant);
                sb.Append(part);
                nRemaining -= part.Length;
                if (part.Length < nWant)
                {
                    break;
                }
            }
            return sb.ToString().ToCharArray();
        }

        /// <summary>
        /// Returns bytes, in the order the machine determines
        /// </summary>
        /// <param name="arrBytes"></param>
        /// <param name="LF"></param>
        /// <returns></returns>
        public byte[] SwapEndian(byte[] arrBytes, LayoutOrder LF)
        {
            // Reverses the array in place for BIG_ENDIAN and returns that same array, so the
            // caller's bytes are changed; any other order leaves them as they are.
            if ( arrBytes !=null)
            {
                if (LF == LayoutOrder.BIG_ENDIAN)
                {
                    Array.Reverse(arrBytes, 0, arrBytes.Length);
                }
                return arrBytes;
            }
            else
            {
                throw new ArgumentNullException("arrBytes","SwapEndian: Null Byte Array");
            }
        }

        /// <summary>
        /// Only drops the reader reference. Neither the BinaryReader nor the stream is disposed, so
        /// the caller still owns the stream, and any Read after Close finds m_BReader null.
        /// </summary>
        public void Close()
        {
	        m_BReader = null;
        }	

	}
}
