/*
 * Carries a user action in both directions. The string constructor and ToCommand build a userinput
 * command to send. The list constructor reads useraction from a parsed argument list.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class UserInputArgs
  {
    /// <summary>
    /// The default null leaves UserAction out of the command, so new UserInputArgs() builds a
    /// userinput command with no children.
    /// </summary>
    public UserInputArgs(string a_strUserAction = null)
    {
      UserAction = a_strUserAction;
    }
 
    //================================================================================
    public UserInputArgs(List<OSArgument> a_listArgs)
    {
      // Logged here because Parse returns silently on a null list.
      if (a_listArgs == null)
      {
        OsLog.WriteMessage("Null argument: a_listArgs");
      }
      Parse(a_listArgs);
    }

    //================================================================================
    public OSArgument ToCommand()
    {
      var listArgs = new List<OSArgument>();
      if (UserAction != null)
      {
        listArgs.Add(new OSArgument("useraction", UserAction));
      }
      OSArgument oCommand = new OSArgument("userinput", listArgs);

      return oCommand;
    }

    //================================================================================
    public string UserAction { get { return m_strUserAction; } set { m_strUserAction = value; } }
    private string m_strUserAction;

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      // Parsing starts from an empty string, not null. A parsed instance with no useraction
      // therefore still makes ToCommand add a useraction child with an empty value.
      UserAction = "";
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
        case "useraction":
          // Later useraction entries overwrite earlier ones.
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
