using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Holds a custom profile id, its text, a background flag and a list of outline rectangles.
    /// </summary>
    [ComVisible(true)]
    public class EcdoCustomSingle
    {
        #region Constructor(s), Destructor

        public EcdoCustomSingle(string a_strEcdo = null, string a_strText = null, bool a_blContainsBackground = false, List<OutlineItem> a_listoutlineItems = null)
        {
            this.Ecdo = a_strEcdo;
            this.Text = a_strText;
            this.ContainsBackground = a_blContainsBackground;
            this.OutlineItemArray = a_listoutlineItems;
        }

        /// <summary>
        /// Only empties the list; the class does not implement IDisposable, and a list passed in is
        /// shared with the caller.
        /// </summary>
        public void Dispose()
        {
            if (null != m_listOutlineItem)
            {
                m_listOutlineItem.Clear();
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

        /// <summary>
        /// The <c>ContainsBackground</c> property gets/sets if ContainsBackground.
        /// </summary>
        public bool ContainsBackground
        {
            get
            {
                return m_blContainsBackground;
            }
            set
            {
                m_blContainsBackground = value;
            }
        }

        /// <summary>
        /// May be null; the settings command then carries no outline arguments.
        /// </summary>
        public List<OutlineItem> OutlineItemArray
        {
            get
            {
                return m_listOutlineItem;
            }
            set
            {
                m_listOutlineItem = value;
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
        ///  Member variable of <c>ContainsBackground</c> property.
        /// </summary>
        private bool m_blContainsBackground;

        /// <summary>
        /// Member variable of <c>OutlineItemArray</c> property.
        /// </summary>
        private List<OutlineItem> m_listOutlineItem;
        #endregion
	}
}
