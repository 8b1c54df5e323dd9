/*
 * Lists the three change kinds passed first to OsIpcEvent callbacks.
 */
namespace Velneto.LorsaTix.OS
{
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.ServiceProcess;

    [ComVisible(true)]
    public enum OsIpcEventType
    {
        /// <summary>
        /// As the first member Changed is zero, so a default-initialized value reads as Changed.
        /// </summary>
        Changed,
        Created,
        Deleted
    }
}
