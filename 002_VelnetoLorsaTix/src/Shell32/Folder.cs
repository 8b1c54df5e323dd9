/*
 * Declares the Shell32 Folder COM interface with only the members this program calls: the folder
 * title, its item list and CopyHere. It is matched to the shell's own type by its GUID, and
 * DefaultMember makes Title the default member for late-bound callers.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
  [ComImport]
  [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
  [DefaultMember("Title")]
  [TypeIdentifier]
  [ComVisible(true)]
  public interface Folder
  {
    [DispId(0)]
    string Title { [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    /// <summary>
    /// Returns the folder's contents as a FolderItems collection.
    /// </summary>
    [DispId(1610743812)]
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    FolderItems Items();

    /// <summary>
    /// Both arguments travel as VARIANTs, and vOptions may be left out.
    /// </summary>
    [DispId(1610743816)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void CopyHere([In] [MarshalAs(UnmanagedType.Struct)] object vItem, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object vOptions);
  }
}
