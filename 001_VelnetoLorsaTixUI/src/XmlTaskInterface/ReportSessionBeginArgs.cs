/*
 * Builds a reportsessionbegin command with no arguments; each ToCommand call creates a new, empty
 * child list.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class ReportSessionBeginArgs
  {
    public OSArgument ToCommand()
    {
      var listArgs = new List<OSArgument>();
      OSArgument oCommand = new OSArgument("reportsessionbegin", listArgs);

      return oCommand;
    }
  }
}
