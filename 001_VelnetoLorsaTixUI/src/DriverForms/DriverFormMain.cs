using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// The main window of a driver UI program.  The driver starts the program with KDS_UIIP and
    /// KDS_UIPORT set; the window connects back, asks the driver for the sockets that
    /// RequiredDriverConnections names, and then runs the driver's tasks: each one becomes the
    /// XmlTaskInterface arguments of a virtual (UICreate, InterfaceOpen, SessionBegin, ShowBegin,
    /// ShowImage, ShowEnd, UserInput, UIDestroy) and gets a reply; the driver's replies to the
    /// window's own tasks go to TaskComplete.  uiexit or interfaceclose closes the window.
    /// </summary>
    [ComVisible(true)]
    public class DriverFormMain : DriverFormBase, ITaskExecutor
    {
        private bool m_blStartHidden;
        private bool m_blShowAllowed;
        private bool m_blConnectionsStarted;
        private bool m_blExiting;
        private DriverConnection m_driverconnectionRequired = DriverConnection.None;
        private SocketNegotiation m_socketnegotiation;
        private TaskOutDispatcher m_taskoutdispatcher;
        private TaskInDispatcher m_taskindispatcher;
        private DataInDispatcher m_dataindispatcher;
        private DriverControlManager m_drivercontrolmanager = new DriverControlManager();
        private List<Form> m_listformChildForms = new List<Form>();
        private WindowLocation m_windowlocation;
        private OsXmlTask m_osxmltaskReply;
        private ReportImageArgs m_reportimageargsPending;
        private string m_strUIMode;
        private string m_strLogDirectory;

        /// <summary>
        /// a_blStartHidden: the window stays hidden until the driver has it shown (ShowForm), as
        /// long as there is a driver to do so (RequiredDriverConnections is not None).
        /// </summary>
        public DriverFormMain(bool a_blStartHidden)
        {
            m_blStartHidden = a_blStartHidden;
        }

        /// <summary>
        /// The sockets to open when the window's handle is made.
        /// </summary>
        public DriverConnection RequiredDriverConnections
        {
            get { return m_driverconnectionRequired; }
            set { m_driverconnectionRequired = value; }
        }

        /// <summary>
        /// Forms that belong to this window: they hide with it.
        /// </summary>
        public List<Form> ChildForms
        {
            get { return m_listformChildForms; }
        }

        /// <summary>
        /// What the driver asked the UI to do: the uimode of uicreate, then the useraction of
        /// each showbegin.
        /// </summary>
        public string UIMode
        {
            get { return m_strUIMode; }
        }

        /// <summary>
        /// The driver's log folder, once the reply to GetLogDirectory has told it.
        /// </summary>
        public string LogDirectory
        {
            get { return m_strLogDirectory; }
        }

        /// <summary>
        /// True while the user can't work in the window.
        /// </summary>
        public bool IsFormDisabled()
        {
            return (this.Enabled == false) || TransparentPanel.IsPanelEnabled(this);
        }

        /// <summary>
        /// Sends the user's answer (userinput with its useraction) to the driver.
        /// </summary>
        public void SendUserInput(string a_strUserAction)
        {
            SendTask(new UserInputArgs(a_strUserAction).ToCommand());
        }

        /// <summary>
        /// Asks the driver for its log folder; it comes with the reply (reportlogdirectory).
        /// </summary>
        public void GetLogDirectory()
        {
            SendTask(new OsXmlTask.Argument("getlogdirectory", new List<OsXmlTask.Argument>()));
        }

        /// <summary>
        /// The image that the reportimage being shown announces: its imagesize bytes follow on
        /// the data socket.  Null when there are none or they are no image.
        /// </summary>
        public Image GetImageFromDriver(ReportImageArgs a_reportimageargs)
        {
            if ((a_reportimageargs == null) || (a_reportimageargs != m_reportimageargsPending) || (m_dataindispatcher == null))
            {
                OsLog.WriteMessage("no image data for this reportimage");
                return null;
            }
            m_reportimageargsPending = null;
            if (a_reportimageargs.ImageSize <= 0)
            {
                OsLog.WriteMessage("reportimage without imagesize");
                return null;
            }
            byte[] abImage = m_dataindispatcher.ReceiveData(a_reportimageargs.ImageSize);
            try
            {
                return Image.FromStream(new MemoryStream(abImage));
            }
            catch (ArgumentException)
            {
                OsLog.WriteMessage("image data is no image: " + a_reportimageargs.ImageFormat);
                return null;
            }
        }

        /// <summary>
        /// Runs one task from the driver on the window's thread and replies to it.
        /// </summary>
        public void ExecuteTask(OsXmlTask a_osxmltask)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<OsXmlTask>(ExecuteTask), a_osxmltask);
                return;
            }
            if (m_blExiting)
            {
                return;
            }

            // The driver's reply to a task of ours
            if (a_osxmltask.ReplyId != OsXmlTask.INVALID_TASK_ID)
            {
                m_osxmltaskReply = a_osxmltask;
                TaskComplete(a_osxmltask.ReplyId, a_osxmltask.ReplyStatus.ToString().ToLowerInvariant());
                m_osxmltaskReply = null;
                return;
            }

            foreach (OsXmlTask.Argument argument in a_osxmltask.Commands)
            {
                long lStatus = (long)OsXmlTask.Status.Success;
                OsXmlTask.Argument argumentReply = null;
                switch (argument.Name)
                {
                    case "uicreate":
                        UICreate(new UICreateArgs(argument.Arguments));
                        break;
                    case "interfaceopen":
                        GetLabelsArgs getlabelsargs = new GetLabelsArgs(m_drivercontrolmanager.MappedLabels);
                        lStatus = (long)StatusFromString(InterfaceOpen(new InterfaceOpenArgs(argument.Arguments), getlabelsargs));
                        argumentReply = new ReportInterfaceOpenArgs(getlabelsargs).ToCommand();
                        break;
                    case "sessionbegin":
                        lStatus = SessionBegin(new SessionBeginArgs(argument.Arguments), a_osxmltask.TaskId);
                        argumentReply = new ReportSessionBeginArgs().ToCommand();
                        break;
                    case "showbegin":
                        lStatus = ShowBegin(new ShowBeginArgs(argument.Arguments), a_osxmltask.TaskId);
                        break;
                    case "reportimage":
                        m_reportimageargsPending = new ReportImageArgs(argument.Arguments);
                        lStatus = ShowImage(m_reportimageargsPending, a_osxmltask.TaskId);
                        if (m_reportimageargsPending != null)
                        {
                            // Nobody took the image: its bytes are read anyway, to keep the data
                            // socket in step.
                            GetImageFromDriver(m_reportimageargsPending);
                        }
                        break;
                    case "showend":
                        lStatus = ShowEnd(a_osxmltask.TaskId);
                        break;
                    case "userinput":
                        lStatus = UserInput(new UserInputArgs(argument.Arguments), a_osxmltask.TaskId);
                        break;
                    case "uidestroy":
                        UIDestroy();
                        break;
                    case "uiexit":
                    case "interfaceclose":
                        // Nothing comes after these: the window closes once they are answered.
                        m_blExiting = true;
                        this.BeginInvoke(new Action(CloseForDriver));
                        break;
                    default:
                        if (PushReport(argument) == false)
                        {
                            OsLog.WriteMessage("unsupported task: " + argument.Name);
                            lStatus = (long)OsXmlTask.Status.Fail;
                        }
                        break;
                }
                Reply(a_osxmltask, (OsXmlTask.Status)lStatus, argumentReply);
            }
        }

        protected virtual void UICreate(UICreateArgs a_uicreateargs)
        {
            if (a_uicreateargs.UiMode != null)
            {
                m_strUIMode = a_uicreateargs.UiMode;
            }
            OsLog.WriteDebugMessage("uicreate: " + m_strUIMode);
        }

        /// <summary>
        /// a_getlabelsargs holds the labels the window's controls show; more can be added.  The
        /// result is the status of the reply.
        /// </summary>
        protected virtual string InterfaceOpen(InterfaceOpenArgs a_interfaceopenargs, GetLabelsArgs a_getlabelsargs)
        {
            return "success";
        }

        protected virtual long SessionBegin(SessionBeginArgs a_sessionbeginargs, long a_lTaskId)
        {
            if ((a_sessionbeginargs.ReportLabels != null) && (a_sessionbeginargs.ReportLabels.LabelItems != null))
            {
                DriverFormBase.UpdatingFromDriver = true;
                m_drivercontrolmanager.SetLabels(a_sessionbeginargs.ReportLabels.LabelItems);
                m_drivercontrolmanager.SetRtl(a_sessionbeginargs.LanguageRtl);
                DriverFormBase.UpdatingFromDriver = false;
            }
            return (long)OsXmlTask.Status.Success;
        }

        protected virtual long ShowBegin(ShowBeginArgs a_showbeginargs, long a_lTaskId)
        {
            if (a_showbeginargs.UserAction != null)
            {
                m_strUIMode = a_showbeginargs.UserAction;
            }
            return (long)OsXmlTask.Status.Success;
        }

        protected virtual long ShowImage(ReportImageArgs a_reportimageargs, long a_lTaskId)
        {
            return (long)OsXmlTask.Status.Success;
        }

        protected virtual long ShowEnd(long a_lTaskId)
        {
            return (long)OsXmlTask.Status.Success;
        }

        protected virtual long UserInput(UserInputArgs a_userinputargs, long a_lTaskId)
        {
            return (long)OsXmlTask.Status.Success;
        }

        /// <summary>
        /// The driver answered a task of ours: what it reports with the answer goes to the
        /// controls.
        /// </summary>
        protected virtual void TaskComplete(long a_lTaskId, string a_strStatus)
        {
            OsLog.WriteDebugMessage("task " + a_lTaskId + ": " + a_strStatus);
            if (m_osxmltaskReply != null)
            {
                foreach (OsXmlTask.Argument argument in m_osxmltaskReply.Commands)
                {
                    PushReport(argument);
                }
            }
        }

        /// <summary>
        /// Hides the window and its child forms.
        /// </summary>
        protected virtual void UIDestroy()
        {
            if (m_windowlocation != null)
            {
                m_windowlocation.Remember();
            }
            foreach (Form form in m_listformChildForms)
            {
                if (form.Visible)
                {
                    form.Hide();
                }
            }
            this.Hide();
        }

        /// <summary>
        /// Shows the window, at a_windowlocation when one is given.
        /// </summary>
        protected virtual void ShowForm(WindowLocation a_windowlocation = null)
        {
            m_blShowAllowed = true;
            if (a_windowlocation != null)
            {
                m_windowlocation = a_windowlocation;
                if (this.Visible == false)
                {
                    a_windowlocation.Restore();
                }
            }
            this.Show();
            this.Activate();
        }

        protected override void SetVisibleCore(bool value)
        {
            // Hidden until ShowForm; the handle is made all the same, so that tasks reach the window.
            if (value && m_blStartHidden && !m_blShowAllowed && (m_driverconnectionRequired != DriverConnection.None))
            {
                if (!this.IsHandleCreated)
                {
                    this.CreateHandle();
                }
                value = false;
            }
            base.SetVisibleCore(value);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (m_blConnectionsStarted || this.DesignMode)
            {
                return;
            }
            m_blConnectionsStarted = true;
            m_drivercontrolmanager.DiscoverControls(this);
            m_drivercontrolmanager.ToolTip = new ToolTip();
            if (StartConnections() == false)
            {
                OsLog.WriteMessage("no connection to the driver, so close", OsLog.SeverityLevel.Emergency);
                StopConnections();
                this.BeginInvoke(new Action(this.Close));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            StopConnections();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool a_blDisposing)
        {
            if (a_blDisposing)
            {
                StopConnections();
            }
            base.Dispose(a_blDisposing);
        }

        private bool StartConnections()
        {
            if (m_driverconnectionRequired == DriverConnection.None)
            {
                OsLog.WriteMessage("no driver connections required");
                return true;
            }
            m_socketnegotiation = new SocketNegotiation();
            if (m_socketnegotiation.Start() == false)
            {
                return false;
            }
            // The data socket comes before the task sockets, so that it is there when the first
            // image is announced.
            if ((m_driverconnectionRequired & DriverConnection.TaskOut) != 0)
            {
                ReportSocketArgs reportsocketargs = m_socketnegotiation.RequestSocket(SocketNegotiation.SocketType.TaskUIToDriver);
                m_taskoutdispatcher = new TaskOutDispatcher();
                if ((reportsocketargs == null) || (m_taskoutdispatcher.Start(reportsocketargs.IPAddress, reportsocketargs.IPPort) == false))
                {
                    return false;
                }
            }
            if ((m_driverconnectionRequired & DriverConnection.DataIn) != 0)
            {
                ReportSocketArgs reportsocketargs = m_socketnegotiation.RequestSocket(SocketNegotiation.SocketType.DataDriverToUI);
                m_dataindispatcher = new DataInDispatcher();
                if ((reportsocketargs == null) || (m_dataindispatcher.Start(reportsocketargs.IPAddress, reportsocketargs.IPPort) == false))
                {
                    return false;
                }
            }
            DriverFormBase.ConnectedToDriver = true;
            if ((m_driverconnectionRequired & DriverConnection.TaskIn) != 0)
            {
                ReportSocketArgs reportsocketargs = m_socketnegotiation.RequestSocket(SocketNegotiation.SocketType.TaskDriverToUI);
                m_taskindispatcher = new TaskInDispatcher();
                m_taskindispatcher.TaskExecutor = this;
                if ((reportsocketargs == null) || (m_taskindispatcher.Start(reportsocketargs.IPAddress, reportsocketargs.IPPort) == false))
                {
                    return false;
                }
            }
            OsLog.WriteMessage("connected to the driver: " + m_driverconnectionRequired.ToString());
            return true;
        }

        private void StopConnections()
        {
            DriverFormBase.ConnectedToDriver = false;
            if (m_taskindispatcher != null)
            {
                m_taskindispatcher.Stop();
                m_taskindispatcher = null;
            }
            if (m_dataindispatcher != null)
            {
                m_dataindispatcher.Stop();
                m_dataindispatcher = null;
            }
            if (m_taskoutdispatcher != null)
            {
                m_taskoutdispatcher.Stop();
                m_taskoutdispatcher = null;
            }
            if (m_socketnegotiation != null)
            {
                m_socketnegotiation.Stop();
                m_socketnegotiation = null;
            }
        }

        /// <summary>
        /// The driver is done with the UI: the connections go, then the window.
        /// </summary>
        private void CloseForDriver()
        {
            StopConnections();
            this.Close();
        }

        /// <summary>
        /// Hands labels, values and accesses that the driver reports to the controls.
        /// </summary>
        private bool PushReport(OsXmlTask.Argument a_argument)
        {
            DriverFormBase.UpdatingFromDriver = true;
            try
            {
                switch (a_argument.Name)
                {
                    case "reportlabels":
                        m_drivercontrolmanager.SetLabels(new ReportLabelsArgs(a_argument.Arguments).LabelItems);
                        return true;
                    case "reportvalues":
                        foreach (ValueItem valueitem in new ReportValuesArgs(a_argument.Arguments).ValueItems)
                        {
                            m_drivercontrolmanager.SetValues(valueitem);
                        }
                        return true;
                    case "reportaccesses":
                        foreach (AccessItem accessitem in new ReportAccessesArgs(a_argument.Arguments).AccessItems)
                        {
                            m_drivercontrolmanager.SetAccesses(accessitem);
                        }
                        return true;
                    case "reportlogdirectory":
                        m_strLogDirectory = new ReportLogDirectoryArgs(a_argument.Arguments).Directory;
                        OsLog.WriteMessage("driver log directory: " + m_strLogDirectory);
                        return true;
                    default:
                        return false;
                }
            }
            finally
            {
                DriverFormBase.UpdatingFromDriver = false;
            }
        }

        private long SendTask(OsXmlTask.Argument a_argumentCommand)
        {
            if (m_taskoutdispatcher == null)
            {
                OsLog.WriteMessage("not connected, so not sent: " + a_argumentCommand.Name);
                return OsXmlTask.INVALID_TASK_ID;
            }
            return m_taskoutdispatcher.SendTask(new OsXmlTask(a_argumentCommand));
        }

        private void Reply(OsXmlTask a_osxmltask, OsXmlTask.Status a_status, OsXmlTask.Argument a_argument)
        {
            if (m_taskoutdispatcher == null)
            {
                return;
            }
            OsXmlTask osxmltaskReply = new OsXmlTask(a_argument);
            osxmltaskReply.ReplyId = a_osxmltask.TaskId;
            osxmltaskReply.ReplyStatus = a_status;
            m_taskoutdispatcher.SendTask(osxmltaskReply);
        }

        private static OsXmlTask.Status StatusFromString(string a_strStatus)
        {
            OsXmlTask.Status status;
            return Enum.TryParse(a_strStatus, true, out status) ? status : OsXmlTask.Status.Fail;
        }
    }
}
