/*
 * Sends and receives short XML commands between processes through a file whose name and root tag
 * both come from the mode. A writer builds the XML text from an action and an optional user or
 * notuser element, then passes it to an OsIpc writer. A reader registers OsIpcEventDelegate with
 * an OsIpc reader; that callback receives an event type and the file data. ParseData checks the
 * data against the mode and Program.UserName, then passes it to the delegate given to StartReader.
 * Each instance becomes a reader or a writer through its first successful Start call. Stop, which
 * the finalizer also runs, clears the delegate and the OsIpc under the same lock that event
 * handling holds.
 */
using System;
using System.IO;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using System.Xml;

namespace Velneto.LorsaTix.ScannerService
{
    // <summary>
    // With this class a process can send a message to one or more others processes.
    // </summary>
    public class InterProcess
    {
        /// <summary>
        /// The lowercased mode name is used both as the file name and as the XML root tag, so a
        /// reader only sees messages written with the same mode.
        /// </summary>
        private InterProcessMode _interProcessMode;
        /// <summary>
        /// Set only by StartReader and cleared by Stop; OsIpcEventDelegate drops events while it is
        /// null.
        /// </summary>
        private InterProcessEvent _interProcessCommandDelegate;

        /// <summary>
        /// Records which Start call succeeded; Write refuses to send unless this is Writer.
        /// </summary>
        private enum InterProcessOsIpcType
        {
            Unknown,
            Reader,
            Writer,
        }
        private InterProcessOsIpcType _interProcessOsIpcType = InterProcessOsIpcType.Unknown;

        /// <summary>
        /// Serialises Stop against event handling, so Stop waits until any command being parsed and
        /// delivered has finished.
        /// </summary>
        private Object _lock = new Object();
        /// <summary>
        /// Null means not started; both Start methods refuse while it is set, so an instance must
        /// be stopped before it can be started again.
        /// </summary>
        private OsIpc _osIpc = null;

        // <summary>
        // Send a message from this process to other processes. (Static helper method so it is easy to use.)
        // </summary>
        // <param name="interProcessMode">The IPC Mode - "sender" or "receiver"</param>
        // <param name="interProcessDestination">The destination of where to send the message</param>
        // <param name="interProcessAction">The action of the message</param>
        // <param name="user">If sending to a specific client, the user name of the client</param>
        // <returns>True, if the message was sent. False if there was an error</returns>
        public static bool Send(InterProcessMode interProcessMode, InterProcessDestination interProcessDestination, InterProcessAction interProcessAction, string user = null)
        {
            OsLog.WriteDebugMessage("Enter method: " + interProcessMode.ToString());
            bool retVal = false;
            // Uses a fresh instance for each call and stops it straight after one write, so Send
            // keeps no state between calls. If StartWriter fails, it has already stopped its own
            // OsIpc, so no Stop is needed here.
            InterProcess ipc = new InterProcess();
            if (ipc.StartWriter(interProcessMode))
            {
                retVal = ipc.Write(interProcessDestination, interProcessAction, user);
                ipc.Stop();
            }
            ipc = null;
            if (retVal == false)
            {
                OsLog.WriteMessage("Unable to write inter process data");
            }
            OsLog.WriteDebugMessage("Exit method");
            return retVal;
        }

        // <summary>
        // Destructor
        // </summary>
        ~InterProcess()
        {
            // Stop can run more than once: a later call finds _osIpc null and only clears the
            // delegate again.
            Stop();
        }

        // <summary>
        // Start the receiver part of the IPC.
        // </summary>
        // <param name="interProcessMode">The IPC Mode - "sender" or "receiver"</param>
        // <param name="interProcessCommandDelegate">The event that will be triggered when there is a command</param>
        // <returns>True if able to start the IPC. False if there is an error.</returns>
        public bool StartReader(InterProcessMode interProcessMode, InterProcessEvent interProcessCommandDelegate)
        {
            // Unknown is refused because GetFile and the XML root tag both depend on a real mode
            // name.
            if (interProcessMode == InterProcessMode.Unknown || interProcessCommandDelegate == null)
            {
                OsLog.WriteMessage("invalid args");
                return false;
            }

            if (_osIpc != null)
            {
                OsLog.WriteMessage("unable to start: already started");
                return false;
            }

            // Mode and delegate are stored before the reader starts because OsIpcEventDelegate and
            // ParseData read both of them.
            _osIpc = new OsIpc();
            _interProcessMode = interProcessMode;
            _interProcessCommandDelegate = interProcessCommandDelegate;

            if (_osIpc.StartReader(OsIpcEventDelegate, GetFile(interProcessMode)) == false)
            {
                OsLog.WriteMessage("Unable to start");
                // The half-started OsIpc is stopped and dropped so the "already started" check
                // does not block a later attempt.
                _osIpc.Stop();
                _osIpc = null;
                return false;
            }

            // The type is set only after a successful start, so a failed start leaves Write
            // refusing to send.
            _interProcessOsIpcType = InterProcessOsIpcType.Reader;
            return true;
        }

        // <summary>
        // Start the writer part of the IPC.
        // </summary>
        // <param name="interProcessMode">The IPC Mode - "sender" or "receiver"</param>
        // <returns>True if able to start the IPC. False if there is an error.</returns>
        public bool StartWriter(InterProcessMode interProcessMode)
        {
            if (interProcessMode == InterProcessMode.Unknown)
            {
                OsLog.WriteMessage("invalid args");
                return false;
            }

            if (_osIpc != null)
            {
                OsLog.WriteMessage("unable to start: already started");
                return false;
            }

            _osIpc = new OsIpc();
            _interProcessMode = interProcessMode;

            if (_osIpc.StartWriter(GetFile(interProcessMode)) == false)
            {
                OsLog.WriteMessage("Unable to start");
                // Same cleanup as in StartReader, so a failed writer can be started again.
                _osIpc.Stop();
                _osIpc = null;
                return false;
            }

            _interProcessOsIpcType = InterProcessOsIpcType.Writer;
            return true;
        }

        // <summary>
        // Stop the IPC.
        // </summary>
        public void Stop()
        {
            OsIpc osIpc;
            lock (_lock)
            {
                // Clearing the delegate inside the lock means any event handled after Stop is
                // dropped at the delegate check.
                _interProcessCommandDelegate = null;
                osIpc = _osIpc;
                _osIpc = null;
            }
            // Stopped after the lock is released: the OsIpc holds its own lock while its event
            // waits for this one.
            if (osIpc != null)
            {
                osIpc.Stop();
            }
        }

        // <summary>
        // Write a command out.
        // </summary>
        // <param name="interProcessDestination">The destination of where to send the command.</param>
        // <param name="interProcessAction">The action (or command) to send.</param>
        /// <param name="user">If sending to a specific client, the user name of the client</param>
        // <returns>True, if the message was sent. False, if an error happened.</returns>
        public bool Write(InterProcessDestination interProcessDestination, InterProcessAction interProcessAction, string user = null)
        {
            OsLog.WriteDebugMessage("Enter method");

            if (interProcessAction == InterProcessAction.Unknown)
            {
                OsLog.WriteMessage("invalid action");
                return false;
            }

            // Only a started writer gets past this switch.
            switch (_interProcessOsIpcType)
            {
                case InterProcessOsIpcType.Unknown:
                case InterProcessOsIpcType.Reader:
                    OsLog.WriteMessage("Not started yet or not a writer: " + _interProcessOsIpcType.ToString());
                    return false;
                case InterProcessOsIpcType.Writer:
                    break;
                default:
                    throw new NotSupportedException("missing case statement: " + _interProcessOsIpcType.ToString());
            }

            // Example: mode Sender, action Debug and destination SpecificUser with user "scan1"
            // produce "<sender>\r\n\t<action>debug</action>\r\n\t<user>scan1</user>\r\n</sender>".
            // Write never adds text after the action name, so the receiver's subAction is always
            // empty for messages built here.
            String mode = _interProcessMode.ToString().ToLowerInvariant();
            String data = "<" + mode + ">";
            data += "\r\n\t<action>" + interProcessAction.ToString().ToLowerInvariant() + "</action>\r\n";
            switch (interProcessDestination)
            {
                // SpecificUser and AllButUs both need a user name. All and any other value add no
                // user element, so every reader with the same mode accepts the message.
                case InterProcessDestination.SpecificUser:
                    if (String.IsNullOrEmpty(user) == true)
                    {
                        OsLog.WriteMessage("User name is missing");
                        return false;
                    }
                    data += "\t<user>" + user + "</user>\r\n";
                    break;

                case InterProcessDestination.AllButUs:
                    if (String.IsNullOrEmpty(user) == true)
                    {
                        OsLog.WriteMessage("User name is missing");
                        return false;
                    }
                    data += "\t<notuser>" + user + "</notuser>\r\n";
                    break;

                case InterProcessDestination.All:
                    break;

                default:
                    break;
            }
            data += "</" + mode + ">";

            bool retVal = _osIpc.Write(data);
            OsLog.WriteDebugMessage("Exit method: " + retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Writer and reader compute the same path from the mode, for example the "solrodor" folder
        /// under the common directory plus "sender.xml". This shared file is how they meet.
        /// </summary>
        private static String GetFile(InterProcessMode interProcessMode)
        {
            String path = OsFile.PathAppend(OsCfg.GetLegacyRootCommonDirectory(), "solrodor");

            String filename = interProcessMode.ToString().ToLowerInvariant() + ".xml";

            return Path.Combine(path, filename);
        }

        private void OsIpcEventDelegate(OsIpcEventType osIpcEventType, string data)
        {
            OsLog.WriteDebugMessage("ipc event: " + osIpcEventType.ToString());
            lock (_lock)
            {
                // Only Changed and Created events are treated as carrying data; every other event
                // type is ignored.
                switch (osIpcEventType)
                {
                    case OsIpcEventType.Changed:
                    case OsIpcEventType.Created:
                        break;
                    default:
                        OsLog.WriteDebugMessage("Ignore this event - not one that would have any data");
                        return;
                }
                if (String.IsNullOrEmpty(data) == true)
                {
                    OsLog.WriteDebugMessage("Ignore this event - no data associated with the event");
                    return;
                }
                if (_interProcessCommandDelegate == null)
                {
                    OsLog.WriteMessage("Delegate not set");
                    return;
                }

                // ParseData also calls the registered delegate, so exceptions from parsing and
                // from the delegate are both logged here. None of them reach OsIpc. The delegate
                // runs while _lock is held.
                try
                {
                    ParseData(data);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("Error parsing data: " + data);
                    OsLog.WriteMessage(e.Message);
                }
            }
        }

        private void ParseData(string data)
        {
            InterProcessAction action = InterProcessAction.Unknown;
            String subAction = "";
            XmlNode xmlNode;

            OsLog.WriteDebugMessage("Enter method");

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the file
                // refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(data);

                // The root node
                xmlNode = xmlDocument.DocumentElement;
                if (xmlNode == null)
                {
                    OsLog.WriteMessage("Invalid XML data: " + data);
                    return;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Invalid XML data: " + e.Message);
                return;
            }

            // Root node must be named "sender" or "receiver"
            if (xmlNode.Name != _interProcessMode.ToString().ToLowerInvariant())
            {
                OsLog.WriteMessage("Invalid outer tag: " + xmlNode.Name);
                return;
            }


            // Look for the command
            if ((xmlNode.HasChildNodes == false) || (xmlNode.FirstChild == null))
            {
                OsLog.WriteMessage("Missing tags");
                return;
            }
            // With default whitespace handling, the whitespace between elements that Write adds
            // produces no child nodes, so the loop sees the elements directly.
            xmlNode = xmlNode.FirstChild;

            // Visits every child in order. A later action element overwrites an earlier one. A
            // failed user or notuser check returns before the delegate is called.
            while (xmlNode != null)
            {
                switch (xmlNode.Name)
                {
                    case "action":
                        try
                        {
                            // The DEBUG prefix matches in any case, and the remainder keeps its
                            // original case. For example, "debugLevel2" gives action Debug and
                            // subAction "Level2".
                            if (xmlNode.InnerText.ToUpperInvariant().StartsWith("DEBUG"))
                            {
                                action = InterProcessAction.Debug;
                                subAction = xmlNode.InnerText.Substring("DEBUG".Length);
                            }
                            else
                            {
                                // Enum.Parse ignores case here and also accepts numeric text. An
                                // unparseable value throws, which ends parsing. The text "unknown"
                                // parses to Unknown and is rejected after the loop.
                                action = (InterProcessAction)Enum.Parse(typeof(InterProcessAction), xmlNode.InnerText, true);
                            }
                        }
                        catch (Exception e)
                        {
                            OsLog.WriteMessage("Invalid action <" + xmlNode.InnerText + ">: " + e.Message);
                            return;
                        }
                        break;

                    case "user":
                        // This user must be us
                        if (String.IsNullOrEmpty(xmlNode.InnerText) == false)
                        {
                            // The comparison with Program.UserName is exact and case-sensitive. An
                            // empty user element sets no restriction.
                            if (xmlNode.InnerText != Program.UserName)
                            {
                                OsLog.WriteDebugMessage("Message not for us, only for: " + xmlNode.InnerText);
                                return;
                            }
                        }
                        break;

                    case "notuser":
                        // This user is not for us
                        if (String.IsNullOrEmpty(xmlNode.InnerText) == false)
                        {
                            // Messages sent to everyone except a named user are dropped by that
                            // user's own reader.
                            if (xmlNode.InnerText == Program.UserName)
                            {
                                OsLog.WriteDebugMessage("Message for everyone by us, so ignore it: " + xmlNode.InnerText);
                                return;
                            }
                        }
                        break;

                    default:
                        OsLog.WriteDebugMessage("not supported tag: " + xmlNode.Name);
                        break;
                }
                xmlNode = xmlNode.NextSibling;
            }

            // Data with no action element, or with action Unknown, is discarded without calling
            // the delegate.
            if (action == InterProcessAction.Unknown)
            {
                OsLog.WriteMessage("Incomplete data: " + action.ToString());
                return;
            }

            OsLog.WriteDebugMessage("ipc received: " + action.ToString() + "," + subAction);
            // subAction is empty unless the action text began with DEBUG.
            _interProcessCommandDelegate(action, subAction);

            OsLog.WriteDebugMessage("Exit method");
        }
    }
}
