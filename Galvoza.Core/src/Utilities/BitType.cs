/*
 * Packs several named values into one byte. Each name is registered with a bit mask, and the
 * indexer, GetValue and SetValue move a value in or out of its bits by shifting by the position of
 * the mask's lowest set bit.
 */
using System;

namespace Galvoza.Core.Utilities {
  /// <summary>
  /// Base class for types which need to devote individual bits
  /// in a single byte to denoting the range of possible values.
  /// </summary>
  public class BitType {

    [NonSerialized()] LookupTable m_maskTable = LookupTable.Synchronized (
      new LookupTable()
    );

    byte m_byteValue;

    public void RegisterValueMask (string strValueName, int wMask) {
      // Convert.ToByte throws OverflowException for masks outside 0 to 255.
      m_maskTable.AddEntry (strValueName, Convert.ToByte (wMask));
    }

    public byte ByteValue {
      get {
        return m_byteValue;
      }
      set {
        m_byteValue = value;
      }
    }

    public int this[string strValue] {
      get {
        return (GetValue (strValue));
      }
      set {
        SetValue (strValue, value);
      }
    }

    public int GetValue (string strValueName) {
      object objValueMask = m_maskTable[strValueName];
      if (objValueMask == null) {
        throw new ArgumentException ("BitType::GetValue - Value string does not exist");
      }
      Byte bValueMask = Convert.ToByte (objValueMask);
      // Example: byte 0xA5 with mask 0x30 gives (0xA5 & 0x30) >> 4 = 2.
      return(Convert.ToInt32((m_byteValue & bValueMask) >> FindShift(bValueMask)));
    }

    public void SetValue (string strValueName, int nValue) {
      object objValueMask = m_maskTable[strValueName];
      if (objValueMask == null) {
        throw new ArgumentException ("BitType::GetValue - Value string does not exist");
      }
      Byte bValueMask = Convert.ToByte (objValueMask);
      // The limit is the mask shifted down, so mask 0x30 accepts values up to 3.
      if (nValue > (bValueMask >> FindShift (bValueMask))) {
        throw new ArgumentException ("BitType::SetValue - Value exceeds allocated limit");
      }
      // Clear the value
      m_byteValue &= (Byte)(~bValueMask);
      // Clearing the masked bits first keeps old bits from surviving the OR; 2 with mask 0x30 sets
      // 0x20.
      m_byteValue |= Convert.ToByte(nValue << FindShift (bValueMask));
    }

    /// <summary>
    /// Counts trailing zero bits: 0x30 gives 4, and a zero mask gives 8.
    /// </summary>
    int FindShift (Byte val) {
      uint dwMask = 1;
      int iShift = 0;
      for (ushort wCount = 0; wCount < sizeof (Byte) * 8; wCount++) {
        if ((val & dwMask) != 0) {
          break;
        }
        iShift++;
        dwMask <<= 1;
      }
      return (iShift);
    }
  }
}
