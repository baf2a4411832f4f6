/*
 * Pulls JPEG frames from a camera's multipart/x-mixed-replace HTTP response and forwards each one
 * to the media sinks as a packet. ReadHeaderAndBoundary must run first to get the boundary bytes
 * from the response's Content-Type. Each ReadJpeg call then scans forward to that boundary, reads
 * the part headers, reads exactly Content-Length bytes, sends them, and expects one trailing line
 * feed. Derived classes supply the HTTP response and drive the read loop.
 */
namespace Galvoza.Linnburn.Sources {
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Text;

    using Galvoza.Core.Logging;
    using Galvoza.Core.Media;
    using Galvoza.Core.Utilities;

    /// <summary>
    /// Cast to PacketType to tag the packets sent by ReadJpeg.
    /// </summary>
    internal enum LinnBurnPacketType {
        MjpegData = 99
    }

    internal abstract class BaseSource : BaseMedSrc {
        protected const string CONTENT_TYPE = "Content-Type";
        protected const string CONTENT_LENGTH = "Content-Length";
        protected const string MP_BOUND = "multipart/x-mixed-replace; boundary=";
        protected const string HTTP_200 = "HTTP/1.0 200 Document follows";
        protected const string JPEG_CONTENT = "image/jpeg";
        protected const int HTTP_TIMEOUT = 10000;

        /// <summary>
        /// Holds one JPEG marker segment as read by ReadJpegMarkerBlock: the marker code and the
        /// payload without its length field.
        /// </summary>
        private class JPEGBlock {
            private byte[] m_buffer;
            private byte m_code;
            private int m_length;
            public JPEGBlock(byte[] buffer, byte code, int length) {
                this.m_buffer = buffer;
                this.m_code = code;
                this.m_length = length;
            }

            public byte[] Buffer {
                get {
                    return this.m_buffer;
                }
            }

            public byte Code {
                get {
                    return this.m_code;
                }
            }

            public int Length {
                get {
                    return this.m_length;
                }
            }

        }


        public BaseSource(string name, NetNode remAddr) 
          : base(  name, sm_desc) {

            if(remAddr == null) {
                throw new ArgumentNullException();
            }

            // A port of 0 is treated as unset and replaced by the HTTP default 80.
            if(remAddr.Port == 0) {
                remAddr.Port = 80;
            }

            this.m_remAddr = remAddr;
        }

        /// <summary>
        /// Reads one ASCII line byte by byte and returns it without its terminator; "Ab\r\n" and a
        /// bare "Ab\n" both give "Ab". A zero byte returns "" at once, which ReadHeaders takes as
        /// the end of the headers, and end of stream throws.
        /// </summary>
        private string ReadCLRFLine(Stream s) {
            byte[] buffer = new byte[1];
            int inx = 0;
            MemoryStream lineStr = new MemoryStream();

            byte[] newLine = Encoding.ASCII.GetBytes("\r\n");
            while(inx < newLine.Length) {
                if(s.Read(buffer, 0, 1) == 0) {
                    throw new EndOfStreamException();
                }
                if(buffer[0] == 0x00) {
                    // this should be end of stream
                    return "";
                }
                if(buffer[0] == newLine[inx]) {
                    inx ++;
                } else {
                    // A LF seen before any CR ends the line here, so it is not stored as text.
                    if((inx == 0) && (buffer[0] == newLine[1])) {
                        // don't write an invalid newline character
                        break;
                    } else {
                        lineStr.WriteByte(buffer[0]);
                    }
                }
            }

            return Encoding.ASCII.GetString(lineStr.ToArray());
        }

        /// <summary>
        /// Collects "Name: value" lines until the first empty line; a repeated name makes
        /// Hashtable.Add throw, which ends ReadJpeg with an exception.
        /// </summary>
        private IDictionary ReadHeaders(Stream s) {
            Hashtable headers = new Hashtable();
            char[] SEP = { ':' };
            string line;
            while((line = ReadCLRFLine(s)) != "") {
                line = line.Trim();

                // Splitting at the first colon only keeps colons inside values, so "X: a:b" yields
                // value "a:b".
                string[] components = line.Split(SEP, 2);
                headers.Add(components[0].Trim(), components[1].Trim());
            }

            return headers;
        }

        /// <summary>
        /// Reads one JPEG marker segment: a 0xFF byte, a code byte, a big-endian 16-bit length,
        /// then the payload; any short read or bad byte logs a warning and returns null.
        /// </summary>
        private JPEGBlock ReadJpegMarkerBlock(Stream s) {
            byte[] preByte = new byte[1];

            if(s.Read(preByte, 0, 1) != 1) {
                LOG.WARN_SDK("Linnburn: End of stream while reading JPEG marker");
                return null;
            } 

            if(preByte[0] != 0xff) {
                LOG.WARN_SDK("Linnburn: Invalid JPEG marker byte found: {0}", preByte[0].ToString("x"));
                return null;
            } 

            byte[] codeByte = new byte[1];
            if(s.Read(codeByte, 0, 1) != 1) {
                LOG.WARN_SDK("Linnburn: End of stream while reading JPEG marker");
                return null;
            } 

            // parse +length
            byte[] lengthVec = new byte[2];
            if(s.Read(lengthVec, 0, 2) != 2) {
                LOG.WARN_SDK("Linnburn: Failed to read JPEG Marker Block Length");
                return null;
            }

            // The length is big-endian on the wire, so the bytes are swapped before BitConverter
            // reads them on a little-endian machine.
            if(BitConverter.IsLittleEndian) {
                byte t = lengthVec[1];
                lengthVec[1] = lengthVec[0];
                lengthVec[0] = t;
            }

            // the length includes the two length bytes themselves
            int length = BitConverter.ToUInt16(lengthVec, 0) - 2;
            // Lengths 0 and 1 give a negative payload size; bytes 0x00 0x10 give 16 - 2 = 14
            // payload bytes.
            if(length < 0) {
                LOG.WARN_SDK("Linnburn: Invalid JPEG Marker Block Length");
                return null;
            }
            byte[] buffer = new byte[length];
            int lenSum = 0;
            // Read may return fewer bytes than asked, so it loops until the whole payload is in.
            while(lenSum < length) {
                int currentLen = s.Read(buffer, lenSum, length - lenSum);
                if(currentLen < 1) {
                    LOG.WARN_SDK("Linnburn: Failed to read JPEG Marker data - end of stream");
                    return null;
                }

                lenSum += currentLen;
            }

            return new JPEGBlock(buffer, codeByte[0], length);
        }

        /// <summary>
        /// Consumes bytes until the whole boundary has been read in a row, leaving the stream at
        /// the first part header. A mismatch restarts matching at the first boundary byte with the
        /// next byte read; end of stream throws EndOfStreamException.
        /// </summary>
        protected void ResyncStream(Stream str, byte[] boundaryBytes) {
            bool matched;
            do {
                matched = true;

                byte[] byt = new byte[1];
                for(int inx = 0; inx < boundaryBytes.Length; inx++) {
                    if(str.Read(byt, 0, 1) != 1) {
                        // the camera closed the stream: no boundary will come
                        throw new EndOfStreamException("Linnburn: End of stream while looking for the boundary");
                    }
                    if(byt[0] != boundaryBytes[inx]) {
                        matched = false;
                        break;
                    }
                }
            } while(!matched);
        }

        /// <summary>
        /// s is always set to the response stream, even when null is returned for a missing or
        /// non-multipart Content-Type.
        /// </summary>
        protected byte[] ReadHeaderAndBoundary(HttpWebResponse resp, out Stream s) {
            s = resp.GetResponseStream();

            string CTType = resp.Headers[CONTENT_TYPE];
            if(CTType == null) {
                LOG.WARN_SDK("Linnburn: Failed to get content type from HTTP response");
                return null;
            }

            CTType = CTType.Trim();
            if(!CTType.StartsWith(MP_BOUND)) {
                LOG.WARN_SDK("Linnburn: invalid content-type found");
                return null;
            }

            // The text after "boundary=" plus a line feed becomes the byte pattern, so "...;
            // boundary=xyz" gives the bytes of "xyz\n" and the match also consumes the boundary
            // line end.
            string boundary = CTType.Substring(MP_BOUND.Length) + "\n";
            return Encoding.ASCII.GetBytes(boundary);
        }

        /// <summary>
        /// Returns false after logging when headers are missing or invalid or the data ends early;
        /// the stream is then mid-part, and the next call's ResyncStream skips forward to the next
        /// boundary.
        /// </summary>
        protected bool ReadJpeg(Stream str, byte[] boundaryBytes) {
            ResyncStream(str, boundaryBytes);

            IDictionary headers = ReadHeaders(str);
            string contentType = headers[CONTENT_TYPE] as string;
            if(contentType == null) {
                LOG.WARN_SDK("Linnburn: Failed to read Content-type");
                return false;
            }

            if(contentType.Trim() != JPEG_CONTENT) {
                LOG.WARN_SDK("Linnburn: Content type not equal to {0}", JPEG_CONTENT);
                return false;
            }

            string lengthString = headers[CONTENT_LENGTH] as string;
            if(lengthString == null) {
                LOG.WARN_SDK("Linnburn: Failed to read {0}", CONTENT_LENGTH);
                return false;
            }

            int length = 0;
            try {
                length = int.Parse(lengthString);
            } catch {
                LOG.WARN_SDK("Linnburn: Failed to parse length from {0}", lengthString);
                return false;
            }

            if(length < 0) {
                LOG.WARN_SDK("Linnburn: Invalid {0}: {1}", CONTENT_LENGTH, lengthString);
                return false;
            }

            // the frame grows with the data actually received
            MemoryStream frame = new MemoryStream();
            // Reads in chunks of at most 8192 bytes: a Content-Length of 20000 takes reads of
            // 8192, 8192 and 3616 bytes, or more when Read returns less. A length of 0 skips the
            // loop and sends an empty packet.
            byte[] chunk = new byte[Math.Min(length, 8192)];
            int currentPos = 0;
            while(currentPos < length) {
                int currentLength = str.Read(chunk, 0, Math.Min(chunk.Length, length - currentPos));

                if(currentLength == 0) {
                    LOG.WARN_SDK("Linnburn: End of stream while parsing JPEG");
                    return false;
                }

                frame.Write(chunk, 0, currentLength);
                currentPos += currentLength;
            }
            byte[] buffer = frame.ToArray();

            // Each frame is stamped with the 90 kHz clock once it has been fully read.
            SrcProfInfo prof = new SrcProfInfo(Description, Get90KHzTimestamp(), 0);
            MediaPacket pkt = new MediaPacket(prof, buffer,0 , (uint) length);
            pkt.Type = (PacketType) LinnBurnPacketType.MjpegData;

            SendMediaToSinks(pkt);

            // skip <LF>
            byte[] lineFeed = new byte[1];
            // If the stream ends here, lineFeed[0] is still 0 and that value is logged.
            if((str.Read(lineFeed, 0, 1) != 1) || (lineFeed[0] != 0x0a)) {
                LOG.ERROR_EX("Line feed byte should be 0x0a but read {0}", lineFeed[0].ToString("X"));
                LOG.WARN_SDK("Linnburn: Failed to read final line feed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// One description shared by every source and passed to the base constructor.
        /// </summary>
        private static readonly MediaDescription sm_desc 
          = new MediaDescription(
             MediaMajorType.MMT_VIDEO, 
             MediaMinorType.MMT_VIDEO_MJPEG,
             MediaFamilyType.MFT_LINNBURN,
             ProfileType.PFL_NONE
          );

        private NetNode m_remAddr;
        public NetNode RemAddr {
            get {
                return this.m_remAddr;
            }
        }


    }
}
