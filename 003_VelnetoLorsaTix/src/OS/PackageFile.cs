/*
 * Builds and extracts package files: a PackageHeader listing every entry, followed by each entry's
 * bytes back to back in header order. PackageDirectory collects a directory tree into the header,
 * then writes the header and streams each file through Pump into one gzip stream. PackageVersions
 * reads only the header. Unpack first hands the file to OsFile.Unpackage and decodes the package
 * itself only when that call reports NoData. The readers look for the header inside gzip first and
 * then as plain bytes at the file start; entry bodies are read from whichever stream gave the
 * header.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class PackageFile
    {
        public PackageFile()
        { }

        /// <summary>
        /// Returns false before creating any output when the directory is missing or any file's
        /// size cannot be read. Once the package file is created, a header write failure or any
        /// exception also gives false.
        /// </summary>
        public static bool PackageDirectory(string a_strFilePath, string a_strDirPath, bool a_blIncludeImages, string a_strPackageVersion)
        {
            if (!Directory.Exists(a_strDirPath))
            {
                OsLog.WriteMessage("Can't pack directory, doesn't exist: " + a_strDirPath);
                return false;
            }

            PackageHeader header = new PackageHeader();
            // A null version keeps the header's default of "00000000".
            if (a_strPackageVersion != null)
                header.PackageVersion = a_strPackageVersion;

            DirectoryInfo directoryInfo = new DirectoryInfo(a_strDirPath);
            // Trailing separators are trimmed so the base matches file.DirectoryName, which has
            // none, for files at the top level.
            string strBaseDir = directoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            FileInfo[] files = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (FileInfo file in files)
            {
                string strInstallPath;
                string strPath = file.DirectoryName;
                // Top-level files get an empty install path; deeper ones get the path relative to
                // the base. For example, base C:\pkg and file C:\pkg\bin\x\a.dll give "bin\x",
                // with the +1 skipping the separator.
                if (strPath == strBaseDir)
                    strInstallPath = "";
                else
                    strInstallPath = strPath.Substring(strBaseDir.Length + 1);
                // Only the .tif and .jpg extensions are filtered, compared case-insensitively, so
                // A.JPG is also skipped unless images are included.
                if (a_blIncludeImages ||
                    (file.Extension.ToLowerInvariant() != ".tif" &&
                     file.Extension.ToLowerInvariant() != ".jpg"))
                {
                    if (!header.Add(file.FullName, strInstallPath, PackageFileInfo.Action.Copy))
                    {
                        return false;
                    }
                }
            }
            try
            {
                using (GZipStream zgos = new GZipStream(File.Create(a_strFilePath), CompressionMode.Compress))
                {
                    // The header goes first and records every lSize. The bodies written after it
                    // must match those sizes exactly, or a reader cannot find where each entry
                    // starts.
                    if (!header.WriteHeader(zgos))

                    {
                        return false;
                    }

                    foreach (PackageFileInfo pfi in header.FileInfoList)
                    {
                        // Pump raises lWritten through ref, so if a read fails, the catch knows
                        // how many bytes of this entry already went out.
                        long lWritten = 0;
                        try
                        {
                            // FileShare.ReadWrite allows packing a file that another handle still
                            // holds open for writing.
                            using (FileStream fs = new FileStream(pfi.strLocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                Pump(fs, zgos, pfi.lSize, ref lWritten);
                            }
                        }
                        catch (Exception e)
                        {
                            OsLog.WriteMessage("Failed to pack file: " + pfi.strLocalPath);
                            OsLog.WriteMessage(e.Message);
                            // A file that cannot be read is still given exactly lSize bytes, so
                            // the stream stays aligned with the header. The unwritten rest of the entry
                            // becomes an error message padded with zeros, or is left all zeros if even
                            // the short message does not fit.
                            long lRemain = pfi.lSize - lWritten;
                            char[] chErr = new char[lRemain];
                            chErr.Initialize();

                            if (lRemain >= System.Text.Encoding.UTF8.GetByteCount(e.Message))
                            {
                                e.Message.CopyTo(0, chErr, 0, e.Message.Length);
                            }
                            else if (lRemain >= System.Text.Encoding.UTF8.GetByteCount("Failed to pack"))
                            {
                                //Should at least say something...
                                String strErr = "Failed to pack";
                                strErr.CopyTo(0, chErr, 0, strErr.Length);
                            }
                            zgos.Write(System.Text.Encoding.UTF8.GetBytes(chErr), 0, (int)lRemain);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while creating or writing the package is logged and reported as
                // false.
                OsLog.WriteMessage("Failed to create package file: " + a_strFilePath);
                OsLog.WriteMessage(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true with both versions when a recognised header is found, either inside gzip or
        /// at the raw start of the file. A missing file or an unreadable header gives false, with
        /// both strings left empty.
        /// </summary>
        public static bool PackageVersions(string a_strFilePath, out string a_strVersionPackage, out string a_strVersionHeader)
        {
            a_strVersionHeader = "";
            a_strVersionPackage = "";

            if (!File.Exists(a_strFilePath))
            {
                return false;
            }

            FileStream fileStreamIn = new FileStream(a_strFilePath, FileMode.Open, FileAccess.Read);
            GZipStream zgis = new GZipStream(fileStreamIn, CompressionMode.Decompress);
            PackageHeader header = new PackageHeader();
            bool blZGZIP = true;

            if (!header.ReadHeader(zgis))
            {
                // A failed gzip attempt may already have consumed bytes of the underlying file, so
                // it is rewound before the header is read uncompressed.
                fileStreamIn.Seek(0, SeekOrigin.Begin);
                if (!header.ReadHeader(fileStreamIn))
                {
                    blZGZIP = false;
                }
            }
            if (blZGZIP)
            {
                a_strVersionPackage = header.PackageVersion;
                a_strVersionHeader = header.HeaderVersion;
            }

            zgis.Close();
            fileStreamIn.Close();

            return blZGZIP;
        }

        /// <summary>
        /// Throws on a missing file or on any OsFile.Unpackage status other than Success or NoData.
        /// It also throws on an unrecognised header, an entry whose action is not Copy, an entry
        /// that would land outside a_strDirPath, or a buffer that cannot be allocated even at 100
        /// bytes.
        /// </summary>
        public static void Unpack(string a_strFilePath, string a_strDirPath)
        {
            bool blZGZIP = true;

            if (!File.Exists(a_strFilePath))
            {
                throw new Exception("Specified package file does not exist.");
            }
            OsFile osCls = new OsFile();
            OsStatus.OsSts uSts = osCls.Unpackage(a_strDirPath, a_strFilePath, true, null, false);

            if (uSts == OsStatus.OsSts.Success)
            {
                return;
            }

            // Only NoData falls through to the decoding below; every other non-success status
            // throws.
            if (uSts != OsStatus.OsSts.NoData)
            {
                throw new Exception("Error unpacking file.");
            }

            if (!Directory.Exists(a_strDirPath))
                Directory.CreateDirectory(a_strDirPath);

            FileStream fileStreamIn = new FileStream(a_strFilePath, FileMode.Open, FileAccess.Read);
            GZipStream zgis = new GZipStream(fileStreamIn, CompressionMode.Decompress);
            PackageHeader header = new PackageHeader();
            try
            {
            if (!header.ReadHeader(zgis))
            {
                fileStreamIn.Seek(0, SeekOrigin.Begin);
                if (!header.ReadHeader(fileStreamIn))
                {
                    zgis.Close();
                    fileStreamIn.Close();
                    throw new Exception("Invalid Package Header: Wrong Header Version?");
                }

                // The entry bodies of an uncompressed package follow its header directly, so later
                // reads continue from fileStreamIn instead of the gzip stream.
                blZGZIP = false;
            }


            ArrayList alFileInfo = header.FileInfoList;
            foreach (PackageFileInfo pfi in alFileInfo)
            {
                PackageFileInfo.Action actionType = pfi.actionType;
                if (actionType != PackageFileInfo.Action.Copy)
                {
                    zgis.Close();
                    fileStreamIn.Close();
                    throw new Exception("PackageFile.Unpack Only Handles the Copy Action.");
                }

                string strInstallDir = OsFile.PathAppend(a_strDirPath, pfi.strInstallDir);
                string strOutputFile = OsFile.PathAppend(strInstallDir, pfi.strFilename);
                // Both the install directory and the full file path are resolved and must stay
                // inside a_strDirPath, so an entry named "..\..\x.dll" is rejected before anything
                // is created.
                if (!IsWithinDirectory(a_strDirPath, strInstallDir) ||
                    !IsWithinDirectory(a_strDirPath, strOutputFile))
                {
                    zgis.Close();
                    fileStreamIn.Close();
                    throw new Exception("Invalid Package Entry: " + pfi.strFilename);
                }
                if (!Directory.Exists(strInstallDir))
                {
                    Directory.CreateDirectory(strInstallDir);
                }


                // File.Create overwrites any existing file at that path.
                FileStream fileStreamOut = File.Create(strOutputFile);

                long lBytes = pfi.lSize;
                // The first attempt allocates the whole entry at once. If allocation fails, the
                // chunk size is halved and retried, and the unpack gives up once a failed size is
                // 100 bytes or less. A 1000-byte entry that never fits tries 1000, 500, 250, 125
                // and 62, then throws.
                long lChunkSize = lBytes;
                while (lBytes > 0)
                {
                    byte[] data;
                    try
                    {
                        // Once a chunk size has been chosen it stays; only the last chunk is
                        // shortened to the bytes left.
                        if (lChunkSize > lBytes)
                        {
                            lChunkSize = lBytes;
                        }
                        data = new byte[lChunkSize];
                    }
                    catch
                    {
                        if (lChunkSize <= 100)
                        {
                            fileStreamOut.Close();
                            throw new Exception("Out of Memory: " + pfi.strFilename +
                                                "(" + pfi.lSize + ")");
                        }
                        lChunkSize = lChunkSize / 2;
                        continue;
                    }
                    try
                    {
                        Stream streamSource;
                        // Every entry is read from the same stream, so each starts exactly where
                        // the previous one ended.
                        if (blZGZIP)
                        {
                            streamSource = zgis;
                        }
                        else
                        {
                            streamSource = fileStreamIn;
                        }
                        int iRead = 0;
                        // Read may return fewer bytes than asked, so it is repeated until the
                        // buffer is full or the stream reports no more data.
                        while (iRead < data.Length)
                        {
                            int iCount = streamSource.Read(data, iRead, data.Length - iRead);
                            if (iCount <= 0)
                                break;
                            iRead += iCount;
                        }
                        fileStreamOut.Write(data, 0, data.Length);
                    }
                    catch (Exception e)
                    {
                        fileStreamOut.Close();
                        throw e;
                    }
                    lBytes -= data.Length;
                    Array.Resize(ref data, 0);
                }
                fileStreamOut.Close();

                // Timestamps are restored only for version-2 headers, which store them as UTC file
                // times. Files from version-1 packages keep the times they got when written here.
                if (header.FileTimes)
                {
                    File.SetCreationTimeUtc(strOutputFile, DateTime.FromFileTimeUtc(pfi.lCreationTime));
                    File.SetLastWriteTimeUtc(strOutputFile, DateTime.FromFileTimeUtc(pfi.lLastWriteTime));
                    File.SetLastAccessTimeUtc(strOutputFile, DateTime.FromFileTimeUtc(pfi.lLastAccessTime));
                }
            }
            }
            finally
            {
                zgis.Close();
                fileStreamIn.Close();
            }
        }

        /// <summary>
        /// Both paths are made absolute and given exactly one trailing separator before the prefix
        /// test. This way base C:\out rejects C:\output\f while the base itself is accepted. An
        /// empty base means the current directory, and case is ignored only on Windows.
        /// </summary>
        private static bool IsWithinDirectory(string a_strBaseDir, string a_strPath)
        {
            char[] achSeparators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string strBase = Path.GetFullPath(String.IsNullOrEmpty(a_strBaseDir) ? "." : a_strBaseDir)
                                 .TrimEnd(achSeparators) + Path.DirectorySeparatorChar;
            string strFull = Path.GetFullPath(a_strPath).TrimEnd(achSeparators) + Path.DirectorySeparatorChar;
            StringComparison comparison = OsCfg.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return strFull.StartsWith(strBase, comparison);
        }

        /// <summary>
        /// Copies exactly a_lBytes in 4096-byte steps and throws if a single Read returns fewer
        /// bytes than asked. For 10000 bytes the steps are 4096, 4096 and 1808. a_lWritten grows
        /// after each write, so a caller sees the partial progress even after an exception.
        /// </summary>
        private static void Pump(Stream a_streamIn, Stream a_streamOut, long a_lBytes, ref long a_lWritten)
        {
            byte[] data = new byte[4096];
            while (a_lBytes > 0)
            {
                int iChunk;
                if (a_lBytes > data.Length)
                    iChunk = data.Length;
                else
                    iChunk = (int)a_lBytes;

                if (a_streamIn.Read(data, 0, iChunk) != iChunk)
                    throw new Exception("Error reading in file (bytes mismatch)");

                a_streamOut.Write(data, 0, iChunk);
                a_lWritten += iChunk;

                a_lBytes -= iChunk;
            }
        }
    }
}
