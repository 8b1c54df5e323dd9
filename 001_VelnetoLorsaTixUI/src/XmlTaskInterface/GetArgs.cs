/*
 * Builds the "get" task command, adding one "id" child argument for each entry in Ids, in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class GetArgs
    {
        public GetArgs(List<string> a_listIds = null)
        {
            // The list is kept by reference, so changes the caller makes to it after construction
            // appear in the next ToCommand result.
            this.Ids = a_listIds;
        }

        public OsXmlTask.Argument ToCommand()
        {
            List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();

            // A null or empty Ids list yields a "get" command with no children.
            if (null != Ids)
            {
                foreach (String strId in Ids)
                {
                    // Duplicates are not removed, so an id listed twice produces two "id"
                    // arguments, and a null entry produces one with a null value.
                    listArgs.Add(new OsXmlTask.Argument("id", strId));
                }
            }

            return new OsXmlTask.Argument("get", listArgs);
        }
        /// <summary>
        /// The <c>Ids</c> property gets/sets the IDs to get.
        /// </summary>
        public List<string> Ids
        {
            get
            {
                return m_listIds;
            }
            set
            {
                m_listIds = value;
            }
        }


        /// <summary>
        /// Member variable of <c>Ids</c> property.
        /// </summary>
        private List<string> m_listIds;
    }
}
