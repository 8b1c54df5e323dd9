/*
 * COM-visible data holder for one window entry: window tag, camera type, image format, enabled
 * flag, link, override text and a ReportEnumArgs reference. The constructor stores each optional
 * argument through its property without any checks. Every string and the ReportEnumArgs default to
 * null, and WindowEnabled defaults to false.
 */
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class WindowList
    {
        //
        //  Constructor
        //
        public WindowList(string a_strWindowTag   = null,
                          string a_strCameraType  = null,
                          string a_strImageFormat = null,
                          bool a_blWindowEnabled  = false,
                          string a_strLink        = null,
                          string a_strOverride    = null,
                          ReportEnumArgs a_reportenumargs = null)
        {
            WindowTag     = a_strWindowTag;
            CameraType    = a_strCameraType;
            ImageFormat   = a_strImageFormat;
            WindowEnabled = a_blWindowEnabled;
            Link          = a_strLink;
            Override      = a_strOverride;
            WindowListReportEnumArgs = a_reportenumargs;
        }

        //        
        //  C# accessors
        //
        private string m_strWindowTag;
        private string m_strCameraType;
        private string m_strImageFormat;
        private bool m_blWindowEnabled;
        private string m_strLink;
        private string m_strOverride;
        private ReportEnumArgs m_reportenumargs;
        public string WindowTag
        {
            get { return m_strWindowTag; }
            set { m_strWindowTag = value; }
        }
        public string CameraType
        {
            get { return m_strCameraType; }
            set { m_strCameraType = value; }
        }
        public string ImageFormat
        {
            get { return m_strImageFormat; }
            set { m_strImageFormat = value; }
        }
        public bool WindowEnabled
        {
            get { return m_blWindowEnabled; }
            set { m_blWindowEnabled = value; }
        }
        public string Link
        {
            get { return m_strLink; }
            set { m_strLink = value; }
        }
        public string Override
        {
            get { return m_strOverride; }
            set { m_strOverride = value; }
        }
        public ReportEnumArgs WindowListReportEnumArgs
        {
            get { return m_reportenumargs; }
            set { m_reportenumargs = value; }
        }
    }
}
