/*
 * Builds a set command for one interface id, carrying either a single current value or a list of
 * values. Each constructor leaves the form it doesn't use as null, and ToCommand branches on
 * whether the list is null.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class SetArgs
  {
    //================================================================================
    public SetArgs(string a_strId, List<string> a_astrList)
    {
      m_strId = a_strId;
      m_strValue = null;
      m_astrList = a_astrList;
    }

    //================================================================================
    public SetArgs(string a_strId, string a_strValue)
    {
      m_strId = a_strId;
      m_strValue = a_strValue;
      m_astrList = null;
    }

    //================================================================================
    public OSArgument ToCommand()
    {
      var listArgs = new List<OSArgument>();
      if (m_strId != null)
      {
        // Interface id
        listArgs.Add(new OSArgument("id", m_strId));
      }
      // When the list is null, the single value is sent. Otherwise the first list item becomes
      // valuecurrent, or an empty string for an empty list. For example, the list a, b gives
      // valuecurrent a and an enum holding value a and value b.
      if (m_astrList == null)
      {
        // Value of current selection
        listArgs.Add(new OSArgument("valuecurrent", m_strValue, true, null));
      }
      else
      {
        // Value of current selection is first item in list
        listArgs.Add(new OSArgument("valuecurrent", (m_astrList.Count > 0) ? m_astrList[0] : ""));

        // Listof enum values
        var listValues = new List<OSArgument>();
        // Values keep their list order, and duplicates are written as given.
        for (int i = 0; i < m_astrList.Count; i++)
        {
          listValues.Add(new OSArgument("value", m_astrList[i]));
        }
        listArgs.Add(new OSArgument("enum", listValues));
      }
      OSArgument oCommand = new OSArgument("set", listArgs);

      return oCommand;
    }

    //================================================================================
    private string       m_strId;
    private string       m_strValue;
    private List<string> m_astrList;
  }
}
