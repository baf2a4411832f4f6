using System;

namespace Galvoza.NetMedEx.Utility {

/**
 * This class extends the NativeBuffer by adding byte swapping support. Affected operations
 * are named: [Read/Write][16/32/64][Swapped]. If the system is BigEndian then naturally
 * [Read/Write][16/32/64] swap as well.
*/
public class SwapBuffer: NativeBuffer {
  /**
   * Creates or self-allocates a new buffer
   * @param netByteOrder set to true if you want Network Byte Order, false if you want Host Byte Order
   * @param size the size of the buffer
   */
  public SwapBuffer(bool netByteOrder, int size): base(size) {
    // A swap is needed only for network (big-endian) order on a little-endian host; host order or
    // a big-endian host keeps bytes as they are.
    m_swapRequired = (Sys.LittleEndian && netByteOrder);
    m_netByteOrder = netByteOrder;
  }

  /**
   * Creates a FixedBuffer operating on external code
   * @param netByteOrder set to true if you want Network Byte Order, false if you want Host Byte Order
   * @param buffer pointer to the memory
   * @param size the size of the buffer pointed to
   * @param deallocate true if the callback should delete the memory or false if the caller should release
   * @param userParam the user param passed to the deallocation callback
   */
  public SwapBuffer(bool netByteOrder, IntPtr buffer, int size, DeallocHandler callback, object userParam):
    base(buffer, size, callback, userParam) {
    m_swapRequired = (Sys.LittleEndian && netByteOrder);
    m_netByteOrder = netByteOrder;
  }

  /**
   * Creates a buffer from a given managed array.
   * @param netByteOrder set to true if you want Network Byte Order, false if you want Host Byte Order
   * @param buffer the array to use
   * @param size the size of the buffer in the array
   */
  public SwapBuffer(bool netByteOrder, byte[] buffer, int size):
    base(buffer, size) {
    m_swapRequired = (Sys.LittleEndian && netByteOrder);
    m_netByteOrder = netByteOrder;
  }

  /**
   * Access whether the ByteOrder is NetworkByteOrder or HostByteOrder
   * @return true if it is in NetworkByteOrder false if it is in HostByteOrder
   */
  public bool NetworkByteOrder { get { return m_netByteOrder; } }

  /**
   * Write a 16-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteUInt16Swapped(UInt16 value, int offset) {
    // For example, 0x1234 on a little-endian host gives bytes 34 12; in network order they are
    // written as 12 34.
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 16-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteInt16Swapped(Int16 value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 32-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteUInt32Swapped(UInt32 value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 32-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteInt32Swapped(Int32 value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 64-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteUInt64Swapped(UInt64 value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 64-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteInt64Swapped(Int64 value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 32-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteSingleSwapped(Single value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Write a 64-bit value with Big/Little encoding to a buffer
   * @param value the value
   * @param offset the offset to write it to
   */
  public void WriteDoubleSwapped(Double value, int offset) {
    byte[] buffer = BitConverter.GetBytes(value);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    WriteBytes(buffer, offset);
  }

  /**
   * Read a long from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public Int64 ReadInt64Swapped(int offset) {
    // Reverses the same bytes as the writes, so a value written with a Write...Swapped method
    // reads back unchanged.
    byte[] buffer = ReadBytes(offset, sizeof(Int64));
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToInt64(buffer, 0);
  }

  /**
   * Read a unsigned long from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public UInt64 ReadUInt64Swapped(int offset) {
    byte[] buffer = ReadBytes(offset, sizeof(UInt64));
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToUInt64(buffer, 0);
  }

  /**
   * Read a integer from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public int ReadInt32Swapped(int offset) {
    byte[] buffer = ReadBytes(offset, sizeof(int));
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToInt32(buffer, 0);
  }

  /**
   * Read a unsigned integer from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public UInt32 ReadUInt32Swapped(int offset) {
    byte[] buffer = ReadBytes(offset, sizeof(UInt32));
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToUInt32(buffer, 0);
  }

  /**
   * Read a short from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public short ReadInt16Swapped(int offset) {
    byte[] buffer = ReadBytes(offset, sizeof(Int16));
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToInt16(buffer, 0);
  }

  /**
   * Read a unsigned short from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public ushort ReadUInt16Swapped(int offset) {
    // The literal 2 equals sizeof(UInt16); the reads below use 4 and 8 the same way.
    byte[] buffer = ReadBytes(offset, 2);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToUInt16(buffer, 0);
  }

  /**
   * Read a float from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public Single ReadSingleSwapped(int offset) {
    byte[] buffer = ReadBytes(offset, 4);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToSingle(buffer, 0);
  }

  /**
   * Read a double from a buffer doing any byte-swapping as needed
   * @param offset the offset into the array
   * @return the value contained at the specified location
   */
  public Double ReadDoubleSwapped(int offset) {
    byte[] buffer = ReadBytes(offset, 8);
    if (m_swapRequired)
      Sys.ReverseBytes(buffer);
    return BitConverter.ToDouble(buffer, 0);
  }

  // Byte swapping required
  private bool m_swapRequired = false;
  private bool m_netByteOrder = false;
}
}
