/*
 * Reads a sort manager report: a report type and up to four configuration sections for barcode,
 * multifeed, patch and size. Each section entry is passed whole to its config class, which reads
 * its own children. The report type text is mapped onto the ReportType enum. Missing sections stay
 * null, so callers must check each one before use.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class SortMgrReportArgs
  {
    /// <summary>
    /// Unknown is the starting value, and it remains when no sortmgrreporttype entry has a
    /// recognised value.
    /// </summary>
    public enum ReportType
    {
      Unknown
     ,CompleteList
     ,CompleteItem
     ,Changes
    }

    //================================================================================
    public SortMgrReportArgs(List<OSArgument> a_listArgs)
    {
      // The null list is logged here because Parse returns silently on null. Construction still
      // completes with every property at its reset value.
      if (a_listArgs == null)
      {
        OsLog.WriteMessage("Null argument: a_listArgs");
      }
      Parse(a_listArgs);
    }

    //================================================================================
    public ReportType              Type          { get; set; }
    public SortBarcodeConfigArgs   BarcodeConfig { get; set; }
    public SortMultifeedConfigArgs MultifeedConfig { get; set; }
    public SortPatchConfigArgs     PatchConfig { get; set; }
    public SortSizeConfigArgs      SizeConfig { get; set; }

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      Type            = ReportType.Unknown;
      BarcodeConfig   = null;
      MultifeedConfig = null;
      PatchConfig     = null;
      SizeConfig      = null;
      if (a_listArgs == null)
      {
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
          case "sortmgrreporttype":
          {
            // The value is matched exactly. For example, completelist gives CompleteList, while
            // CompleteList or any unknown text is logged and leaves Type unchanged.
            switch (oA.Value)
            {
            case "completelist":
              Type = ReportType.CompleteList;
              break;

            case "completeitem":
              Type = ReportType.CompleteItem;
              break;

            case "changes":
              Type = ReportType.Changes;
              break;

            default:
              OsLog.WriteMessage("Unsupported " + oA.Name + ": " + ((oA.Value == null) ? "null" : oA.Value));
              break;
            }
          }
          break;

          case "sortbarcodeconfig":
          {
            // The whole entry, not just its children, is handed over. A repeated section replaces
            // the earlier one.
            BarcodeConfig = new SortBarcodeConfigArgs(oA);
          }
          break;

          case "sortmultifeedconfig":
          {
            MultifeedConfig = new SortMultifeedConfigArgs(oA);
          }
          break;

          case "sortpatchconfig":
          {
            PatchConfig = new SortPatchConfigArgs(oA);
          }
          break;

          case "sortsizeconfig":
          {
            SizeConfig = new SortSizeConfigArgs(oA);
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
