/*
 * COM-imported dual interface with two read-write 32-bit properties, HighPart and LowPart;
 * SuppressUnmanagedCodeSecurity skips the runtime's unmanaged-code permission stack walk on each
 * accessor.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace EvneNo.Ldap
{
  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("9068270b-0939-11d1-8be1-00c04fd8d503")]
  public interface IAdsLargeInteger
  {
    int HighPart
    {
      [SuppressUnmanagedCodeSecurity]
      get;
      [SuppressUnmanagedCodeSecurity]
      set;
    }

    int LowPart
    {
      [SuppressUnmanagedCodeSecurity]
      get;
      [SuppressUnmanagedCodeSecurity]
      set;
    }
  }
}
