/*
 * Packs a channel number, a command code and a command argument into a 12-byte buffer, each as a
 * 4-byte unsigned integer in that order. The protocol class fills the three properties and calls
 * Serialise once per packet.
 */
using System;
using System.Text;
using System.IO;

namespace Galvoza.Core.Ptz
{
    internal class LGRPTZMessage
    {
        private uint m_chanID;
        private uint m_nCommand;
        private uint m_nCommandArg;
   
        public uint ChannelNumber
        {
            get { return m_chanID; }
            set { m_chanID = value; }
        }

        public uint CommandType
        {
            get { return m_nCommand; }
            set { m_nCommand = value; }
        }

        public uint CommandArg
        {
            get { return m_nCommandArg; }
            set { m_nCommandArg = value; }
        }

        public LGRPTZMessage()
        {
        }

        private void WriteData(byte[] abData, BinaryWriter writer)
        {
            writer.Write(abData, 0, abData.Length);
        }

        public byte[] Serialise()
        {
            MemoryStream buffStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffStream);

            // BitConverter uses the host's byte order, so the wire layout is little-endian on
            // little-endian machines.
            byte[] chanid = BitConverter.GetBytes(m_chanID);
            WriteData(chanid, writer);
            byte[] type = BitConverter.GetBytes(m_nCommand);
            WriteData(type, writer);
            byte[] arg = BitConverter.GetBytes(m_nCommandArg);
            WriteData(arg, writer);
            
            try
            {
                // ToArray runs before the finally block closes the stream and writer, so the
                // returned copy already holds all 12 bytes.
                return buffStream.ToArray();
            }
            finally
            {
                buffStream.Close();
                writer.Close();
            }
        }
    }
}
