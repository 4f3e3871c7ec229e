using System;

namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// Often used HRESULT values.
  /// </summary>
  public static class HResult
  {
    /// <summary>
    /// Overflow exception; e.g. -2147352566
    /// </summary>
    public const Int32 Overflow = (unchecked((Int32)0x8002000A));

    /// <summary>
    /// Index is out of range; e.g. -2147352565
    /// </summary>
    public const Int32 InvalidIndex = (unchecked((Int32)0x8002000B));

    /// <summary>
    /// Generic HResult value for an unspecified failure; e.g. E_FAIL
    /// </summary>
    public const Int32 Fail = (unchecked((Int32)0x80004005));

    /// <summary>
    /// OfficeInterop call failed; e.g. -2146827284
    /// </summary>
    public const Int32 OfficeInteropCallFailed = (unchecked((Int32)0x800A03EC));
  }
}
