using System.Collections.Generic;
using System.Xml.Serialization;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Represents the UI Item with the id="org.openimaging.uieventargs.datafile" in the OsXml TaskListDefinition 
    /// received in a TaskWnd.TaskProgress event for the datafile page.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DataFileArgs
    {
        #region Public Interface

        /// <summary>
        /// Constructor for a DataFileArgs object. 
        /// </summary>
        /// <param name="a_listArgs">New data values for this UiListData object.
        /// </param>
        /// <remarks>
        /// a_listArgs may be null.  Properties will be initialized to invalid values.
        /// </remarks>
        public DataFileArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            // Null is logged and not rejected; Parse leaves File null and both Size and Offset at
            // 0.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }

            Parse(a_listArgs);
        }

        /// <summary>
        /// Gets or sets the full file path for the PDF data file
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the length of the Data
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the offset in bytes to the start of the Data
        /// </summary>
        public long Offset { get; set; }
        #endregion

        #region Private

        /// <summary>
        /// Parses the arguments
        /// </summary>
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            // Initialize all properties
            File = null;
            Size = 0;
            Offset = 0;

            if (a_listArgs == null)
            {
                // Nothing else to be done.  Just use the defaults we set above
                return;
            }

            // Parse a_DefinitionArgs
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                if (oArg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (oArg.Name == null ? "null" : oArg.Name));

                    // Skip it
                    continue;
                }

                switch (oArg.Name)
                {
                    case "filename":
                        File = oArg.Value;
                        break;

                    case "datasize":
                        // FromLong falls back to the current value, 0, when the text is not
                        // numeric.
                        Size = oArg.FromLong(Size);
                        break;

                    case "dataoffset":
                        Offset = oArg.FromLong(Offset);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (oArg.Name == null ? "null" : oArg.Name));
                        break;
                }
            }
        }
        #endregion
    }
}
