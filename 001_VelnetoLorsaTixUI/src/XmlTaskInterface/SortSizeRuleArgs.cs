using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Represents the UI Item with the id="org.openimaging.uieventargs.sortsizerule" in the OsXml TaskListDefinition 
    /// received in a TaskWnd.TaskProgress event for a sortsize page.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SortSizeRuleArgs
    {
        #region Enumerations

        /// <summary>
        /// Style specifiers for LengthValueText
        /// </summary>
        public enum LengthTextStyle
        {
            Normal, // Normal text - Example: Greater Than 10.5 "
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Constructor for a SortSizeRuleArgs object. 
        /// </summary>
        /// <param name="a_listArgs">New data values for this UiListData object.
        /// </param>
        /// <remarks>
        /// a_listArgs may be null.  Properties will be initialized to invalid values.
        /// </remarks>
        public SortSizeRuleArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            // A null list is logged here but not rejected; Parse then leaves every property at its
            // default.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }

            // Parse the new data
            Parse(a_listArgs);
        }

        /// <summary>
        /// Constructor for a SortSizeRuleArgs object
        /// </summary>
        public SortSizeRuleArgs()
        {
            // Initialize to empty values
            Parse(null);
        }

        /// <summary>
        /// Unique ID of the SortSizeRule object or element
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Arguments of the element to use to read, write and add this item
        /// </summary>
        public SortMgrAccessItemArgs Access { get; set; }

        /// <summary>
        /// Enumerations used by this item that can be translated or localized.
        /// </summary>
        public List<ReportEnumArgs> ReportEnums { get; set; }

        /// <summary>
        /// Sort Mgr ranges used by this page that can be translated or localized.
        /// </summary>
        public List<ReportRangeArgs> ReportRanges { get; set; }

        /// <summary>
        /// Size mode; "between", "greater", "less"
        /// </summary>
        public string LengthMode { get; set; }

        /// <summary>
        /// Smallest size; or greater or smaller than value
        /// </summary>
        public int Length1 { get; set; }

        /// <summary>
        /// Largest size for between; otherwise ignored
        /// </summary>
        public int Length2 { get; set; }

        /// <summary>
        /// Destination for matching document; "rear", "tray1", "tray2", ... 
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// Returns the localized display text for the Mode value
        /// </summary>
        /// <returns>text</returns>
        public string LengthModeText()
        {
            // Uses the index recorded while parsing the reportenum args; it stays -1 if no
            // "sortsizelengthmode" enum was seen, with LengthMode passed as the fallback value.
            return ReportEnumArgs.TextFromList(ReportEnums, m_iLengthMode, LengthMode);
        }

        /// <summary>
        /// Returns the localized display text for the Destination value
        /// </summary>
        /// <returns>text</returns>
        public string DestinationText()
        {
            // Same lookup as LengthModeText, keyed by the index of the "sortsizepaperdestination"
            // enum.
            return ReportEnumArgs.TextFromList(ReportEnums, m_iDestination, Destination);
        }

        /// <summary>
        /// Returns the localized display text for LengthMode, Length1 and Length2 values
        /// </summary>
        /// <param name="a_strBetweenAndSep">Caller specified literal string that
        ///  separates the "between" and "and" keywords that should be used only
        /// when LengthMode is set to "between".</param>
        /// <param name="a_style">Specifies the style to use to format the return text.</param>
        /// <param name="a_strModeSep">Caller specified literal string that separates 
        /// the Mode keyword from the digital string that follows.</param>
        /// <returns>text</returns>
        public string LengthValueText(string a_strBetweenAndSep,
                                      LengthTextStyle a_style = LengthTextStyle.Normal,
                                      string a_strModeSep = " - ")
        {
            // Default a_strSep to a single blank space if a_strBetweenAndSep 
            // is NULL, empty, or a single blank space.
            string strBetweenAndSep = " ";
            // Pads a custom separator to one space on each side, so " and" and "and" both become "
            // and ". Null, empty or a single blank falls back to one space.
            if (!string.IsNullOrEmpty(a_strBetweenAndSep) &&
                a_strBetweenAndSep != " ")
            {
                // Fix string to have a space on each side
                if (a_strBetweenAndSep.StartsWith(" "))
                {
                    // Starting empty keeps a leading space from being doubled.
                    strBetweenAndSep = "";
                }
                strBetweenAndSep += a_strBetweenAndSep;
                if (!strBetweenAndSep.EndsWith(" "))
                {
                    strBetweenAndSep += " ";
                }
            }

            // Normal is the only style; any other value is logged and yields an empty string
            // instead of partial text.
            if (a_style != LengthTextStyle.Normal)
            {
                OsLog.WriteMessage("Unsupported style: " + a_style.ToString());

                // Just fail for now
                return "";
            }

            // Update logic in 
            //   WizardDefinition.xml
            //   SortSizeRulePagePresenter.cs
            // Whenever this changes
            string strRuleText = LengthModeText() + a_strModeSep
                                 + UiConvert.From1200ToDisplayText(Length1);

            // If mode is between, add another part for the rest
            if (LengthMode == "between")
            {
                // The extra blank after the separator means the default " " gives two spaces
                // between the numbers. Example with 0 decimal places and mode text "Between":
                // "Between - 12000  14400".
                strRuleText += strBetweenAndSep + " "
                               + UiConvert.From1200ToDisplayText(Length2);
            }

            // Add units to the text after the text for the numbers
            strRuleText += ' ' + UiConvert.UnitsText;

            // Example: mode "greater", Length1 = 12600, inch units with 2 decimals and a factor of
            // 1/1200 give "Greater Than - 10.50 in", assuming UnitsText is "in".
            return strRuleText;
        }

        #endregion

        #region Private

        /// <summary>
        /// Parses the arguments
        /// </summary>
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            // Initialize all properties
            Id = null;
            // Every field is reset first so that a second Parse call cannot keep stale values from
            // the earlier list.
            Access = null;
            ReportEnums = null;
            ReportRanges = null;
            LengthMode = null;
            Length1 = 0;
            // Length2 defaults to 99, not 0; it is only shown when LengthMode is "between".
            Length2 = 99;
            Destination = null;

            // Initialize the indexes to invalid values
            m_iLengthMode = -1;
            // -1 marks an enum that was never received; the Text methods pass these indexes on to
            // ReportEnumArgs.TextFromList.
            m_iDestination = -1;

            if (a_listArgs == null)
            {
                // Nothing else to be done.  Just use the defaults we set above
                return;
            }

            // counter for each enum in the list
            int iEnum = 0;

            // Parse a_DefinitionArgs
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                // A local copy lets a report arg be replaced by its name/value pair, which the
                // second switch then handles as if it had been sent directly.
                OsXmlTask.Argument arg = oArg;

                // An argument with a null Value is skipped, including report containers; their
                // nested data is then never read.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));

                    // Skip it
                    continue;
                }

                switch (arg.Name)
                {
                    case "reportenum":
                        // Handle an enum that has a list of options that will have to be displayed
                        ReportEnumArgs enumArg = new ReportEnumArgs(arg.Arguments);
                        if (ReportEnums == null)
                        {
                            ReportEnums = new List<ReportEnumArgs>();
                        }
                        ReportEnums.Add(enumArg);

                        // emulate what we hope the TaskView does when a button is clocked.
                        // associate arg with its server-side Report element.
                        switch (enumArg.EnumItem.Id)
                        {
                            // The index must be taken before iEnum is incremented, because it is
                            // the position this enum was just added at in ReportEnums.
                            case "sortsizelengthmode":
                                m_iLengthMode = iEnum;
                                break;
                            case "sortsizepaperdestination":
                                m_iDestination = iEnum;
                                break;
                        }

                        // count all the Reports looking for the one that corresponds to the arg.Name
                        ++iEnum;

                        // Force the incoming ValueCurrent to treat like the arg.name/arg.value pair
                        if (enumArg.EnumItem.ValueCurrent == null)
                        {
                            // Skip it
                            continue;
                        }
                        // Recasting the enum as an Id/ValueCurrent argument means a current value
                        // of "sortsizelengthmode" sets LengthMode through the normal case below.
                        arg = new OsXmlTask.Argument(enumArg.EnumItem.Id, enumArg.EnumItem.ValueCurrent, false);
                        break;

                    // Ranges are recorded but not indexed, because no text method here looks them
                    // up.
                    case "reportrange":
                        // Handle a range that has its own special dialog for editing
                        ReportRangeArgs rangeArg = new ReportRangeArgs(arg.Arguments);
                        if (ReportRanges == null)
                        {
                            ReportRanges = new List<ReportRangeArgs>();
                        }
                        ReportRanges.Add(rangeArg);

                        // Force the incoming ValueCurrent to treat like the arg.name/arg.value pair
                        if (rangeArg.RangeItem.ValueCurrent == null)
                        {
                            // Skip it
                            continue;
                        }
                        // When the range Id matches a length name such as "sortsizelength1", its
                        // current value sets that length below.
                        arg = new OsXmlTask.Argument(rangeArg.RangeItem.Id, rangeArg.RangeItem.ValueCurrent, false);
                        break;
                }

                // Now parse it normally
                switch (arg.Name)
                {
                    case "sortmgrid":
                        Id = arg.Value;
                        break;

                    case "sortmgraccessitem":
                        Access = new SortMgrAccessItemArgs(arg.Arguments);
                        break;

                    case "sortsizelengthmode":
                        LengthMode = arg.Value;
                        break;

                    case "sortsizelength1":
                        // FromInt is given the current value, so this default stays in place when
                        // the text is not a number.
                        Length1 = arg.FromInt(Length1);
                        break;

                    case "sortsizelength2":
                        Length2 = arg.FromInt(Length2);
                        break;

                    case "sortsizepaperdestination":
                        Destination = arg.Value;
                        break;

                    case "reportenum":
                        // Already handled above
                        break;

                    case "reportrange":
                        // Already handled above
                        break;

                    // reportstring carries nothing this page uses, so it is neither stored nor
                    // logged.
                    case "reportstring":
                        // Always ignored
                        break;

                    default:
                        // Unknown names are only debug-logged, so newer driver arguments do not
                        // break parsing.
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
        #endregion

        #region Private Member Variables

        /// <summary>
        /// The index of the LengthMode enumeration in the ReportEnums List
        /// </summary>
        private int m_iLengthMode = -1;

        /// <summary>
        /// The index of the PaperDestination enumeration in the ReportEnums List
        /// </summary>
        private int m_iDestination = -1;

        #endregion
    }
}
