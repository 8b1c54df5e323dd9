/*
 * Holds the settings of one string entry: its id, access text, current value, maximum length and a
 * settings flag, and is exposed to COM. A copy constructor duplicates another instance field by
 * field, and ToString renders a compact brace form for display.
 */
using System.Runtime.InteropServices;
using OsXml = Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class StringItem
    {
        //
        //  Constructor
        //  
        public StringItem(string a_strId = null, 
                          long a_lStringMaxLength = 0)
        {
            Id = a_strId;
            StringMaxLength = a_lStringMaxLength;

            Access = null;
            ValueCurrent = null;
            HasSettings = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so a null source leaves the defaults:
        /// null strings, length 0 and HasSettings true.
        /// </summary>
        public StringItem(StringItem a_stringitem) :
            this()
        {
            if (a_stringitem == null)
            {
                return;
            }
            Id  = (a_stringitem.Id     != null) ? (string)a_stringitem.Id.Clone()     : null;
            Access  = (a_stringitem.Access  != null) ? (string)a_stringitem.Access.Clone()  : null;
            ValueCurrent = (a_stringitem.ValueCurrent != null) ? (string)a_stringitem.ValueCurrent.Clone() : null;
            StringMaxLength = a_stringitem.StringMaxLength;
            HasSettings = a_stringitem.HasSettings;
        }

        //
        //  C# methods
        //
        override public string ToString()
        {
            // Optional parts appear only when non-null. For Id "a", ValueCurrent "x", Access null
            // and length 10 the result is "{a,(x),10}". A null Id adds nothing after the opening
            // brace, so with no other parts set it gives "{,0}".
            string strString = "{" + Id;

            if (ValueCurrent != null)
            {
                strString += ",(" + ValueCurrent + ")";
            }

            if (Access != null)
            {
                strString += ",[" + Access.ToString() + "]";
            }

            strString += "," + StringMaxLength.ToString() + "}";
            
            return strString;
        }

        //
        //  C# accessors
        //
        private string m_strId;


        public string Id
        {
            get { return m_strId; }
            set { m_strId = value; }
        }
        public string Access { get; set; }
        public string ValueCurrent { get; set; }
        private long m_lStringMaxLength;
        public long StringMaxLength
        {
            get { return m_lStringMaxLength; }
            set { m_lStringMaxLength = value; }
        }

        public bool HasSettings { get; set; }
    }
}
