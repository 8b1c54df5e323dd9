/*
 * Copies image properties from a list of named arguments: camera id, compression mode, format and
 * filename as strings, and the sizes, resolution and blank-content figure as ints. Parse, run once
 * by the constructor, first resets the strings to null and the numbers to 0. It then sets each
 * recognised argument by exact name, with the last occurrence winning. Numeric text is converted
 * with Int32.Parse, so malformed or out-of-range text throws out of the constructor.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportImageArgs
    {
        private string m_strCameraId;
        private string m_strCompressionMode;
        private string m_strImageFormat;
        private int m_iImageWidth;
        private int m_iImageHeight;
        private int m_iImageSize;
        private int m_iImageResolutionX;
        private int m_iBlankImageContent;
        private string m_strImageFilename;

        public ReportImageArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public string CameraId
        {
            get { return m_strCameraId; }
            set { m_strCameraId = value; }
        }

        public string CompressionMode
        {
            get { return m_strCompressionMode; }
            set { m_strCompressionMode = value; }
        }

        public string ImageFormat
        {
            get { return m_strImageFormat; }
            set { m_strImageFormat = value; }
        }

        public int ImageWidth
        {
            get { return m_iImageWidth; }
            set { m_iImageWidth = value; }
        }

        public int ImageHeight
        {
            get { return m_iImageHeight; }
            set { m_iImageHeight = value; }
        }

        public int ImageSize
        {
            get { return m_iImageSize; }
            set { m_iImageSize = value; }
        }

        public int ImageResolutionX
        {
            get { return m_iImageResolutionX; }
            set { m_iImageResolutionX = value; }
        }

        public int BlankImageContent
        {
            get { return m_iBlankImageContent; }
            set { m_iBlankImageContent = value; }
        }

        public string ImageFilename
        {
            get { return m_strImageFilename; }
            set { m_strImageFilename = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // The strings start as null here, not as empty strings, so an absent string argument
            // shows up as null and an absent number as 0.
            CameraId = null;
            CompressionMode = null;
            ImageFormat = null;
            ImageWidth = 0;
            ImageHeight = 0;
            ImageSize = 0;
            ImageResolutionX = 0;
            BlankImageContent = 0;
            ImageFilename = null;
            
            // A null list is logged and leaves every property at these defaults.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // Null values are skipped, leaving the default or an earlier value given under the
                // same name.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                // Names are matched case-sensitively; unknown names and a null Name reach the
                // default case.
                switch (arg.Name)
                {
                    case "cameraid":
                        CameraId = arg.Value;
                        break;

                    case "compressionmode":
                        CompressionMode = arg.Value;
                        break;

                    case "imageformat":
                        ImageFormat = arg.Value;
                        break;

                    case "imagewidth":
                        // Int32.Parse throws FormatException for text such as "12px" and
                        // OverflowException beyond 2147483647, and this method catches neither.
                        ImageWidth = Int32.Parse(arg.Value);
                        break;

                    case "imageheight":
                        ImageHeight = Int32.Parse(arg.Value);
                        break;

                    case "imagesize":
                        ImageSize = Int32.Parse(arg.Value);
                        break;

                    case "imageresolutionx":
                        // Unlike the other numbers, the resolution is converted by
                        // Argument.FromResolution, with 0 passed in, instead of Int32.Parse.
                        ImageResolutionX = arg.FromResolution(0);
                        break;

                    case "blankimagecontent":
                        // This value is read as a plain integer like the sizes, so bad text throws
                        // the same exceptions.
                        BlankImageContent = Int32.Parse(arg.Value);
                        break;

                    case "imagefilename":
                        ImageFilename = arg.Value;
                        break;

                    // Unknown names are logged at debug level only, and parsing continues with the
                    // next argument.
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }

}
