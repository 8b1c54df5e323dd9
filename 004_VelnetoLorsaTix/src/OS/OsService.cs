using System;
using System.Linq;
using System.ServiceProcess;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// A thin front for the service manager, over the framework's own ServiceController.
    /// a_blWait makes Start and Stop wait up to a_iWait seconds for the new state.
    /// </summary>
    public static class OsService
    {
        public static bool IsInstalled(string a_strName)
        {
            try
            {
                return ServiceController.GetServices().Any(servicecontroller => String.Equals(servicecontroller.ServiceName, a_strName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception exception)
            {
                OsLog.WriteMessage("unable to list the services: " + exception.Message);
                return false;
            }
        }

        public static bool Start(string a_strName, bool a_blWait, int a_iWait)
        {
            return Change(a_strName, ServiceControllerStatus.Running, a_blWait, a_iWait);
        }

        public static bool Stop(string a_strName, bool a_blWait, int a_iWait)
        {
            return Change(a_strName, ServiceControllerStatus.Stopped, a_blWait, a_iWait);
        }

        private static bool Change(string a_strName, ServiceControllerStatus a_status, bool a_blWait, int a_iWait)
        {
            try
            {
                using (ServiceController servicecontroller = new ServiceController(a_strName))
                {
                    if (servicecontroller.Status == a_status)
                    {
                        return true;
                    }
                    if (a_status == ServiceControllerStatus.Running)
                    {
                        servicecontroller.Start();
                    }
                    else if (servicecontroller.CanStop)
                    {
                        servicecontroller.Stop();
                    }
                    if (a_blWait)
                    {
                        servicecontroller.WaitForStatus(a_status, TimeSpan.FromSeconds(a_iWait));
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                OsLog.WriteMessage("service " + a_strName + " not " + a_status + ": " + exception.Message);
                return false;
            }
        }
    }
}
