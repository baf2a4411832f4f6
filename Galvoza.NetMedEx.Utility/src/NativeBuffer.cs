using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// wraps native buffers so they can be managed in a safer fashion
	/// allows for auto-pin behavior of .NET buffers
	/// </summary>
	public class NativeBuffer
	{
		/// <summary>
		/// delegate prototype for dealloc handlers
		/// </summary>
		/// <param name="buffer"></param>
        /// <param name="userParam"></param>
		public delegate void DeallocHandler(nint buffer, Object userParam);

		byte[] m_buffer;
		nint m_native;
		int m_size;
        DeallocHandler m_callback;
        Object m_userParam;
		GCHandle m_pinHandle;

		static void DeallocMemory(Object state) 
		{
			// The state is expected to be an object array holding the handler, the pointer and the
			// user value, in that order.
			Object[] args = state as Object[];
			DeallocHandler dealloc = args[0] as DeallocHandler;
			nint buffer = (nint)args[1];
			Object userp = args[2];

			dealloc(buffer, userp);
		}

		/// <summary>
		/// allocates a byte array buffers internally
		/// </summary>
		/// <param name="size">size of buffer</param>
		public NativeBuffer(int size) : this(new Byte[size], size) 
		{
			// note: no code should be placed after this
		}

		/// <summary>
		/// wraps a byte array buffer using its whole length
		/// </summary>
		/// <param name="buffer"></param>
		public NativeBuffer(Byte[] buffer) : this(buffer, buffer.Length) 
		{
			// note: no code should be placed after this
		}

		/// <summary>
		/// wrap an externally allocated buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="size"></param>
		/// <param name="callback"></param>
        /// <param name="userParam"></param>
		public NativeBuffer(nint buffer, int size, DeallocHandler callback, Object userParam) 
		{
			ParamCheck.NotNull(buffer);
			ParamCheck.NotNull(callback);
			ParamCheck.NotNegative(size);

			m_native = buffer;
			m_size = size;
			m_callback = callback;
            m_userParam = userParam;
			// A null managed array marks this instance as wrapping external memory; IsNative
			// depends on it.
			m_buffer = null;
		}

		/// <summary>
		/// wrap a byte array buffer; use size to control the range of the buffer that is used
		/// note this pins the buffer in place (GC cannot move it)
		/// the pin gets released on destructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="size"></param>
		public NativeBuffer(Byte[] buffer, int size) 
		{
			ParamCheck.NotNull(buffer);
			// The size may be smaller than the array, which limits Size and GetOffset to the front
			// part of the array.
			ParamCheck.WithinRange(0, size, buffer.Length);
			m_size = size;
			// The pin keeps the array from moving while its address is exposed through Native, and
			// it stays in place until the finalizer frees it.
			m_pinHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			m_native = m_pinHandle.AddrOfPinnedObject();
			m_buffer = buffer;
		}

        #region garbage collection

		/// <summary>
		/// destructor
		/// </summary>
		~NativeBuffer()
		{
			// A pinned managed array is never handed to the release callback, because the garbage
			// collector still owns that memory once the pin is freed.
			if (m_pinHandle.IsAllocated)
			{
				m_pinHandle.Free();
			}
			else if (m_callback != null)
			{
                // External memory is released only here, and only when no object has pinned this
                // buffer, so the callback receives the same pointer and user value given to the
                // constructor.
                m_callback(m_native, m_userParam);
			}
		}

        #endregion

		bool IsNative 
		{
			get { return m_buffer == null; }
		}

		/// <summary>
		/// size in bytes of buffer
		/// </summary>
		public int Size
		{
			get { return m_size; }
		}

		/// <summary>
		/// native pointer to allocated buffer
		/// </summary>
		public nint Native
		{
			get { return m_native; }
		}

        #region core buffer I/O methods

		/// <summary>
		/// gets a location suitable as a native function parameter from an offset
		/// </summary>
		/// <param name="off">offset in bytes</param>
        /// <param name="count"></param>
		/// <returns>offsetted native location</returns>
		public nint GetOffset(long off, int count)
		{
			ParamCheck.WithinRange(off, m_size);
			// The last byte touched is off + count - 1, so both ends of the range must fall inside
			// the buffer; with count 4 and size 16, the largest valid offset is 12.
			ParamCheck.WithinRange(off + (count - 1), m_size);
			return new IntPtr(((IntPtr)this.Native).ToInt64() + off);
		}

		/// <summary>
		/// copies bytes from native to destination
		/// </summary>
		/// <param name="srcOff">the offset to read from</param>
		/// <param name="dest">the destination array (must be .NET sized)</param>
		/// <param name="destOff">the offset in the destination buffer to write to</param>
		/// <param name="count">number of bytes to copy</param>
		public void ReadBytes(int srcOff, Byte[] dest, int destOff, int count)
		{
			if (this.IsNative)
			{
				// Only the external-memory path goes through GetOffset, so only it gets the bounds
				// check against Size; the managed path relies on BlockCopy checking against the
				// array length.
				Platform.Mem.Copy(this.GetOffset(srcOff, count), dest, destOff, count);
			}
			else
			{
				// For wrapped arrays, reads may go past Size up to the full array length, because
				// BlockCopy checks against the array and not against m_size.
				Buffer.BlockCopy(m_buffer, srcOff, dest, destOff, count);
			}
		}

		/// <summary>
		/// reads bytes from offset, using bytes read for size
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public Byte[] ReadBytes(int offset, int count)
		{
			Byte[] buffer = new Byte[count];
			ReadBytes(offset, buffer, 0, count);
			return buffer;
		}

        #endregion

        #region C/C++ stuffs

        /// <summary>
        /// Values use the byte order of the machine as given by BitConverter, with no conversion to
        /// or from network order.
        /// </summary>
        public Int64 ReadInt64(int offset) { return BitConverter.ToInt64(ReadBytes(offset, 8), 0); }
        public UInt64 ReadUInt64(int offset) { return BitConverter.ToUInt64(ReadBytes(offset, 8), 0); }
        public Int32 ReadInt32(int offset) { return BitConverter.ToInt32(ReadBytes(offset, 4), 0); }
        public UInt32 ReadUInt32(int offset) { return BitConverter.ToUInt32(ReadBytes(offset, 4), 0); }
        public Int16 ReadInt16(int offset) { return BitConverter.ToInt16(ReadBytes(offset, 2), 0); }
        public UInt16 ReadUInt16(int offset) { return BitConverter.ToUInt16(ReadBytes(offset, 2), 0); }
        public float ReadSingle(int offset) { return BitConverter.ToSingle(ReadBytes(offset, 4), 0); }
        public double ReadDouble(int offset) { return BitConverter.ToDouble(ReadBytes(offset, 8), 0); }

		/// <summary>
		/// copies bytes from source the native memory
		/// </summary>
		/// <param name="src">the source data to write</param>
		/// <param name="srcOff">the source data offset</param>
		/// <param name="destOff">the destination offset</param>
		/// <param name="count">number of bytes to copy</param>
		public void WriteBytes(Byte[] src, int srcOff, int destOff, int count)
		{
			if (this.IsNative)
			{
				Platform.Mem.Copy(src, srcOff, this.GetOffset(destOff, count), count);
			}
			else
			{
				Buffer.BlockCopy(src, srcOff, m_buffer, destOff, count);
			}
		}

        /// <summary>
        /// The whole source array is written at the offset, so the write covers off through off +
        /// src.Length - 1.
        /// </summary>
        public void WriteBytes(Byte[] src, int off)
		{
			if (this.IsNative)
			{
				Platform.Mem.Copy(src, 0, this.GetOffset(off, src.Length), src.Length);
			}
			else
			{
				Buffer.BlockCopy(src, 0, m_buffer, off, src.Length);
			}
		}

        public void WriteInt64(Int64 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteUInt64(UInt64 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteInt32(Int32 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteUInt32(UInt32 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteInt16(Int16 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteUInt16(UInt16 value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteSingle(float value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }
        public void WriteDouble(double value, int offset) { WriteBytes(BitConverter.GetBytes(value), offset); }

        #endregion
	}
}
