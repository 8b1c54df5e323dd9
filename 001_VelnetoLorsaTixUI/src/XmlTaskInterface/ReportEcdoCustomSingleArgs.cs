/*
 * Builds EcdoCustomSingle entries, each made of an ecdo, a text, a background flag and a list of
 * OutlineItem rectangles, from a flat argument list. Parse walks the list once. An "ecdo" argument
 * closes the current entry, and "imageoffsetx" closes the current rectangle. The four image
 * arguments are counted in iBitfield, so a rectangle is kept only after all four have been seen.
 * After the loop, the pending rectangle and entry are closed in the same way.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportEcdoCustomSingleArgs
    {
        private List<EcdoCustomSingle> m_listEcdoCustomSingle;

        public ReportEcdoCustomSingleArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<EcdoCustomSingle> EcdoCustomSingleArray
        {
            get { return m_listEcdoCustomSingle; }
            set { m_listEcdoCustomSingle = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            string strEcdo = null;
            string strText = null;
            // This is per-entry state. The four ints hold the rectangle being built and are not
            // reset between rectangles; only the bitfield is.
            bool bContainsSpecialBackground = false;
            // The bits 1, 2, 4 and 8 mark offset x, offset y, width and height, and 15 means a
            // full rectangle. Offset y, width and height are added rather than ORed, so a repeated
            // one moves the sum off 15: the sequence x, y, y, width, height gives 1+2+2+4+8 = 17,
            // and that rectangle is not added.
            int iBitfield = 0;
            int iOffsetX = 0;
            int iOffsetY = 0;
            int iWidth = 0;
            int iHeight = 0;

            EcdoCustomSingleArray = new List<EcdoCustomSingle>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            List<OutlineItem> listOutlineItems = new List<OutlineItem>();

            //
            //  The order of the arguments is not guaranteed, so store whatever arrives until we
            //  get all of our values and then create an EcdoCustomSingle.  
            //
            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "ecdo":
                        //  When we complete an EcdoCustomSingle, add it to the list.
                        if (iBitfield == (1 | 2 | 4 | 8))
                        {
                            // The open rectangle belongs to the entry being closed, so it is added
                            // to that entry's list before the entry is built.
                            listOutlineItems.Add(new OutlineItem(iOffsetX, iOffsetY, iWidth, iHeight));
                        }
                        iBitfield = 0;
                        if (strEcdo != null && strText != null && listOutlineItems.Count > 0)
                        {
                            EcdoCustomSingleArray.Add(new EcdoCustomSingle(strEcdo, strText, bContainsSpecialBackground, listOutlineItems));
                        }
                        strText = null;
                        bContainsSpecialBackground = false;
                        // A new list is created rather than clearing the old one, so later
                        // outlines do not alter the list already given to the finished entry.
                        listOutlineItems = new List<OutlineItem>();
                        strEcdo = arg.Value;
                        break;

                    case "text":
                        strText = arg.Value;
                        break;

                    case "containsbackground":
                        bContainsSpecialBackground = arg.FromTrueFalse(false);
                        break;

                    case "imageoffsetx":
                        if (iBitfield == (1 | 2 | 4 | 8))
                        {
                            listOutlineItems.Add(new OutlineItem(iOffsetX, iOffsetY, iWidth, iHeight));
                        }
                        // Assigning rather than adding restarts the count, so an offset y, width
                        // or height seen before this x in the same outline does not count toward
                        // it.
                        iBitfield = 1;
                        // Convert.ToInt32 throws FormatException or OverflowException for text
                        // that is not a 32-bit integer, and nothing here catches it, so the
                        // exception leaves the constructor.
                        iOffsetX = Convert.ToInt32(arg.Value);
                        break;

                    case "imageoffsety":
                        iOffsetY = Convert.ToInt32(arg.Value);
                        iBitfield += 2;
                        break;

                    case "imagewidth":
                        iWidth = Convert.ToInt32(arg.Value);
                        iBitfield += 4;
                        break;

                    case "imageheight":
                        iHeight = Convert.ToInt32(arg.Value);
                        iBitfield += 8;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            //  Complete and add the last one in the list.
            if (iBitfield == (1 | 2 | 4 | 8))
            {
                listOutlineItems.Add(new OutlineItem(iOffsetX, iOffsetY, iWidth, iHeight));
            }
            // Example: ecdo=E, text=t, imageoffsetx=10, imageoffsety=20, imagewidth=30,
            // imageheight=40 ends with a bitfield of 15. The tail therefore adds outline (10, 20,
            // 30, 40) and then entry E.
            if (strEcdo != null && strText != null && listOutlineItems.Count > 0)
            {
                EcdoCustomSingleArray.Add(new EcdoCustomSingle(strEcdo, strText, bContainsSpecialBackground, listOutlineItems));
            }

        }

    }

}
