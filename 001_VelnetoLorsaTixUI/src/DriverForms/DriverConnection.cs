using System;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// The sockets a driver form needs: tasks to the driver, tasks from it, and data from it.
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DriverConnection
    {
        None = 0,
        TaskOut = 1,
        TaskIn = 2,
        DataIn = 4
    }
}
