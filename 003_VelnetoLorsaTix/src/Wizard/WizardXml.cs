/*
 * Reads wizard XML files with a forward-only XmlTextReader and returns their items as lists of
 * strings. Each file must have a root element named after the file (its name without extension),
 * section elements directly under that root, and item elements directly under a section.
 * ReadSection, ReadAttributes, ReadValues, ReadTagsAll and SectionExist each open the file anew
 * and repeat the same search, first for the root and then for the section. GetSectionAttribute and
 * GetSectionTagValue then pick fields out of a ReadSection row by fixed index. WriteSection edits
 * the file as plain text instead of parsing it. Most missing or unreadable files are recorded
 * through AddError in static fields, which GetError later turns into one error object, so errors
 * gather across calls until they are fetched.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

#endregion using

namespace Velneto.LorsaTix.Wizard
{
    //============================================================
    // WizardXml class
    //============================================================
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WizardXml
    {
        //enum for types of data when reading a wizard xml file
        public enum WizardXmlType {ImageOnly, ImageNumAndLabel, Model, PathAndInstall, Normal, InUse, Value};
        /// <summary>
        /// Full paths already reported through AddError, compared with ordinary case-sensitive
        /// string equality. Nothing in the class clears this list, so a path reported once is
        /// skipped for the rest of the process, even after GetError empties the message.
        /// </summary>
        static List<string> _errorForFile = new List<string>();
        /// <summary>
        /// Newline-separated error text built by AddError; GetError wraps it into an error object
        /// and, by default, resets it to empty.
        /// </summary>
        static string _errorMessage = "";

        //============================================================
        // Constructor method
        //============================================================
        public WizardXml()
        {
        }

        // GetSectionAttribute
        public static string GetSectionAttribute(WizardXmlType type, List<string> itemInfo, string attribute)
        {
            // Reads one named field from a ReadSection row using a fixed index for each type.
            // Index 0 is never returned because, for PathAndInstall, InUse and Value rows, it
            // holds the element name. Any other type, or an unknown name, ends at the "not found"
            // log and returns null. A null row or a row too short for the index throws inside the
            // try and also gives null. Example: row ["dir", "C:\\x", "1", "Tools", "", "", "0"]
            // with "Install" is lowercased to "install" and returns "1".
            try
            {
                if (string.IsNullOrEmpty(attribute))
                {
                    OsLog.WriteDebugMessage("attribue not given for: " + type.ToString(), 0);
                    return null;
                }
                // Lowercasing makes the lookup case-insensitive, so "CdPath", "cdpath" and
                // "CDPATH" all match.
                attribute = attribute.ToLowerInvariant();
                if (type == WizardXmlType.PathAndInstall)
                {
                    switch(attribute)
                    {
                    // "path" and "cdpath" share index 1 because ReadSection stores whichever of
                    // the Path or CdPath attributes it found in that one slot, preferring Path.
                    case "path":
                        return itemInfo[1];
                    case "cdpath":
                        return itemInfo[1];
                    case "install":
                        return itemInfo[2];
                    case "name":
                        return itemInfo[3];
                    case "pcfile":
                        return itemInfo[4];
                    case "pcpath":
                        return itemInfo[5];
                    case "isonpc":
                        return itemInfo[6];
                    }
                }
                else if (type == WizardXmlType.InUse)
                {
                    // Indexes follow the InUse row layout from ReadSection: 1 File, 2 App, 3 Pid
                    // (defaulted to "0"), 4 Title.
                    switch(attribute)
                    {
                    case "file":
                        return itemInfo[1];
                    case "app":
                        return itemInfo[2];
                    case "pid":
                        return itemInfo[3];
                    case "title":
                        return itemInfo[4];
                    }
                }
                else if (type == WizardXmlType.Value)
                {
                    // Value rows hold only the element name and its Value attribute, so "value" is
                    // the only name accepted.
                    if (attribute == "value")
                    {
                        return itemInfo[1];
                    }
                }
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception: " + ex.ToString(), 0);
                return null;
            }
            OsLog.WriteDebugMessage("attribue '" + attribute + "' not found for: " + type.ToString(), 0);
            return null;
        }

        // GetSectionTagValue
        public static string GetSectionTagValue(WizardXmlType type, List<string> itemInfo)
        {
            // Returns the text stored in a Normal row, which ReadSection lays out as [lowercased
            // tag, text]. Every other type is rejected because its index 1 means something else.
            // An empty element was stored as "" rather than null, so null here means a wrong type
            // or a null or short row.
            try
            {
                if (type != WizardXmlType.Normal)
                {
                    OsLog.WriteMessage("unsupported WizardXmlType: " + type.ToString(), 0);
                    return null;
                }
                return (itemInfo[1]);
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception: " + ex.ToString(), 0);
                return null;
            }
        }

        // ReadSection
        public static List<List<string>> ReadSection(string file, string section, WizardXmlType type, bool noFileOk=false, string outerTag=null)
        {
            // Collects one row per accepted item element directly inside the first element named
            // section under the root. The root must be named after the file unless outerTag
            // overrides it. The file, root and section checks all return this list empty when they
            // fail.
            List<List<string>> dataList =  new List<List<string>>();

            //see if user wants to use alternate outer tag name
            if (string.IsNullOrEmpty(outerTag))
            {
                // The root name defaults to the file name without extension, e.g.
                // "C:\\cfg\\wizard.xml" expects <wizard>; the later comparison with reader.Name is
                // exact and case-sensitive.
                outerTag = FileToOuterTag(file);
            }

            //see if xml file exists
            if (file == null  ||  !File.Exists(file))
            {
                //see it caller was ok with it
                if (noFileOk)
                {
                    // With noFileOk, a missing file is only a debug note and is not passed to
                    // AddError, so GetError will not report it; either way the caller gets an
                    // empty list.
                    OsLog.WriteDebugMessage("   XML file not found (caller is ok with it): " + file, 0);
                }
                else
                {
                    OsLog.WriteMessage("   XML file not found: " + file, 0);
                    AddError(file);
                }
                return dataList;
            }

            // Declared outside the try so the catch can close a reader that was opened before the
            // failure.
            XmlTextReader reader = null;
            try
            {
                //open file for reading
                reader = new XmlTextReader(file);
                // With no resolver, the reader does not fetch external resources such as DTDs or
                // external entities named in the file.
                reader.XmlResolver = null;
                bool gotOuterXmlTag = false;

                //look for 'outer tag'
                while (reader.Read())
                {
                    // Depth 0 is the document level, so only the root element can match here; a
                    // root with any other name leaves the flag false and the file counts as
                    // broken.
                    if (reader.Depth == 0  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == outerTag)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found correct outertag", 0);
                        break;
                    }
                }

                //see if we found outer tag
                if (!gotOuterXmlTag)
                {
                    // A wrong or missing root is recorded for GetError, unlike a missing section
                    // below, which gets only a debug message.
                    OsLog.WriteMessage("   <" + outerTag + "> outertag not found in XML file: " + file, 0);
                    AddError(file);
                    // There is no using block, so every early return closes the reader by hand.
                    reader.Close();
                    return dataList;
                }

                //look for section
                gotOuterXmlTag = false;
                while (reader.Read())
                {
                    // Sections are direct children of the root (depth 1); only the first element
                    // with this name is read, and later ones with the same name are ignored.
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == section)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found XML section: " + section, 0);
                        break;
                    }
                }

                //see if we found section
                if (!gotOuterXmlTag)
                {
                    // A file without the section is treated as normal: the empty list is returned
                    // and no error is recorded.
                    OsLog.WriteDebugMessage("   No items found in XML for section: " + section, 0);
                    reader.Close();
                    return dataList;
                }

                //read each item in the xml file
                string num=""; string label="";
                // Reading continues until the section's own end tag; the first depth-1 end element
                // with this name closes it.
                while (reader.Read()) {

                    //if we hit the end of this section, we're done
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == section)
                    {
                        OsLog.WriteDebugMessage("   at end of XML section: " + section, 0);
                        break;
                    }

                    // Only start tags directly inside the section count as items. Whitespace,
                    // comments, text and more deeply nested nodes are passed over here, so an
                    // item's children never become rows of their own.
                    if (reader.Depth != 2  ||  reader.NodeType != XmlNodeType.Element)
                    {
                        //not what we want
                        continue;
                    }

                    //see what we found
                    gotOuterXmlTag = false;
                    // gotOuterXmlTag is reused as an "item accepted" flag: each case sets it only
                    // when it adds a row, and the check after the switch logs rejected items with
                    // their line number. A continue inside a case restarts the read loop instead,
                    // so items with the wrong element name skip that log.
                    switch(type) {
                    case WizardXmlType.ImageOnly:

                        if (reader.Name != "image")
                        {
                            OsLog.WriteDebugMessage("   not an 'image' tag: " + reader.Name, 0);
                            continue;
                        }
                        // GetAttribute returns null for an absent attribute, so the IsNullOrEmpty
                        // test rejects a num that is missing or empty.
                        num = reader.GetAttribute("num");

                        //num must be present
                        if (reader.AttributeCount >= 1  &&  (!String.IsNullOrEmpty(num)))
                        {
                            List<string> itemInfo =  new List<string>();
                            itemInfo.Add(num);
                            dataList.Add(itemInfo);
                            OsLog.WriteDebugMessage("   found item: num=" + num, 0);
                            gotOuterXmlTag = true;
                        }
                        break;
                    case WizardXmlType.ImageNumAndLabel:

                        if (reader.Name != "image")
                        {
                            OsLog.WriteDebugMessage("   not an 'image' tag: " + reader.Name, 0);
                            continue;
                        }
                        // num and label live outside the loop, but both are reassigned before each
                        // use, so nothing carries over from an earlier item.
                        num = reader.GetAttribute("num");
                        label = reader.GetAttribute("label");

                        //both must be present
                        if (reader.AttributeCount >= 2  &&  (!String.IsNullOrEmpty(num))  &&  (!String.IsNullOrEmpty(label)))
                        {
                            List<string> itemInfo =  new List<string>();
                            itemInfo.Add(num);
                            itemInfo.Add(label);
                            dataList.Add(itemInfo);
                            OsLog.WriteDebugMessage("   found item: num=" + num + " label=" + label, 0);
                            gotOuterXmlTag = true;
                        }
                        break;
                    case WizardXmlType.Model:

                        if (reader.Name != "model")
                        {
                            OsLog.WriteDebugMessage("   not an 'model' tag: " + reader.Name, 0);
                            continue;
                        }
                        // Model rows always have seven entries in this order: num, label, link,
                        // swkey, numreal, usb, pairingid.
                        num = reader.GetAttribute("num");
                        label = reader.GetAttribute("label");
                        string link = reader.GetAttribute("link");
                        string swKey = reader.GetAttribute("swkey");
                        string realValue = reader.GetAttribute("numreal");
                        string usb = reader.GetAttribute("usb");
                        string ether = reader.GetAttribute("pairingid");

                        //num is required
                        if (reader.AttributeCount >= 2  &&  (!String.IsNullOrEmpty(num)))
                        {
                            //label or real must be present
                            if ((!String.IsNullOrEmpty(label))  ||  (!String.IsNullOrEmpty(realValue)))
                            {
                                // The optional values are turned into "", but label is not; when
                                // only numreal is given, index 1 of the row stays null.
                                if (String.IsNullOrEmpty(link))
                                    link = "";
                                if (String.IsNullOrEmpty(swKey))
                                    swKey = "";
                                if (String.IsNullOrEmpty(realValue))
                                    realValue = "";
                                if (String.IsNullOrEmpty(usb))
                                    usb = "";
                                if (String.IsNullOrEmpty(ether))
                                    ether = "";

                                List<string> itemInfo =  new List<string>();
                                itemInfo.Add(num);
                                itemInfo.Add(label);
                                itemInfo.Add(link);
                                itemInfo.Add(swKey);
                                itemInfo.Add(realValue);
                                itemInfo.Add(usb);
                                itemInfo.Add(ether);
                                dataList.Add(itemInfo);
                                OsLog.WriteDebugMessage("   found item: model=" + num + " label=" + label + " link=" + link
                                    + " sw=" + swKey + " real=" + realValue + " usb=" + usb + " ether=" + ether, 0);
                                gotOuterXmlTag = true;
                            }
                        }
                        break;
                    case WizardXmlType.PathAndInstall:

                        //get the various attributes - they are all optional
                        string path = reader.GetAttribute("Path");
                        if (path == null)
                        {
                            path = reader.GetAttribute("CdPath");
                            if (path == null)
                            {
                                path = "";
                            }
                        }
                        string install = reader.GetAttribute("Install");
                        if (install == null)
                        {
                            // Install and IsOnPc default to "0" when absent; the other fields
                            // default to "".
                            install = "0";
                        }
                        string name = reader.GetAttribute("Name");
                        if (name == null)
                        {
                            name = "";
                        }
                        string pcFile = reader.GetAttribute("PcFile");
                        if (pcFile == null)
                        {
                            pcFile = "";
                        }
                        string pcPath = reader.GetAttribute("PcPath");
                        if (pcPath == null)
                        {
                            pcPath = "";
                        }
                        string isOnPc = reader.GetAttribute("IsOnPc");
                        if (isOnPc == null)
                        {
                            isOnPc = "0";
                        }

                        //save tag: 0-type, 1-path(s), 2-install flag 3-friendly name, 4-pc unc file, 5-path on pc to copy to, 6-file exists on pc
                        List<string> pList = new List<string>();
                        // Any element name is accepted for this type, so index 0 records,
                        // lowercased, which element the row came from.
                        pList.Add(reader.Name.ToLowerInvariant());
                        pList.Add(path);
                        pList.Add(install);
                        pList.Add(name);
                        pList.Add(pcFile);
                        pList.Add(pcPath);
                        pList.Add(isOnPc);
                        dataList.Add(pList);
                        OsLog.WriteDebugMessage("   found item: Name=" + reader.Name + " Path=" + path + " Install=" + install + " Name=" + name + " PcFile=" + pcFile + " PcPath=" + pcPath + " IsOnPc=" + isOnPc, 0);
                        gotOuterXmlTag = true;
                        break;
                    case WizardXmlType.Normal:

                        // The value is taken from the node right after the start tag, so the text
                        // or CDATA must be the element's first child. This extra Read consumes
                        // that node before the loop reads again.
                        string tag = reader.Name.ToLowerInvariant();

                        //get the next tag which contains the value
                        if (reader.Read())
                        {
                            //depth=2 and endElement means there is no value
                            //depth=3 and cData check is to check for <![CDATA[ ]]> section
                            if ((reader.Depth == 2  &&  reader.NodeType == XmlNodeType.EndElement)  ||  
                                (reader.Depth == 3  &&  (reader.NodeType == XmlNodeType.Text  ||  reader.NodeType == XmlNodeType.CDATA)))
                            {
                                // <tag>text</tag> and <tag><![CDATA[text]]></tag> store their
                                // text, while <tag></tag> stores "" because an end element has an
                                // empty Value. For example, <Title>Setup</Title> gives ["title",
                                // "Setup"].
                                List<string> itemInfo =  new List<string>();
                                itemInfo.Add(tag);
                                itemInfo.Add((reader.Value == null) ? "" : reader.Value);
                                dataList.Add(itemInfo);
                                OsLog.WriteDebugMessage("   found item: tag=" + reader.Name + " value=" + reader.Value, 0);
                                gotOuterXmlTag = true;
                            }
                        }
                        break;
                    case WizardXmlType.InUse:

                        //get the various attributes
                        string inUseFile = reader.GetAttribute("File");
                        if (inUseFile == null)
                        {
                            inUseFile = "";
                        }
                        string app = reader.GetAttribute("App");
                        if (app == null)
                        {
                            app = "";
                        }
                        string pid = reader.GetAttribute("Pid");
                        if (pid == null)
                        {
                            pid = "0";
                        }
                        string title = reader.GetAttribute("Title");
                        if (title == null)
                        {
                            title = "";
                        }

                        //save tag: 0-type, 1-file, 2-app name, 3-process id, 4-window title
                        List<string> fList = new List<string>();
                        fList.Add(reader.Name.ToLowerInvariant());
                        fList.Add(inUseFile);
                        fList.Add(app);
                        fList.Add(pid);
                        fList.Add(title);
                        dataList.Add(fList);
                        OsLog.WriteDebugMessage("   found item: File=" + inUseFile + " App=" + app + " Pid=" + pid + " Title=" + title, 0);
                        gotOuterXmlTag = true;
                        break;
                    case WizardXmlType.Value:

                        //get the various attributes
                        string value = reader.GetAttribute("Value");
                        if (value == null)
                        {
                            value = "";
                        }

                        //save tag: 0-type, 1-value
                        List<string> vList = new List<string>();
                        vList.Add(reader.Name.ToLowerInvariant());
                        vList.Add(value);
                        dataList.Add(vList);
                        OsLog.WriteDebugMessage("   found item: Name=" + reader.Name + " Value=" + value, 0);
                        gotOuterXmlTag = true;
                        break;
                    }
                    // Reached only when a case ran to its break without adding a row, e.g. an
                    // <image> without a label, or a Normal item whose first child is an element.
                    if (!gotOuterXmlTag)
                    {
                        OsLog.WriteMessage("   invalid item: section=" + section + " line: " + reader.LineNumber.ToString(), 0);
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // Any XmlException or I/O failure during the read lands here. The file is recorded
                // for GetError.
                OsLog.WriteMessage("Exception:\n" + section + "\n\n" + ex.ToString(), 0);
                AddError(file);
                if (reader != null) reader.Close();
                // Rows gathered before the failure are dropped, so the caller gets either every
                // accepted item of the section or none.
                dataList.Clear();
            }

            return dataList;
        }

        // ReadAttributes
        public static List<string> ReadAttributes(string file, string tag, string[] attribs, bool noFileOk=false, string section="info")
        {
            // Returns the values of the requested attributes from the first element named tag
            // directly inside the section (default "info"), one entry per name in attribs order.
            // An absent attribute adds null instead of shrinking the list. Example: attribs
            // {"ver", "name"} against <app ver="2"/> gives ["2", null]. When the file, root,
            // section or tag is missing, the list is empty, so a caller can tell "not found" from
            // "present but unset".
            List<string> attribListReturned =  new List<string>();

            //get outer tag name
            string outTag = FileToOuterTag(file);

            //save string for debugging
            string itemInfo = "   found item:";

            //see if xml file exists
            if (String.IsNullOrEmpty(file))
            {
                // Unlike the other readers, a null or empty path always counts as an error here,
                // even when noFileOk is set.
                OsLog.WriteMessage("   XML file not specified: " + file, 0);
                AddError(file);
                return attribListReturned;
            }
            else if (!File.Exists(file))
            {
                //see it caller was ok with it
                if (noFileOk)
                {
                    OsLog.WriteDebugMessage("   XML file not found (caller is ok with it): " + file, 0);
                }
                else
                {
                    OsLog.WriteMessage("   XML file not found: " + file, 0);
                    AddError(file);
                }
                return attribListReturned;
            }

            XmlTextReader reader = null;
            try
            {
                //open file for reading
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                bool gotOuterXmlTag = false;

                //look for 'outer tag'
                while (reader.Read())
                {
                    if (reader.Depth == 0  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == outTag)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found correct outertag", 0);
                        break;
                    }
                }

                //see if we found outer tag
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteMessage("   <" + outTag + "> outertag not found in XML file: " + file, 0);
                    AddError(file);
                    reader.Close();
                    return attribListReturned;
                }

                //look for section
                gotOuterXmlTag = false;
                while (reader.Read())
                {
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == section)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found XML section: " + section, 0);
                        break;
                    }
                }

                //see if we found section
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteDebugMessage("   No items found in XML for section: " + section, 0);
                    reader.Close();
                    return attribListReturned;
                }

                //read each item in the xml file
                while (reader.Read()) {

                    //if we hit the end of this section, we're done
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == section)
                    {
                        OsLog.WriteDebugMessage("   at end of XML section: " + section, 0);
                        break;
                    }

                    if (reader.Depth != 2  ||  reader.NodeType != XmlNodeType.Element)
                    {
                        //not what we want
                        continue;
                    }

                    //see if we found what we are looking for
                    if (reader.Name != tag)
                    {
                        OsLog.WriteDebugMessage("   not the '" + tag + "' tag we want: " + reader.Name, 0);
                        continue;
                    }

                    // Only the first depth-2 element whose name matches is used; the break after
                    // collecting its attributes stops the scan, so later elements with the same
                    // name are ignored.
                    foreach (var aItem in attribs)
                    {
                        string aValue = reader.GetAttribute(aItem);
                        attribListReturned.Add(aValue);
                        // itemInfo is only the debug line being built; the returned values go into
                        // attribListReturned.
                        itemInfo = itemInfo + " " + aItem + "=" + aValue;
                    }
                    OsLog.WriteDebugMessage(itemInfo, 0);
                    break;
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // Unlike the other readers, a parse failure here is logged but not passed to
                // AddError, so GetError will not report it.
                OsLog.WriteMessage("Exception:\n\n" + ex.ToString(), 0);
                if (reader != null) reader.Close();
                attribListReturned.Clear();
            }

            return attribListReturned;
        }

        // ReadValues
        public static List<string> ReadValues(string file, string tag, string section, bool noFileOk=false, string valueTag="id")
        {
            // Finds the first element named tag directly inside the section and returns the text
            // of each of its valueTag children (default "id") in document order. Example:
            // <list><id>a</id><id>b</id><other/></list> with tag "list" gives ["a", "b"].
            List<string> values =  new List<string>();
            string outerTag = FileToOuterTag(file);

            //see if xml file exists
            if (file == null  ||  !File.Exists(file))
            {
                //see it caller was ok with it
                if (noFileOk)
                {
                    OsLog.WriteDebugMessage("   XML file not found (caller is ok with it): " + file, 0);
                }
                else
                {
                    OsLog.WriteMessage("   XML file not found: " + file, 0);
                    AddError(file);
                }
                return values;
            }

            XmlTextReader reader = null;
            try
            {
                //open file for reading
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                bool gotOuterXmlTag = false;

                //look for 'outer tag'
                while (reader.Read())
                {
                    if (reader.Depth == 0  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == outerTag)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found correct outertag", 0);
                        break;
                    }
                }

                //see if we found outer tag
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteMessage("   <" + outerTag + "> outertag not found in XML file: " + file, 0);
                    AddError(file);
                    reader.Close();
                    return values;
                }

                //look for section
                gotOuterXmlTag = false;
                while (reader.Read())
                {
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == section)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found XML section: " + section, 0);
                        break;
                    }
                }

                //see if we found section
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteDebugMessage("   No items found in XML for section: " + section, 0);
                    reader.Close();
                    return values;
                }

                //look for values tag
                gotOuterXmlTag = false;
                while (reader.Read()) {

                    //if we hit the end of this section, we're done
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == section)
                    {
                        OsLog.WriteDebugMessage("   at end of XML section: " + section, 0);
                        break;
                    }

                    //looks for value tag
                    if (reader.Depth == 2  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == tag)
                    {
                        gotOuterXmlTag = true;
                        break;
                    }
                }

                //see if we found tag
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteDebugMessage("   tag '" + tag + "' not found in XML for section: " + section, 0);
                    reader.Close();
                    return values;
                }

                //read each value item in the xml file
                gotOuterXmlTag = false;
                // A self-closing <tag/> has no end element, so reading on would run past it into
                // the rest of the section; checking IsEmptyElement skips the child loop and leaves
                // the list empty.
                bool emptyTag = reader.IsEmptyElement;
                while (!emptyTag  &&  reader.Read()) {

                    //if we hit the end of this tag, we're done
                    if (reader.Depth == 2  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == tag)
                    {
                        OsLog.WriteDebugMessage("   at end of tag: " + tag, 0);
                        break;
                    }

                    //looks for value tag
                    if (reader.Depth == 3  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == valueTag)
                    {
                        // The value must be a plain text node directly inside the child, so <id/>,
                        // <id></id> and CDATA content add nothing. This extra Read also consumes
                        // the text node before the loop reads again.
                        if (reader.Read()  &&  reader.Depth == 4  &&  reader.NodeType == XmlNodeType.Text)
                        {
                            values.Add(reader.Value);
                            OsLog.WriteDebugMessage("   found '" + valueTag + "': " + reader.Value, 0); 
                            gotOuterXmlTag = true;
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception:\n" + section + "\n\n" + ex.ToString(), 0);
                // As in ReadSection, the file is recorded for GetError and any values already
                // gathered are dropped.
                AddError(file);
                if (reader != null) reader.Close();
                values.Clear();
            }

            return values;
        }

        // ReadTagsAll
        public static List<List<string>> ReadTagsAll(string file, string section, bool noFileOk=false)
        {
            // Returns a [name, text] pair for the text content of each element directly inside the
            // section. The outer loop alternates between finding the next depth-2 element and
            // reading that element's depth-3 text or CDATA nodes. Example:
            // <a>1</a><b/><c><![CDATA[x]]></c> gives [["a", "1"], ["c", "x"]]. Text inside
            // grandchildren is not collected, and text split by a comment adds one pair per piece.
            List<List<string>> tagData =  new List<List<string>>();
            string outerTag = FileToOuterTag(file);
            string tag = "";

            //see if xml file exists
            if (file == null  ||  !File.Exists(file))
            {
                //see it caller was ok with it
                if (noFileOk)
                {
                    OsLog.WriteDebugMessage("   XML file not found (caller is ok with it): " + file, 0);
                }
                else
                {
                    OsLog.WriteMessage("   XML file not found: " + file, 0);
                    AddError(file);
                }
                return tagData;
            }

            XmlTextReader reader = null;
            try
            {
                //open file for reading
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                bool gotOuterXmlTag = false;

                //look for 'outer tag'
                while (reader.Read())
                {
                    if (reader.Depth == 0  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == outerTag)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found correct outertag", 0);
                        break;
                    }
                }

                //see if we found outer tag
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteMessage("   <" + outerTag + "> outertag not found in XML file: " + file, 0);
                    AddError(file);
                    reader.Close();
                    return tagData;
                }

                //look for section
                gotOuterXmlTag = false;
                while (reader.Read())
                {
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == section)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found XML section: " + section, 0);
                        break;
                    }
                }

                //see if we found section
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteDebugMessage("   No items found in XML for section: " + section, 0);
                    reader.Close();
                    return tagData;
                }

                //read every tag in the section
                gotOuterXmlTag = false;
                // Set by either inner loop when the section's end tag is read; this is the normal
                // way out of the outer loop.
                bool sectionEnded = false;
                while (!sectionEnded)
                {
                    //look for value tags
                    while (reader.Read()) {

                        //if we hit the end of this section, we're done
                        if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == section)
                        {
                            OsLog.WriteDebugMessage("   at end of XML section: " + section, 0);
                            sectionEnded = true;
                            break;
                        }

                        //looks for tag
                        if (reader.Depth == 2  &&  reader.NodeType == XmlNodeType.Element)
                        {
                            gotOuterXmlTag = true;
                            // Unlike ReadSection, the element name keeps its original case.
                            tag = reader.Name;
                            OsLog.WriteDebugMessage("   found tag: " + tag, 0);
                            break;
                        }
                    }

                    //if we stopped because we hit end of the section, exit
                    if (sectionEnded)
                    {
                        OsLog.WriteDebugMessage("   hit section end", 0);
                        break;
                    }

                    //see if we found tag
                    if (!gotOuterXmlTag)
                    {
                        OsLog.WriteDebugMessage("   tag  not found in XML for section: " + section, 0);
                        reader.Close();
                        return tagData;
                    }

                    //read each tag item in the xml file
                    gotOuterXmlTag = false;
                    // As in ReadValues, a self-closing element has no end element, so its content
                    // loop is skipped to avoid reading past it.
                    bool emptyTag = reader.IsEmptyElement;
                    while (!emptyTag  &&  reader.Read()) {

                        //if we hit the end of this section, we're done
                        if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == section)
                        {
                            OsLog.WriteDebugMessage("   at end of XML section: " + section, 0);
                            sectionEnded = true;
                            break;
                        }

                        //if we hit the end of this tag, we're done
                        if (reader.Depth == 2  &&  reader.NodeType == XmlNodeType.EndElement  &&  reader.Name == tag)
                        {
                            OsLog.WriteDebugMessage("   at end of tag: " + tag, 0);
                            break;
                        }

                        //looks for value
                        if (reader.Depth == 3)
                        {
                            if (reader.NodeType == XmlNodeType.Text  ||  reader.NodeType == XmlNodeType.CDATA)
                            {
                                List<string> itemData =  new List<string>() {tag, reader.Value};
                                tagData.Add(itemData);
                                OsLog.WriteDebugMessage("   found '" + tag + "': " + reader.Value, 0); 
                                gotOuterXmlTag = true;
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception:\n" + section + "\n\n" + ex.ToString(), 0);
                AddError(file);
                if (reader != null) reader.Close();
                tagData.Clear();
            }

            return tagData;
        }

        // SectionExist
        public static bool SectionExist(string file, string section, bool noFileOk=false)
        {
            // Answers whether the root named after the file has a direct child element called
            // section, using the same scan as the readers. A missing file (without noFileOk) or a
            // wrong root is recorded for GetError, while a missing section simply returns false.
            string outerTag = FileToOuterTag(file);

            //see if xml file exists
            if (file == null  ||  !File.Exists(file))
            {
                //see it caller was ok with it
                if (noFileOk)
                {
                    OsLog.WriteDebugMessage("   XML file not found (caller is ok with it): " + file, 0);
                }
                else
                {
                    OsLog.WriteMessage("   XML file not found: " + file, 0);
                    AddError(file);
                }
                return false;
            }

            XmlTextReader reader = null;
            try
            {
                //open file for reading
                reader = new XmlTextReader(file);
                reader.XmlResolver = null;
                bool gotOuterXmlTag = false;

                //look for 'outer tag'
                while (reader.Read())
                {
                    if (reader.Depth == 0  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == outerTag)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found correct outertag", 0);
                        break;
                    }
                }

                //see if we found outer tag
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteMessage("   <" + outerTag + "> outertag not found in XML file: " + file, 0);
                    AddError(file);
                    reader.Close();
                    return false;
                }

                //look for section
                gotOuterXmlTag = false;
                while (reader.Read())
                {
                    if (reader.Depth == 1  &&  reader.NodeType == XmlNodeType.Element  &&  reader.Name == section)
                    {
                        gotOuterXmlTag = true;
                        OsLog.WriteDebugMessage("   found XML section: " + section, 0);
                        break;
                    }
                }

                //see if we found section
                if (!gotOuterXmlTag)
                {
                    OsLog.WriteDebugMessage("   No items found in XML for section: " + section, 0);
                }

                reader.Close();
                return gotOuterXmlTag;
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception:\n" + section + "\n\n" + ex.ToString(), 0);
                AddError(file);
                if (reader != null) reader.Close();
                return false;
            }
        }

        //WriteSection
        public static bool WriteSection(string file, string tag, string data)
        {
            // Edits the file as text without parsing it, placing data just before the first
            // closing tag of the root. If an exact "<tag>" appears before that point, the old
            // block is cut from its indentation through the first "</tag>" and the line breaks
            // after it, and data goes in its place. data is written verbatim, so it must carry its
            // own indentation, tags and trailing newline.
            string outerTag = WizardXml.FileToOuterTag(file);

            //see if xml file exists
            if (file == null  ||  !File.Exists(file))
            {
                OsLog.WriteMessage("   XML file not found: " + file, 0);
                // A missing file is only logged; it is not passed to AddError, and no file is
                // created.
                return false;
            }

            //tag with new data is assumed to be adjacent to end of wizard element
            try
            {
                string wizData = File.ReadAllText(file);
                int insPos = wizData.IndexOf("</"+outerTag+">");
                if (insPos<0)
                {
                    OsLog.WriteMessage("end tag missing", 0);
                    return false;
                }
                while (insPos>0 && (wizData[insPos-1]==' ' || wizData[insPos-1]=='\t')) insPos--;
                string endPart = wizData.Substring(insPos);
                string startPart = wizData.Substring(0, insPos);
                // Only the literal "<tag>" form matches. A start tag with attributes, such as <tag
                // id="1">, is not found, and data is then added as a new block instead of
                // replacing the old one.
                insPos = startPart.IndexOf("<" + tag + ">");
                if (insPos >= 0)
                {
                    //backup pointer to start of this line so that any whitespaces will be replaced
                    //by new formatting of text
                    while (insPos > 0 && (startPart[insPos - 1] == ' ' || startPart[insPos - 1] == '\t'))
                    {
                        insPos--;
                    }
                    string oldTagEnd = "</" + tag + ">";
                    int oldDataEnd = startPart.IndexOf(oldTagEnd);
                    // The first "</tag>" anywhere in startPart must come after the start tag; an
                    // earlier closing tag of the same name makes the method return false without
                    // writing.
                    if (oldDataEnd < 0 || oldDataEnd < insPos)
                    {
                        OsLog.WriteMessage("end tag missing", 0);
                        return false;
                    }
                    oldDataEnd += oldTagEnd.Length;
                    // Skipping the line breaks after the old closing tag lets data that ends in
                    // its own newline take the old block's place without leaving an empty line.
                    while (oldDataEnd < startPart.Length && (startPart[oldDataEnd] == '\r' || startPart[oldDataEnd] == '\n'))
                    {
                        oldDataEnd++;
                    }
                    endPart = startPart.Substring(oldDataEnd) + endPart;
                    startPart = startPart.Substring(0, insPos);
                }
                // Worked example: "...\n  <opts>old</opts>\r\n</wizard>" with tag "opts" and data
                // "  <opts>new</opts>\r\n". The split falls right before "</wizard>", the old
                // block with its two-space indent and "\r\n" is cut, and the file becomes "...\n
                // <opts>new</opts>\r\n</wizard>".
                File.WriteAllText(file, startPart+data+endPart);
            }
            catch (Exception ex)
            {
                // A failure to read or write returns false with only the exception message logged;
                // it is not passed to AddError.
                OsLog.WriteMessage("Unable to update wizard data: " + ex.Message, 0);
                return false;
            }
            return true;
        }

        //AddError
        public static void AddError(string file)
        {
            // A null path is ignored, so callers can pass whatever path they failed on without
            // checking it first.
            if (file == null)
            {
                return;
            }

            //see if we already have this file in the list
            if (_errorForFile.Contains(file))
            {
                return;
            }
            _errorForFile.Add(file);

            // A newline goes in only when a message already exists, so the combined text never
            // starts with an empty line.
            if (!String.IsNullOrEmpty(_errorMessage))
            {
                _errorMessage = _errorMessage + "\n";
            }
            // The app string looked up under "Error_InstallFile" is used as a composite format,
            // with OsFile.PathSplit(file) as its {0} argument.
            _errorMessage += string.Format(WizardData.GetStringApp("Error_InstallFile"), OsFile.PathSplit(file));
        }

        //GetError
        public static WizardData.WizardError GetError(bool clear=true)
        {
            // Wraps every message gathered since the last clear into one MissingFile error, or
            // returns null when there are none. Passing false lets a caller look without losing
            // the messages. The per-file list is never cleared, so a file already reported will
            // not appear again.
            WizardData.WizardError error = null;
            if (!String.IsNullOrEmpty(_errorMessage))
            {
                error = new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, _errorMessage, "", "", "");
            }

            if (clear)
            {
                _errorMessage = "";
            }
            return error;
        }

        //FileToOuterTag
        static string FileToOuterTag(string file)
        {
            // Turns the path into the expected root name, e.g. "D:\\setup\\Options.xml" gives
            // "Options". A null path gives null, and a path the call rejects gives "". Neither
            // equals any element's name, so the readers then report the root as missing.
            try
            {
                string outerTag = Path.GetFileNameWithoutExtension(file);
                return (outerTag);
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("Exception:\n\n" + ex.ToString(), 0);
                return ("");
            }
        }

    }
    //===========  (end class WizardXml)   =======================
}
