/*
 * Converts a flat sequence of window arguments into Window objects. Each "windowid" opens a new
 * window, and the following offset, size and skew arguments fill it as integers. Parse holds the
 * open window in local variables. It adds a Window when the next "windowid" arrives and once more
 * after the loop.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportWindows Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportWindowsArgs
    {
        List<Window> m_listWindows;

        public ReportWindowsArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<Window> Windows
        {
            get
            {
                return m_listWindows;
            }
            set
            {
                m_listWindows = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            string strId = null;
            // Each geometry argument missing for a window takes the default of 0 set here.
            int iImageOffsetX = 0;
            int iImageOffsetY = 0;
            int iImageWidth = 0;
            int iImageHeight = 0;
            int iImageSkewAngle = 0;

            Windows = new List<Window>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "windowid":
                        if (strId != null)
                        {
                            // A window is added whenever an id is set, even with no geometry:
                            // windowid=w1, windowid=w2 gives two windows with all numbers 0.
                            Windows.Add(new Window(strId, iImageOffsetX, iImageOffsetY, iImageWidth, iImageHeight, iImageSkewAngle));
                        }

                        // These are zeroed before the new id is taken. Numbers given before the
                        // first windowid are therefore dropped, and no window inherits the
                        // previous window's geometry.
                        iImageOffsetX = 0;
                        iImageOffsetY = 0;
                        iImageWidth = 0;
                        iImageHeight = 0;
                        iImageSkewAngle = 0;
                        
                        strId = arg.Value;
                        break;
                    case "imageoffsetx":
                        // int.Parse throws on text that is not a whole number or is out of int
                        // range. The exception leaves the constructor, so the caller gets no
                        // object.
                        iImageOffsetX = int.Parse(arg.Value);
                        break;
                    case "imageoffsety":
                        iImageOffsetY = int.Parse(arg.Value);
                        break;
                    case "imagewidth":
                        iImageWidth = int.Parse(arg.Value);
                        break;
                    case "imageheight":
                        iImageHeight = int.Parse(arg.Value);
                        break;
                    case "imageskewangle":
                        iImageSkewAngle = int.Parse(arg.Value);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            // This adds the final window, which no later "windowid" closes.
            if (strId != null)
            {
                Windows.Add(new Window(strId, iImageOffsetX, iImageOffsetY, iImageWidth, iImageHeight, iImageSkewAngle));
            }
        }
    }
}
