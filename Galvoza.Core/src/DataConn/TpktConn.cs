/*
 * A TCP connection that frames data with TPKT. Every Send or SendTo gets a 4-byte header: version
 * 3, a reserved 0, and a 16-bit big-endian length that counts the header. Incoming bytes pass
 * through a byte-by-byte state machine whose state (m_state, m_header, m_buffer, m_offset) lasts
 * across ProcessData calls, so a frame split over several reads is finished later. Each complete
 * payload, without its header, goes to SendToHandler. SendRaw skips the framing.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{   
    public class TpktConn : TcpConn
    {
        #region Tpkt Constants
        public const int TPKT_VERSION = 0x03;
        public const int TPKT_RESERVED = 0x00;
        /// <summary>
        /// The header length is part of the value in the length field, so a frame's payload is that
        /// value minus 4.
        /// </summary>
        public const int TPKT_HEADERLEN = 4;
        #endregion
        
        #region Tpkt Constructors
        public TpktConn(String connName)
            :
            this(null, connName, null)
        {
        }

        public TpktConn(NetNode remAddr, String connName)
            :
            this(null, connName, remAddr)
        {
        }

        public TpktConn(NetNode localAddr, String connName, NetNode remAddr)
            :
            base(localAddr, connName, remAddr)
        {
        }
        #endregion

        /// <summary>
        /// The states follow the header bytes in order. PROCESS first sizes the payload buffer,
        /// then fills it.
        /// </summary>
        private enum TPKTSTATE
        {VERSION, RESERVED, LENGTH1, LENGTH2, PROCESS};
        #region Tpkt Private Methods

        byte[] m_header = new byte[TPKT_HEADERLEN];
        /// <summary>
        /// Null while the length has not been turned into a buffer yet. After that it holds exactly
        /// the payload size.
        /// </summary>
        byte[] m_buffer;
        int m_offset = 0;
        TPKTSTATE m_state = TPKTSTATE.VERSION;

        protected override void ProcessData(byte[] buf, int bufLen, DateTime utcTimestamp, object remoteObject)
        {
            int i = 0;
            while (i < bufLen)
            {
                switch (m_state)
                {
                    case TPKTSTATE.VERSION:
                        // Any byte other than 3 is dropped and the state stays VERSION, so the
                        // parser resynchronises on the next 0x03.
                        if (buf[i] == TPKT_VERSION)
                        {
                            m_state = TPKTSTATE.RESERVED;
                            m_header[0] = TPKT_VERSION;
                        }
                        i++;
                        break;
                    case TPKTSTATE.RESERVED:
                        // reserved should be
                        if (buf[i] == TPKT_RESERVED)
                        {
                            m_state = TPKTSTATE.LENGTH1;
                            m_header[1] = TPKT_RESERVED;
                        }
                        i++;
                        break;
                    case TPKTSTATE.LENGTH1:
                        // length MSB
                        m_state = TPKTSTATE.LENGTH2;
                        m_header[2] = buf[i];
                        i++;
                        break;
                    case TPKTSTATE.LENGTH2:
                        // length LSB
                        m_state = TPKTSTATE.PROCESS;
                        m_header[3] = buf[i];
                        i++;
                        break;
                    // On the first PROCESS pass m_buffer is null, so no input is consumed. That
                    // pass only allocates the buffer, and the loop comes back with the same index.
                    case TPKTSTATE.PROCESS:
                        // check lengths
                        if (m_buffer != null)
                        {
                            
                            // Copies as much as both the frame and the input allow. For example,
                            // if 12 payload bytes are needed and 5 remain in buf, 5 are copied and
                            // the frame finishes on a later call.
                            int nCopy = Math.Min(m_buffer.Length - m_offset, bufLen - i);
                            Buffer.BlockCopy(buf, i, m_buffer, m_offset, nCopy);
                            m_offset += nCopy;
                            i += nCopy;
                            if (m_offset == m_buffer.Length)
                            {
                                // A new buffer is allocated for every frame, so this array is not
                                // written again here once it is handed over.
                                SendToHandler(m_buffer, utcTimestamp, remoteObject);
                                m_buffer = null;
                                m_offset = 0;
                                m_state = TPKTSTATE.VERSION;
                            }
                        }
                        else
                        {
                            // The length is stored most significant byte first. On a little-endian
                            // host the two bytes are swapped in place before reading, so 0x00 0x10
                            // reads as 16.
                            if (BitConverter.IsLittleEndian)
                            {
                                byte nff = m_header[2];
                                m_header[2] = m_header[3];
                                m_header[3] = nff;
                            }

                            int lenpps = BitConverter.ToUInt16(m_header, 2);

                            // A length below 4 resets to VERSION and throws. The rest of buf is
                            // not parsed and m_buffer stays null.
                            if (lenpps < TPKT_HEADERLEN)
                            {
                                LOG.WARN("TPKT header length invalid! = " + lenpps);
                                m_state = TPKTSTATE.VERSION;
                                throw new ArithmeticException("TPKT header length invalid!");
                            }

                            // For example, a length of 16 gives a 12-byte payload buffer. A length
                            // of exactly 4 gives an empty payload, which is delivered on the next
                            // loop pass, and that pass only runs while bytes remain in buf.
                            m_buffer = new byte[lenpps-TPKT_HEADERLEN]; // already parsed version, reserver and length fields
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        protected virtual byte[] CreateTpktBuffer(byte[] buffer, int offset, int count)
        {
            // The length field is 16 bits, so the largest accepted count is 65531 (65535 minus the
            // header).
            if (count + TPKT_HEADERLEN > 0xffff)
                throw new ArgumentException("Cannot send more than 65,536 Bytes");

            byte[] tpktBuffer = new byte[count + TPKT_HEADERLEN];

            tpktBuffer[0] = TPKT_VERSION;// Version
            tpktBuffer[1] = TPKT_RESERVED;



            // GetBytes on the UInt32 returns four bytes. On a little-endian host the low two bytes
            // are written high byte first: count 12 gives 16, so byte 2 is 0x00 and byte 3 is
            // 0x10.
            byte[] count16Bit = BitConverter.GetBytes((UInt32)(count + TPKT_HEADERLEN));
            if (BitConverter.IsLittleEndian)
            {
                tpktBuffer[3] = count16Bit[0];
                tpktBuffer[2] = count16Bit[1];

            }
            else
            {
                tpktBuffer[2] = count16Bit[0];
                tpktBuffer[3] = count16Bit[1];
            }

            Buffer.BlockCopy(buffer, offset, tpktBuffer, TPKT_HEADERLEN, count);

            return tpktBuffer;
        }
        #endregion

        #region Tpkt Public Methods

        /// <summary>
        /// A null buffer fails on Length before anything is sent.
        /// </summary>
        public void SendRaw(byte[] buffer)
        {
            SendRaw(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sends the bytes unchanged through the base class, for callers that build their own
        /// frames.
        /// </summary>
        public void SendRaw( byte[] buffer, int offset, int count)
        {            
            base.Send(buffer, offset, count);
        }

        /// <summary>
        /// Every Send through this class is framed. SendRaw calls base.Send directly, so its data
        /// gets no header.
        /// </summary>
        public override void Send(byte[] buffer, int offset, int count)
        {
            byte[] tpktBuffer = CreateTpktBuffer(buffer, offset, count);
            base.Send(tpktBuffer, 0, tpktBuffer.Length);
        }

        /// <summary>
        /// Framed the same way as Send, then handed to the base SendTo with the destination.
        /// </summary>
        public override void SendTo(byte[] buffer, int offset, int count, System.Net.EndPoint dest)
        {
            byte[] tpktBuffer = CreateTpktBuffer(buffer, offset, count);
            base.SendTo(tpktBuffer, 0, tpktBuffer.Length, dest);
        }
        #endregion
    }
}
