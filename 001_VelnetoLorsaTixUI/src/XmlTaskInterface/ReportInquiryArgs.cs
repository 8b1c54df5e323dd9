/*
 * Turns the flat list of named XML task arguments for an inquiry report into typed settings that
 * COM callers can read. The constructor passes the list to Parse. Parse first resets most
 * properties to fixed defaults, then walks the arguments in order and converts each known name
 * into a string, int or bool, so a later occurrence of a name overrides an earlier one. Three
 * names carry nested argument lists: stamp, supported and languageinfo. These go to ParseStamp,
 * ParseSupported and ParseLanguageInfo, which write into the same properties. Unknown names and
 * entries without a value are logged and skipped, so construction does not fail on them.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// The class is exposed to COM with plain read/write properties, so a caller can read the
    /// parsed settings and also overwrite any of them after construction; nothing re-parses or
    /// re-checks the values afterwards.
    /// </summary>
    [ComVisible(true)]
    public class ReportInquiryArgs
    {

        private int m_iProcessId;
        private string m_strModelName;
        private bool m_blClearFlash;
        private string m_strComponentTab;
        private bool m_blFwDownload;
        private bool m_blImageTest;
        private int m_iZoomToFitWidth;
        private bool m_blCriticalError;
        private string m_strFrontSide;
        private bool m_blACDDetectOnly;
        private string m_strEolMode;
        private string m_strPrinter;
        private bool m_blStacking;
        private bool m_blStamp;
        private bool m_blCalibrateUddsLandscape;
        private bool m_blCalibrateUddsTarget;
        private bool m_blCalibrateUddsNoPaper;
        private bool m_blBackgroundSidesSame;
        /// <summary>
        /// This is null until a stamp argument arrives; ParseStamp then always assigns a list,
        /// which is empty when no matching enum is found.
        /// </summary>
        private List<string> m_strStampFormats;
        private string m_strHelpWeblink;



        /// <summary>
        /// The parsed state comes only from this call; a null list still leaves the instance
        /// holding the defaults set in Parse, after a log line.
        /// </summary>
        public ReportInquiryArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        /// <summary>
        /// This is zero after Parse unless a processid argument converts, so zero is also what an
        /// absent id looks like.
        /// </summary>
        public int ProcessId
        {
            get
            {
                return m_iProcessId;
            }
            set
            {
                m_iProcessId = value;
                return;
            }
        }


        public string ModelName
        {
            get
            {
                return m_strModelName;
            }
            set
            {
                m_strModelName = value;
                return;
            }
        }


        public bool ClearFlash
        {
            get
            {
                return m_blClearFlash;
            }
            set
            {
                m_blClearFlash = value;
                return;
            }
        }


        public string ComponentTab
        {
            get
            {
                return m_strComponentTab;
            }
            set
            {
                m_strComponentTab = value;
                return;
            }
        }


        public bool FwDownload
        {
            get
            {
                return m_blFwDownload;
            }
            set
            {
                m_blFwDownload = value;
                return;
            }
        }


        /// <summary>
        /// ImageTest is not in Parse's reset list, so it starts at the field default false and
        /// changes only when an imagetest argument is present.
        /// </summary>
        public bool ImageTest
        {
            get
            {
                return m_blImageTest;
            }
            set
            {
                m_blImageTest = value;
                return;
            }
        }


        public int ZoomToFitWidth
        {
            get
            {
                return m_iZoomToFitWidth;
            }
            set
            {
                m_iZoomToFitWidth = value;
                return;
            }
        }


        public bool CriticalError
        {
            get
            {
                return m_blCriticalError;
            }
            set
            {
                m_blCriticalError = value;
                return;
            }
        }


        public string FrontSide
        {
            get
            {
                return m_strFrontSide;
            }
            set
            {
                m_strFrontSide = value;
                return;
            }
        }


        public bool ACDDetectOnly
        {
            get
            {
                return m_blACDDetectOnly;
            }
            set
            {
                m_blACDDetectOnly = value;
                return;
            }
        }


        public string EOLMode
        {
            get
            {
                return m_strEolMode;
            }
            set
            {
                m_strEolMode = value;
                return;
            }
        }


        public string Printer
        {
            get
            {
                return m_strPrinter;
            }
            set
            {
                m_strPrinter = value;
                return;
            }
        }


        public bool Stacking
        {
            get
            {
                return m_blStacking;
            }
            set
            {
                m_blStacking = value;
                return;
            }
        }


        public bool Stamp
        {
            get
            {
                return m_blStamp;
            }
            set
            {
                m_blStamp = value;
                return;
            }
        }


        /// <summary>
        /// The getter returns the field's own list, so changes a caller makes to it show through
        /// this instance.
        /// </summary>
        public List<string> StampFormats
        {
            get
            {
                return m_strStampFormats;
            }
            set
            {
                m_strStampFormats = value;
                return;
            }
        }


        public bool BackgroundSidesSame
        {
            get
            {
                return m_blBackgroundSidesSame;
            }
            set
            {
                m_blBackgroundSidesSame = value;
                return;
            }
        }




        public bool CalibrateUddsLandscape
        {
            get
            {
                return m_blCalibrateUddsLandscape;
            }
            set
            {
                m_blCalibrateUddsLandscape = value;
                return;
            }
        }



        public bool CalibrateUddsTarget
        {
            get
            {
                return m_blCalibrateUddsTarget;
            }
            set
            {
                m_blCalibrateUddsTarget = value;
                return;
            }
        }


        public bool CalibrateUddsNoPaper
        {
            get
            {
                return m_blCalibrateUddsNoPaper;
            }
            set
            {
                m_blCalibrateUddsNoPaper = value;
                return;
            }
        }


        /// <summary>
        /// This is set only by ParseSupported, when an id child reads interactivemultifeed; Parse
        /// resets it to false first.
        /// </summary>
        public bool SupportedInteractiveMultifeed
        {
            get;
            set;
        }


        /// <summary>
        /// This becomes true as soon as any one of the four sort arguments is seen; the supported
        /// block does not touch it.
        /// </summary>
        public bool SupportedSorting
        {
            get;
            set;
        }


        public bool SortBarcode
        {
            get;
            set;
        }


        public bool SortMultifeed
        {
            get;
            set;
        }


        public bool SortPatch
        {
            get;
            set;
        }


        public bool SortSize
        {
            get;
            set;
        }


        public int ProfileMax
        {
            get;
            set;
        }

        /// <summary>
        /// ProfileConfig is not in Parse's reset list, so it starts at 0, the int default, until a
        /// profileconfig argument converts.
        /// </summary>
        public int ProfileConfig
        {
            get;
            set;
        }

        public bool LanguageRtl
        {
            get;
            set;
        }


        public string Language
        {
            get;
            set;
        }


        public string LanguageFolder
        {
            get;
            set;
        }


        public string LanguageIso
        {
            get;
            set;
        }


        public string LanguageNeutral
        {
            get;
            set;
        }


        public string HelpWeblink
        {
            get
            {
                return m_strHelpWeblink;
            }
            set
            {
                m_strHelpWeblink = value;
                return;
            }
        }






        /// <summary>
        /// Each argument is matched by exact, case-sensitive name. A null Name matches no case and
        /// falls to the default branch. Scalar names overwrite: processid 5 followed by processid 7
        /// leaves 7.
        /// </summary>
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            // The defaults are set before the null check so that a null list still yields a usable
            // instance with these values.
            ProcessId = 0;
            ModelName = null;
            ClearFlash = false;
            ComponentTab = null;
            FwDownload = false;
            ZoomToFitWidth = 0;
            CriticalError = false;
            FrontSide = null;
            ACDDetectOnly = false;
            EOLMode = null;
            Printer = null;
            Stacking = false;
            CalibrateUddsLandscape = false;
            CalibrateUddsTarget = false;
            CalibrateUddsNoPaper = false;
            BackgroundSidesSame = false;
            Stamp = false;
            StampFormats = null;
            SupportedInteractiveMultifeed = false;
            SupportedSorting = false;
            SortBarcode = false;
            SortMultifeed = false;
            SortPatch = false;
            SortSize = false;
            ProfileMax = 60;
            Language = "en_usa";
            LanguageFolder = "English";
            LanguageIso = "en-US";
            LanguageRtl = false;
            // This runs after Language is set on the line above, so LanguageNeutral starts as
            // "en_usa". Only a languageneutral child changes it later, so a new language alone
            // leaves the neutral name as it was.
            LanguageNeutral = Language;
            HelpWeblink = null;

            // A null list is logged and the defaults stand.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // A top-level entry with no value is skipped with a log line and parsing continues
                // with the next entry. For stamp, supported and languageinfo this means the parent
                // needs a non-null Value before its children are read.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "processid":
                        // FromInt receives the current ProcessId, which, as the profileconfig
                        // branch notes, is kept when the text does not convert.
                        ProcessId = argument.FromInt(ProcessId);
                        break;

                    case "model":
                        // Strings are stored as given. Only null values are filtered out, so an
                        // empty model text still replaces the null default.
                        ModelName = strValue;
                        break;

                    case "clearflash":
                        // FromTrueFalse is likewise handed the current value: the false default,
                        // or the result of an earlier clearflash.
                        ClearFlash = argument.FromTrueFalse(ClearFlash);
                        break;

                    case "componenttab":
                        ComponentTab = strValue;
                        break;

                    case "fwdownload":
                        FwDownload = argument.FromTrueFalse(FwDownload);
                        break;

                    case "imagetest":
                        ImageTest = argument.FromTrueFalse(ImageTest);
                        break;

                    case "zoomtofitwidth":
                        // No range is enforced here, so a zero or negative width passes through as
                        // converted.
                        ZoomToFitWidth = argument.FromInt(ZoomToFitWidth);
                        break;

                    case "criticalerror":
                        CriticalError = argument.FromTrueFalse(CriticalError);
                        break;

                    case "frontside":
                        FrontSide = strValue;
                        break;

                    case "acddetectonly":
                        ACDDetectOnly = argument.FromTrueFalse(ACDDetectOnly);
                        break;

                    case "eolmode":
                        EOLMode = strValue;
                        break;

                    case "printer":
                        Printer = strValue;
                        break;

                    case "dualstacking":
                        // The argument name is dualstacking, but it fills the Stacking property.
                        Stacking = argument.FromTrueFalse(Stacking);
                        break;

                    case "calibrateuddslandscape":
                        CalibrateUddsLandscape = argument.FromTrueFalse(CalibrateUddsLandscape);
                        break;

                    case "calibrateuddstarget":
                        CalibrateUddsTarget = argument.FromTrueFalse(CalibrateUddsTarget);
                        break;

                    case "calibrateuddsnopaper":
                        CalibrateUddsNoPaper = argument.FromTrueFalse(CalibrateUddsNoPaper);
                        break;

                    case "backgroundsidessame":
                        BackgroundSidesSame = argument.FromTrueFalse(BackgroundSidesSame); 
                        break;

                    case "stamp":
                        // The presence of the argument alone sets Stamp to true, whatever its
                        // children hold; ParseStamp then rebuilds StampFormats.
                        Stamp = true;
                        ParseStamp(argument.Arguments);
                        break;

                    case "supported":
                        // ParseSupported never resets SupportedInteractiveMultifeed, so repeated
                        // supported blocks can only add the flag, never clear it.
                        ParseSupported(argument.Arguments);
                        break;

                    case "sortbarcode":
                        // Each sort name sets both the shared SupportedSorting flag and its own
                        // flag. The argument's text is not read, so sortbarcode with a value of
                        // false still turns sorting on.
                        SupportedSorting = true;
                        SortBarcode = true;
                        break;

                    case "sortmultifeed":
                        SupportedSorting = true;
                        SortMultifeed = true;
                        break;

                    case "sortpatch":
                        SupportedSorting = true;
                        SortPatch = true;
                        break;

                    case "sortsize":
                        SupportedSorting = true;
                        SortSize = true;
                        break;

                    case "profilemax":
                        // This replaces the default of 60; no lower or upper bound is applied
                        // here.
                        ProfileMax = argument.FromInt(ProfileMax);
                        break;

                    case "profileconfig":
                        // A text that does not convert keeps the current ProfileConfig.
                        ProfileConfig = argument.FromInt(ProfileConfig);
                        break;

                    case "languageinfo":
                        // Values from this block replace the language defaults set above; any
                        // language property it omits keeps its default.
                        ParseLanguageInfo(argument.Arguments);
                        break;

                    case "helpweblink":
                        // The link is stored as text, with no format check.
                        HelpWeblink = strValue;
                        break;

                    default:
                        // Unknown names go only to the debug log, so a misspelt argument silently
                        // leaves its property at the default.
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Reads the children of a supported argument. Only id children are expected, and
        /// interactivemultifeed is the only id value acted on.
        /// </summary>
        private void ParseSupported(List<OsXmlTask.Argument> a_listArgs)
        {
            String strName;
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // Unlike Parse, a child without a value ends the whole block, so later children
                // are not read. With children [id null, id interactivemultifeed] the flag stays
                // false.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    return;
                }
                strName = argument.Name;

                switch (strName)
                {
                    case "id":
                        String strId = argument.Value;
                        switch (strId)
                        {
                            case "interactivemultifeed":
                                this.SupportedInteractiveMultifeed = true;
                                break;

                            default:
                                // Any other id value is logged at debug level and ignored.
                                OsLog.WriteDebugMessage("Unexpected argument value: " + argument.Value);
                                break;
                        }
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }


        /// <summary>
        /// Collects stamp graphic formats from the children of a stamp argument. Children named
        /// range are accepted and ignored. Each enum child is scanned for an id and its values, and
        /// only an enum whose id is stampgraphicfileformat publishes those values.
        /// </summary>
        private void ParseStamp(List<OsXmlTask.Argument> a_listArgs)
        {
            string strId = null;
            // Each enum in this stamp gathers its values into a list of its own, so only the
            // values of the enum with the stampgraphicfileformat id appear in StampFormats.
            List<string> listParms = new List<string>();

            // The list is assigned before the null check, so StampFormats is an empty list, not
            // null, whenever a stamp argument was present.
            this.m_strStampFormats = new List<string>();
            if (a_listArgs == null)
            {
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // A valueless child stops the stamp scan; formats already taken from an earlier
                // enum stay in place.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing stamp argument value: " + (argument.Name == null ? "null" : argument.Name));
                    return;
                }

                switch (argument.Name)
                {
                    case "enum":
                        // Both are reset for each enum, so an id or values never carry over from
                        // one enum into the next.
                        strId = null;
                        listParms = new List<string>();
                        foreach (OsXmlTask.Argument elementArgument in argument.Arguments)
                        {
                            switch (elementArgument.Name)
                            {
                                case "id":
                                    strId = elementArgument.Value;
                                    break;

                                case "value":
                                    // Values count only after an id has been seen in the same
                                    // enum: children [value "a", id "stampgraphicfileformat",
                                    // value "b"] give StampFormats ["b"].
                                    if ((strId != null) && (elementArgument.Value != null))
                                    {
                                        listParms.Add((string)elementArgument.Value);
                                    }
                                    break;

                                default:
                                    OsLog.WriteDebugMessage("Unexpected stamp enum argument: " + (elementArgument.Name == null ? "null" : elementArgument.Name));
                                    break;
                            }
                        }
                        switch (strId)
                        {
                            case "stampgraphicfileformat":
                                // The list is adopted as it is, and a second matching enum
                                // replaces the first one's list rather than adding to it.
                                this.m_strStampFormats = listParms;
                                break;

                            default:
                                OsLog.WriteDebugMessage("Unexpected stamp id: " + (strId == null ? "null" : strId));
                                break;
                        }
                        break;

                    case "range":
                        // Range children are accepted without logging and add nothing.
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected stamp argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }


        /// <summary>
        /// Fills the language properties from a languageinfo block. Each child name maps to one
        /// property, and a later child with the same name wins.
        /// </summary>
        private void ParseLanguageInfo(List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_arraylistArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // As in ParseSupported, a valueless child ends the block; children before it have
                // already been applied.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    return;
                }

                switch (argument.Name)
                {
                    case "language":
                        Language = argument.Value;
                        break;

                    case "languagefolder":
                        LanguageFolder = argument.Value;
                        break;

                    case "languageiso":
                        LanguageIso = argument.Value;
                        break;

                    case "languagertl":
                        // This is handed the current LanguageRtl, which is false by default.
                        LanguageRtl = argument.FromTrueFalse(LanguageRtl);
                        break;

                    case "languageneutral":
                        LanguageNeutral = argument.Value;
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
