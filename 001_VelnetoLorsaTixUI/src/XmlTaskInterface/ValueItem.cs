/*
 * Represents one value entry (id, value, display text, camera, window, window tag and an optional
 * enumeration list) and converts it into OsXmlTask arguments. ToArguments builds the per-item
 * child list that SetValueArgs.ToCommand and the static ToCommand wrap in a parent command. A copy
 * constructor duplicates an item, including its list. ToString and FromString use a three-field
 * brace form that carries only id, value and text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ValueItem
    {
        //
        //  Constructor
        //
        public ValueItem(string a_strId, 
                         string a_strValue, 
                         string a_strText     = null, 
                         List<string> a_listEnum = null)
        {
            Id         = a_strId;
            Value      = a_strValue;
            Text       = a_strText;
            Camera     = null;
            Window     = null;
            WindowTag  = null;
            EnumList   = a_listEnum;
        }

        /// <summary>
        /// Overload for items tied to a window tag; camera, window and enum list stay null.
        /// </summary>
        public ValueItem(string a_strId, 
                         string a_strValue, 
                         string a_strText, 
                         string a_strWindowTag)
        {
            Id         = a_strId;
            Value      = a_strValue;
            Text       = a_strText;
            Camera     = null;
            Window     = null;
            WindowTag  = a_strWindowTag;
            EnumList   = null;
        }

        /// <summary>
        /// Overload for items tied to a camera and window; window tag and enum list stay null.
        /// </summary>
        public ValueItem(string a_strId, 
                         string a_strValue, 
                         string a_strText, 
                         string a_strCamera, 
                         string a_strWindow)
        {
            Id         = a_strId;
            Value      = a_strValue;
            Text       = a_strText;
            Camera     = a_strCamera;
            Window     = a_strWindow;
            WindowTag  = null;
            EnumList   = null;
        }


        /// <summary>
        /// Chains to the first constructor with null id and value, so a null source gives an item
        /// whose fields are all null.
        /// </summary>
        public ValueItem(ValueItem a_valueitemOther) :
            this(null, null)
        {
            if (a_valueitemOther == null)
            {
                return;
            }
            m_strId         = (a_valueitemOther.Id          != null) ? (string)a_valueitemOther.Id.Clone()          : null;
            m_strValue      = (a_valueitemOther.Value       != null) ? (string)a_valueitemOther.Value.Clone()       : null;
            m_strText       = (a_valueitemOther.Text        != null) ? (string)a_valueitemOther.Text.Clone()        : null;
            m_strCamera     = (a_valueitemOther.Camera      != null) ? (string)a_valueitemOther.Camera.Clone()      : null;
            m_strWindow     = (a_valueitemOther.Window      != null) ? (string)a_valueitemOther.Window.Clone()      : null;
            m_strWindowTag  = (a_valueitemOther.WindowTag   != null) ? (string)a_valueitemOther.WindowTag.Clone()   : null;

            // The list is rebuilt entry by entry into a new List, so later changes to the source's
            // list do not show in the copy. Null entries are kept in place.
            m_astrEnumList = null;
            if (a_valueitemOther.EnumList != null)
            {
                m_astrEnumList = new List<string>();
                foreach (string str in a_valueitemOther.EnumList)
                {
                    m_astrEnumList.Add((str != null) ? (string)str.Clone() : null);
                }
            }
        }
        //
        //  Misc methods
        //
        override public string ToString()
        {
            // return May-Debug-Only String form, not valid for ConvertFromString
            return "{" + Id + "," + Value + "," + Text + "}" ;
        }
        /// <summary>
        /// Convert string of form {id,value,text} back to ValueItem
        /// </summary>
        /// <param name="text">string of form {id,value,text}</param>
        /// <returns>new ValueItem</returns>
        public static ValueItem FromString(string text)
        {
            // Inputs shorter than seven characters are rejected up front. That makes "{a,b,c}" the
            // shortest accepted form, and "{,,}" returns null even though it has three parts.
            if (String.IsNullOrEmpty(text) || (text.Length < 7) || (!text.StartsWith("{") || (!text.EndsWith("}"))))
            {
                return null;
            }
            // The outer braces are dropped and the rest is split on every comma. "{a,b,c,d}"
            // yields a, b and c and ignores d, while a comma inside a field shifts the later
            // fields.
            string[] asParts = text.Substring(1, text.Length - 2).Split(',');
            if (asParts.Length < 3)
            {
                return null;
            }
            return new ValueItem(asParts[0], asParts[1], asParts[2]);
        }
        /// <summary>
        /// Concatenates every item's arguments into one flat "setvaluelist" argument, with each
        /// item's arguments directly following the previous item's and no grouping between them.
        /// Items are converted with the default flag true, and a null list gives an empty command.
        /// </summary>
        public static OsXmlTask.Argument ToCommand(List<ValueItem> a_listValueItem)
        {
            List<OsXmlTask.Argument> commandArgs = new List<OsXmlTask.Argument>();

            if(a_listValueItem != null)
            {
                foreach(ValueItem itemValue in a_listValueItem)
                {
                    commandArgs.AddRange(itemValue.ToArguments());
                }
            }
            return new OsXmlTask.Argument("setvaluelist", commandArgs);
        }

        /// <summary>
        /// Emits id, windowtag, value and enum in that order, omitting each field that is null.
        /// Text, Camera and Window are never emitted, and the flag is passed only with the value
        /// argument.
        /// </summary>
        public List<OsXmlTask.Argument> ToArguments(bool a_blCDATA = true)
        {
            List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
            if(Id != null)
            {
                listArgs.Add(new OsXmlTask.Argument("id",     Id));
            }
            if (WindowTag   != null)
            {
                listArgs.Add(new OsXmlTask.Argument("windowtag", WindowTag));
            }
            if (Value != null)
            {
                listArgs.Add(new OsXmlTask.Argument("value", Value, a_blCDATA));
            }

            if (EnumList != null)
            {
                // Each enum entry becomes a child "value" argument created with true whatever
                // a_blCDATA is. All of them are nested under one "enum" argument.
                List<OsXmlTask.Argument> listEnumArgs = new List<OsXmlTask.Argument>();
                foreach (string str in EnumList)
                {
                    listEnumArgs.Add(new OsXmlTask.Argument("value", str, true));
                }
                listArgs.Add(new OsXmlTask.Argument("enum", listEnumArgs));
            }

            return listArgs;
        }

        //
        //  C# accessors
        //
        private string m_strId;
        private string m_strValue;
        private string m_strText;
        private string m_strCamera;
        private string m_strWindow;
        private string m_strWindowTag;
        private List<string> m_astrEnumList;

        public string Id
        {
            get { return m_strId; }
            set { m_strId = value; }
        }

        public string Value
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }
        public string Text
        {
            get { return m_strText; }
            set { m_strText = value; }
        }
        public List<string> EnumList
        {
            get { return m_astrEnumList; }
            set { m_astrEnumList = value; }
        }

        public string Camera
        {
            get { return m_strCamera; }
            set { m_strCamera = value; }
        }
        public string Window
        {
            get { return m_strWindow; }
            set { m_strWindow = value; }
        }
        public string WindowTag
        {
            get { return m_strWindowTag; }
            set { m_strWindowTag = value; }
        }
    }
}
