/*
 * Encodes values onto a stream in a chosen byte order, laid out so RawBinaryReader can read them
 * back. Write chooses a path by the TypeCode of the value. Single-byte values and little-endian
 * numbers go straight to the BinaryWriter, while big-endian numbers are turned into bytes and
 * reversed before they are written at the end of the method. Strings are built by WriteString,
 * which writes any length prefix itself through recursive Write calls before returning the body
 * bytes, so the prefix lands ahead of the body. The reader must use a matching StringLayout, since
 * nothing about the layout is written to the stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Summary description for RawBinaryWriter.
	/// </summary>
    public class RawBinaryWriter
	{
		/// <summary>
		/// Kept to hand back through BaseStream; writes go through m_BWriter.
		/// </summary>
		private Stream m_Stream;
        private BinaryWriter m_BWriter;
	    public Stream BaseStream
	    {
		    get{
			    return m_Stream;
			    }
	    }

	    public BinaryWriter Writer
	    {
		    get{
			    return m_BWriter;
			    }
	    }

        /// <summary>
        /// Creates binary writer at base of stream.
        /// </summary>
        /// <param name="aStream"></param>
        public RawBinaryWriter(Stream aStream)
        {
	        m_Stream = aStream;
	        try
	        {
		        // BinaryWriter rejects a null stream, or one that cannot be written, by throwing,
		        // and that exception is passed on to the caller.
		        m_BWriter = new BinaryWriter(m_Stream);
	        }
	        catch(Exception e)
	        {
		        if ( m_BWriter != null )
		        {
			        ((IDisposable)m_BWriter).Dispose();
			        m_BWriter = null;
		        }
		        throw e;
	        }
        }

        public void Write(object objData, LayoutOrder Endiness)
        {
	        // With no layout, a string gets WriteString's defaults: a one-byte prefix, ASCII, a
	        // byte count and no terminator.
	        Write(objData, Endiness,null);
        }

        public void Write(object objData, LayoutOrder Endiness, StringLayout SL)
        {
	        // The type is taken from the value itself, so a null objData fails here, and an enum
	        // value is written as its underlying integer.
	        Type aType = objData.GetType();
	        byte[] arrData = null;
	        TypeCode objTypeCode = Type.GetTypeCode(aType);
	        switch(objTypeCode)
	        {
		        case TypeCode.Boolean:
			        m_BWriter.Write((bool) objData); break;
		        case TypeCode.Char:
			        // The char is encoded with the writer's encoding (UTF-8 by default), so it may
			        // take more than one byte.
			        m_BWriter.Write((char) objData); break;
		        case TypeCode.Byte:
			        m_BWriter.Write((byte) objData); break;
		        case TypeCode.SByte:
			        m_BWriter.Write((sbyte) objData); break;
		        case TypeCode.Double:
			        // BinaryWriter always writes little-endian, so only BIG_ENDIAN needs the byte
			        // array, which is reversed at the end of the method.
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((double)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((double)objData);
			        }
			        break;
		        case TypeCode.Single:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((float)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((float)objData);
			        }
			        break;
		        case TypeCode.Int16:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((short)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((short)objData);
			        }
			        break;
		        case TypeCode.UInt16:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((ushort)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((ushort)objData);
			        }
			        break;
		        case TypeCode.Int32:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((int)objData);
			        }
			        else
			        {
				        // For 256, GetBytes on a little-endian host gives 00 01 00 00, and the
				        // reversal below writes 00 00 01 00.
				        arrData = BitConverter.GetBytes((int)objData);
			        }
			        break;
		        case TypeCode.UInt32:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((uint)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((uint)objData);
			        }
			        break;
		        case TypeCode.Int64:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((long)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((long)objData);
			        }
			        break;
		        case TypeCode.UInt64:
			        if (Endiness != LayoutOrder.BIG_ENDIAN)
			        {
				        m_BWriter.Write((ulong)objData);
			        }
			        else
			        {
				        arrData = BitConverter.GetBytes((ulong)objData);
			        }
			        break;
		        case TypeCode.String:
			        // By the time WriteString returns the body, it has already written any length
			        // prefix. arrData is cleared so the string bytes are not reversed below.
			        arrData = WriteString((string)objData, Endiness, SL);
					m_BWriter.Write(arrData);
					arrData = null;
			        break;
		        default:
			        // Decimal, DateTime, Object and any other type code throw a FormatException.
			        throw new FormatException("A Formatting Error has Occurred");
	        }

	        if (arrData != null )
	        {
		        Array.Reverse(arrData, 0, arrData.Length);
		        this.m_BWriter.Write(arrData);
	        }
        }

        /// <summary>
        /// Returns the body bytes, plus a zero terminator when asked for one, and as a side effect
        /// writes the length prefix to the stream first.
        /// </summary>
        private byte[] WriteString(string strData, LayoutOrder LF, StringLayout strLayout)
        {
	        byte[] arrData = null;
	        byte[] carrData = null;
	        int pad = 0;  //for sticking in nulls

            bool fNullTerminate = false;
            LengthEncodingFormat LFormat;
            StringEncoding SFormat;
            bool fByteLength = true;
            int nCLen = 0;
            uint nFixedLength = 0;

            // The no-layout default here is ASCII, while the reader's default is UTF-8.
            if ( strLayout != null )
            {
                fNullTerminate = strLayout.NullTerminate;
                LFormat = strLayout.LengthEncoding;
                SFormat = strLayout.StringEncoding;
                nFixedLength = strLayout.FixedLength;
                fByteLength = strLayout.IsByteLength;
            }
            else
            {
                fNullTerminate = false;
                LFormat = LengthEncodingFormat.OneByteEncoded;
                SFormat = StringEncoding.ASCII;
                fByteLength = true;
            }

	        switch(SFormat)
	        {
		        case StringEncoding.ASCII:
			        // Encoding.ASCII turns characters above 127 into '?', one byte each.
			        arrData = Encoding.ASCII.GetBytes(strData); pad = 1;
                    // nCLen is the character count of the encoded bytes, used as the length when
                    // IsByteLength is false.
                    nCLen = Encoding.ASCII.GetCharCount(arrData);
			        break;
		        case StringEncoding.UNICODE:
                    // The UNICODE byte order follows LF, matching the reader's choice when
                    // decoding.
                    Encoding UEnc = LF==LayoutOrder.BIG_ENDIAN ? Encoding.BigEndianUnicode : Encoding.Unicode;
                    arrData = UEnc.GetBytes(strData); pad = 2;
                    nCLen = UEnc.GetCharCount(arrData);
			        break;
		        case StringEncoding.UTF7:
			        arrData = Encoding.UTF7.GetBytes(strData); pad = 1;
                    nCLen = Encoding.UTF7.GetCharCount(arrData);
			        break;
		        case StringEncoding.UTF8:
			        arrData = Encoding.UTF8.GetBytes(strData); pad = 1;
                    nCLen = Encoding.UTF8.GetCharCount(arrData);
			        break;
	        }

	        FormatterConverter convert = new FormatterConverter();
	        uint nCbuffer = 0;
	        Type dataType = null;
	        
            bool fDoWrite = true;
	        switch(LFormat)
	        {
		        case LengthEncodingFormat.NoEncoding:
                    // No prefix is written, so the reader relies on FixedLength or on the
                    // terminator.
                    fDoWrite = false;
			        break; //no encoding for length
		        case LengthEncodingFormat.OneByteEncoded:
			        // The check is on the byte count, even when the prefix will carry a character
			        // count.
			        if (arrData.Length > 0xFF)
			        {
				        throw new ArgumentOutOfRangeException("StringLayout: string length exceeds1 byte capacity");
			        }
			        dataType = typeof(byte); //get a safe type
			        break;
		        case LengthEncodingFormat.TwoByteEncoded:
			        if (arrData.Length > 0xFFFF)
			        {
				        throw new ArgumentOutOfRangeException("StringLayout: string length exceeds2 byte capacity");
			        }
			        dataType = typeof(ushort); //get a safe type
			        break;
		        case LengthEncodingFormat.VariableByteEncoded:
			        nCbuffer = fByteLength ? (uint)arrData.Length : (uint)nCLen; // pass it up an a convenient container.
			        // Emits one 255 for each full 255 and then the rest, so 520 goes out as 255,
			        // 255, 10, and exactly 255 goes out as 255, 0. The last byte is below 255,
			        // which is what stops the reader's loop.
			        while (nCbuffer >= 0xFF) //while we need to encode
			        {
				        this.Write((byte)0xFF, LF); //send out until we hit less than less than or equal to
				        nCbuffer -= 0xFF;
			        }
			        this.Write((byte)nCbuffer, LF);
			        //skip it below
			        fDoWrite = false;
			        break;		
		        case LengthEncodingFormat.FourByteEncoded:
			        // The four-byte prefix has no range check.
			        dataType = typeof(uint); //get a safe type
			        break;
		        default:
			        break;
	        }
	        //write the length in the right datatype out
	        if(fDoWrite)
	        {
				// The count is converted to the prefix type (byte, ushort or uint) and written
				// through Write with the same order, so multi-byte prefixes follow LF. It excludes
				// the terminator added below, matching the reader, which reads the body and then
				// skips the terminator.
				nCbuffer = fByteLength ? (uint)arrData.Length : (uint)nCLen; // pass it up an a convenient container.
                 object buf = convert.Convert(nCbuffer, dataType);
		        this.Write(buf, LF, strLayout);
	        }
	        if (nFixedLength > 0 && LFormat == LengthEncodingFormat.NoEncoding)
	        {
		        // Fixed-width field, as the reader reads it: zero-padded or cut to exactly the
		        // fixed length in bytes, before any terminator.
		        byte[] fixedData = new byte[nFixedLength];
		        // For "AB" in ASCII, a fixed length of 4 gives 41 42 00 00 and a fixed length of 1
		        // gives 41.
		        Array.Copy(arrData, fixedData, Math.Min(arrData.Length, (int)nFixedLength));
		        arrData = fixedData;
	        }
	        //the string bytes
	        //null terminate the underlying string, if required
	        if (fNullTerminate)
            {                
		        // The new array starts zero-filled, so "AB" in ASCII becomes 41 42 00.
		        carrData = new byte[arrData.Length + pad];
		        //this is not actually copied over, so it will be null terminated
		        arrData.CopyTo(carrData, 0);
            }

	        if (carrData == null)
	        {
		        return arrData;
	        }
	        return carrData;
        }

        public void Close()
        {
	        // Flush pushes buffered bytes to the stream before the reference is dropped. Neither
	        // the writer nor the stream is disposed, so the caller keeps ownership of the stream.
	        m_BWriter.Flush();
	        m_BWriter = null;
        }
	}
}
