using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Holds the arguments of a show-dialog request; every value stays as the raw string from the
    /// request.
    /// </summary>
    [ComVisible(true)]
    public class DialogShowArgs
    {
        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public DialogShowArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            // Parse always resets every property to null first, so a property whose argument is
            // absent reads as null.
            Parse(a_listArgs);
        }
        #endregion

        #region Properties

        /// <summary>
        /// The <c>MessageTimeout</c> property gets/sets the time, in milliseconds, that the dialog box
        /// will appear before dismissing itself when the dialog type is 'message' (non-interactive).
        /// </summary>
        public string MessageTimeout
        {
            get
            {
                return m_strMessageTimeout;
            }
            set
            {
                m_strMessageTimeout = value;
            }
        }

        /// <summary>
        /// The <c>MessageType</c> property gets/sets the message type to display in the message box.
        /// </summary>
        public string MessageType
        {
            get
            {
                return m_strMessageType;
            }
            set
            {
                m_strMessageType = value;
            }
        }

        /// <summary>
        /// The <c>Text</c> property gets/sets the literal text to display in the dialog.
        /// </summary>
        public string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                m_strText = value;
            }
        }

        /// <summary>
        /// The <c>Buttons</c> property gets/sets the buttons that should be displayed in the message box.
        /// </summary>
        public string Buttons
        {
            get
            {
                return m_strButtons;
            }
            set
            {
                m_strButtons = value;
            }
        }

        /// <summary>
        /// The <c>DialogType</c> property gets/sets the dialog type and its resulting behavior.
        /// </summary>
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
        #endregion

        #region Private Methods

        /// <summary>
        /// The <c>Parse</c> method parses the data in the argument list and
        /// assigns the values to the appropriate properties.
        /// </summary>
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            //begin with these properties in their default state to avoid invalid data
            this.MessageTimeout = null;
            this.DialogType = null;
            this.Text = null;
            this.Buttons = null;
            this.MessageType = null;

            // A null list leaves every property null instead of throwing.
            if (null == a_listArgs)
            {
                OsLog.WriteMessage("Null argument: a_listArgs", 0);
                return;
            }

            foreach (OsXmlTask.Argument arg in a_listArgs)
            {
                // An argument without a value is skipped, so it never overwrites an earlier value
                // for the same name.
                if (null == arg.Value)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name), 0);
                    continue;
                }

                // Names match case-sensitively; if a name appears twice, the later value wins.
                switch (arg.Name)
                {
                    case "buttons":
                        this.Buttons = arg.Value;
                        break;

                    case "dialogtype":
                        this.DialogType = arg.Value;
                        break;

                    case "messagetimeout":
                        this.MessageTimeout = arg.Value;
                        break;

                    case "messagetype":
                        this.MessageType = arg.Value;
                        break;

                    case "text":
                        this.Text = arg.Value;
                        break;

                    // Unknown names are logged at debug level and ignored, so extra arguments do
                    // not fail the request.
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name), 0);
                        break;
                }
            }
        }
        #endregion

        #region Class Members
        
        /// <summary>
        /// Member variable of <c>MessageTimeout</c> property.
        /// </summary>
        private string m_strMessageTimeout;

        /// <summary>
        /// Member variable of <c>MessageType</c> property.
        /// </summary>
        private string m_strMessageType;

        /// <summary>
        /// Member variable of <c>Text</c> property.
        /// </summary>
        private string m_strText;

        /// <summary>
        /// Member variable of <c>Buttons</c> property.
        /// </summary>
        private string m_strButtons;

        /// <summary>
        /// Member variable of <c>DialogType</c> property.
        /// </summary>
        private string m_strDialogType;
        #endregion
    }
}
