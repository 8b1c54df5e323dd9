/*
 * Holds debug settings (logging, logging level and two image flags) and turns them into a setdebug
 * command. The value constructor fills these settings directly for sending through ToCommand. The
 * list constructor fills the same properties through Parse instead. Parse resets all four
 * properties before reading, so any name missing from the list keeps its default of null or false.
 */
namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
  using System.Collections.Generic;
  using System.Xml;
  using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
  using OSArgument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

  [System.Runtime.InteropServices.ComVisible(true)]
  public class DebugArgs
  {
    /// <summary>
    /// All parameters are optional. new DebugArgs() therefore yields null strings and false flags,
    /// and ToCommand then builds a setdebug command with no children.
    /// </summary>
    public DebugArgs(string a_strLogging = null, string a_strLoggingLevel = null, bool a_blImagesFromScanner = false, bool a_blImagesToApp = false)
    {
      Logging           = a_strLogging;
      LoggingLevel      = a_strLoggingLevel;
      ImagesFromScanner = a_blImagesFromScanner;
      ImagesToApp       = a_blImagesToApp;
    }

    //================================================================================
    public DebugArgs(List<OSArgument> a_listArgs)
    {
      Parse(a_listArgs);
    }

    //================================================================================
    public OSArgument ToCommand()
    {
      // Null strings are left out. Children are added in the order logging, logginglevel,
      // imagesfromscanner, imagestoapp.
      var listArgs = new List<OSArgument>();
      if (Logging != null)
      {
        listArgs.Add(new OSArgument("logging", Logging));
      }
      if (LoggingLevel != null)
      {
        listArgs.Add(new OSArgument("logginglevel", LoggingLevel));
      }
      if (Logging != null)
      {
        listArgs.Add(new OSArgument("imagesfromscanner", OSArgument.ToOnOff(ImagesFromScanner)));
        listArgs.Add(new OSArgument("imagestoapp", OSArgument.ToOnOff(ImagesToApp)));
      }
      OSArgument oCommand = new OSArgument("setdebug", listArgs);

      return oCommand;
    }

    //================================================================================
    public string Logging { get { return m_strLogging; } set { m_strLogging = value; } }
    public string LoggingLevel { get { return m_strLoggingLevel; } set { m_strLoggingLevel = value; } }
    public bool   ImagesFromScanner { get { return m_blImagesFromScanner; } set { m_blImagesFromScanner = value; } }
    public bool   ImagesToApp { get { return m_blImagesToApp; } set { m_blImagesToApp = value; } }
    private string m_strLogging = null;
    private string m_strLoggingLevel = null;
    private bool   m_blImagesFromScanner = false;
    private bool   m_blImagesToApp = false;

    //================================================================================
    private void Parse(List<OSArgument> a_listArgs)
    {
      Logging           = null;
      LoggingLevel      = null;
      ImagesFromScanner = false;
      ImagesToApp       = false;
      if (a_listArgs == null)
      {
        OsLog.WriteMessage("Null argument: a_listArgs");
        return;
      }

      // Go through argument list
      foreach (OSArgument oA in a_listArgs)
      {
        // An entry without a value is logged and skipped, so it cannot clear a setting read from
        // an earlier entry.
        if (oA.Value == null)
        {
          OsLog.WriteMessage("Missing argument value: " + ((oA.Name == null) ? "null" : oA.Name));
          continue;
        }
        // Names are matched case-sensitively, and when a name repeats, the last entry with a value
        // wins.
        switch (oA.Name)
        {
          case "logging":
            Logging = oA.Value;
            break;

          case "logginglevel":
            LoggingLevel = oA.Value;
            break;

          case "imagesfromscanner":
            // FromOnOff is given false, the same value the reset above uses.
            ImagesFromScanner = oA.FromOnOff(false);
            break;

          case "imagestoapp":
            ImagesToApp = oA.FromOnOff(false);
            break;

          default:
            OsLog.WriteDebugMessage("Unexpected argument: " + ((oA.Name == null) ? "null" : oA.Name));
            break;
        }
      }
    }
  }
}
