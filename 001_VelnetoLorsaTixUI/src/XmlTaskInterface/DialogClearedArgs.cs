/*
 * Carries a dialog type and a button name, set through the constructor or the properties, and
 * builds a dialogcleared command from them.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class DialogClearedArgs
  {
    public DialogClearedArgs(string a_strDialogType = null, string a_strButton = null)
    {
      DialogType = a_strDialogType;
      Button = a_strButton;
    }

    //================================================================================
    public OSArgument ToCommand()
    {
      // Each null property is left out, so with both null the command has an empty child list.
      // Otherwise children come in the order dialogtype, button.
      var listArgs = new List<OSArgument>();
      if (DialogType != null)
      {
        listArgs.Add(new OSArgument("dialogtype", DialogType));
      }
      if (Button != null)
      {
        listArgs.Add(new OSArgument("button", Button));
      }
      OSArgument oCommand = new OSArgument("dialogcleared", listArgs);

      return oCommand;
    }

    //================================================================================
    public string Button
    {
      get
      {
        return m_strButton;
      }
      set
      {
        m_strButton = value;
      }
    }
    private string m_strButton;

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
  }
}
