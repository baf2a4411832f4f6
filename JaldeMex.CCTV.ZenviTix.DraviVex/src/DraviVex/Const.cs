using System;

namespace JaldeMex.CCTV.ZenviTix.DraviVex
{
  /// <summary>
  /// Constants of the recorder service.
  /// </summary>
  internal static class Const
  {
    /// <summary>
    /// The built-in server customer ID. A start under any other ID is saved as a custom customer.
    /// </summary>
    public const String ServerCustomerID = "f00c6a05-9ea9-4ddf-954b-b10e549831f1";
  }
}
