using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// One "sortpatchrule" of a patch sort configuration: the patch type that triggers it and the
    /// paper destination, each as a plain value or as a reportenum with its choices.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SortPatchRuleArgs
    {
        public SortPatchRuleArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }
            Parse(a_listArgs);
        }

        public string Id { get; set; }
        public SortMgrAccessItemArgs Access { get; set; }
        public List<ReportEnumArgs> ReportEnums { get; set; }
        public string PatchType { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Returns the localized display text for the PatchType value
        /// </summary>
        public string PatchTypeText()
        {
            return ReportEnumArgs.TextFromList(ReportEnums, m_iPatchType, PatchType);
        }

        /// <summary>
        /// Returns the localized display text for the Destination value
        /// </summary>
        public string DestinationText()
        {
            return ReportEnumArgs.TextFromList(ReportEnums, m_iDestination, Destination);
        }

        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            Id = null;
            Access = null;
            ReportEnums = null;
            PatchType = null;
            Destination = null;
            m_iPatchType = -1;
            m_iDestination = -1;
            if (a_listArgs == null)
            {
                return;
            }
            int iEnum = 0;
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                OsXmlTask.Argument arg = oArg;
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }
                if (arg.Name == "reportenum")
                {
                    ReportEnumArgs enumArg = new ReportEnumArgs(arg.Arguments);
                    if (ReportEnums == null)
                    {
                        ReportEnums = new List<ReportEnumArgs>();
                    }
                    ReportEnums.Add(enumArg);
                    switch (enumArg.EnumItem.Id)
                    {
                        case "sortpatchtype":
                            m_iPatchType = iEnum;
                            break;
                        case "sortpatchpaperdestination":
                            m_iDestination = iEnum;
                            break;
                    }
                    ++iEnum;
                    if (enumArg.EnumItem.ValueCurrent == null)
                    {
                        continue;
                    }
                    arg = new OsXmlTask.Argument(enumArg.EnumItem.Id, enumArg.EnumItem.ValueCurrent, false);
                }

                switch (arg.Name)
                {
                    case "sortmgrid":
                        Id = arg.Value;
                        break;

                    case "sortmgraccessitem":
                        Access = new SortMgrAccessItemArgs(arg.Arguments);
                        break;

                    case "sortpatchtype":
                        PatchType = arg.Value;
                        break;

                    case "sortpatchpaperdestination":
                        Destination = arg.Value;
                        break;

                    case "reportrange":
                    case "reportstring":
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }

        private int m_iPatchType = -1;
        private int m_iDestination = -1;
    }
}
