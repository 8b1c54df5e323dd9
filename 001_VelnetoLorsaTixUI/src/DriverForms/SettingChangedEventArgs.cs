using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    [ComVisible(true)]
    public class SettingChangedEventArgs : EventArgs
    {
        private String m_strSettingName;
        private String m_strNewValue;
        private List<string> m_astrNewValueList;
        private List<ValueItem> m_avalueitemList;
        private ChangeType m_changetype;

        /// <summary>
        /// The change type
        /// </summary>
        public enum ChangeType
        {
            Settings = 0,
            Reset = 1
        };

        /// <summary>
        /// Indicate the event args as being for a single setting
        /// </summary>
        public SettingChangedEventArgs(String a_strSettingName, String a_strNewValue, ChangeType a_changetype = ChangeType.Settings)
        {
            m_strSettingName = a_strSettingName;
            m_strNewValue = a_strNewValue;
            m_avalueitemList = null;
            m_changetype = a_changetype;
        }

        /// <summary>
        /// Indicate the event args as being for multiple selections
        /// </summary>
        public SettingChangedEventArgs(String a_strSettingName, List<string> a_astrNewValueList)
        {
            m_strSettingName = a_strSettingName;
            m_astrNewValueList = a_astrNewValueList;
            m_avalueitemList = null;
            m_changetype = ChangeType.Settings;
        }

        /// <summary>
        /// Collection of settingname/value pairs
        /// </summary>
        public SettingChangedEventArgs(List<ValueItem> a_avalueitemList)
        {
            m_strSettingName = null;
            m_astrNewValueList = null;
            m_avalueitemList = a_avalueitemList;
        }

        /// <summary>
        /// Value changed
        /// </summary>
        public String SettingName
        {
            get
            {
                return (m_strSettingName);
            }
        }

        public String NewValue
        {
            get
            {
                return (m_strNewValue);
            }
        }

        public List<String> NewValueList
        {
            get
            {
                return(m_astrNewValueList);
            }
        }

        /// <summary>
        /// Collection of Setting Name and new Value
        /// </summary>
        public List<ValueItem> ValueItemList
        {
            get
            {
                return(m_avalueitemList);
            }
        }

        /// <summary>
        /// Returns whether the event was fired due to a software only
        /// reset or from changes to settings
        /// </summary>
        public ChangeType EventChangeType
        {
            get
            {
                return (m_changetype);
            }
        }
    } // SettingChangedEventArgs
}
