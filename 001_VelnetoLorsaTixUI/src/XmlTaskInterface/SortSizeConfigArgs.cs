/*
 * Holds size sort settings: an enable flag, an access item list, size rules, reportenum entries
 * and the raw XML text they came from. It is built either from a parsed entry or from XML text
 * that OSArgument.FromXml turns into an entry. Both paths use Parse, which resets everything and
 * then reads the children.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class SortSizeConfigArgs
  {
    public SortSizeConfigArgs(OSArgument a_argument)
    {
      if (a_argument == null)
      {
        OsLog.WriteMessage("Null argument: a_argument");
        Parse(null);
        // A null entry is logged, and every parsed property and XmlText end up null or false.
        XmlText = null;
        return;
      }
      Parse(a_argument.Arguments);
      XmlText = a_argument.XmlText;
    }

    //================================================================================
    public SortSizeConfigArgs(string a_strXmlText)
    {
      OSArgument oSArgument = OSArgument.FromXml(a_strXmlText);
      // If FromXml returns null, every parsed property keeps its reset value, but XmlText still
      // holds the given text.
      Parse((oSArgument == null) ? null : oSArgument.Arguments);
      XmlText = a_strXmlText;
    }

    //================================================================================
    public string XmlText { get; set; }
    public SortMgrAccessItemListArgs AccessList { get; set; }
    public List<ReportEnumArgs> ReportEnums { get; set; }
    public bool IsEnable { get; set; }
    public string Enable { get; set; }
    public List<SortSizeRuleArgs> Rules { get; set; }

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      AccessList = null;
      ReportEnums = null;
      Enable = null;
      IsEnable = false;
      Rules = null;
      if (a_listArgs == null)
      {
        return;
      }

      // Go through argument list
      foreach (OSArgument oArgument in a_listArgs)
      {
        OSArgument oA = oArgument;

        if (oA.Value == null)
        {
          OsLog.WriteMessage("Missing argument value: " + ((oA.Name == null) ? "null" : oA.Name));
          continue;
        }
        // Every reportenum is kept in ReportEnums. When its current value is set, oA is replaced
        // by an argument named after the enum id, and the switch below handles that argument by
        // name. For example, an enum with id sortsizeenable reaches the sortsizeenable case and
        // sets IsEnable.
        if (oA.Name == "reportenum")
        {
          // Parse enum arguments
          ReportEnumArgs oReportEnumArgs = new ReportEnumArgs(oA.Arguments);
          if (ReportEnums == null)
          {
            ReportEnums = new List<ReportEnumArgs>();
          }
          ReportEnums.Add(oReportEnumArgs);
          if (oReportEnumArgs.EnumItem.ValueCurrent != null)
          {
            // Extract enum as simple argument
            oA = new OSArgument
            (
               oReportEnumArgs.EnumItem.Id
              ,oReportEnumArgs.EnumItem.ValueCurrent
            );
          }
        }
        switch (oA.Name)
        {
        case "reportenum":
        case "reportrange":
        case "reportstring":
          break;

        case "sortmgraccessitemlist":
        {
          AccessList = new SortMgrAccessItemListArgs(oA.Arguments);
        }
        break;

        case "sortsizeenable":
        {
          IsEnable = oA.FromTrueFalse(IsEnable);
          Enable = OSArgument.ToTrueFalse(IsEnable);
        }
        break;

        case "sortsizerule":
        {
          if (Rules == null)
          {
            Rules = new List<SortSizeRuleArgs>();
          }
          Rules.Add(new SortSizeRuleArgs(oA.Arguments));
        }
        break;

        default:
        {
          OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
        }
        break;
        }
      }
    }
  }
}
