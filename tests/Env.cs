using System;
using System.IO;
using Velneto.LorsaTix.OS;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// Points the OS layer's root at a folder of this test run.
    /// </summary>
    public static class Env
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "lorsatix-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        static Env()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable(OsCfg.ROOT_VARIABLE, Root);
        }

        public static string NewDir(string a_strName)
        {
            string strDir = Path.Combine(Root, a_strName + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(strDir);
            return strDir;
        }
    }
}
