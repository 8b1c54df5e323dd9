/*
 * Holds the options of a preview request and turns them into an outgoing "requestpreview"
 * argument. The command carries an image-acquire flag and an optional ecdo value.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing RequestPreview Argument
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RequestPreviewArgs
    {

        /// <summary>
        /// The constructor overwrites the true initializer, and its default is false, so
        /// ImageAcquire starts false unless true is passed.
        /// </summary>
        bool m_blImageAcquire = true;
        string m_strEcdo = null;

        public RequestPreviewArgs(bool a_blImageAcquire = false, string a_strEcdo = null)
        {
            ImageAcquire = a_blImageAcquire;
            Ecdo = a_strEcdo;
        }

        public Argument ToCommand()
        {
            List<Argument> listArgs = new List<Argument>();

            // The acquire flag is always sent, as text made by Argument.ToTrueFalse. Only ecdo is
            // left out, and only when it is null.
            listArgs.Add(new Argument("previewimageacquire", Argument.ToTrueFalse(ImageAcquire)));

            if (Ecdo != null)
            {
                listArgs.Add(new Argument("ecdo", Ecdo));
            }

            return new Argument("requestpreview", listArgs);
        }

        public bool ImageAcquire
        {
            get
            {
                return m_blImageAcquire;
            }
            set
            {
                m_blImageAcquire = value;
            }
        }
        public string Ecdo
        {
            get
            {
                return m_strEcdo;
            }
            set
            {
                m_strEcdo = value;
            }
        }
    }
}
