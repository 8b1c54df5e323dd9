/*
 * Declares another COM-visible class that holds nothing beyond its constructor.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Velneto.LorsaTix.EdresResource
{
    [ComVisible(true)]
    public class EdresResource20260313144018630
    {
        /// <summary>
        /// COM activation needs this public parameterless constructor.
        /// </summary>
        public EdresResource20260313144018630()
        {
        }
    }
}
