using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Describes one setting: its id, access, current value and selectable options.
    /// </summary>
    [ComVisible(true)]
    public class EnumItem
    {
        #region Constructor(s)

        public EnumItem(string a_strId = null, List<ValueItem> a_listOptions = null)
        {
            this.Id = a_strId;
            this.Access = null;
            this.ValueCurrent = null;
            this.Options = a_listOptions;
            this.HasSettings = true;

            // Options is never left null by this constructor, and HasSettings records whether
            // options were actually supplied.
            if (null == a_listOptions)
            {
                this.Options = new List<ValueItem>();
                this.HasSettings = false;
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public EnumItem(EnumItem a_enumitem)
            : this(null, null)
        {
            // Copying null gives the defaults from this(null, null): an empty Options list and
            // HasSettings false.
            if (null == a_enumitem)
            {
                return;
            }

            this.Id = (null != a_enumitem.Id) ? (string)a_enumitem.Id.Clone() : null;
            this.Access = (null != a_enumitem.Access) ? (string)a_enumitem.Access.Clone() : null;
            this.ValueCurrent = (null != a_enumitem.ValueCurrent) ? (string)a_enumitem.ValueCurrent.Clone() : null;

            // Options ends up null only when the source's Options was null, and the copy then
            // keeps the source's HasSettings.
            this.Options = null;
            if (null != a_enumitem.Options)
            {
                this.Options = new List<ValueItem>();
                foreach (ValueItem valueItem in a_enumitem.Options)
                {
                    // Each option is copied through ValueItem's copy constructor, so the copy does
                    // not share the source's list.
                    this.Options.Add(new ValueItem(valueItem));
                }
            }

            this.HasSettings = a_enumitem.HasSettings;
        }
        #endregion

        #region CLI Interface

        /// <summary>
        /// The <c>ToString</c> method returns the id, current value, access and options as text.
        /// </summary>
        public override string ToString()
        {
            // Produces a text such as "{id,(cur),[rw],opt1,opt2}"; a null Id leaves it as "{".
            string strResult = "{" + Id;

            if (null != ValueCurrent)
            {
                strResult = strResult + ",(" + ValueCurrent + ")";
            }

            if (null != Access)
            {
                strResult = strResult + ",[" + Access.ToString() + "]";
            }

            if (null != Options)
            {
                foreach (ValueItem valueItem in Options)
                {
                    strResult += ",";
                    // A null option adds nothing after its comma, so it still shows as an empty
                    // slot in the text.
                    strResult = strResult + ((null == valueItem) ? null : valueItem.ToString());
                }
            }

            strResult += "}";
            return strResult;
        }

        /// <summary>
        /// The <c>Id</c> property gets/sets the id.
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
        /// The <c>Access</c> property gets/sets the access.
        /// </summary>
        public String Access { get; set; }

        /// <summary>
        /// The <c>ValueCurrent</c> property gets/sets the current value.
        /// </summary>
        public String ValueCurrent { get; set; }

        /// <summary>
        /// The <c>Options</c> property gets/sets the options.
        /// </summary>
        public List<ValueItem> Options
        {
            get
            {
                return m_listOptions;
            }
            set
            {
                m_listOptions = value;
            }
        }

        /// <summary>
        /// The <c>HasSettings</c> property gets/sets whether options were supplied.
        /// </summary>
        public bool HasSettings { get; set; }
        #endregion

        #region Member Variables

        /// <summary>
        ///  Member variable of <c>Id</c> property.
        /// </summary>
        private String m_strId;

        /// <summary>
        ///  Member variable of <c>Options</c> property.
        /// </summary>
        private List<ValueItem> m_listOptions;
        #endregion
    }
}
