/*
 * Parses one profile from the task arguments. The nested arguments of each profileitem argument
 * are turned into a Profile, which is kept only if its Value is neither null nor empty. The result
 * is exposed as ProfileItem, which is null when no usable profile was found.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportProfileItemArgs
    {

        private Profile m_profileitem;


        public ReportProfileItemArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        public Profile ProfileItem
        {
            get
            {
                return m_profileitem;
            }
            set
            {
                m_profileitem = value;
                return;
            }
        }




        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            ProfileItem = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "profileitem":
                        // The Profile constructor receives the nested list exactly as it is,
                        // including when that list is null.
                        Profile profileitem = new Profile(argument.Arguments);
                        // A later usable profileitem replaces an earlier one, while an unusable
                        // later one leaves the earlier result in place.
                        if (!String.IsNullOrEmpty(profileitem.Value))
                        {
                            ProfileItem = profileitem;
                        }
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }

    }
}
