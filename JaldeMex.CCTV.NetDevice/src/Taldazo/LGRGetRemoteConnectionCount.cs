using System;
using Galvoza.Taldazo;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    /// <summary>
    /// Asks how many remote clients are connected; TaldazoDev16Input sends it, header only, as its
    /// keep-alive. Command code is the network request code plus 1 (201).
    /// </summary>
    class LGRGetRemoteConnectionCount : LGRControlMessage
    {
        public LGRGetRemoteConnectionCount()
        {
            m_nCCode = Convert.ToUInt32(CMS_COMMANDCODE.REQ_RSP_NETWORK) + 1;
            m_nSigNumber = (0xBF);
        }
    }

    /// <summary>
    /// Reply to LGRGetRemoteConnectionCount: a 4-byte connection count (layout unverified against
    /// a device; only the OK result code is used). nDataSize is not checked, as in the other
    /// decoders here.
    /// </summary>
    class LGRGetRemoteCountRespMessage
    {
        private uint m_nRemoteCount = 0;

        public uint RemoteCount
        {
            set { m_nRemoteCount = value; }
            get { return m_nRemoteCount; }
        }

        public LGRGetRemoteCountRespMessage(byte[] abData, int nOffset, int nDataSize)
        {
            m_nRemoteCount = BitConverter.ToUInt32(abData, nOffset);
        }
    }
}
