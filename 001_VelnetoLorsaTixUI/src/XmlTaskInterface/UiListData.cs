using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// UI Item type results of counting pages, images and records in a document, stack 
    /// or task.
    /// </summary>
    // H2738 Needs to be ComVisible for UEI.
    [System.Runtime.InteropServices.ComVisible(true)]
    // H2738 End
    public class UiListData
    {
        #region Enumerations

        /// <summary>
        /// ListType lets the caller know whether its list is valid, complete or 
        /// just for a selection.
        /// </summary>
        public enum ListType
        {
            Unknown,      // invalid list 
            Complete,     // complete list
            SelectedIndex // partial list for a specific element/index
        }

        #endregion
        #region Public Interface

        /// <summary>
        /// Constructor for a UiListData object. 
        /// </summary>
        /// <param name="a_type">Type of list.</param>
        /// <param name="a_listArgs">New data values for this UiListData object.
        /// </param>
        /// <remarks>
        /// a_listArgs may be null.  Properties will be initialized to invalid values.
        /// </remarks>
        public UiListData(ListType a_type, List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }

            // Parse the new data
            Parse(a_type, a_listArgs);
        }

        /// <summary>
        /// Constructor for a UiListData object
        /// </summary>
        /// <param name="a_type">Type of list.</param>
        public UiListData(ListType a_type)
        {
            // Initialize to empty values
            Parse(a_type, null);
        }

        /// <summary>
        /// Hidden constructor for serialization only
        /// </summary>
        private UiListData()
        {
            // Generic constructor is here just for the serialization
        }

        /// <summary>
        /// Packs the information in this UiListData into an XML file string.
        /// </summary>
        /// <returns>An XML string of this UiListData.</returns>
        public override string ToString()
        {
            // On failure the error is logged and an empty string is returned, so callers must
            // check for "" instead of catching.
            try
            {
                string strXml = "";
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    // Serializes the runtime type, so a subclass writes its own root element.
                    XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
                    xmlSerializer.Serialize(sw, this);
                    strXml = sw.ToString();
                }
                return strXml;
            }
            catch (Exception exc)
            {
                OsLog.WriteMessage("Exception converting UiListData to a string\r\n" + exc.Message);

                // Return blanks on exception
                return "";
            }
        }

        /// <summary>
        /// Unpacks the information from an XML string and creates a UiListData
        /// object with its properties filled in.
        /// </summary>
        /// <param name="a_str">XML string to unpack.</param>
        /// <returns>A new UiListData object with all of its properties filled in from 
        /// the input string.</returns>
        public static UiListData FromString(string a_str)
        {
            try
            {
                using (System.IO.StringReader reader = new System.IO.StringReader(a_str))
                {
                    // XmlSerializer needs the private parameterless constructors of UiListData and
                    // Group.
                    XmlSerializer xmlSer1 = new XmlSerializer(typeof(UiListData));
                    return ((UiListData)xmlSer1.Deserialize(reader));
                }
            }
            catch (Exception exc)
            {
                // Returns an object from the serialization constructor, whose lists are null and
                // whose Type is Unknown; it is not the Parse defaults.
                OsLog.WriteMessage("Exception parsing UiListItem from string\r\n" + exc.Message);

                // Return empty elements on exception
                return new UiListData();
            }
        }

        /// <summary>
        /// Gets or sets the type of data in this list.
        /// </summary>
        #region ListType Type

        public ListType Type { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the index of the selected row in the Groups list.
        /// </summary>
        #region int SelectedIndex
        public int SelectedIndex { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the list of groups in the UiListData.  
        /// </summary>
        /// <remarks>
        /// This List may be null if there are no groups.  Each element in the
        /// group list has a Text field, and a list of Rows.  The row list may
        /// be null as well.  Each row may be null.
        /// Each list entry is an OsXml parsed string that was an element in the
        /// OsXmlTask argument list: <group></group>.  URCor uses #define tags to 
        /// assure that all strings agree for XPath searches into the OsXmlTask
        /// arguments.
        /// </remarks>
        #region List<Group> Groups
        public List<Group> Groups { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the optional list of column headings.
        /// </summary>
        /// <remarks>
        /// Applies to all groups and all columns in the UiListData.
        /// </remarks>
        public List<string> Headings { get; set; }

        /// <summary>
        /// Gets the number of columns in this UiListData.
        /// </summary>
        public int Columns
        {
            get
            {
                int iColumns = 0;

                // The count is the larger of the number of headings and the longest row, so short
                // or ragged rows never shrink it. A null group list, null row list or null row is
                // skipped.
                if (Headings != null)
                {
                    iColumns = Headings.Count;
                }

                if (Groups != null)
                {
                    foreach (Group grp in Groups)
                    {
                        if (grp.Rows != null)
                        {
                            foreach (List<string> listRow in grp.Rows)
                            {
                                if (listRow != null)
                                {
                                    if (listRow.Count > iColumns)
                                    {
                                        iColumns = listRow.Count;
                                    }
                                }
                            }
                        }
                    }
                }

                return iColumns;
            }
        }
        #endregion

        #region Private

        #region Group Class Implementation

        /// <summary>
        /// Public with public setters so that XmlSerializer can round-trip it inside Groups.
        /// </summary>
        public class Group
        {
            /// <summary>
            /// Constructor for a Group.
            /// </summary>
            /// <param name="a_strText">Group name; maybe empty string.</param>
            /// <param name="a_listRows">Rows of text; each Row may be empty or null.</param>
            /// <param name="a_iSelectedIndex">Index of the selected row.</param>
            public Group(string a_strText, List<List<string>> a_listRows = null, int a_iSelectedIndex = -1)
            {
                Text = a_strText;
                if (a_listRows == null)
                {
                    Rows = new List<List<string>>();
                    SelectedIndex = -1;
                }
                else
                {
                    Rows = a_listRows;
                    // An index at or past the row count becomes -1. A negative value other than -1
                    // is kept as given.
                    SelectedIndex = (a_iSelectedIndex < Rows.Count) ? a_iSelectedIndex : -1;
                }
            }

            /// <summary>
            /// Private constructor for serialization only
            /// </summary>
            private Group() 
            {
                // This constructor is for serialization only.
            }
            /// <summary>
            /// Implements IGroup.GetText
            /// </summary>
            #region string Text
            public string Text { get; set; }
            #endregion

            /// <summary>
            /// Implements IGroup.GetSelected
            /// </summary>
            #region int SelectedIndex
            public int SelectedIndex { get; set; }
            #endregion

            /// <summary>
            /// Implements IGroup.GetGrid
            /// </summary>
            #region List<List<string>> Rows
            public List<List<string>> Rows { get; set; }
            #endregion
        };
        #endregion

        /// <summary>
        /// Parses the arguments
        /// </summary>
        private void Parse(ListType a_type, List<OsXmlTask.Argument> a_listArgs)
        {
            // Starts at -1 so that the first "group" increments it to 0, which matches the index
            // the new Group was added at.
            int iGroup = -1;

            // Initialize all properties
            Type = a_type;
            SelectedIndex = -1;
            // Parse always leaves non-null lists, unlike the serialization constructor.
            Groups = new List<Group>();
            Headings = new List<string>();

            if (a_listArgs == null)
            {
                // Nothing else to be done.  Just use the defaults we set above
                return;
            }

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
                    case "type":
                        // An unknown type string sets Unknown and overrides the a_type given by
                        // the caller.
                        switch (oArg.Value)
                        {
                            case "complete":
                                Type = ListType.Complete;
                                break;
                            case "selectedindex":
                                Type = ListType.SelectedIndex;
                                break;
                            default:
                                Type = ListType.Unknown;
                                break;
                        }
                        break;

                    case "selectedindex":
                        SelectedIndex = oArg.FromInt(SelectedIndex);
                        break;

                    case "group":
                        // The group is added before ParseGroup runs, because ParseGroup checks
                        // a_iGroup against Groups.Count and writes into Groups[a_iGroup].
                        Groups.Add(new Group(""));
                        ++iGroup;
                        this.ParseGroup(iGroup, oArg.Arguments);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (oArg.Name == null ? "null" : oArg.Name));
                        break;
                }
            }

            // force the selected index to be in the valid range
            if (SelectedIndex >= Groups.Count)
            {
                // Clamps only from above. With no groups this becomes -1, and a negative index
                // from the driver is left as is.
                SelectedIndex = Groups.Count - 1;
            }
        }
        private void ParseGroup(int a_iGroup, List<OsXmlTask.Argument> a_listArgs)
        {
            // counter to keep track of the ordinal of the current row (row)
            int iRow = -1;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }
            // Guards against an index that does not match the group just added.
            if ((a_iGroup < 0) || (a_iGroup >= Groups.Count))
            {
                OsLog.WriteMessage("a_iIndex is out of range: " + a_iGroup.ToString());
                return;
            }

            // Parse the group
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                if (oArg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (oArg.Name == null ? "null" : oArg.Name));
                    // Unlike the top-level loop, a null value ends the whole group here, so later
                    // text and rows are dropped.
                    return;
                }

                switch (oArg.Name)
                {
                    case "text":
                        Groups[a_iGroup].Text = oArg.Value;
                        break;

                    case "rows":
                        ++iRow;
                        // Each row gets its own list of cells
                        Groups[a_iGroup].Rows.Add(new List<string>());
                        // The empty row is added first, so ParseRows finds index iRow within
                        // Rows.Count.
                        this.ParseRows(Groups[a_iGroup], iRow, oArg.Arguments);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (oArg.Name == null ? "null" : oArg.Name));
                        break;
                }
            }
        }
        private void ParseRows(Group a_group, int a_iRow, List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }
            if ((a_group == null) || (a_iRow < 0) || (a_iRow >= a_group.Rows.Count))
            {
                OsLog.WriteMessage("NULL group or a_iRow is out of range: " + a_iRow.ToString());
                return;
            }

            // Parse the row
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                if (oArg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (oArg.Name == null ? "null" : oArg.Name));
                    // A null cell value ends the row, and the cells already added are kept.
                    return;
                }

                switch (oArg.Name)
                {
                    case "text":
                        a_group.Rows[a_iRow].Add(oArg.Value);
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
