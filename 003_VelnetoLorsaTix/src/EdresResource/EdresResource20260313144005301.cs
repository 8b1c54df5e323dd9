/*
 * Declares a COM-visible class with no state or behaviour.
 */
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Microsoft.Win32;

namespace Velneto.LorsaTix.EdresResource
{
    [ComVisible(true)]
    public class EdresResource20260313144005301
    {
        /// <summary>
        /// COM clients create instances through this empty public constructor.
        /// </summary>
        public EdresResource20260313144005301()
        {
        }
    }
}
