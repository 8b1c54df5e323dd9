/*
 * Collects every usable profile from the task arguments into a list, in argument order, together
 * with a suppliedmodified flag. The children of each profileitem argument build a Profile, which
 * is added only when its Value is neither null nor empty. The list starts empty and is never null
 * after construction.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportProfilesArgs
    {

        private List<Profile> m_listProfiles;
        private bool m_blSuppliedModified;


        public ReportProfilesArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        public List<Profile> Profiles
        {
            get
            {
                return m_listProfiles;
            }
            set
            {
                m_listProfiles = value;
                return;
            }
        }


        public bool SuppliedModified
        {
            get
            {
                return m_blSuppliedModified;
            }
            set
            {
                m_blSuppliedModified = value;
                return;
            }
        }




        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            Profiles = new List<Profile>();
            SuppliedModified = false;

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
                    case "suppliedmodified":
                        // FromTrueFalse is handed the literal false rather than the current
                        // property, so each suppliedmodified argument is converted on its own and
                        // the last one decides the flag.
                        SuppliedModified = argument.FromTrueFalse(false);
                        break;

                    case "profileitem":
                        Profile profileitem = new Profile(argument.Arguments);
                        // Duplicates are not merged: two profileitem arguments with the same
                        // content give two list entries.
                        if (!String.IsNullOrEmpty(profileitem.Value))
                        {
                            Profiles.Add(profileitem);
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
