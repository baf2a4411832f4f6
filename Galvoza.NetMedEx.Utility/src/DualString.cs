using System;
using Galvoza.NetMedEx.Utility.Platform;

namespace Galvoza.NetMedEx.Utility {
 /*
 * Holds a string both as a managed string and as native memory
 */
public sealed class DualString {
  private String m_managed = null;
  private IntPtr m_native = IntPtr.Zero;
  private MemDealloc m_handler;
  private object m_userParam;

  /// <summary>
  /// The native memory is taken over; the handler, not Mem.Free, releases it in the finalizer.
  /// </summary>
  public DualString(IntPtr ptr, MemDealloc handler, object userParam) {
    ParamCheck.NotNull(handler);
    ParamCheck.NotNull(ptr);

    // Convert it to a normal 'managed' string
    m_managed = Mem.ToString(ptr);
    // Easier references
    m_native = ptr;
    m_handler = handler;
    m_userParam = userParam;
  }

  public DualString(String str) {
    ParamCheck.NotNull(str);
    // Memory allocated here is released with Mem.Free in the finalizer.
    m_native = Mem.Alloc(str);
    m_managed = str;
  }

  /// <summary>
  /// The native memory is released only when the object is finalized, so Native stays valid only
  /// while this object is referenced.
  /// </summary>
  ~DualString() {
    if (m_handler != null)
      m_handler(m_native, m_userParam);
    else
      Mem.Free(m_native);
    m_managed = null;
  }

  public String Managed { get { return m_managed; } }
  public IntPtr Native { get { return m_native; } }
}

}
