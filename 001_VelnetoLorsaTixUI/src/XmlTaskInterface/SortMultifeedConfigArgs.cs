/*
 * Holds multifeed settings: an enable flag kept both as a bool and as a string, a paper
 * destination, and any reportenum entries. One constructor reads these from a parsed entry's
 * children. The other starts from the same reset by parsing an empty list, then applies the given
 * strings.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class SortMultifeedConfigArgs
  {
    public SortMultifeedConfigArgs(OSArgument a_argument)
    {
      Parse(a_argument.Arguments);
    }

    //================================================================================
    public SortMultifeedConfigArgs(string a_strEnable, string a_strPaperDestination = null)
    {
      // An empty list, unlike null, resets every property without logging a null-argument message.
      Parse(new List<OSArgument>());
      if (a_strEnable != null)
      {
        // The string is taken as is; IsEnable is updated to match it.
        Enable = a_strEnable;
        IsEnable = a_strEnable == OSArgument.ToTrueFalse(true);
      }
      if (a_strPaperDestination != null)
      {
        // A null destination leaves the reset value, which is null.
        Destination = a_strPaperDestination;
      }
    }

    //================================================================================
    public List<ReportEnumArgs> ReportEnums { get; set; }
    public bool   IsEnable     { get; set; }
    public string Enable       { get; set; }
    public string Destination  { get; set; }

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      // ReportEnums stays null, not an empty list, until the first reportenum entry arrives.
      ReportEnums = null;
      Enable = null;
      IsEnable = false;
      Destination = null;
      if (a_listArgs == null)
      {
        OsLog.WriteMessage("Null argument: a_listArgs");
        return;
      }

      // Go through argument list
      foreach (OSArgument oA in a_listArgs)
      {
        if (oA.Value == null)
        {
          OsLog.WriteMessage("Missing argument value: " + ((oA.Name == null) ? "null" : oA.Name));
          continue;
        }
        switch (oA.Name)
        {
          case "reportenum":
          {
            if (ReportEnums == null)
            {
              ReportEnums = new List<ReportEnumArgs>();
            }
            // Each reportenum adds one item, so repeated entries accumulate in order instead of
            // replacing each other.
            ReportEnums.Add(new ReportEnumArgs(oA.Arguments));
          }
          break;

          case "sortmultifeedenable":
          {
            IsEnable = oA.FromTrueFalse(IsEnable);
            // Enable is rebuilt from the parsed bool, not copied from the input text, so both
            // properties agree after this entry.
            Enable = OSArgument.ToTrueFalse(IsEnable);
          }
          break;

          case "sortmultifeedpaperdestination":
          {
            Destination = oA.Value;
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
