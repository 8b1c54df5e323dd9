using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Builds the "export" command; which arguments are sent depends on Id.
    /// </summary>
    [ComVisible(true)]
    public class ExportArgs
    {
        #region Constructor(s)

        public ExportArgs(
            string a_strId = null,
            string a_strFilename = null,
            string a_strText = null,
            bool a_blSaveImages = false,
            string a_strAction = null
            )
        {
            this.Id = a_strId;
            this.Filename = a_strFilename;
            this.Text = a_strText;
            this.SaveImages = a_blSaveImages;
            this.Action = a_strAction;
        }
        #endregion

        #region CLI Interface

        /// <summary>
        /// The <c>ToCommand</c> method returns an argument that can be used to execute this command.
        /// </summary>
        /// <returns>The argument to execute a command.</returns>
        public OsXmlTask.Argument ToCommand()
        {
            List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();

            if (Id != null)
            {
                listArgs.Add(new OsXmlTask.Argument("id", Id));
            }
            if (Filename != null)
            {
                // File name and text both go with the flag set true.
                listArgs.Add(new OsXmlTask.Argument("filename", Filename, true));
            }
            if (Text != null)
            {
                listArgs.Add(new OsXmlTask.Argument("text", Text, true));
            }

            // saveimages is sent only for these two ids; for any other id SaveImages is ignored.
            if (Id == "eklog" || Id == "eklogprogress")
            {
                listArgs.Add(new OsXmlTask.Argument("saveimages", OsXmlTask.Argument.ToTrueFalse(SaveImages)));
            }

            // action is sent only for "eklogprogress" and is added even when Action is null.
            if (Id == "eklogprogress")
            {
                listArgs.Add(new OsXmlTask.Argument("action", Action));
            }

            return new OsXmlTask.Argument("export", listArgs);
        }
        #endregion

        #region CLI Properties

        /// <summary>
        /// The <c>Id</c> property gets/sets the ID of the data to be exported.
        /// </summary>
        public String Id
        {
            get
            {
                return m_strId;
            }
            set
            {
                m_strId = value;
            }
        }

        /// <summary>
        /// The <c>Filename</c> property gets/sets the filename as a full path.
        /// </summary>
        public String Filename
        {
            get
            {
                return m_strFilename;
            }
            set
            {
                m_strFilename = value;
            }
        }

        /// <summary>
        /// The <c>Text</c> property gets/sets the text.
        /// </summary>
        public String Text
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
        /// The <c>SaveImages</c> property gets/sets whether to save the images.
        /// </summary>
        public bool SaveImages
        {
            get
            {
                return m_blSaveImages;
            }
            set
            {
                m_blSaveImages = value;
            }
        }

        /// <summary>
        /// The <c>Action</c> property gets/sets the action to progress for Save/Save All.
        /// </summary>
        public String Action
        {
            get
            {
                return m_strAction;
            }
            set
            {
                m_strAction = value;
            }
        }
        #endregion

        #region Member Variables

        /// <summary>
        ///  Member variable of <c>Id</c> property.
        /// </summary>
        private String m_strId;

        /// <summary>
        ///  Member variable of <c>Filename</c> property.
        /// </summary>
        private String m_strFilename;

        /// <summary>
        ///  Member variable of <c>Text</c> property.
        /// </summary>
        private String m_strText;

        /// <summary>
        ///  Member variable of <c>SaveImages</c> property.
        /// </summary>
        private bool m_blSaveImages;

        /// <summary>
        ///  Member variable of <c>Action</c> property.
        /// </summary>
        private String m_strAction;
        #endregion
    }
}
