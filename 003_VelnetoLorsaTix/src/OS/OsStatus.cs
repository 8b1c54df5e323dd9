using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// This is an OS independent COM-Friendly type that encapsulates status/error information in the same way
    /// that the HRESULT does but we are free to define our own errors. Use this instead of HRESULT in any OS independent
    /// interface.
    /// </summary>
    [ComVisible(true)]
    public class OsStatus
    {
        /// <summary>
        /// This enum describes all of the possible status values. Use the last one for the count.
        /// </summary>
        public enum OsSts
        {
            /// <summary>
            /// Success must stay zero; the other members take consecutive values in declaration
            /// order, so inserting one renumbers every later code.
            /// </summary>
            Success = 0,
            Fail,
            Busy,
            Timeout,
            ProcessExited,
            NoData,
            LowMemory,
            FileNotFound,
            FileAlreadyExists,
            Cancel,
            /// <summary>
            /// Last is a count sentinel, not a status; new codes go before it.
            /// </summary>
            Last,
        };
    }
}
