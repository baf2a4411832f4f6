/*
 * Builds a control message carrying a 64-bit ask-flag mask and a 32-bit mode; the command code is
 * the REQ_RSP_SYSTEM value plus 3. Serialise writes the 8-byte flags then the 4-byte mode, a
 * 12-byte payload, into the content stream once and then has the base class serialise the message.
 */
using System;
using System.IO;
using System.Text;
using Galvoza.Taldazo;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    class LGRSetAskFlagMessage : LGRControlMessage
    {
        private UInt64 m_nAskFlags = 0;
        private UInt32 m_nMode = 0;

        public UInt64 AskFlags
        {
            get { return m_nAskFlags; }
            set { m_nAskFlags = value; }
        }

        public UInt32 AskMode
        {
            get { return m_nMode; }
            set { m_nMode = value; }
        }

        public LGRSetAskFlagMessage()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_SYSTEM) + 3;
            m_nCCode = m_nCCode;
            m_nSigNumber = (0xBF);
        }

        public override byte[] Serialise(bool fContent)
        {
            byte[] abRet = null;
            try
            {
                // Built only on the first call; later changes to AskFlags or AskMode are not
                // picked up once content exists.
                if (m_abContent == null)
                {
                    MemoryStream contMem = new MemoryStream();
                    BinaryWriter contWriter = new BinaryWriter(contMem);

                    byte[] buf = BitConverter.GetBytes(m_nAskFlags);
                    WriteData(buf, contWriter);
                    buf = BitConverter.GetBytes(m_nMode);
                    WriteData(buf, contWriter);

                    //Stream for TXer.
                    m_abContent = new MemoryStream(contMem.GetBuffer(), 0, (int)contMem.Length, true, true);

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
