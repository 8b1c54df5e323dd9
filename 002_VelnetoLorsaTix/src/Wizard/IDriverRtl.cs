/*
 * Defines the COM-visible interface through which outside callers read or switch the driver's
 * right-to-left layout with a single boolean property.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using System.IO
;
using System.Resources;


using Microsoft.Win32;


namespace Velneto.LorsaTix.Wizard {
	/// <summary>
    /// The interface exposed to COM/outside world to get or set the right-to-left layout of the driver.
	/// </summary>
	[ComVisible(true)]
	public interface IDriverRtl
	{
        bool IsRtl { get; set; }

	}//IDriverRtl()
}
