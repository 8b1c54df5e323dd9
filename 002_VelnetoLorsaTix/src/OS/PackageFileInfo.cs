/*
 * Describes one package file entry as a plain COM-visible value type: size, version, names, paths,
 * three long timestamps, and which Action to apply.
 */
namespace Velneto.LorsaTix.OS
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.ServiceProcess;

    [ComVisible(true)]
    public struct PackageFileInfo
    {
        public long lSize; public PackageFileInfo.Action actionType;

        public string strVersion;
        public string strFilename;
        public string strInstallDir;
        public string strLocalPath;
        public long lCreationTime, lLastWriteTime, lLastAccessTime;
        public enum Action
        {
            /// <summary>
            /// Copy is zero, so a default PackageFileInfo has actionType Copy.
            /// </summary>
            Copy,
            Delete,
            DeleteFolder,
            Run
        }
    }
}
