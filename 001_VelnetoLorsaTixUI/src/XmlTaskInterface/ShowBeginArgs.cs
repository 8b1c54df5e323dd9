/*
 * Reads the user action from a parsed argument list into UserAction, which is reset to null first.
 * UserAction stays null when the list is null, has no useraction entry, or has only entries
 * without a value.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class ShowBeginArgs
  {
    public ShowBeginArgs(List<OSArgument> a_listArgs)
    {
      Parse(a_listArgs);
    }

    //================================================================================
    public string UserAction { get { return m_strUserAction; } set { m_strUserAction = value; } }
    private string m_strUserAction = null;

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      // The list form of UserInputArgs starts from an empty string instead, so the two classes
      // differ when useraction is absent.
      UserAction = null;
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
        case "useraction":
          // When several useraction entries are present, the last one with a value wins.
          UserAction = oA.Value;
          break;

        default:
          OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
          break;
        }
      }
    }
  }
}
