/*
 * Declares a COM-visible callback that reports an event kind with a string payload.
 */
namespace Velneto.LorsaTix.OS
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    public delegate void OsIpcEvent(OsIpcEventType a_osipceventtype, string a_strData);
}
