/*
 * Holds an ecdo id, a text and a list of ecdo single strings, and builds no command itself.
 * EcdoCustomSettingsMultipleArgs reads Ecdo and EcdoSingleArray from it to emit one "ecdo"
 * argument, followed by one "ecdosingle" argument per list entry in list order. Text is not read
 * by that builder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class EcdoCustomMultiple
    {
        #region Constructor(s), Destructor

        public EcdoCustomMultiple(string a_strEcdo = null, string a_strText = null, List<string> a_listEcdoSingle = null)
        {
            this.Ecdo = a_strEcdo;
            this.Text = a_strText;
            // The list is stored by reference, not copied, so the caller and this object share it
            // and changes made by either are seen by the other.
            this.EcdoSingleArray = a_listEcdoSingle;
        }

        /// <summary>
        /// Clears the shared list in place, so a caller still holding the list passed in sees it
        /// emptied too. The class does not implement IDisposable, so this runs only when called
        /// directly. A null list is skipped.
        /// </summary>
        public void Dispose()
        {
            if (null != m_listEcdoSingle)
            {
                m_listEcdoSingle.Clear();
            }
        }
        #endregion

        #region CLI Interface

        /// <summary>
        /// The <c>Ecdo</c> property gets/sets the ecdo.
        /// </summary>
        public String Ecdo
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

        public List<string> EcdoSingleArray
        {
            get
            {
                return m_listEcdoSingle;
            }
            // Null is allowed here, and the settings builder then sends only the "ecdo" argument.
            set
            {
                m_listEcdoSingle = value;
            }
        }
        #endregion

        #region Member Variables

        /// <summary>
        ///  Member variable of <c>Ecdo</c> property.
        /// </summary>
        private String m_strEcdo;

        /// <summary>
        ///  Member variable of <c>Text</c> property.
        /// </summary>
        private String m_strText;

        /// <summary>
        /// Member variable of <c>EcdoSingleArray</c> property.
        /// </summary>
        private List<string> m_listEcdoSingle;
        #endregion
    }
}
