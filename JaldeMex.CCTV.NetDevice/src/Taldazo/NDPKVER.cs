/*
 * Reads a major and a minor 16-bit version number from the buffer at offset and offset + 2.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class NDPKVER
{
    private UInt16 m_nMajor;
    private UInt16 m_nMinor;

    public UInt16 MajorVersion
    {
        get { return m_nMajor; }
        set { m_nMajor = value; }
    }

    public UInt16 MinorVersion
    {
        get { return m_nMinor; }
        set { m_nMinor = value; }
    }

    public NDPKVER(byte[] abData, int nOffset, int nDataLen)
    {
        m_nMajor = BitConverter.ToUInt16(abData, nOffset);
        m_nMinor = BitConverter.ToUInt16(abData, nOffset + 2);
    }
}
}
