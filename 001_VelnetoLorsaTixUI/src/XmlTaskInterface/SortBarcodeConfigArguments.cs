using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// Arguments specific to each rule
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortBarcodeRuleArgs
	{
		#region Private Fields

		/// <summary>
		/// Index into ReportEnums of the enum whose id is "sortbarcodetype", or -1 when none was
		/// read. The other m_i fields below follow the same rule for their own enum ids.
		/// </summary>
		private int m_iBarcode;
		private int m_iSide;
		private int m_iCompareMode;
		private int m_iCompareNumberMode;
		private int m_iCompareStringMode;
		private int m_iLengthMode;
		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_listArgs"></param>
		public SortBarcodeRuleArgs(List<Argument> a_listArgs)
		{
			// A null list is only logged. Parse still runs and leaves every property at its
			// default.
			if (a_listArgs == null)
			{
				OsLog.WriteMessage("Null argument: a_listArgs");
			}
			Parse(a_listArgs);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SortBarcodeRuleArgs()
		{
			Parse(null);
		}
		#endregion Constructors

		#region Delegated Properties

		/// <summary>
		/// Unique ID for rule
		/// </summary>
		public string Id
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access level for rule
		/// </summary>
		public SortMgrAccessItemArgs AccessRule
		{
			get;
			set;
		}

		/// <summary>
		/// Enum list: contains a list of enum entries with allowed values.
		/// </summary>
		public List<ReportEnumArgs> ReportEnums
		{
			get;
			set;
		}

		/// <summary>
		/// Range list: contains a list of range entries with allowed range values.
		/// </summary>
		public List<ReportRangeArgs> ReportRanges
		{
			get;
			set;
		}
		
		/// <summary>
		/// String list: contains a list of string entries with allowed values
		/// </summary>
		public List<ReportStringArgs> ReportStrings
		{
			get;
			set;
		}

		/// <summary>
		/// Barcode data type
		/// </summary>
		public string Type
		{
			get;
			set;
		}
		
		/// <summary>
		/// Page side(s)
		/// </summary>
		public string Side
		{
			get;
			set;
		}
		
		/// <summary>
		/// Barcode search arguments
		/// </summary>
		public BarcodeArgs Barcode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Barcode index
		/// </summary>
		public int Location
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode value mode
		/// </summary>
		public string CompareMode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode value: number
		/// </summary>
		public string CompareNumber
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode value mode: number
		/// </summary>
		public string CompareNumberMode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode value: string
		/// </summary>
		public string CompareString
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode value mode: string
		/// </summary>
		public string CompareStringMode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode length mode
		/// </summary>
		public string LengthMode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode length: first value
		/// </summary>
		public int Length1
		{
			get;
			set;
		}
		
		/// <summary>
		/// Compare barcode length: second value
		/// </summary>
		public int Length2
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Public Methods

		/// <summary>
		/// Barcode: text
		/// </summary>
		public string BarcodeText()
		{
			// The index picks the enum entry that TextFromList reads. Type is passed alongside, so
			// the lookup can still go by the stored value when the index is -1.
			return ReportEnumArgs.TextFromList(ReportEnums, m_iBarcode, Type);
		}
		
		/// <summary>
		/// Side: text
		/// </summary>
		public string SideText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iSide, Side);
		}
		
		/// <summary>
		/// Barcode orientation: text
		/// </summary>
		public string BarcodeOrientationText()
		{
			// "???" marks a rule that has no barcode element, so the text is never empty for it.
			if(Barcode == null)
			{
				return "???";
			}
			return Barcode.SearchModeText();
		}
		
		/// <summary>
		/// Barcode area: text
		/// </summary>
		public enum AreaTextStyle
		{
			Normal,
		}
		/// <summary>
		/// Barcode area: text
		/// </summary>
		public string BarcodeAreaText(AreaTextStyle a_style = AreaTextStyle.Normal)
		{
			string strText;
			// Normal and default share one branch. An undefined enum value cast into AreaTextStyle
			// still lands here, and the check below turns it into a logged empty string.
			switch(a_style)
			{
				case AreaTextStyle.Normal:
				default:
					if(a_style != AreaTextStyle.Normal)
					{
						OsLog.WriteMessage("Unsupported style: " + a_style.ToString());
						return "";
					}
					if(Barcode == null)
					{
						return "???";
					}
					else
					{
						strText = Barcode.SearchText(BarcodeArgs.SearchTextStyle.Normal);
					}
					break;
			}
			return strText;
		}
		
		/// <summary>
		/// Location: text
		/// </summary>
		public string LocationText(string a_strAny = "")
		{
			// A Location of 0 (the default) or below means any position, so the caller's a_strAny
			// text is shown instead of a number.
			if(Location > 0)
			{
				return Location.ToString();
			}
			return a_strAny;
		}
		
		/// <summary>
		/// Compare mode: text
		/// </summary>
		public string CompareModeText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iCompareMode, CompareMode);
		}
		
		/// <summary>
		/// Compare mode: number text
		/// </summary>
		public string CompareNumberModeText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iCompareNumberMode, CompareNumberMode);
		}
		
		/// <summary>
		/// Compare mode: string text
		/// </summary>
		public string CompareStringModeText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iCompareStringMode, CompareStringMode);
		}
		
		/// <summary>
		/// Length mode: text
		/// </summary>
		public string LengthModeText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iLengthMode, LengthMode);
		}

		/// <summary>
		/// Value text list element style for ContainsText()
		/// </summary>
		public enum ContainsTextStyle
		{
			Normal,
		}
		/// <summary>
		/// Value ctrl: text
		/// </summary>
		/// <param name="a_strModeSep">Separator for mode and number list elements</param>
		/// <param name="a_strValueSep">Separator for number and number value</param>
		public string ContainsText(ContainsTextStyle a_style = ContainsTextStyle.Normal, string a_strModeSep = " - ", string a_strValueSep = " - ")
		{
			string strText;
			switch(a_style)
			{
				case ContainsTextStyle.Normal:
				default:
					if(a_style != ContainsTextStyle.Normal)
					{
						OsLog.WriteMessage("Unsupported style: " + a_style.ToString());
						return "";
					}
					// Only the value that belongs to the active mode is shown. For example,
					// "number" gives "<mode> - <number mode> - 42", and CompareString is left out.
					switch(CompareMode)
					{
						case "none":
							strText = CompareModeText();
							break;
						case "number":
							strText = CompareModeText() + a_strModeSep + CompareNumberModeText() + a_strValueSep + CompareNumber;
							break;
						case "string":
							strText = CompareModeText() + a_strModeSep + CompareStringModeText() + a_strValueSep + CompareString;
							break;
						// An unknown or null mode still shows its mode text, so the display never
						// throws on unexpected config.
						default:
							OsLog.WriteMessage("Unknown compare mode: " + CompareMode);
							strText = CompareModeText();
							break;
					}
					break;
			}
			return strText;
		}
		
		/// <summary>
		/// Length element style for LengthValueText()
		/// </summary>
		public enum LengthTextStyle
		{
			Normal,
		}
		/// <summary>
		/// Length ctrl: text
		/// </summary>
		/// <param name="a_strModeSep">Separator for mode and number list elements</param>
		/// <param name="a_strBetweenAndSep">Separator for before and after "and", or " " if empty.</param>
		public string LengthValueText(string a_strBetweenAndSep, LengthTextStyle a_style = LengthTextStyle.Normal, string a_strModeSep = " - ")
		{
			// With a null, empty or " " separator the two lengths are joined by a single space,
			// for example "3 10". Otherwise the separator is padded to one leading and one
			// trailing space: "and" becomes " and ", and " and " stays as it is.
			string strSep = " ";
			if(!string.IsNullOrEmpty(a_strBetweenAndSep) &&
			   (a_strBetweenAndSep != " ") )
			{
				if(a_strBetweenAndSep.StartsWith(" "))
				{
					strSep = "";
				}
				strSep += a_strBetweenAndSep;
				if(!strSep.EndsWith(" "))
				{
					strSep += " ";
				}
			}
			string strText;
			switch(a_style)
			{
				case LengthTextStyle.Normal:
				default:
					if(a_style != LengthTextStyle.Normal)
					{
						OsLog.WriteMessage("Unsupported style: " + a_style.ToString());
						return "";
					}
					// "any" shows the mode text alone, and "between" shows both bounds, for
					// example "<mode> - 3 and 10". Every other mode, including a null one, shows
					// only Length1.
					switch(LengthMode)
					{
						case "any":
							strText = LengthModeText();
							break;
						case "between":
							strText = LengthModeText() + a_strModeSep + Length1.ToString() + strSep + Length2.ToString();
							break;
						default:
							strText = LengthModeText() + a_strModeSep + Length1.ToString();
							break;
					}
					break;
			}
			return strText;
		}
		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs)
		{
			// Every property is reset first, so a null or empty list yields a complete default
			// rule. Length1 defaults to 0 and Length2 to 99.
			Id = null;
			AccessRule = null;
			ReportEnums = null;
			ReportRanges = null;
			ReportStrings = null;
			Type = null;
			Side = null;
			Barcode = null;
			Location = 0;
			CompareMode = null;
			CompareNumber = null;
			CompareNumberMode = null;
			CompareString = null;
			CompareStringMode = null;
			LengthMode = null;
			Length1 = 0;
			Length2 = 99;
			m_iBarcode			  = -1;
			m_iSide				  = -1;
			m_iCompareMode		  = -1;
			m_iCompareNumberMode  = -1;
			m_iCompareStringMode  = -1;
			m_iLengthMode  		  = -1;
			if(a_listArgs != null)
			{
				// Counts the enum entries as they are added, so each m_i index is the entry's
				// position in ReportEnums as built in this loop.
				int iEnumIndex = 0;
				foreach(Argument argumentItem in a_listArgs)
				{
					Argument argument = argumentItem;
					// An argument with a null Value is skipped entirely, even when it is a
					// container such as "barcode" or "reportenum".
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					// First pass: a report element is stored in its list and then, when it has a
					// current value, rewritten as a plain argument named by its item id. The
					// second switch then assigns that value as if it had come as a direct
					// argument. For example, a reportenum with id "sortbarcodeside" sets Side.
					switch(argument.Name)
					{
						case "reportenum":
						{
							ReportEnumArgs enumArgs = new ReportEnumArgs(argument.Arguments);
							if(ReportEnums == null)
							{
								ReportEnums = new List<ReportEnumArgs>();
							}
							ReportEnums.Add(enumArgs);
							switch(enumArgs.EnumItem.Id)
							{
								case "sortbarcodetype":
									m_iBarcode = iEnumIndex;
									break;
								case "sortbarcodeside":
									m_iSide = iEnumIndex;
									break;
								case "sortbarcodecomparemode":
									m_iCompareMode = iEnumIndex;
									break;
								case "sortbarcodecomparemodenumber":
									m_iCompareNumberMode = iEnumIndex;
									break;
								case "sortbarcodecomparemodestring":
									m_iCompareStringMode = iEnumIndex;
									break;
								case "sortbarcodelengthmode":
									m_iLengthMode = iEnumIndex;
									break;
								default:
									break;
							}
							// The index is advanced for every enum, including ones with
							// unrecognised ids, so it keeps matching the entry's position in the
							// list.
							++iEnumIndex;
							// With no current value the enum only supplies choices and display
							// text. Skipping the second switch leaves the matching property at its
							// default.
							if(enumArgs.EnumItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								enumArgs.EnumItem.Id,
								enumArgs.EnumItem.ValueCurrent);
							break;
						}
						case "reportrange":
						{
							ReportRangeArgs rangeArgs = new ReportRangeArgs(argument.Arguments);
							if(ReportRanges == null)
							{
								ReportRanges = new List<ReportRangeArgs>();
							}
							ReportRanges.Add(rangeArgs);
							if(rangeArgs.RangeItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								rangeArgs.RangeItem.Id,
								rangeArgs.RangeItem.ValueCurrent);
							break;
						}
						case "reportstring":
						{
							ReportStringArgs stringArgs = new ReportStringArgs(argument.Arguments);
							if(ReportStrings == null)
							{
								ReportStrings = new List<ReportStringArgs>();
							}
							ReportStrings.Add(stringArgs);
							if(stringArgs.StringItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								stringArgs.StringItem.Id,
								stringArgs.StringItem.ValueCurrent);
							break;
						}
						default:
							break;
					}
					// Second pass. When an id appears more than once, the later value replaces the
					// earlier one.
					switch(argument.Name)
					{
						// Report elements that were not rewritten (and reportstring in lists that
						// do not collect it) reach this case and are ignored without logging.
						case "reportenum":
						case "reportrange":
						case "reportstring":
							break;
						case "sortmgrid":
							Id = argument.Value;
							break;
						case "sortmgraccessitem":
							AccessRule = new SortMgrAccessItemArgs(argument.Arguments);
							break;
						case "sortbarcodetype":
							Type = argument.Value;
							break;
						case "sortbarcodeside":
							Side = argument.Value;
							break;
						case "barcode":
							Barcode = new BarcodeArgs(argument.Arguments);
							break;
						case "sortbarcodeindex":
							// FromInt is given the current value, presumably as the fallback when
							// the text is not an integer.
							Location = argument.FromInt(Location);
							break;
						case "sortbarcodecomparemode":
							CompareMode = argument.Value;
							break;
						case "sortbarcodecomparenumber":
							CompareNumber = argument.Value;
							break;
						case "sortbarcodecomparemodenumber":
							CompareNumberMode = argument.Value;
							break;
						case "sortbarcodecomparestring":
							CompareString = argument.Value;
							break;
						case "sortbarcodecomparemodestring":
							CompareStringMode = argument.Value;
							break;
						case "sortbarcodelengthmode":
							LengthMode = argument.Value;
							break;
						case "sortbarcodelength1":
							Length1 = argument.FromInt(Length1);
							break;
						case "sortbarcodelength2":
							Length2 = argument.FromInt(Length2);
							break;
						// Unknown names are only logged at debug level, so extra config elements
						// do not stop parsing.
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
				// Runs after the loop, so a barcode element's report entries are combined with the
				// rule's own entries regardless of where "barcode" appeared among the arguments.
				if(Barcode != null)
				{
					// Merge barcode report lists into the rule's lists
					ReportEnums = ReportEnumArgs.MergeList(ReportEnums, Barcode.ReportEnums, "barcode");
					ReportRanges = ReportRangeArgs.MergeList(ReportRanges, Barcode.ReportRanges, "barcode");
					ReportStrings = ReportStringArgs.MergeList(ReportStrings, Barcode.ReportStrings, "barcode");					
				}
			}
		}
		#endregion Private Methods

	}//end of class SortBarcodeRuleArgs

	/// <summary>
	/// Arguments specific to each group
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortBarcodeRuleGroupArgs
	{
		#region Private Fields

		/// <summary>
		/// Index into ReportEnums for the destination enum, or -1 when none was read.
		/// m_iFollowingMode and m_iFollowingDestination follow the same rule.
		/// </summary>
		private int m_iDestination;
		private int m_iFollowingMode;
		private int m_iFollowingDestination;
		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_listArgs"></param>
		public SortBarcodeRuleGroupArgs(List<Argument> a_listArgs)
		{
			// Unlike the other classes, a null list here is logged only at debug level. Parse then
			// leaves the defaults in place.
			if(a_listArgs == null)
			{
				OsLog.WriteDebugMessage("Null argument: a_listArgs");
			}
			Parse(a_listArgs);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SortBarcodeRuleGroupArgs()
		{
			Parse(null);
		}
		#endregion Constructors

		#region Delegated Properties

		/// <summary>
		/// Unique ID for group
		/// </summary>
		public string Id
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access level for group
		/// </summary>
		public SortMgrAccessItemArgs AccessGroup
		{
			get;
			set;
		}

		/// <summary>
		/// Access level for rules list
		/// </summary>
		public SortMgrAccessItemListArgs AccessRulesList
		{
			get;
			set;
		}

		/// <summary>
		/// Enum list: contains a list of enum entries with allowed values.
		/// </summary>
		public List<ReportEnumArgs> ReportEnums
		{
			get;
			set;
		}

		/// <summary>
		/// Range list: contains a list of range entries with allowed range values.
		/// </summary>
		public List<ReportRangeArgs> ReportRanges
		{
			get;
			set;
		}

		/// <summary>
		/// Output path destination
		/// </summary>
		public string Destination
		{
			get;
			set;
		}

		/// <summary>
		/// Count of following pages
		/// </summary>
		public int FollowingCount
		{
			get;
			set;
		}

		/// <summary>
		/// Mode for following pages
		/// </summary>
		public string FollowingMode
		{
			get;
			set;
		}

		/// <summary>
		/// Output path following
		/// </summary>
		public string FollowingDestination
		{
			get;
			set;
		}

		/// <summary>
		/// Rule conditions list
		/// </summary>
		public List<SortBarcodeRuleArgs> Rules
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Public Methods

		/// <summary>
		/// Destination: text
		/// </summary>
		public string DestinationText()
		{
			return ReportEnumArgs.TextFromList(ReportEnums, m_iDestination, Destination);
		}
		
		/// <summary>
		/// Following: text
		/// </summary>
		public enum FollowingTextStyle
		{
			Normal,
		}
		/// <summary>
		/// Following: text
		/// </summary>
		/// <param name="a_strModeSep">Separator for following destination or mixed mode </param>
		public string FollowingText(FollowingTextStyle a_style = FollowingTextStyle.Normal, string a_strModeSep = " - ")
		{
			string strText;
			switch(a_style)
			{
				case FollowingTextStyle.Normal:
				default:
					if(a_style != FollowingTextStyle.Normal)
					{
						OsLog.WriteMessage("Unsupported style: " + a_style.ToString());
						return "";
					}

					// "none" returns an empty string with no separator or destination. "some"
					// shows the page count, for example "2 - <destination>". Any other mode shows
					// its enum text.
					switch(FollowingMode)
					{
						case "none":
							return "";
						case "some":
							strText = FollowingCount.ToString();
							break;
						default:
							strText = ReportEnumArgs.TextFromList(ReportEnums, m_iFollowingMode, FollowingMode);
							break;
					}
					strText += a_strModeSep;
					strText += ReportEnumArgs.TextFromList(ReportEnums, m_iFollowingDestination, FollowingDestination);
					break;
			}
			return strText;
		}
		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs)
		{
			// FollowingCount defaults to 1, so "some" without an explicit count shows 1.
			Id = null;
			AccessGroup = null;
			AccessRulesList = null;
			ReportEnums = null;
			ReportRanges = null;
			Destination = null;
			FollowingCount = 1;
			FollowingMode = null;
			FollowingDestination = null;
			Rules = null;
			m_iDestination			= -1;
			m_iFollowingMode		= -1;
			m_iFollowingDestination = -1;
			if(a_listArgs != null)
			{
				int iEnumIndex = 0;
				foreach(Argument argumentItem in a_listArgs)
				{
					Argument argument = argumentItem;
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					// Same two-pass scheme as the rule parser, but only enums and ranges are
					// collected here. A reportstring falls through and is ignored by the second
					// switch.
					switch(argument.Name)
					{
						case "reportenum":
						{
							ReportEnumArgs enumArgs = new ReportEnumArgs(argument.Arguments);
							if(ReportEnums == null)
							{
								ReportEnums = new List<ReportEnumArgs>();
							}
							ReportEnums.Add(enumArgs);
							switch(enumArgs.EnumItem.Id)
							{
								case "sortbarcodepaperdestination":
									m_iDestination = iEnumIndex;
									break;
								case "sortbarcodefollowingmode":
									m_iFollowingMode = iEnumIndex;
									break;
								case "sortbarcodefollowingpaperdestination":
									m_iFollowingDestination = iEnumIndex;
									break;
								default:
									break;
							}
							++iEnumIndex;
							if(enumArgs.EnumItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								enumArgs.EnumItem.Id,
								enumArgs.EnumItem.ValueCurrent);
							break;
						}
						case "reportrange":
						{
							ReportRangeArgs rangeArgs = new ReportRangeArgs(argument.Arguments);
							if(ReportRanges == null)
							{
								ReportRanges = new List<ReportRangeArgs>();
							}
							ReportRanges.Add(rangeArgs);
							if(rangeArgs.RangeItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								rangeArgs.RangeItem.Id,
								rangeArgs.RangeItem.ValueCurrent);
							break;
						}
						default:
							break;
					}
					switch(argument.Name)
					{
						case "reportenum":
						case "reportrange":
						case "reportstring":
							break;
						case "sortmgrid":
							Id = argument.Value;
							break;
						case "sortmgraccessitem":
							AccessGroup = new SortMgrAccessItemArgs(argument.Arguments);
							break;
						case "sortmgraccessitemlist":
							AccessRulesList = new SortMgrAccessItemListArgs(argument.Arguments);
							break;
						case "sortbarcodepaperdestination":
							Destination = argument.Value;
							break;
						case "sortbarcodefollowingcount":
							FollowingCount = argument.FromInt(FollowingCount);
							break;
						case "sortbarcodefollowingmode":
							FollowingMode = argument.Value;
							break;
						case "sortbarcodefollowingpaperdestination":
							FollowingDestination = argument.Value;
							break;
						case "sortbarcoderule":
							if(Rules == null)
							{
								Rules = new List<SortBarcodeRuleArgs>();
							}
							// Each rule parses its own nested list. Rules keep config order, and
							// Rules stays null when none are present.
							Rules.Add(new SortBarcodeRuleArgs(argument.Arguments));
							break;
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods

	}//end of class SortBarcodeRuleGroupArgs
	
	/// <summary>
	/// Arguments specific to SortMgr
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortMgrAccessItemArgs
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_listArgs"></param>
		public SortMgrAccessItemArgs(List<Argument> a_listArgs)
		{
			if(a_listArgs == null)
			{
				OsLog.WriteMessage("Null argument: a_listArgs");
			}
			Parse(a_listArgs);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SortMgrAccessItemArgs()
		{
			Parse(null);
		}
		#endregion Constructors

		#region Delegated Properties

		/// <summary>
		/// Access: change
		/// </summary>
		public string AccessChange
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: delete
		/// </summary>
		public string AccessDelete
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: move down
		/// </summary>
		public string AccessMoveDown
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: move up
		/// </summary>
		public string AccessMoveUp
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs) 
		{
			// Every permission starts as "disabled", so an item with no access arguments allows no
			// editing.
			AccessChange = "disabled";
			AccessDelete = "disabled";
			AccessMoveDown = "disabled";
			AccessMoveUp = "disabled";
			if(a_listArgs != null)
			{
				foreach(Argument argument in a_listArgs)
				{
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					switch(argument.Name)
					{
						case "sortmgraccesschange":
							AccessChange = argument.Value;
							break;
						case "sortmgraccessdelete":
							AccessDelete = argument.Value;
							break;
						case "sortmgraccessmovedown":
							AccessMoveDown = argument.Value;
							break;
						case "sortmgraccessmoveup":
							AccessMoveUp = argument.Value;
							break;
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods

	} // end Class SortMgrAccessItemArgs
		
	/// <summary>
	/// Arguments specific to SortMgr
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortMgrAccessItemListArgs
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_listArgs"></param>
		public SortMgrAccessItemListArgs(List<Argument> a_listArgs)
		{
			if(a_listArgs == null)
			{
				OsLog.WriteMessage("Null argument: a_listArgs");
			}
			Parse(a_listArgs);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public SortMgrAccessItemListArgs()
		{
			Parse(null);
		}
		#endregion Constructors

		#region Delegated Properties

		/// <summary>
		/// ID of current item
		/// </summary>
		public string IdSelected
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: list
		/// </summary>
		public string AccessList
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: add
		/// </summary>
		public string AccessAdd
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access: move
		/// </summary>
		public string AccessMove
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs) 
		{
			IdSelected = null;
			// AccessMove defaults to "hidden" rather than "disabled", unlike the other
			// permissions.
			AccessList = "disabled";
			AccessAdd = "disabled";
			AccessMove = "hidden";
			if(a_listArgs != null)
			{
				foreach(Argument argument in a_listArgs)
				{
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					switch(argument.Name)
					{
						case "sortmgridselected":
							IdSelected = argument.Value;
							break;
						case "sortmgraccesslist":
							AccessList = argument.Value;
							break;
						case "sortmgraccessadd":
							AccessAdd = argument.Value;
							break;
						case "sortmgraccessmove":
							AccessMove = argument.Value;
							break;
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods

	} // end Class SortMgrAccessItemListArgs
	/// <summary>
	/// Reply arguments from SortMgr commands
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortMgrReplyArgs
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_command">Reply arguments from SortMgr commands</param>
		public SortMgrReplyArgs(Argument a_command)
		{
			// A null command is logged and parsed as an empty reply, so SortMgrReport stays null.
			if (a_command == null)
			{
				OsLog.WriteMessage("Null argument: a_command");
				Parse(null);
			}
			else
			{
				Parse(a_command.Arguments);
			}
		}
		#endregion Constructors

		#region Delegated Properties

		/// <summary>
		/// Report data from SortMgr
		/// </summary>
		public SortMgrReportArgs SortMgrReport
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs)
		{
			SortMgrReport = null;
			if(a_listArgs == null)
			{
				OsLog.WriteMessage("Null argument: a_listArgs");
			}
			else
			{
				foreach (Argument argument in a_listArgs)
				{
					if (argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					switch (argument.Name)
					{
						// If several reports are present, only the last one is kept.
						case "sortmgrreport":
							SortMgrReport = new SortMgrReportArgs(argument.Arguments);
							break;											
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods
	} //end of public class SortMgrReply
	/// <summary>
	/// Arguments specific to SortBarcodeConfig Interface
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortBarcodeConfigArgs
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_argument"></param>
		public SortBarcodeConfigArgs(Argument a_argument)
		{
			// The log text names a_listArgs, but the null value is a_argument. Both paths leave
			// the object fully initialised.
			if(a_argument == null)
			{
				OsLog.WriteMessage("Null argument: a_listArgs");
				Parse(null);
				XmlText = null;
			}
			else
			{
				Parse(a_argument.Arguments);
				XmlText = a_argument.XmlText;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_strXmlText"></param>
		public SortBarcodeConfigArgs(string a_strXmlText)
		{
			// XmlText keeps the input string even when it cannot be parsed into arguments, in
			// which case all settings remain at their defaults.
			Argument args = Argument.FromXml(a_strXmlText);
			Parse(args == null ? null : args.Arguments);
			XmlText = a_strXmlText;
		}
		#endregion Constructors

		#region Delegated Properties
		
		/// <summary>
		/// Configuration XML text
		/// </summary>
		public string XmlText
		{
			get;
			set;
		}
		
		/// <summary>
		/// Access level for groups list
		/// </summary>
		public SortMgrAccessItemListArgs AccessGroupsList
		{
			get;
			set;
		}

		/// <summary>
		/// Enum list: contains a list of enum entries with allowed values.
		/// </summary>
		public List<ReportEnumArgs> ReportEnums
		{
			get;
			set;
		}

		/// <summary>
		/// Enable barcode feature
		/// </summary>
		public bool IsEnable
		{
			get;
			set;
		}

		/// <summary>
		/// Enable barcode feature: string
		/// </summary>
		public string Enable
		{
			get;
			set;
		}
		
		/// <summary>
		/// Use image that's been rotated
		/// </summary>
		public string UseRotatedImage
		{
			get;
			set;
		}
		
		/// <summary>
		/// Categories for analyzing barcode sets.
		/// </summary>
		public List<SortBarcodeRuleGroupArgs> Groups
		{
			get;
			set;
		}
		#endregion Delegated Properties

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs)
		{
			AccessGroupsList = null;
			ReportEnums = null;
			Enable = null;
			IsEnable = false;
			UseRotatedImage = null;
			Groups = null;
			if(a_listArgs != null)
			{
				foreach(Argument argumentItem in a_listArgs)
				{
					Argument argument = argumentItem;
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					// Same rewrite pass as the rule parser, but for enums only. Ranges and strings
					// are ignored at this level.
					switch(argument.Name)
					{
						case "reportenum":
						{
							ReportEnumArgs enumArgs = new ReportEnumArgs(argument.Arguments);
							if(ReportEnums == null)
							{
								ReportEnums = new List<ReportEnumArgs>();
							}
							ReportEnums.Add(enumArgs);
							if(enumArgs.EnumItem.ValueCurrent == null)
							{
								continue;
							}
							argument = new Argument(
								enumArgs.EnumItem.Id,
								enumArgs.EnumItem.ValueCurrent);
							break;
						}
						default:
							break;
					}
					switch(argument.Name)
					{
						case "reportenum":
						case "reportrange":
						case "reportstring":
							break;
						case "sortmgraccessitemlist":
							AccessGroupsList = new SortMgrAccessItemListArgs(argument.Arguments);
							break;
						case "sortbarcodeenable":
							// IsEnable keeps its previous value when the text is not a true/false
							// value. Enable is then rebuilt from the bool, so it always holds the
							// normalised form rather than the raw text.
							IsEnable = argument.FromTrueFalse(IsEnable);
							Enable = Argument.ToTrueFalse(IsEnable);
							break;
						case "sortbarcodeuserotatedimage":
							UseRotatedImage = argument.Value;
							break;
						case "sortbarcoderulegroup":
							if(Groups == null)
							{
								Groups = new List<SortBarcodeRuleGroupArgs>();
							}
							// Each group parses its own nested rules. Groups keep config order.
							Groups.Add(new SortBarcodeRuleGroupArgs(argument.Arguments));
							break;
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods
	} //end of public class SortBarcodeConfigArgs

	/// <summary>
	/// Arguments specific to SortPatchConfig Interface
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SortPatchConfigArgs
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_argument"></param>
		public SortPatchConfigArgs(Argument a_argument)
		{
			if(a_argument == null)
			{
				OsLog.WriteMessage("Null argument: a_argument");
				Parse(null);
				XmlText = null;
			}
			else
			{
				Parse(a_argument.Arguments);
				XmlText = a_argument.XmlText;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a_strXmlText"></param>
		public SortPatchConfigArgs(string a_strXmlText)
		{
			// XmlText keeps the raw input even if parsing yields nothing.
			Argument args = Argument.FromXml(a_strXmlText);
			Parse(args == null ? null : args.Arguments);
			XmlText = a_strXmlText;
		}
		#endregion

		#region Delegated Properties
		
		/// <summary>
		/// Configuration XML text
		/// </summary>
		public string XmlText
		{
			get;
			set;
		}

		/// <summary>
		/// Access level for patch rules 
		/// </summary>
		public SortMgrAccessItemListArgs AccessList
		{
			get;
			set;
		}

		/// <summary>
		/// Enum list: contains a list of enum entries with allowed values.
		/// </summary>
		public List<ReportEnumArgs> ReportEnums
		{
			get;
			set;
		}

		/// <summary>
		/// Enable patch detection feature
		/// </summary>
		public bool IsEnable
		{
			get;
			set;
		}

		/// <summary>
		/// Enable patch detection feature: string
		/// </summary>
		public string Enable
		{
			get;
			set;
		}
		
		/// <summary>
		/// Rule conditions list
		/// </summary>
		public List<SortPatchRuleArgs> Rules
		{
			get;
			set;
		}
		#endregion 

		#region Private Methods

		/// <summary>
		/// Parse arguments
		/// </summary>
		/// <param name="a_listArgs"></param>
		private void Parse(List<Argument> a_listArgs)
		{
			AccessList = null;
			ReportEnums = null;
			Enable = null;
			IsEnable = false;
			Rules = null;
			if(a_listArgs != null)
			{
				foreach(Argument argumentItem in a_listArgs)
				{
					Argument argument = argumentItem;
					if(argument.Value == null)
					{
						OsLog.WriteMessage("Missing argument value: " +
							((argument.Name == null) ? "null" : argument.Name));
						continue;
					}
					switch(argument.Name)
					{
						case "reportenum":
							  {
							  ReportEnumArgs enumArgs = new ReportEnumArgs(argument.Arguments);
							  if(ReportEnums == null)
							  {
								  ReportEnums = new List<ReportEnumArgs>();
							  }
							  ReportEnums.Add(enumArgs);
							  if(enumArgs.EnumItem.ValueCurrent == null)
							  {
								  continue;
							  }
							  argument = new Argument(
								  enumArgs.EnumItem.Id,
								  enumArgs.EnumItem.ValueCurrent);
							  break;
						  }
						default:
							break;
					}
					switch(argument.Name)
					{
						case "reportenum":
						case "reportrange":
						case "reportstring":
							break;
						case "sortmgraccessitemlist":
							AccessList = new SortMgrAccessItemListArgs(argument.Arguments);
							break;
						case "sortpatchenable":
							// The bool is parsed first with the current value as fallback, and
							// Enable is then written from it, so the two always agree.
							IsEnable = argument.FromTrueFalse(IsEnable);
							Enable = Argument.ToTrueFalse(IsEnable);
							break;
						case "sortpatchrule":
							if(Rules == null)
							{
								Rules = new List<SortPatchRuleArgs>();
							}
							// Patch rules are kept in config order. Rules stays null when none are
							// present.
							Rules.Add(new SortPatchRuleArgs(argument.Arguments));
							break;
						default:
							OsLog.WriteDebugMessage("Unexpected argument: " +
								((argument.Name == null) ? "null" : argument.Name));
							break;
					}
				}
			}
		}
		#endregion Private Methods
	} // end of class SortPatchConfigArgs

} // end Namespace
