/*
 * Builds a reportinterfaceopen command that wraps the command of an optional GetLabelsArgs. That
 * GetLabelsArgs is stored privately and read only by ToCommand.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Xml;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class ReportInterfaceOpenArgs
  {
    public ReportInterfaceOpenArgs(GetLabelsArgs a_getlabelsargs = null)
    {
      GetLabels         = a_getlabelsargs;
    }

    //================================================================================
    public OSArgument ToCommand()
    {
      OSArgument oSArgument = null;
      // The labels command is nested only when GetLabels exists and holds at least one label.
      // Otherwise null is passed as the child.
      if (GetLabels != null && GetLabels.Labels != null && GetLabels.Labels.Count > 0)
      {
        oSArgument = GetLabels.ToCommand();
      }
      OSArgument oCommand = new OSArgument("reportinterfaceopen", oSArgument);

      return oCommand;
    }

    //================================================================================
    private GetLabelsArgs GetLabels
    {
      get { return m_getlabelsargs; }
      set { m_getlabelsargs = value; }
    }
    private GetLabelsArgs m_getlabelsargs = null;
  }
}
