using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Represents the UI Item with the id="org.openimaging.uieventargs.region" in the OsXml TaskListDefinition 
    /// received in a TaskWnd.TaskProgress event for a branding page.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RegionArgs
    {
        #region Enumerations

        /// <summary>
        /// Style specifiers for Text
        /// </summary>
        public enum TextStyle
        {
            /// <summary>
            /// Text actually produces "(x , y) (w x h) units". Keep the two in step with the
            /// presenter noted in Text.
            /// </summary>
            Normal, // Normal text - Example: Rectangle 0.1, 1.0 x 3.5, 4.5 "
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Constructor for a RegionArgs object. 
        /// </summary>
        /// <param name="a_listArgs">New data values for this RegionArgs object.
        /// </param>
        /// <remarks>
        /// a_listArgs may be null.  Properties will be initialized to invalid values.
        /// </remarks>
        public RegionArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }

            // Parse the new data
            Parse(a_listArgs);
        }

        /// <summary>
        /// Enumerations used by this item that can be translated or localized.
        /// </summary>
        public List<ReportEnumArgs> ReportEnums { get; set; }

        /// <summary>
        /// Sort Mgr ranges used by this page that can be translated or localized.
        /// </summary>
        public List<ReportRangeArgs> ReportRanges { get; set; }

        /// <summary>
        /// Optional strings returned to the UEI by the SortMgr
        /// </summary>
        public List<ReportStringArgs> ReportStrings { get; set; }

        /// <summary>
        /// Left edge in 1/1200 inch
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Top edge in 1/1200 inch
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Width in 1/1200 inch
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height in 1/1200 inch
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Angle in degrees
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// The range item for the ImageOffsetX or null
        /// </summary>
        public RangeItem RangeX { get; set; }

        /// <summary>
        /// The range item for the ImageOffsetY or null
        /// </summary>
        public RangeItem RangeY { get; set; }

        /// <summary>
        /// The range item for the ImageWidth or null
        /// </summary>
        public RangeItem RangeWidth { get; set; }

        /// <summary>
        /// The range item for the ImageHeight or null
        /// </summary>
        public RangeItem RangeHeight { get; set; }

        /// <summary>
        /// The range item for the ImageSlewAngle or null
        /// </summary>
        public RangeItem RangeAngle { get; set; }

        // H2753 Remove whitespace
        /// <summary>
        /// Coordinate space; "image", "screen", ...
        /// </summary>
        public string CoordinateSpace { get; set; }

        /// <summary>
        /// Cropping size; "expand", "contract"
        /// </summary>
        public string CroppingMode { get; set; }

        /// <summary>
        /// Angle to rotate orthogonally; "none", "clockwise90", "clockwise180", "clockwise270"
        /// </summary>
        public string OrthogonalAngle { get; set; }

        /// <summary>
        /// Whether the defined region is valid or not; "Valid", "Invalid"
        /// </summary>
        public string Status { get; set; }
        // H2753 End

        /// <summary>
        /// Returns the localized display text for the left, top, width and height values
        /// </summary>
        /// <param name="a_style">Specifies the style to use to format the return text.</param>
        /// <returns>text</returns>
        public string Text(TextStyle a_style = TextStyle.Normal)
        {
            // Normal is the only supported style; any other is logged and returns an empty string.
            if (a_style != RegionArgs.TextStyle.Normal)
            {
                OsLog.WriteMessage("Unsupported style: " + a_style.ToString());

                // Just fail for now
                return "";
            }

            // Update logic in 
            //   WizardDefinition.xml
            //   RegionPagePresenter.cs
            // Whenever this changes
            string strRegionText = "(";
            // Example with inch units, 2 decimals and a factor of 1/1200: X=120, Y=1200,
            // Width=4200, Height=5400 give "(0.10 , 1.00) (3.50 x 4.50) in", assuming UnitsText is
            // "in".
            strRegionText += UiConvert.From1200ToDisplayText(X);
            strRegionText += " , ";
            strRegionText += UiConvert.From1200ToDisplayText(Y);
            strRegionText += ") (";
            strRegionText += UiConvert.From1200ToDisplayText(Width);
            strRegionText += " x ";
            strRegionText += UiConvert.From1200ToDisplayText(Height);
            strRegionText += ") ";
            strRegionText += UiConvert.UnitsText;

            return strRegionText;
        }
        #endregion

        #region Private

        /// <summary>
        /// Parses the arguments
        /// </summary>
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            // Initialize all properties
            ReportEnums = null;
            ReportRanges = null;
            ReportStrings = null;
            X = 0;
            Y = 0;
            // A missing size defaults to 1200 by 1200, one inch square, so the region is never
            // empty.
            Width = 1200;
            Height = 1200;
            Angle = 0.0;
            RangeX = null;
            RangeY = null;
            RangeWidth = null;
            RangeHeight = null;
            RangeAngle = null;
            CoordinateSpace = null;
            CroppingMode = null;
            OrthogonalAngle = null;
            Status = null;

            if (a_listArgs == null)
            {
                // Nothing else to be done.  Just use the defaults we set above
                return;
            }

            // Keep track of the name of the last value that a following range belongs to.
            string strLastArgName = null;

            // Parse each element in a_listArgs
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                // A local copy so that report args can be replaced by their Id/value pair before
                // the second switch.
                OsXmlTask.Argument arg = oArg;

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

                        // Force the incoming ValueCurrent to treat like the arg.name/arg.value pair
                        if (enumArg.EnumItem.ValueCurrent == null)
                        {
                            // Skip it
                            break;
                        }
                        // Unlike SortSizeRuleArgs, a null current value uses break rather than
                        // continue, so the reportenum arg still reaches the second switch, which
                        // takes no action, and clears strLastArgName.
                        arg = new OsXmlTask.Argument(enumArg.EnumItem.Id, enumArg.EnumItem.ValueCurrent, false);
                        break;

                    case "reportrange":
                        // Handle a range that has its own special dialog for editing
                        ReportRangeArgs rangeArg = new ReportRangeArgs(arg.Arguments);
                        if (ReportRanges == null)
                        {
                            ReportRanges = new List<ReportRangeArgs>();
                        }
                        ReportRanges.Add(rangeArg);

                        if (rangeArg.RangeItem.ValueCurrent == null)
                        {
                            // Skip it
                            break;
                        }
                        // A range whose Id is "imageoffsetx" and so on sets that value below, and
                        // also sets strLastArgName, so a following "range" arg is attached to it.
                        arg = new OsXmlTask.Argument(rangeArg.RangeItem.Id, rangeArg.RangeItem.ValueCurrent, false);
                        break;

                    case "reportstring":
                        // Handle a string that represents something about a region.
                        ReportStringArgs stringArg = new ReportStringArgs(arg.Arguments);
                        if (ReportStrings == null)
                        {
                            ReportStrings = new List<ReportStringArgs>();
                        }
                        ReportStrings.Add(stringArg);

                        // Force the incoming ValueCurrent to treat like the arg.name/arg.value pair
                        if (stringArg.StringItem.ValueCurrent != null)
                        {
                            // A reportstring whose Id matches "regionstatus" or "coordinatespace"
                            // fills that property through the normal cases.
                            arg = new OsXmlTask.Argument(stringArg.StringItem.Id, stringArg.StringItem.ValueCurrent, false);
                            break;
                        }
                        break;
                }

                // Now parse it normally
                switch (arg.Name)
                {
                    case "imageoffsetx":
                        X = arg.FromInt(X);
                        strLastArgName = arg.Name;
                        // continue skips the reset at the end of the loop, so the name survives
                        // until the next argument, which may be a "range".
                        continue;

                    case "imageoffsety":
                        Y = arg.FromInt(Y);
                        strLastArgName = arg.Name;
                        continue;

                    case "imagewidth":
                        Width = arg.FromInt(Width);
                        strLastArgName = arg.Name;
                        continue;

                    case "imageheight":
                        Height = arg.FromInt(Height);
                        strLastArgName = arg.Name;
                        continue;

                    case "imageskewangle":
                        // The value arrives as an integer in 1/10000 degree. 12500 gives 1.25
                        // degrees. A non-numeric value keeps the current angle.
                        Angle = Convert.ToDouble(arg.FromInt(Convert.ToInt32(Angle * 10000))) / 10000;
                        strLastArgName = arg.Name;
                        continue;

                    case "range":
                        // A range is only kept if it comes directly after the value it describes.
                        // Otherwise strLastArgName is null and the range is dropped.
                        switch (strLastArgName)
                        {
                            case "imageoffsetx":
                                RangeX = new RangeItem(arg.Arguments);
                                break;

                            case "imageoffsety":
                                RangeY = new RangeItem(arg.Arguments);
                                break;

                            case "imagewidth":
                                RangeWidth = new RangeItem(arg.Arguments);
                                break;

                            case "imageheight":
                                RangeHeight = new RangeItem(arg.Arguments);
                                break;

                            case "imageskewangle":
                                RangeAngle = new RangeItem(arg.Arguments);
                                break;
                        }
                        break;

                    case "coordinatespace":
                        CoordinateSpace = arg.Value;
                        break;

                    case "imagecroppingmode":
                        CroppingMode = arg.Value;
                        break;

                    case "imageorthogonalangle":
                        OrthogonalAngle = arg.Value;
                        break;

                    case "regionstatus":
                        Status = arg.Value;
                        break;

                    case "reportenum":
                        // Already handled above
                        break;

                    case "reportrange":
                        // Already handled above
                        break;

                    case "reportstring":
                        // Already handled above
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        // continue keeps an unknown argument from breaking a value-then-range
                        // pairing.
                        continue;
                }
                // Any other known argument ends the association of a following range
                // with the last parsed value.
                strLastArgName = null;
            }
        }
        #endregion
    }
}
