/*
 * Holds a 16-byte GUID split into a 32-bit part, two 16-bit parts and 8 trailing bytes, read with
 * BitConverter from a buffer offset. GUIDBytes writes the parts back in the same order on first
 * access and caches the 16-byte array. Changes to D1–D4 after that first access do not show in the
 * returned bytes.
 */
using System;
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class NDGUID
{
    private UInt32  m_d1;
    private UInt16  m_d2;
    private UInt16  m_d3;
    private byte[]  m_d4 = new byte[8];
    private byte[]  m_abData = null;
#region properties

    public UInt32 D1
    {
        get { return m_d1; }
        set { m_d1 = value; }
    }

    public UInt16 D2
    {
        get { return m_d2; }
        set { m_d2 = value; }
    }

    public UInt16 D3
    {
        get { return m_d3; }
        set { m_d3 = value; }
    }

    public byte[] D4
    {
        get { return m_d4; }
        set { m_d4 = value; }
    }

#endregion

#region constructor
    
    public NDGUID() { }

    public NDGUID(byte[] abData, int nOffset, int nDataLen)
    {
        m_d1 = BitConverter.ToUInt32(abData, nOffset);
        m_d2 = BitConverter.ToUInt16(abData, nOffset + 4);
        m_d3 = BitConverter.ToUInt16(abData, nOffset + 6);
        Array.Copy(abData, nOffset + 8, m_d4, 0, 8);
    }
//END: constructor ---------------------------------------------- 
#endregion

#region overrides

    protected void WriteNetworkData(byte[] abData, int nIndex)
    {
        // Assumes m_abData has already been allocated, which GUIDBytes does before each call.
        Array.Copy(abData, 0, m_abData, nIndex, abData.Length);
    }
 
    public byte[] GUIDBytes
    {
        get 
        { 
            if (m_abData == null)
            {
                m_abData = new byte[16];
                int nIndex = 0;

                byte[] abTemp = BitConverter.GetBytes(m_d1);
                WriteNetworkData(abTemp, nIndex); nIndex += 4;
                abTemp = BitConverter.GetBytes(m_d2);
                WriteNetworkData(abTemp, nIndex); nIndex += 2;
                abTemp = BitConverter.GetBytes(m_d3);
                WriteNetworkData(abTemp, nIndex); nIndex += 2;
                Array.Copy(m_d4, 0, m_abData, nIndex, 8); 
            }
            return m_abData; 
        }
    }
#endregion
}
}
