/*
 * The scanner driver as WizardScanner reaches it: the driver's native library
 * (<System>\<MfgDir>\<ModelDir>\lib\driver.dll) loaded through OsLexiconEntry at its DeviceEvent
 * entry, exchanging OsXmlTask tasks, the way the setup wizard's DeviceEvent reaches it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Lexicon;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class DriverDll
    {
        private OsLexiconEntry _oslexiconentry;

        /// <summary>
        /// The driver library of the wizard's model.
        /// </summary>
        private static string DllName()
        {
            return OsFile.PathAppend(OsFile.PathAppend(OsFile.PathAppend(OsFile.PathAppend(
                OsCfg.GetSpecialFolder(Environment.SpecialFolder.System), WizardData.MfgDir), WizardData.ModelDir), "lib"), "driver.dll");
        }

        public bool Open()
        {
            Close();
            string dll = DllName();
            if (!OsFile.Exists(dll))
            {
                OsLog.WriteMessage("DriverDll: no driver: " + dll);
                return false;
            }
            _oslexiconentry = new OsLexiconEntry();
            if (!_oslexiconentry.Load(OsFile.PathSet(dll), "DeviceEvent", "WIZ", "DRV"))
            {
                OsLog.WriteMessage("DriverDll: unable to load the driver: " + dll);
                _oslexiconentry = null;
                return false;
            }
            return true;
        }

        public void Close()
        {
            if (_oslexiconentry != null)
            {
                _oslexiconentry.Unload();
                _oslexiconentry = null;
            }
        }

        /// <summary>
        /// The driver's reply; a failed reply when the driver is not open.
        /// </summary>
        public OsXmlTask SendTask(OsXmlTask task)
        {
            if (_oslexiconentry == null)
            {
                OsXmlTask reply = new OsXmlTask();
                reply.ReplyId = (task == null) ? OsXmlTask.INVALID_TASK_ID : task.TaskId;
                reply.ReplyStatus = OsXmlTask.Status.Fail;
                return reply;
            }
            return _oslexiconentry.SendTask(task);
        }

        /// <summary>
        /// Copies the image the driver wrote (its first size bytes, or all of it for size 0) to the
        /// destination, then removes the driver's file.
        /// </summary>
        public bool SaveImage(string destination, string driverFile, uint size)
        {
            try
            {
                byte[] image = File.ReadAllBytes(OsFile.PathSet(driverFile));
                if (size > image.Length)
                {
                    OsLog.WriteMessage("DriverDll: image is short: " + driverFile + " " + image.Length + " < " + size);
                    return false;
                }
                using (FileStream stream = new FileStream(destination, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(image, 0, (size == 0) ? image.Length : (int)size);
                }
                OsFile.Delete(driverFile);
                return true;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("DriverDll: unable to save image: " + driverFile + " " + e.Message);
                return false;
            }
        }
    }
}
