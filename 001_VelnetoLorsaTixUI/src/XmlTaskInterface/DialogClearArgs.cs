/*
 * Reads the dialog type from a parsed argument list. Parse first sets DialogType to null, then
 * takes the value of each dialogtype entry. The last such entry wins, and a missing or valueless
 * entry leaves DialogType null.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class DialogClearArgs
  {
    public DialogClearArgs(List<OSArgument> a_listArgs)
    {
      Parse(a_listArgs);
    }

    //================================================================================
    public string DialogType  
    { 
      get 
      { 
        return m_strDialogType; 
      } 
      set 
      { 
        m_strDialogType = value; 
      } 
    }
    private string m_strDialogType;

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      DialogType          = null;
      // A null list is logged and leaves DialogType null instead of throwing.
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
          case "dialogtype":
            DialogType = oA.Value;
            break;

          default:
            // Unknown names only go to the debug log and do not stop the remaining entries from
            // being read.
            OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
            break;
        }
      }
    }
  }
}
