using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// Runs the tasks that TaskInDispatcher receives from the driver, one at a time, in order.
    /// </summary>
    [ComVisible(true)]
    public interface ITaskExecutor
    {
        void ExecuteTask(OsXmlTask a_osxmltask);
    }
}
