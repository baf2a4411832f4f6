/*
 * Holds five 32-bit version fields read from 20 consecutive bytes, 4 bytes each, starting at the
 * offset. The parameterless constructor leaves all five at zero.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class NDVER
{
    private UInt32 m_v1;
    private UInt32 m_v2;
    private UInt32 m_v3;
    private UInt32 m_v4;
    private UInt32 m_v5;

    public UInt32 V1
    {
        get { return m_v1; }
        set { m_v1 = value; }
    }

    public UInt32 V2
    {
        get { return m_v2; }
        set { m_v2 = value; }
    }

    public UInt32 V3
    {
        get { return m_v3; }
        set { m_v3 = value; }
    }

    public UInt32 V4
    {
        get { return m_v4; }
        set { m_v4 = value; }
    }

    public UInt32 V5
    {
        get { return m_v5; }
        set { m_v5 = value; }
    }

    public NDVER() { }

    public NDVER(byte[] abData, int nOffset, int nDataLen)
    {
        m_v1 = BitConverter.ToUInt32(abData, nOffset);
        m_v2 = BitConverter.ToUInt32(abData, nOffset + 4);
        m_v3 = BitConverter.ToUInt32(abData, nOffset + 8);
        m_v4 = BitConverter.ToUInt32(abData, nOffset + 12);
        m_v5 = BitConverter.ToUInt32(abData, nOffset + 16);
    }
}
}
