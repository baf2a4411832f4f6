using System;
using System.Runtime.InteropServices;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// DualByteArray wraps a byte array pinned in memory, giving access both to the
	/// managed array and to a pointer to its memory.
	/// </summary>
	public class DualByteArray
	{
		#region Member variables
		/// <summary>
		/// The buffer stored here - it is pinned
		/// </summary>
		private byte[] m_buffer;

		/// <summary>
		/// handle to the pinned array buffer
		/// </summary>
		private GCHandle m_handle; 
		
		/// <summary>
		/// DWORD_PTR to Buffer
		/// </summary>
		private IntPtr m_pointer;
		#endregion

		
		#region Constructors
		/// <summary>
		/// Create a instance of DualByteArray that will wrap a byte array of a given size.
		/// </summary>
		/// <param name="size">The size of the buffer.</param>
		public DualByteArray( int size ) : this( new byte[ size ] )
		{}
		
		/// <summary>
		/// Create a DualByteArray to wrap a specified byte array.
		/// </summary>
		/// <param name="buffer"><see langword="byte"/> array wrapped</param>
		public DualByteArray( byte[] buffer )
		{
			m_buffer = buffer;
			// Pinning stops the GC from moving the array, so Pointer stays valid as long as this
			// object is alive. It is unpinned only by the finaliser.
			m_handle = GCHandle.Alloc( m_buffer, GCHandleType.Pinned );
			// Computed once. This is only correct because the array cannot move while it is
			// pinned.
			m_pointer = m_handle.AddrOfPinnedObject();
		}
		#endregion

		/// <summary>
		/// Destroys the underlying resources, frees the buffer for reuse by the GC
		/// </summary>
		~DualByteArray()
		{
			// Callers must keep this object reachable for as long as native code uses Pointer.
			// After finalisation the address may point to memory that has been moved or reused.
			m_handle.Free();
			m_buffer = null;
		}

		#region Properties
		/// <summary>
		/// Retrieves the byte array that is being wrappered by the class.
		/// </summary>
		/// <returns><see langword="byte"/> array wrapped</returns>
		public byte[] GetBuffer()
		{
			return m_buffer;
		}

		/// <summary>
		/// Pointer to the underlying buffer
		/// </summary>
		public IntPtr Pointer
		{
			get
			{
				return m_pointer;
			}
		}

		/// <summary>
		/// The Length of the wrapped byte array
		/// </summary>
		public int Length
		{
			get
			{
				return m_buffer.Length;
			}
		}
		#endregion
	}
}
