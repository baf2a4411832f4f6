/*
 * Builds a PTZ control request: the constructor sets the command code from REQ_RSP_PTZ and the
 * signature number, and Serialise packs channel bits, command and command argument into the
 * content stream before the base class serialises the whole message.
 */
using System;
using System.IO;
using Galvoza.Taldazo;


namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    class LGRControlPTZ : LGRControlMessage
    {
        private UInt32 m_cbit;
        private UInt32 m_nCommand;
        private UInt32 m_nCommandArg;

        public UInt32 ChannelBits
        {
            get { return m_cbit; }
            set { m_cbit = value; }
        }

        public UInt32 CommandType
        {
            get { return m_nCommand; }
            set { m_nCommand = value; }
        }

        public UInt32 CommandArg
        {
            get { return m_nCommandArg; }
            set { m_nCommandArg = value; }
        }

        public LGRControlPTZ()
        {

            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_PTZ);
            m_nSigNumber = (0xBF);
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] abRet = null;
            try
            {
                // Content is built only on the first call; changing ChannelBits, CommandType or
                // CommandArg afterwards leaves the payload as it was.
                if (m_abContent == null)
                {
                    MemoryStream contMem = new MemoryStream();
                    BinaryWriter contWriter = new BinaryWriter(contMem);
                    //Channel Bits
                    byte[] buf = BitConverter.GetBytes(m_cbit);
                    WriteData(buf, contWriter);

                    //Command
                    buf = BitConverter.GetBytes(m_nCommand);
                    WriteData(buf, contWriter);
                    //Command Argument
                    buf = BitConverter.GetBytes(m_nCommandArg);
                    WriteData(buf, contWriter);

                    //Stream for TXer.
                    m_abContent = new MemoryStream(contMem.GetBuffer(), 0, (int)contMem.Length, true, true);

                    // Closing the original stream leaves its array reachable through m_abContent.
                    contMem.Close();
                    contWriter.Close();
                }
            }
            finally
            {
                // Base serialisation runs even if building the content throws, but that exception
                // still propagates.
                abRet = base.Serialise(true);
            }
            return abRet;
        }
    }
}
