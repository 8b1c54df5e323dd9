/*
 * Declares the Shell32 FolderItems COM collection with only Count, and inherits IEnumerable so
 * foreach can walk the folder's items.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
  [ComImport]
  [Guid("744129E0-CBE5-11CE-8350-444553540000")]
  [TypeIdentifier]
  [ComVisible(true)]
  public interface FolderItems : IEnumerable
  {
    [DispId(1610743808)]
    int Count { [DispId(1610743808), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
  }
}
