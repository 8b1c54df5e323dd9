/*
 * Reads a list of window descriptions from task arguments. Parse walks the top level and hands the
 * nested arguments of each "windowitem" to ParseWindow. ParseWindow fills one WindowList and
 * appends it to WindowListArray, so the array follows the order of the window items. An "enum"
 * child is passed whole to ReportEnumArgs.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportWindow Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportWindowListArgs
    {
        List<WindowList> m_listWindowList;

        public ReportWindowListArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<WindowList> WindowListArray
        {
            get
            {
                return m_listWindowList;
            }
            set
            {
                m_listWindowList = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            WindowListArray = new List<WindowList>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // A "windowitem" whose own Value is null is skipped here, so its nested arguments
                // are never read.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "windowitem":
                        ParseWindow(arg.Arguments);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }

        private void ParseWindow(List<Argument> a_listArgs)
        {
            // This method creates one WindowList per call, and any field without a matching child
            // keeps the value the WindowList constructor gives it.
            WindowList windowlist = new WindowList();

            if (a_listArgs == null)
            {
                // A null nested list adds no entry, so the array can hold fewer entries than there
                // were window items.
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    // A value-less child ends the scan of this item, but the partly filled item is
                    // still added below.
                    break;
                }

                switch (arg.Name)
                {
                    case "windowtag":
                        windowlist.WindowTag = arg.Value;
                        break;
                    case "cameratype":
                        windowlist.CameraType = arg.Value;
                        break;
                    case "imageformat":
                        windowlist.ImageFormat = arg.Value;
                        break;
                    case "windowenabled":
                        // This field is converted through Argument.FromTrueFalse, with false
                        // passed in, instead of being stored as text like the other fields.
                        windowlist.WindowEnabled = arg.FromTrueFalse(false);
                        break;
                    case "link":
                        windowlist.Link = arg.Value;
                        break;
                    case "override":
                        windowlist.Override = arg.Value;
                        break;
                    case "enum":
                        // The nested children become a separate ReportEnumArgs, and a later "enum"
                        // in the same item replaces an earlier one.
                        windowlist.WindowListReportEnumArgs = new ReportEnumArgs(arg.Arguments);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            // The item is added after the loop whether it ended normally or at a missing value.
            WindowListArray.Add(windowlist);
        }
    }
}
