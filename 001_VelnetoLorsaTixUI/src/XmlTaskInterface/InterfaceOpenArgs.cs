/*
 * Reads an argument list and keeps its reportinquiry entry as a ReportInquiryArgs, built from that
 * entry's own child arguments. When a list is walked but holds no reportinquiry, a
 * ReportInquiryArgs built from null is used as the default.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class InterfaceOpenArgs
  {
    public InterfaceOpenArgs(List<OSArgument> a_listArgs)
    {
      Parse(a_listArgs);
    }

    //================================================================================
    public ReportInquiryArgs ReportInquiry
    {
      get { return m_reportinquiryargs; }
      set { m_reportinquiryargs = value; }
    }
    private ReportInquiryArgs m_reportinquiryargs = null;

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      // The reset runs before the null check, so a null list returns with ReportInquiry still
      // null. The default below is only created after a non-null list.
      ReportInquiry = null;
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
        case "reportinquiry":
          // A second reportinquiry entry replaces the first.
          ReportInquiry = new ReportInquiryArgs(oA.Arguments);
          break;

        default:
          OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
          break;
        }
      }
      if (ReportInquiry == null)
      {
        // Create defaults when <reportinquiry> is not found
        OsLog.WriteDebugMessage("No <reportinquiry>, so create defaults");
        ReportInquiry = new ReportInquiryArgs(null);
      }
    }
  }
}
