/*
 * Builds the "getallcamerawindowvalues" task command with at most one "id" child argument, taken
 * from the Id property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class GetAllCameraWindowValuesArgs
    {
        public GetAllCameraWindowValuesArgs(string a_strId = null)
        {
            this.Id = a_strId;
        }

        public OsXmlTask.Argument ToCommand()
        {
            List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();

            // Without an Id the command has no children. An empty string is not null, so it is
            // still sent as an id.
            if (Id != null)
            {
                listArgs.Add(new OsXmlTask.Argument("id", Id));
            }

            // A new argument list is made on each call, so repeated calls do not accumulate
            // children.
            return new OsXmlTask.Argument("getallcamerawindowvalues", listArgs);
        }

        /// <summary>
        /// The <c>Id</c> property gets/sets the ID.
        /// </summary>
        public String Id
        {
            get
            {
                return m_strId;
            }
            set
            {
                m_strId = value;
            }
        }

        /// <summary>
        /// Member variable of <c>Id</c> property.
        /// </summary>
        private String m_strId;
    }
}
