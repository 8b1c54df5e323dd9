/*
 * Holds a package's entry list and reads or writes it as a binary header. The header holds the
 * package version string, the header version string and an Int32 entry count. Each entry then has
 * its Int64 size, Int32 action, version, filename and install directory, plus three Int64 UTC file
 * times in version 2. Strings use BinaryWriter's length-prefixed UTF-8 form, so ReadHeader and
 * WriteHeader must keep the same field order. Add fills entries from files on disk and keeps the
 * count in step with the list.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
namespace Velneto.LorsaTix.OS
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]

    public class PackageHeader
    {
        /// <summary>
        /// ReadHeader accepts only these two header versions; version 1 entries carry no file
        /// times.
        /// </summary>
        const string strHEADERVERSION1 = "01000000";
        const string strHEADERVERSION2 = "02000000";
        public const string strPREINSTALL = "anapreinst.exe";
        public const string strPOSTINSTALL = "anapostinst.exe";

        string m_strHeaderVersion;
        string m_strPackageVersion;
        Int32 m_iNumFiles;
        /// <summary>
        /// Only ReadHeader sets this, so it describes the last header read, not what WriteHeader
        /// will produce.
        /// </summary>
        bool m_blFileTimes;
        ArrayList m_alFileInfo;

        public PackageHeader()
        {
            m_iNumFiles = 0;
            // New headers default to version 2, so WriteHeader includes file times unless
            // HeaderVersion is set to version 1 first.
            m_strHeaderVersion = strHEADERVERSION2;
            m_strPackageVersion = "00000000";
            m_blFileTimes = false;
            m_alFileInfo = new ArrayList();
        }

        public bool ReadHeader(Stream a_stream)
        {
            try
            {
                // The list is replaced before reading, so a successful read never appends to
                // earlier entries, including ones added through Add.
                m_alFileInfo = new ArrayList();
                // The reader is not disposed, because disposing it would close a_stream, and the
                // entry bodies after the header are read from that same stream.
                BinaryReader binReader = new BinaryReader(a_stream);
                m_strPackageVersion = binReader.ReadString();
                m_strHeaderVersion = binReader.ReadString();
                if (m_strHeaderVersion == strHEADERVERSION1)
                {
                    m_blFileTimes = false;
                }
                else if (m_strHeaderVersion == strHEADERVERSION2)
                {
                    m_blFileTimes = true;
                }
                else
                {
                    // Any other version string fails the read, which lets callers retry the header
                    // on another stream.
                    return false;
                }
                m_iNumFiles = binReader.ReadInt32();
                for (int iIndex = 0; iIndex < m_iNumFiles; iIndex++)
                {
                    PackageFileInfo info = new PackageFileInfo();
                    info.lSize = binReader.ReadInt64();
                    int iAction = binReader.ReadInt32();
                    info.actionType = (PackageFileInfo.Action)iAction;
                    info.strVersion = binReader.ReadString();
                    info.strFilename = binReader.ReadString();
                    info.strInstallDir = binReader.ReadString();
                    // An entry read from a package has no local source file, so strLocalPath is
                    // empty.
                    info.strLocalPath = "";
                    if (m_blFileTimes)
                    {
                        info.lCreationTime = binReader.ReadInt64();
                        info.lLastWriteTime = binReader.ReadInt64();
                        info.lLastAccessTime = binReader.ReadInt64();
                    }
                    m_alFileInfo.Add(info);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool WriteHeader(Stream a_stream)
        {
            try
            {
                BinaryWriter binWriter = new BinaryWriter(a_stream);
                binWriter.Write(m_strPackageVersion);
                binWriter.Write(m_strHeaderVersion);
                // Add keeps m_iNumFiles equal to the list length. ReadHeader relies on this count
                // to know how many entries to read.
                binWriter.Write(m_iNumFiles);
                foreach (PackageFileInfo info in m_alFileInfo)
                {
                    binWriter.Write(info.lSize);
                    binWriter.Write((int)info.actionType);
                    binWriter.Write(info.strVersion);
                    binWriter.Write(info.strFilename);
                    binWriter.Write(info.strInstallDir);
                    // Times are written only when HeaderVersion is not version 1, matching ReadHeader.
                    if (m_strHeaderVersion != strHEADERVERSION1)
                    {
                        binWriter.Write(info.lCreationTime);
                        binWriter.Write(info.lLastWriteTime);
                        binWriter.Write(info.lLastAccessTime);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copy and Run entries take their size, version and name from the file at a_strPath; if
        /// the length cannot be read, it returns false and adds nothing. Other actions add a
        /// placeholder with an empty name and zero size.
        /// </summary>
        public bool Add(string a_strPath, string a_strInstallPath, PackageFileInfo.Action a_actionType)
        {
            PackageFileInfo fileInfo = new PackageFileInfo();
            if ((a_actionType == PackageFileInfo.Action.Copy) || (a_actionType == PackageFileInfo.Action.Run))
            {
                fileInfo.strLocalPath = a_strPath;
                try
                {
                    FileInfo fi = new System.IO.FileInfo(a_strPath);
                    fileInfo.lSize = fi.Length;
                }
                catch
                {
                    return false;
                }
                try
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(a_strPath);
                    fileInfo.strVersion = String.Format("{0:00}{1:00}{2:00}{3:00}",
                                                        fvi.FileMajorPart, fvi.FileMinorPart,
                                                        fvi.FileBuildPart, fvi.FilePrivatePart);
                }
                catch
                {
                    fileInfo.strVersion = "00000000";
                }

                fileInfo.strFilename = Path.GetFileName(a_strPath);
            }
            else
            {
                fileInfo.strLocalPath = "";
                fileInfo.strFilename = "";
                fileInfo.lSize = 0;
                fileInfo.strVersion = "00000000";
            }
            fileInfo.actionType = a_actionType;

            fileInfo.strInstallDir = a_strInstallPath;
            // Time stamps are captured only for entries backed by a local file.
            if (fileInfo.strLocalPath.Length > 0)
            {
                fileInfo.lCreationTime = File.GetCreationTimeUtc(fileInfo.strLocalPath).ToFileTimeUtc();
                fileInfo.lLastWriteTime = File.GetLastWriteTimeUtc(fileInfo.strLocalPath).ToFileTimeUtc();
                fileInfo.lLastAccessTime = File.GetLastAccessTimeUtc(fileInfo.strLocalPath).ToFileTimeUtc();
            }

            m_alFileInfo.Add(fileInfo);
            m_iNumFiles++;

            return true;
        }

        public string PackageVersion
        {
            get { return m_strPackageVersion; }
            set { m_strPackageVersion = value; }
        }

        public string HeaderVersion
        {
            get { return m_strHeaderVersion; }
            set { m_strHeaderVersion = value; }
        }

        public Int32 NumFiles
        {
            get { return m_iNumFiles; }
        }

        public ArrayList FileInfoList
        {
            get { return m_alFileInfo; }
        }

        /// <summary>
        /// Reflects the last header read, so a header built with Add reports false here even though
        /// WriteHeader writes its times.
        /// </summary>
        public bool FileTimes
        {
            get { return m_blFileTimes; }
        }
    }
}
