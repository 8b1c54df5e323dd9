using System;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Holds an id, display text and algorithm name for one colour-dropout entry; it has no
    /// behaviour.
    /// </summary>
    [ComVisible(true)]
    public class EcdoItem
    {
        #region Constructor(s)

        public EcdoItem(string a_strEcdo = null, string a_strText = null, string a_strAlgorithm = null)
        {
            this.Ecdo = a_strEcdo;
            this.Text = a_strText;
            this.Algorithm = a_strAlgorithm;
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
        /// The <c>Algorithm</c> property gets/sets the algorithm.
        /// </summary>
        public String Algorithm
        {
            get
            {
                return m_strAlgorithm;
            }
            set
            {
                m_strAlgorithm = value;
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
        ///  Member variable of <c>Algorithm</c> property.
        /// </summary>
        private String m_strAlgorithm;
        #endregion
	}
}
