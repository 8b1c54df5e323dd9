/*
 * Reads session start arguments: main form, model, language settings and report labels. Parse sets
 * every property to a default, then walks the list. A languageinfo entry's children go to
 * ParseLanguageInfo, which overwrites language defaults one field at a time, so fields it doesn't
 * name keep their defaults. A reportlabels entry becomes a ReportLabelsArgs.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class SessionBeginArgs
  {
    public SessionBeginArgs(List<OSArgument> a_listArgs)
    {
      Parse(a_listArgs);
    }

    //================================================================================
    public bool LanguageRtl { get; set; }
    public string Language { get; set; }
    public string LanguageFolder { get; set; }
    public string LanguageIso { get; set; }
    public string LanguageNeutral { get; set; }
    public string MainForm { get { return m_strMainForm; } set { m_strMainForm = value; } }
    public string Model { get { return m_strModel; } set { m_strModel = value; } }
    public ReportLabelsArgs ReportLabels { get { return m_reporlabelsargs; } set { m_reporlabelsargs = value; } }
    private ReportLabelsArgs m_reporlabelsargs = null;
    /// <summary>
    /// MainForm and Model start as empty strings rather than null, and Parse sets them to empty
    /// again. Callers therefore see empty strings when these names are absent.
    /// </summary>
    private string m_strMainForm = "";
    private string m_strModel = "";

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      // With no input, the language defaults are en_usa, English, en-US and left to right. For
      // example, an empty list leaves exactly these values and also gets a default ReportLabels.
      ReportLabels       = null;
      Language           = "en_usa";
      LanguageFolder     = "English";
      LanguageIso        = "en-US";
      LanguageRtl        = false;
      // The neutral language takes Language's default, so it stays "en_usa" unless languageneutral is sent.
      LanguageNeutral    = Language;
      MainForm           = "";
      Model              = "";
      // A null list returns here, before the default ReportLabels is created, so ReportLabels
      // stays null in that case.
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
          case "languageinfo":
          {
            // Language values are read from the nested children, not from this entry's own value.
            // This entry still needs a non-null value to pass the check above.
            ParseLanguageInfo(oA.Arguments);
          }
          break;

          case "mainform":
          {
            MainForm = oA.Value;
          }
          break;

          case "model":
          {
            Model = oA.Value;
          }
          break;

          case "reportlabels":
          {
            ReportLabels = new ReportLabelsArgs(oA.Arguments);
          }
          break;

          default:
          {
            OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
          }
          break;
        }
      }
      if (ReportLabels == null)
      {
        // Create defaults when <reportlabels> is not found
        OsLog.WriteDebugMessage("No <reportlabels>, so create defaults");
        ReportLabels = new ReportLabelsArgs(null);
      }
    }

    //================================================================================
    private void ParseLanguageInfo(List<OSArgument> a_listArgs)
    {
      // Only overwrites the fields it finds and resets nothing, so the defaults set in Parse
      // remain for any missing names.
      if (a_listArgs == null)
      {
        OsLog.WriteMessage("Null argument: a_arraylistArgs");
        return;
      }

      // Go through argument list
      foreach (OSArgument oA in a_listArgs)
      {
        if (oA.Value == null)
        {
          OsLog.WriteMessage("Missing argument value: " + ((oA.Name == null) ? "null" : oA.Name));
          // As in the other loops, an entry without a value is skipped and later entries are read.
          continue;
        }
        switch (oA.Name)
        {
          case "language":
          {
            Language = oA.Value;
          }
          break;

          case "languagefolder":
          {
            LanguageFolder = oA.Value;
          }
          break;

          case "languageiso":
          {
            LanguageIso = oA.Value;
          }
          break;

          case "languagertl":
          {
            // FromTrueFalse receives the current value, which is false after the reset unless an
            // earlier languagertl entry set it.
            LanguageRtl = oA.FromTrueFalse(LanguageRtl);
          }
          break;

          case "languageneutral":
          {
            // Setting languageneutral doesn't change Language, and setting language doesn't change
            // LanguageNeutral, which Parse copied before this method runs.
            LanguageNeutral = oA.Value;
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
