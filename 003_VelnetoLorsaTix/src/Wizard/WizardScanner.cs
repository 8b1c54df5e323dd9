/*
 * Drives a scanner through a driver object by sending numbered XML command tasks, and produces one
 * JPEG showing both sides of a scanned sheet. Open connects the driver, opens the interface and
 * begins a session, reading the model and serial numbers into WizardData. Close unwinds those
 * stages in reverse order, guided by two flags. ScanImage configures the scanner, polls for the
 * front and then the rear image, and saves each to a temp file. It then ends the scan, restores
 * the paper source and lays both pictures side by side in a new file. Every command goes through
 * SendTask, which stamps it with a running task id, and replies are read with a simple
 * string-based tag extractor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// COM visibility exposes this class to COM clients, which create it through the public
    /// parameterless constructor.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WizardScanner
    {
        /// <summary>
        /// Owns the driver connection; it is created in the constructor, opened by each Open and
        /// closed by each Close.
        /// </summary>
        DriverDll _driverdll;
        /// <summary>
        /// Set once interfaceopen succeeds and cleared when interfaceclose is sent, so Close only
        /// closes an interface that was actually opened.
        /// </summary>
        bool _interfaceOpen;
        /// <summary>
        /// Set once sessionbegin succeeds and cleared when sessionend is sent, so Close only ends a
        /// session that was actually begun.
        /// </summary>
        bool _sessionBegin;
        /// <summary>
        /// Running id given to each task by SendTask; Open resets it to 0 after its initial Close,
        /// so the first command of a new connection is task 0.
        /// </summary>
        int _taskId;

        public WizardScanner()
        {
            _driverdll = new DriverDll();
        }

        public OsXmlTask.Status Open()
        {
            // just to be safe
            this.Close();

            // The Close above unwinds any earlier connection using the old flags, and only after
            // that are the flags and the task counter reset.
            _interfaceOpen = false;
            _sessionBegin = false;
            _taskId = 0;

            // open driver connection
            if (!_driverdll.Open())
            {
                // Both flags are still false here, so this Close only closes the driver.
                this.Close();
                return OsXmlTask.Status.Fail;
            }

            // arguments for interfaceopen debug
            List<OsXmlTask.Argument> debugArgs = new List<OsXmlTask.Argument>();
            // These four pairs are nested under a single debug argument of the interfaceopen
            // command below.
            debugArgs.Add(new OsXmlTask.Argument("logging", "off"));
            debugArgs.Add(new OsXmlTask.Argument("logginglevel", "0"));
            debugArgs.Add(new OsXmlTask.Argument("imagesfromscanner", "off"));
            debugArgs.Add(new OsXmlTask.Argument("imagestoapp", "on"));

            // simuate? get simulate model
            List<OsXmlTask.Argument> simulationArgs = new List<OsXmlTask.Argument>();
            // A non-empty WizardData.SimModel switches the driver into simulation of that model;
            // otherwise simulation is off and simmodel is sent empty. simflag is sent empty in
            // both cases.
            if (!String.IsNullOrEmpty(WizardData.SimModel))
            {
                simulationArgs.Add(new OsXmlTask.Argument("simulation", "true"));
                simulationArgs.Add(new OsXmlTask.Argument("simmodel", WizardData.SimModel));
            }
            else
            {
                simulationArgs.Add(new OsXmlTask.Argument("simulation", "false"));
                simulationArgs.Add(new OsXmlTask.Argument("simmodel", ""));
            }
            simulationArgs.Add(new OsXmlTask.Argument("simflag", ""));

            // send interfaceopen command
            OsXmlTask.Command command = new OsXmlTask.Command("interfaceopen");
            command.Arguments.Add(new OsXmlTask.Argument("callername", "setupwizard"));
            command.Arguments.Add(new OsXmlTask.Argument("versioncallername", "0.0"));
            command.Arguments.Add(new OsXmlTask.Argument("debug", debugArgs));
            command.Arguments.Add(new OsXmlTask.Argument("simulate", simulationArgs));
            command.Arguments.Add(new OsXmlTask.Argument("usenomedia", "true"));
            // A failed interfaceopen status is returned to the caller as it is, after Close
            // releases the driver.
            OsXmlTask.Status status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                this.Close();
                return status;
            }
            _interfaceOpen = true;

            // send sessionbegin command
            command = new OsXmlTask.Command("sessionbegin");
            command.Arguments.Add(new OsXmlTask.Argument("monitorbuttonevents", "false"));
            command.Arguments.Add(new OsXmlTask.Argument("language", "auto"));
            command.Arguments.Add(new OsXmlTask.Argument("ui", "twaingui"));
            command.Arguments.Add(new OsXmlTask.Argument("skipresourceunlock", "true"));
            command.Arguments.Add(new OsXmlTask.Argument("setsupport", ""));
            OsXmlTask reply = null;
            // The reply to sessionbegin is kept because its reportinquiry section carries the
            // model number read below.
            status = SendTask(command, out reply);
            if (status != OsXmlTask.Status.Success)
            {
                this.Close();
                return status;
            }
            // Past this point Open no longer fails: missing model or serial data just leaves the
            // earlier WizardData values in place.
            _sessionBegin = true;

            // look for model number
            string xml = XmlGetValue(reply.ToXml(),"reportinquiry", "???");
            // Walks the <string> entries of the reportinquiry block one at a time until one has id
            // model. If the block is missing, xml is "???" and the loop doesn't run.
            int start = xml.IndexOf("<string>");
            while (start >= 0)
            {
                string xml2 = XmlGetValue(xml, "string", "???");
                string id = XmlGetValue(xml2, "id", "???");
                if (id == "model")
                {
                    // The current value is passed as the default, so a model entry without a value
                    // tag leaves SettingModelNumber unchanged.
                    WizardData.SettingModelNumber = XmlGetValue(xml2, "value", WizardData.SettingModelNumber);
                    break;
                }
                // Skips past the entry just read: 17 is the length of <string> (8) plus </string>
                // (9). For an entry at index 0 whose inner text is 40 characters, the next search
                // starts at index 57.
                xml = xml.Substring(start + xml2.Length + 17);
                start = xml.IndexOf("<string>");
            }

            // get serial number
            command = new OsXmlTask.Command("get");
            command.Arguments.Add(new OsXmlTask.Argument("id", "serialnumber"));
            reply = null;
            // A failed serial-number query is not fatal; SettingSerialNumber then keeps its
            // earlier value.
            if (SendTask(command, out reply) == OsXmlTask.Status.Success)
            {
                xml = XmlGetValue(reply.ToXml(), "reportstring", "???");
                WizardData.SettingSerialNumber = XmlGetValue(xml, "valuecurrent", WizardData.SettingSerialNumber);
            }
            OsLog.WriteDebugMessage("Scanner.Open: m="+WizardData.SettingModelNumber+",sn="+WizardData.SettingSerialNumber);

            // done
            return OsXmlTask.Status.Success;
        }

        public void Close()
        {
            // Ends the session before closing the interface, the reverse of the order in Open.
            // Each flag is cleared, so a second Close sends no further commands.
            if (_sessionBegin)
            {
                OsXmlTask.Command command = new OsXmlTask.Command("sessionend");
                SendTask(command);
                _sessionBegin = false;
            }

            if (_interfaceOpen)
            {
                OsXmlTask.Command command = new OsXmlTask.Command("interfaceclose");
                SendTask(command);
                _interfaceOpen = false;
            }

            // The driver is closed on every call, whatever the flags say.
            _driverdll.Close();
        }

        /// <summary>
        /// On success, file receives the path of the combined JPEG, which is not deleted here, so
        /// it stays with the caller. On any failure file is left unchanged and all three temp files
        /// are deleted.
        /// </summary>
        public OsXmlTask.Status ScanImage(ref string file)
        {
            // file paths and size
            string scanFile = "";
            uint scanSize = 0;
            // Temp paths come from OsCfg.GetLogFile under the names front.jpg, rear.jpg and
            // both.jpg; CreateTempFile returns null if that call throws.
            string fileFront = CreateTempFile("front");
            string fileRear = CreateTempFile("rear");
            string fileBoth = CreateTempFile("both");
            if (fileFront == null || fileRear == null || fileBoth  == null)
            {
                DeleteTempFile(fileFront);
                DeleteTempFile(fileRear);
                DeleteTempFile(fileBoth);
                return OsXmlTask.Status.Fail;
            }

            // start scanning
            string paperSource = "";
            OsXmlTask.Status status = ScanBegin(out paperSource);
            if (status != OsXmlTask.Status.Success)
            {
                // ScanEnd runs even when ScanBegin fails partway, so a paper source that was
                // already read is put back.
                ScanEnd(paperSource);
                DeleteTempFile(fileFront);
                DeleteTempFile(fileRear);
                DeleteTempFile(fileBoth);
                return status;
            }

            // get front image
            while (true)
            {
                // Inside the switch, break leaves only the switch and the break after it ends the
                // loop, while continue restarts the loop. Busy and NoImageReady therefore poll
                // again at once with no wait, and any other status aborts the scan.
                status = GetOutput(out scanFile, out scanSize);
                switch (status)
                {
                    case OsXmlTask.Status.Success: 
                        break;
                    case OsXmlTask.Status.Busy: 
                    case OsXmlTask.Status.NoImageReady:
                        continue;
                    default:
                        OsLog.WriteDebugMessage("   unexpected status (front): " + status.ToString());
                        DeleteTempFile(fileFront);
                        DeleteTempFile(fileRear);
                        DeleteTempFile(fileBoth);
                        ScanEnd(paperSource);
                        return status;
                }
                break;
            }

            // save front image
            if (!_driverdll.SaveImage(fileFront, scanFile,scanSize))
            {
                OsLog.WriteDebugMessage("   unable to save front image: " + fileFront + " (" + scanFile + ")");
                DeleteTempFile(fileFront);
                DeleteTempFile(fileRear);
                DeleteTempFile(fileBoth);
                ScanEnd(paperSource);
                return OsXmlTask.Status.Fail;
            }

            // get rear image
            while (true)
            {
                // Same polling as for the front; the second image returned becomes the rear.
                status = GetOutput(out scanFile, out scanSize);
                switch (status)
                {
                    case OsXmlTask.Status.Success:
                        break;
                    case OsXmlTask.Status.Busy:
                    case OsXmlTask.Status.NoImageReady:
                        continue;
                    default:
                        OsLog.WriteDebugMessage("   unexpected status (rear): " + status.ToString());
                        DeleteTempFile(fileFront);
                        DeleteTempFile(fileRear);
                        DeleteTempFile(fileBoth);
                        ScanEnd(paperSource);
                        return status;
                }
                break;
            }

            // save rear image
            if (!_driverdll.SaveImage(fileRear, scanFile, scanSize))
            {
                OsLog.WriteDebugMessage("   unable to save rear image: " + fileRear + " (" + scanFile + ")");
                DeleteTempFile(fileFront);
                DeleteTempFile(fileRear);
                DeleteTempFile(fileBoth);
                ScanEnd(paperSource);
                return OsXmlTask.Status.Fail;
            }

            // end of scanning
            ScanEnd(paperSource);

            // combine 2 images
            if (!CombineImages(fileFront, fileRear, fileBoth))
            {
                // ScanEnd has already run, so a failure here only needs the temp files removed.
                OsLog.WriteDebugMessage("   unable to create combined image");
                DeleteTempFile(fileFront);
                DeleteTempFile(fileRear);
                DeleteTempFile(fileBoth);
                return OsXmlTask.Status.Fail;
            }
            // The separate front and rear files are no longer needed once the combined file
            // exists. The bitmaps loaded from them were disposed inside CombineImages, which
            // releases the files for deletion.
            DeleteTempFile(fileFront);
            DeleteTempFile(fileRear);

            // combined file name and success
            file = fileBoth;
            return OsXmlTask.Status.Success;
        }


        /// <summary>
        /// Places front and rear side by side on a white canvas with a quarter-inch margin around
        /// and between them, using the image resolution to turn the margin into pixels. Example:
        /// two 1700x2200 images at 200 dpi give a 50 pixel margin, the front at (50,50), the rear
        /// at (1800,50) and a 3550x2300 canvas. Returns false, after logging, on any exception.
        /// </summary>
        bool CombineImages(string imageFront, string imageRear, string imageCombined)
        {
            // input files
            Bitmap bmpFront = null;
            Bitmap bmpRear = null;

            // output file
            Bitmap bmpBoth = null;

            // resolution
            float xRes = 0.0f;
            float yRes = 0.0f;

            // bmpBoth bounds
            int boundsHeight = 0;
            int boundsWidth = 0;
            Point origPoint = new Point(0, 0);
            Point origPointRear = new Point(0, 0);

            // margins between captured imaged (inches)
            float margin = 0.25f;

            // create combined image
            try
            {
                // is there a front image?
                if (!String.IsNullOrEmpty(imageFront) && File.Exists(imageFront))
                {
                    bmpFront = new Bitmap(imageFront);

                    // The pixel margin follows each axis' own resolution, and the rear origin is
                    // placed one margin after the front's right edge.
                    origPoint.X = (int) (margin * bmpFront.HorizontalResolution);
                    origPoint.Y = (int) (margin * bmpFront.VerticalResolution);

                    origPointRear.X = 2 * origPoint.X + bmpFront.Width;
                    origPointRear.Y = origPoint.Y;

                    boundsHeight = bmpFront.Height + 2 * origPoint.Y;
                    boundsWidth = bmpFront.Width + 2 * origPoint.X;

                    xRes = bmpFront.HorizontalResolution;
                    yRes = bmpFront.VerticalResolution;
                }

                // is there a rear image?
                if (!String.IsNullOrEmpty(imageRear) && File.Exists(imageRear))
                {
                    bmpRear = new Bitmap(imageRear);

                    // With both images present, the canvas takes the rear resolution, grows by the
                    // rear width plus one margin and uses the taller of the two heights. The rear
                    // keeps the front's top margin.
                    if (bmpFront != null)
                    {
                        xRes = bmpRear.HorizontalResolution;
                        yRes = bmpRear.VerticalResolution;
                        if (bmpRear.Height > bmpFront.Height)
                        {
                            boundsHeight = bmpRear.Height + 2 * origPoint.Y;
                        }
                        boundsWidth += bmpRear.Width + origPoint.X;
                    }
                    else
                    {
                        // Rear only: the rear image sits alone at the margin, just as a lone front
                        // image would.
                        origPointRear.X = (int) (margin * bmpRear.HorizontalResolution);
                        origPointRear.Y = (int) (margin * bmpRear.VerticalResolution);
                        boundsHeight = bmpRear.Height + 2 * origPointRear.Y;
                        boundsWidth = bmpRear.Width + 2 * origPointRear.X;
                        xRes = bmpRear.HorizontalResolution;
                        yRes = bmpRear.VerticalResolution;
                    }
                }

                // combined image
                bmpBoth = new Bitmap(boundsWidth, boundsHeight);
                bmpBoth.SetResolution(xRes, yRes);

                // copy image portions
                using (Graphics g = Graphics.FromImage(bmpBoth))
                {
                    // Clearing to white fills the margins and any area below the shorter image.
                    g.Clear(Color.White);
                    if (bmpFront != null)
                    {
                        g.DrawImage(bmpFront, origPoint);
                        // Each source bitmap is disposed right after drawing, so the file it was
                        // loaded from is no longer held open.
                        bmpFront.Dispose();
                        bmpFront = null;
                    }
                    if (bmpRear != null)
                    {
                        g.DrawImage(bmpRear, origPointRear);
                        bmpRear.Dispose();
                        bmpRear = null;
                    }
                }

                // save combined image
                bmpBoth.Save(imageCombined, ImageFormat.Jpeg);
                bmpBoth.Dispose();
                bmpBoth = null;
            }
            catch (Exception e)
            {
                // Releases whatever bitmaps were created before the exception.
                if (bmpFront != null) { bmpFront.Dispose(); bmpFront = null; }
                if (bmpRear != null) { bmpRear.Dispose(); bmpRear = null; }
                if (bmpBoth != null) bmpBoth.Dispose();
                OsLog.WriteDebugMessage("   exception creating combined image: " + e.Message);
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Builds the temp path as imageName plus .jpg through OsCfg.GetLogFile. Any exception is
        /// logged and turns into null, which ScanImage checks for.
        /// </summary>
        string CreateTempFile(string imageName)
        {
            try
            {
                string file = OsCfg.GetLogFile(imageName + ".jpg", true);
                OsLog.WriteDebugMessage("   temp image file: " + file);
                return file;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("    exception creating temp file: " + e.Message);
            }
            return null;
        }

        void DeleteTempFile(string file)
        {
            // Null and empty paths, such as those from a failed CreateTempFile, are skipped. A
            // delete that throws is logged and ignored, so cleanup goes on with the next file.
            if (!String.IsNullOrEmpty(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("    exception deleting temp file: " + e.Message);
                }
            }
        }


        /// <summary>
        /// Sends one getoutput task. On a non-success status it returns that status with imageFile
        /// empty and imageSize 0, which lets the caller keep polling on Busy or NoImageReady.
        /// </summary>
        OsXmlTask.Status GetOutput(out string imageFile, out uint imageSize)
        {
            // output file info
            imageFile = "";
            imageSize = 0;

            // getoutput task
            OsXmlTask.Command command = new OsXmlTask.Command("getoutput");
            OsXmlTask replyTask = null;
            OsXmlTask.Status status = SendTask(command, out replyTask);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }
            string xml = replyTask.ToXml();

            // get filename
            imageFile = XmlGetValue(xml, "imagefilename", "???");

            // get size
            try
            {
                // A missing imagesize tag yields "???", which fails to parse, so imageSize falls
                // back to 0, as it does for any other unparsable value. A missing imagefilename
                // leaves "???" as the file name.
                imageSize = UInt32.Parse(XmlGetValue(xml, "imagesize", "???"));
            }
            catch
            {
                imageSize = 0;
            }

            // success
            return OsXmlTask.Status.Success;
        }

        /// <summary>
        /// Prepares and starts a scan: reset, remember the current paper source, select the ADF,
        /// one sheet, front and rear colour windows, RGB 24-bit images with JPEG compression, then
        /// scanbegin. Returns the first failing status. paperSource is set as soon as it is read,
        /// so the caller's ScanEnd can restore it even after a later failure.
        /// </summary>
        OsXmlTask.Status ScanBegin(out string paperSource)
        {
            paperSource = "";

            // send reset (just in case)
            OsXmlTask.Command command = new OsXmlTask.Command("reset");
            OsXmlTask.Status status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // get papersource
            OsXmlTask replyTask = null;
            command = new OsXmlTask.Command("get");
            command.Arguments.Add(new OsXmlTask.Argument("id", "papersource"));
            status = SendTask(command, out replyTask);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }
            // The current value is read from the valuecurrent argument of the reportenum block. If
            // either is missing, paperSource stays empty and is not restored later.
            OsXmlTask.Argument arg = replyTask.FindCommand("reportenum");
            if (arg != null)
            {
                arg = arg.FindArgument("valuecurrent");
                if (arg != null)
                {
                    paperSource = arg.Value;
                    OsLog.WriteDebugMessage("current paper source is: " + paperSource);
                }
            }
            if (paperSource == "")
            {
                // log error, but keep going
                OsLog.WriteMessage("Unable to get paper source, will continue");
            }

            // set paper source to adf
            command = new OsXmlTask.Command("set");
            command.Arguments.Add(new OsXmlTask.Argument("id", "papersource"));
            command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", "adf"));
            status = SendTask(command);
            // BadValue is tolerated here, so a scanner that rejects adf still goes on to scan;
            // every other setting below must succeed.
            if (status != OsXmlTask.Status.Success && status != OsXmlTask.Status.BadValue)
            {
                return status;
            }

            // set sheetcount to 1
            command = new OsXmlTask.Command("set");
            command.Arguments.Add(new OsXmlTask.Argument("id", "sheetcount"));
            command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", "1"));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // set windowenabledlist to make sure that we get frontcolor_00 and rearcolor_00
            command = new OsXmlTask.Command("set");
            // Both window names go in one list argument, each as a separate value entry.
            command.Arguments.Add(new OsXmlTask.Argument("id", "windowenabledlist"));
            List<OsXmlTask.Argument> args = new List<OsXmlTask.Argument>();
            args.Add(new OsXmlTask.Argument("value", "frontcolor_00"));
            args.Add(new OsXmlTask.Argument("value", "rearcolor_00"));
            command.Arguments.Add(new OsXmlTask.Argument("list", args));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }
            
            // set windowtag
            command = new OsXmlTask.Command("set");
            // windowtag is set to frontcolor_00, the first of the two windows enabled above.
            command.Arguments.Add(new OsXmlTask.Argument("id", "windowtag"));
            command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", "frontcolor_00"));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // set imageformat to rgb_24
            command = new OsXmlTask.Command("set");
            command.Arguments.Add(new OsXmlTask.Argument("id", "imageformat"));
            command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", "rgb_24"));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // set compressionmode to jpeg
            command = new OsXmlTask.Command("set");
            command.Arguments.Add(new OsXmlTask.Argument("id", "compressionmode"));
            command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", "jpeg"));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // start scanning
            command = new OsXmlTask.Command("scanbegin");
            command.Arguments.Add(new OsXmlTask.Argument("useendofsheet", "true"));
            status = SendTask(command);
            if (status != OsXmlTask.Status.Success)
            {
                return status;
            }

            // success
            return OsXmlTask.Status.Success;
        }

        /// <summary>
        /// Sends scanend without checking its status, then puts back the paper source saved by
        /// ScanBegin. An empty source means nothing was read, so nothing is restored; a failed
        /// restore is only logged.
        /// </summary>
        void ScanEnd(string paperSource)
        {
            // scan end
            OsXmlTask.Command command = new OsXmlTask.Command("scanend");
            SendTask(command);

            // restore paper source
            if (!String.IsNullOrEmpty(paperSource))
            {
                // set paper source
                command = new OsXmlTask.Command("set");
                command.Arguments.Add(new OsXmlTask.Argument("id", "papersource"));
                command.Arguments.Add(new OsXmlTask.Argument("valuecurrent", paperSource));
                OsXmlTask.Status status = SendTask(command);
                if (status != OsXmlTask.Status.Success)
                {
                    OsLog.WriteMessage("unable to reset papser source: " + status.ToString());
                }
            }
        }


        /// <summary>
        /// Convenience overload for callers that only need the status.
        /// </summary>
        OsXmlTask.Status SendTask(OsXmlTask.Command command)
        {
            OsXmlTask reply = null;
            return SendTask(command, out reply);
        }

        /// <summary>
        /// Each call uses up one task id, even when the command fails. The reply's status is
        /// returned, and the reply is handed back for callers that read its XML.
        /// </summary>
        OsXmlTask.Status SendTask(OsXmlTask.Command command, out OsXmlTask reply)
        {
            reply = null;
            if (command == null)
            {
               // should never happen    
               return OsXmlTask.Status.Fail;
            }
            // Post-increment: the task uses the current id and the counter moves on for the next
            // one.
            OsXmlTask task = new OsXmlTask(_taskId++, command);
            reply = _driverdll.SendTask(task);
            return reply.ReplyStatus;
        }


        /// <summary>
        /// Returns the text between the first &lt;tag&gt; and the first &lt;/tag&gt; in xml, with
        /// one CDATA wrapper stripped. It returns defaultVal when xml or tag is null, when either
        /// tag is missing, or when the first close comes before the first open. Example: for
        /// &lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt; and tag b, cutting at &lt;/b&gt; leaves
        /// &lt;a&gt;&lt;b&gt;x, and removing up to the end of &lt;b&gt; leaves x. Tags with
        /// attributes are not matched.
        /// </summary>
        static string XmlGetValue(string xml, string tag, string defaultVal = "???")
        {
            string CDATA1 = "<![CDATA[";
            string CDATA2 = "]]>";

            string retVal = defaultVal;
            string tagOpen = "<" + tag + ">";
            string tagClose = "</" + tag + ">";

            // sanity checks
            if ((xml == null) || (tag == null) || (!xml.Contains(tagOpen)) ||
                 (!xml.Contains(tagClose)) || (xml.IndexOf(tagOpen) >= xml.IndexOf(tagClose)))
            {
                return retVal;
            }

            // remove </tag>
            retVal = xml.Remove(xml.IndexOf(tagClose));

            // remove <tag>
            retVal = retVal.Remove(0, retVal.IndexOf(tagOpen) + tag.Length + 2);

            // remove ![CDATA[...]]
            if (retVal.StartsWith(CDATA1))
            {
                // <![CDATA[ is 9 characters and ]]> is 3, so <![CDATA[abc]]> becomes abc.
                retVal = retVal.Remove(0, CDATA1.Length);
                retVal = retVal.Remove(retVal.Length - CDATA2.Length, CDATA2.Length);
            }

            // done
            return retVal;
        }

    }
}
